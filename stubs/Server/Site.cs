// Stand-in for the novel site that Comic.Modols' WuxiaworldCo_Translator reads (its desktop and mobile
// addresses, settings WUXIAWORLDCO_URL and WUXIAWORLDCO_MOBILE_URL, both point here): the NoveLive
// novels of the data file, in the markup that Comic.Modols parses.
using Comic.Modols;
using Comic.Modols.Novel_Translator;
using System.Net;

namespace Comic.Server
{
    /// <summary>
    /// Serves the NoveLive novels of the data file as HTML pages: a latest list at the root, a
    /// paged name search, a genre list or a novel's chapter index under one slug, and a chapter's
    /// text by its 1-based number. Each request gets the novels again through Data.Of.
    /// </summary>
    public static class Site
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/", () => Page("Latest", List("id=\"newscontent\"", Novels)));
            app.MapGet("/SearchBook.aspx", (string keyword, int? page) =>
                Page("Search", "<div class=\"mybook\">" + string.Concat(Novels
                    .Where(n => n.Name.Contains(keyword ?? "", StringComparison.OrdinalIgnoreCase))
                    .Page(page ?? 1, Data.PageSize)
                    .Select(n => $"<div><a href=\"/{n.Query}/\"><p class=\"title\">{Encode(n.Name)}</p></a></div>")) + "</div>"));
            app.MapGet("/{slug}/", (string slug) =>
            {
                if (WuxiaworldCo_Translator.Genres.ContainsValue(slug))
                    return Page(slug, List("class=\"novelslist2\"", Novels.Where(n => n.Genres.Contains(slug))));
                var novel = Find(slug);
                if (novel == null) return Results.NotFound();
                return Page(novel.Name, $"<h1>{Encode(novel.Name)}</h1><div class=\"box_con\"><div id=\"intro\">{novel.Description}</div></div>" +
                    "<div class=\"box_con\"><dl>" + string.Concat(novel.Chapters.Select((c, i) => $"<dd><a href=\"{i + 1}.html\">{Encode(c.Name)}</a></dd>")) + "</dl></div>");
            });
            app.MapGet("/{query}/{chapter}", (string query, string chapter) =>
            {
                var chapters = Find(query)?.Chapters;
                var index = int.TryParse(Path.GetFileNameWithoutExtension(chapter), out var n) ? n - 1 : -1;
                if (chapters == null || index < 0 || index >= chapters.Count) return Results.NotFound();
                return Page(chapters[index].Name, $"<h1>{Encode(chapters[index].Name)}</h1><div id=\"content\">{chapters[index].Text}</div>");
            });
        }

        private static List<Novel> Novels => Data.Of(Translator.NoveLive).Novels;

        private static Novel Find(string query) => Novels.FirstOrDefault(n => n.Query == query);

        private static string Encode(string text) => WebUtility.HtmlEncode(text);

        private static string List(string attribute, IEnumerable<Novel> novels) =>
            $"<div {attribute}><ul>" + string.Concat(novels.Select(n =>
                $"<li><span class=\"s2\"><a href=\"/{n.Query}/\">{Encode(n.Name)}</a></span><span class=\"s3\">{Encode(n.Chapters.LastOrDefault()?.Name)}</span></li>")) + "</ul></div>";

        private static IResult Page(string title, string body) =>
            Results.Content($"<!DOCTYPE html><html><head><title>{Encode(title)}</title></head><body>{body}</body></html>", "text/html; charset=utf-8");
    }
}
