// Stand-in data for the app's API server and the novel site: the novels of the five sources, read
// from a JSON file (setting COMIC_DATA, default novels.json beside the program) and read again
// whenever the file's modification time changes.
using Comic.Modols;
using Comic.Modols.Modols;
using Newtonsoft.Json;

namespace Comic.Server
{
    public class NovelChapter
    {
        public string Name { get; set; }
        public string Text { get; set; }
    }

    public class Novel
    {
        public string Name { get; set; }
        public string Query { get; set; }
        public string Description { get; set; }
        public List<string> Genres { get; set; } = new();
        public bool Completed { get; set; }
        public List<W_WorldTags> Tags { get; set; } = new();
        public string Language { get; set; }
        public List<NovelChapter> Chapters { get; set; } = new();
    }

    public class Source
    {
        public Dictionary<string, string> Genres { get; set; } = new();
        public List<Novel> Novels { get; set; } = new();
    }

    public static class Data
    {
        public const int PageSize = 6;
        public static string Path;
        private static DateTime _loaded;
        private static Dictionary<Translator, Source> _sources;

        /// <summary>
        /// The source's novels as the data file has them now.
        /// </summary>
        public static Source Of(Translator translator)
        {
            lock (typeof(Data))
            {
                var time = File.GetLastWriteTimeUtc(Path);
                if (_sources == null || time != _loaded)
                {
                    _sources = JsonConvert.DeserializeObject<Dictionary<Translator, Source>>(File.ReadAllText(Path));
                    _loaded = time;
                }
                return _sources.TryGetValue(translator, out var source) ? source : new Source();
            }
        }

        public static IEnumerable<T> Page<T>(this IEnumerable<T> items, int pageNumber, int size) =>
            items.Skip((Math.Max(pageNumber, 1) - 1) * size).Take(size);
    }
}
