/*
 * Scrapes novel listings, novel details and chapter text from a web novel site by fetching HTML
 * through a REST client and reading it with CSS selectors. Each listing method turns a novel link
 * into a W_WorldData whose QueryName is the link path without its slashes. GetChapterInfo and
 * GetChapterCount take that value back and rebuild the novel URL from it. Search reads the mobile
 * site, while the genre, latest and detail methods read the main site. GenricSearch,
 * GetChapterInfo and Latest hold a lock on Actions.Locker, but Search and GetChapterContent do
 * not.
 */
using AngleSharp.Html.Dom;
using Comic.Modols.Interface;
using Comic.Modols.Modols;
using EntityWorker.Core.Helper;
using Rest.API.Translator;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Comic.Modols.Novel_Translator
{
    public class WuxiaworldCo_Translator : IDisposable
    {
        #region constants

        /// <summary>
        /// One client per instance serves every request and is released by Dispose. It is built
        /// from BaseUrl, which as a static field is already set when this instance initializer
        /// runs.
        /// </summary>
        private APIController<IWuxiaworldCo_Translator> _client = new APIController<IWuxiaworldCo_Translator>(BaseUrl);
        /// <summary>
        /// Every cover URL, novel URL and chapter URL built below starts from this root.
        /// </summary>
        private static readonly string BaseUrl = Environment.GetEnvironmentVariable("WUXIAWORLDCO_URL") ?? "https://www.wuxiaworld.co";
        private static readonly string MobileBaseUrl = Environment.GetEnvironmentVariable("WUXIAWORLDCO_MOBILE_URL") ?? "https://m.wuxiaworld.co";

        #endregion constants

        #region Properties

        /// <summary>
        /// Shared by all instances and filled once by the static constructor with pairs of display
        /// name and lowercase slug.
        /// </summary>
        public static MangaGenre Genres;

        #endregion Properties

        public void Dispose()
        {
            _client.Dispose();
        }

        static WuxiaworldCo_Translator()
        {
            Genres = new MangaGenre();
            Genres.Add("Fantasy", "fantasy");
            Genres.Add("Xianxia", "xianxia");
            Genres.Add("Romantic", "romantic");
            Genres.Add("Historical", "historical");
            Genres.Add("Sci-fi", "sci-fi");
            Genres.Add("Game", "game");
            Genres.Add("Top", "top");
        }

        /// <summary>
        /// The query is escaped so that spaces or ampersands can't break the query string. For
        /// example, a link href of "/my-novel/" gives QueryName "my-novel" and a cover of BaseUrl +
        /// "/BookFiles/BookImages/my-novel.jpg".
        /// </summary>
        public List<W_WorldData> Search(string query, int pageNumber = 1)
        {
            var result = new List<W_WorldData>();
            var url = $"{MobileBaseUrl}/SearchBook.aspx?keyword={Uri.EscapeDataString(query)}&page={pageNumber}";
            var response = _client.Execute(a => a.HtmlSearch(url));
            var doc = Actions.ParseHtml(response);
            var divs = doc.QuerySelectorAll(".mybook > div");
            if (divs == null) return result;
            foreach (AngleSharp.Dom.IElement div in divs)
            {
                // Rows without a link are skipped because every field of the result is read from
                // that link.
                if (div.QuerySelector("a") == null) continue;
                result.Add(new W_WorldData()
                {
                    Cover = BaseUrl + "/BookFiles/BookImages/" + div.QuerySelector("a").GetAttribute("href").TrimEnd('/').TrimStart('/') + ".jpg",
                    Name = div.QuerySelector("a .title").TextContent.Trim(),
                    QueryName = div.QuerySelector("a").GetAttribute("href").TrimEnd('/').TrimStart('/')
                });
            }
            return result;
        }

        /// <summary>
        /// The genre is inserted as a path segment, so "xianxia" requests BaseUrl + "/xianxia/?".
        /// </summary>
        public List<W_WorldData> GenricSearch(string genre)
        {
            lock (Actions.Locker)
            {
                var url = $"{BaseUrl}/{genre}/?";
                var result = new List<W_WorldData>();
                var response = _client.Execute(x => x.Search(url));
                // The list is taken from the element with id newscontent, and failing that from
                // the first element with class novelslist2.
                var list = Actions.ParseHtml(response).GetElementById("newscontent") ?? Actions.ParseHtml(response).GetElementsByClassName("novelslist2").FirstOrDefault();
                var li = list.GetElementsByTagName("li");
                if (li == null) return result;
                foreach (var row in li)
                {
                    if (row.QuerySelector(".s2 >a") == null) continue;
                    result.Add(new W_WorldData()
                    {
                        Cover = BaseUrl + "/BookFiles/BookImages/" + row.QuerySelector(".s2 >a").GetAttribute("href").TrimEnd('/').TrimStart('/') + ".jpg",
                        Name = row.QuerySelector(".s2 >a").TextContent.Trim(),
                        QueryName = row.QuerySelector(".s2 >a").GetAttribute("href").TrimEnd('/').TrimStart('/')
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// With more than one id, Chapters stays empty, so only the name, cover and description are
        /// filled and Total_Chapters is 0. With a single id, the chapter list is read from the
        /// links under box_con.
        /// </summary>
        public List<W_WorldData> GetChapterInfo(params string[] queryName)
        {
            lock (Actions.Locker)
            {
                var result = new List<W_WorldData>();
                foreach (var id in queryName)
                {
                    var url = $"{BaseUrl}/{id}/?";
                    var doc = Actions.ParseHtml(_client.Execute(x => x.Info(url)));
                    var box = doc.GetElementsByClassName("box_con").FirstOrDefault();
                    var data = new W_WorldData()
                    {
                        Name = doc.QuerySelector("h1").TextContent.Replace("\t", "").Replace("\n", "").Trim(),
                        Cover = BaseUrl + "/BookFiles/BookImages/" + id + ".jpg",
                        QueryName = id,
                        Description = box.QuerySelector("#intro")?.InnerHtml,
                        Chapters = queryName.Count() > 1 ? new List<Chapter>() : doc.QuerySelectorAll(".box_con dd a").Select(x => new Chapter()
                        {
                            Name = x.TextContent.Replace("\t", "").Replace("\n", "").Trim(),
                            ChapterUrl = BaseUrl + "/" + id + "/" + x.GetAttribute("href"),
                            Tranlsator = Translator.NoveLive,
                            Id = BaseUrl + "/" + id + "/" + x.GetAttribute("href"),
                            ChapterNumber = MethodHelper.ConvertValue<decimal>(System.Text.RegularExpressions.Regex.Match(x.TextContent, @"\d+(\.\d+)?").Value)
                        }).ToList()
                    };
                    // Chapters is set in both branches, so this count is 0 for the multi-id case
                    // rather than failing.
                    data.Total_Chapters = data.Chapters.Count();
                    result.Add(data);
                }
                return result;
            }
        }

        public string GetChapterContent(string id)
        {
            var doc = Actions.ParseHtml(_client.Execute(x => x.GetChapterContent(id)));
            // The chapter body is the inner HTML of the element with id content, passed through
            // Actions.ClearStringSpace.
            return Actions.ClearStringSpace(doc.QuerySelector("#content").InnerHtml);
        }

        public int GetChapterCount(string id)
        {
            // Passing a single id makes GetChapterInfo fill Chapters, so this count is real. An
            // empty result gives 0.
            return GetChapterInfo(id).FirstOrDefault()?.Chapters.Count ?? 0;
        }

        public List<W_WorldData> Latest(int pageNumber = 1)
        {
            lock (Actions.Locker)
            {
                var result = new List<W_WorldData>();
                // The home page holds all the latest novels: there is no next page.
                if (pageNumber > 1) return result;
                var response = _client.Execute(x => x.Latest());
                // Unlike GenricSearch, this reads only the newscontent element and has no
                // novelslist2 fallback.
                var li = Actions.ParseHtml(response).GetElementById("newscontent").GetElementsByTagName("li");
                if (li == null) return result;
                foreach (var row in li)
                {
                    if (row.QuerySelector(".s2 >a") == null) continue;
                    result.Add(new W_WorldData()
                    {
                        Cover = BaseUrl + "/BookFiles/BookImages/" + row.QuerySelector(".s2 >a").GetAttribute("href").TrimEnd('/').TrimStart('/') + ".jpg",
                        Name = row.QuerySelector(".s2 >a").TextContent.Trim(),
                        QueryName = row.QuerySelector(".s2 >a").GetAttribute("href").TrimEnd('/').TrimStart('/')
                    });
                }
                return result;
            }
        }
    }
}
