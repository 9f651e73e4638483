/*
 * Runs WuxiaworldCo_Translator against a test server loaded with three NoveLive novels, and checks
 * search, genre lists, novel details, chapter text, counts and the latest list. One
 * TranslatorServer serves the whole collection and reaches each test through the constructor,
 * which gives access to its BaseUrl. Each call goes through Use, which makes a fresh translator
 * and disposes it after the call.
 */
using Comic.Modols;
using Comic.Modols.Novel_Translator;
using Xunit;

namespace Comic.Tests
{
    /// <summary>The site stand-in serving the NoveLive novels below.</summary>
    public class TranslatorServer : ServerFixture
    {
        /// <summary>
        /// Iron Lotus Sect's second genre, top, has no entry in the genres map, yet the genre
        /// search still finds the novel by it.
        /// </summary>
        public TranslatorServer() : base("""
        { "NoveLive": { "genres": { "Xianxia": "xianxia", "Game": "game" }, "novels": [
          { "name": "Iron Lotus Sect", "query": "iron-lotus-sect", "description": "<p>A sect of iron.</p>", "genres": ["xianxia", "top"],
            "chapters": [ { "name": "Chapter 11: The Gate", "text": "<p>First   line</p>\n  <p>Second</p>" }, { "name": "Chapter 12: The Bridge", "text": "<p>Bridge</p>" } ] },
          { "name": "Moon Tea House", "query": "moon-tea-house", "description": "<p>Tea.</p>", "genres": ["romantic"],
            "chapters": [ { "name": "Chapter 1: Steam", "text": "<p>Steam</p>" } ] },
          { "name": "IRON Star Online", "query": "iron-star-online", "description": "<p>Stars.</p>", "genres": ["game", "sci-fi"],
            "chapters": [ { "name": "Chapter 1: Login", "text": "<p>A</p>" }, { "name": "Chapter 2: Dock", "text": "<p>B</p>" }, { "name": "Chapter 3: Storm", "text": "<p>C</p>" } ] }
        ] } }
        """) { }
    }

    // Alone and after the parallel tests: Comic.Modols takes the site's address from the settings once per process.
    [CollectionDefinition(nameof(TranslatorTests), DisableParallelization = true)]
    public class TranslatorCollection : ICollectionFixture<TranslatorServer> { }

    [Collection(nameof(TranslatorTests))]
    public class TranslatorTests(TranslatorServer server)
    {
        private static T Use<T>(Func<WuxiaworldCo_Translator, T> call)
        {
            using var translator = new WuxiaworldCo_Translator();
            return call(translator);
        }

        [Fact]
        public void Search_FindsByNameAndPage_EmptyWhenNothingMatches()
        {
            // Name search ignores case and keeps the data order. It builds each cover from the
            // query under /BookFiles/BookImages, and it has no second page for these results.
            var found = Use(t => t.Search("iron"));
            Assert.Equal(new[] { "Iron Lotus Sect", "IRON Star Online" }, found.Select(x => x.Name));
            Assert.Equal("iron-lotus-sect", found[0].QueryName);
            Assert.Equal(server.BaseUrl + "/BookFiles/BookImages/iron-lotus-sect.jpg", found[0].Cover);
            Assert.Empty(Use(t => t.Search("iron", 2)));
            Assert.Empty(Use(t => t.Search("nothing")));
        }

        [Fact]
        public void GenricSearch_ListsTheGenresNovels()
        {
            // The genre search takes the genre's query value, and a genre that no novel carries
            // gives an empty list.
            Assert.Equal(new[] { "iron-lotus-sect" }, Use(t => t.GenricSearch("xianxia")).Select(x => x.QueryName));
            Assert.Equal(new[] { "Iron Lotus Sect" }, Use(t => t.GenricSearch("top")).Select(x => x.Name));
            Assert.Empty(Use(t => t.GenricSearch("fantasy")));
        }

        [Fact]
        public void GetChapterInfo_ReadsTheNovelAndNumbersChaptersByName()
        {
            // Chapter numbers come from the names, 11 and 12, while the Id follows position, so
            // the first chapter is /iron-lotus-sect/1.html.
            var info = Use(t => t.GetChapterInfo("iron-lotus-sect")).Single();
            Assert.Equal(("Iron Lotus Sect", "<p>A sect of iron.</p>", 2), (info.Name, info.Description, info.Total_Chapters));
            Assert.Equal(new[] { "Chapter 11: The Gate", "Chapter 12: The Bridge" }, info.Chapters.Select(c => c.Name));
            Assert.Equal(new[] { 11m, 12m }, info.Chapters.Select(c => c.ChapterNumber));
            Assert.Equal(server.BaseUrl + "/iron-lotus-sect/1.html", info.Chapters[0].Id);
            Assert.Equal(info.Chapters[0].Id, info.Chapters[0].ChapterUrl);
            Assert.All(info.Chapters, c => Assert.Equal(Translator.NoveLive, c.Tranlsator));

            // Several novels at once: names only, no chapters.
            var both = Use(t => t.GetChapterInfo("iron-lotus-sect", "moon-tea-house"));
            // Given several queries, only the names come back, and Total_Chapters stays 0.
            Assert.Equal(new[] { "Iron Lotus Sect", "Moon Tea House" }, both.Select(x => x.Name));
            Assert.All(both, x => Assert.Equal(0, x.Total_Chapters));
        }

        [Fact]
        public void GetChapterContent_GivesTheTextWithSpacesCollapsed()
        {
            // Each run of whitespace becomes one space: the three spaces inside the paragraph, and
            // the newline and indent between the paragraphs.
            Assert.Equal("<p>First line</p> <p>Second</p>", Use(t => t.GetChapterContent(server.BaseUrl + "/iron-lotus-sect/1.html")));
        }

        [Fact]
        public void GetChapterCount_CountsTheChapters()
        {
            // The count matches the chapters in the data: 3 and 1.
            Assert.Equal(3, Use(t => t.GetChapterCount("iron-star-online")));
            Assert.Equal(1, Use(t => t.GetChapterCount("moon-tea-house")));
        }

        [Fact]
        public void Latest_ListsTheHomePagesNovels_OnTheFirstPageOnly()
        {
            var latest = Use(t => t.Latest());
            // Latest keeps the data file's order, and page 2 is empty.
            Assert.Equal(new[] { "iron-lotus-sect", "moon-tea-house", "iron-star-online" }, latest.Select(x => x.QueryName));
            Assert.Equal("Moon Tea House", latest[1].Name);
            Assert.Empty(Use(t => t.Latest(2)));
        }
    }
}
