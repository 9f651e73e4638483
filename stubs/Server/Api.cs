// Stand-in for the app's API server: IDbController and the five source controllers. Users, series,
// favourites and settings live in memory; the novels come from the data file, NoveLive's through
// Comic.Modols' WuxiaworldCo_Translator and the site stand-in.
using Comic.Modols;
using Comic.Modols.Interface.API;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Comic.Modols.Novel_Translator;
using Newtonsoft.Json;

namespace Comic.Server
{
    public class Account
    {
        public User User { get; set; }
        public List<Serie> Series { get; } = new();
        public HashSet<long> Favorits { get; } = new();
    }

    public class Store
    {
        private long _id;
        public List<Account> Accounts { get; } = new();
        public Dictionary<string, ApplicationSettings> Settings { get; } = new();
        public long NextId() => ++_id;
        public Account ByToken(string token) => token == null ? null : Accounts.FirstOrDefault(a => a.User.Token == token);
    }

    /// <summary>
    /// One request's view of the server: the store, the caller's account and the server's address.
    /// </summary>
    public record Context(Store Store, Account Account, string BaseUrl)
    {
        public ISourceController Source(Translator translator) =>
            translator == Translator.NoveLive ? new NoveLiveApi(this) : new DataSourceApi(this, translator);

        public static T Copy<T>(object item) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(item));

        /// <summary>
        /// The caller's serie of that source's novel against the source's chapter count; with notifier
        /// the returned copy has the new chapters appended, to be stored by UpdateChapter.
        /// </summary>
        public W_WordDataUpdate Update(Translator translator, string query, int count, Func<List<Chapter>> chapters, bool notifier)
        {
            var serie = new DbApi(this).GetSerieByIdentifier(query, translator).First();
            var result = new W_WordDataUpdate
            {
                Serie = Copy<UserFavorit>(serie),
                NewChapters = Math.Max(0, count - serie.Chapters.Count),
                Current = $"Chapter {serie.CurrentChapterIndex + 1} of {count}"
            };
            if (notifier && result.NewChapters > 0)
                result.Serie.Chapters.AddRange(chapters().Skip(serie.Chapters.Count).Select(c => new ChapterSettings
                {
                    Serie_Id = serie.Id, Chapter = c.Id, Title = c.Name, IsNewAdded = true
                }));
            return result;
        }
    }

    public class DbApi(Context context) : IDbController
    {
        private Store Store => context.Store;
        private Account Account => context.Account;
        private Serie Find(long id) => Account.Series.FirstOrDefault(s => s.Id == id);

        public User Authenticate(string email, string picture)
        {
            var account = Store.Accounts.FirstOrDefault(a => string.Equals(a.User.Email, email, StringComparison.OrdinalIgnoreCase));
            if (account == null)
            {
                account = new Account { User = new User { Id = Store.NextId(), Email = email, Picture = picture, Token = Guid.NewGuid().ToString("N"), DownloadCoins = 10, UserType = UserType.User } };
                Store.Accounts.Add(account);
            }
            else if (!string.IsNullOrEmpty(picture))
                account.User.Picture = picture;
            return account.User;
        }

        public User SaveUser(User user)
        {
            user.Id = Account.User.Id;
            user.Token = Account.User.Token;
            user.Email ??= Account.User.Email;
            return Account.User = user;
        }

        public IEnumerable<Serie> GetSerieByIdentifier(string id, Translator translator)
        {
            var serie = Account.Series.FirstOrDefault(s => s.Translator == translator && s.Query == id);
            if (serie == null)
            {
                var info = context.Source(translator).GetChapterInfo(id, null);
                serie = new Serie { Id = Store.NextId(), Query = id, SerieName = info?.Name, ImageUrl = info?.Cover, Translator = translator, Scale = 20, BackColor = "White" };
                Account.Series.Add(serie);
            }
            return new List<Serie> { serie };
        }

        public Serie GetSerie(long id) => Find(id);

        public Serie SaveSerie(Serie serie)
        {
            if (serie.Id == 0) serie.Id = Store.NextId();
            Account.Series.RemoveAll(s => s.Id == serie.Id);
            Account.Series.Add(serie);
            return serie;
        }

        public ChapterSettings SaveChapter(ChapterSettings chapter)
        {
            var chapters = Find(chapter.Serie_Id)?.Chapters;
            var index = chapters?.FindIndex(c => c.Chapter == chapter.Chapter) ?? -1;
            if (index >= 0) chapters[index] = chapter;
            return chapter;
        }

        public ComicCollection GetComic(Translator translator) => new() { Data = context.Source(translator).Latest(1) };

        private IEnumerable<Serie> FavoritSeries => Account.Series.Where(s => Account.Favorits.Contains(s.Id));

        public List<UserFavorit> GetFavorits() => FavoritSeries.Select(Context.Copy<UserFavorit>).ToList();

        public IEnumerable<W_WordDataUpdate> GetFavoritUpdates() =>
            FavoritSeries.ToList().Select(s => context.Source(s.Translator).SerieUpdates(s.Query, false)).ToList();

        public bool AddFavorit(long serieId)
        {
            Account.Favorits.Add(serieId);
            return true;
        }

        public bool RemoveFavorit(long serieId)
        {
            Account.Favorits.Remove(serieId);
            return true;
        }

        public Serie UpdateChapter(Serie serie)
        {
            var stored = Find(serie.Id);
            if (stored != null) stored.Chapters = serie.Chapters;
            return stored;
        }

        public ApplicationSettings GetSetting(string key) =>
            Store.Settings.TryGetValue(key, out var setting) ? setting : new ApplicationSettings { Key = key, Value = "" };

        public ApplicationSettings SaveApplicationSettings(ApplicationSettings settings) => Store.Settings[settings.Key] = settings;
    }

    /// <summary>
    /// The four sources served straight from the data file.
    /// </summary>
    public class DataSourceApi(Context context, Translator translator) : IWuxiaworldController, IBoxNovelController, INovelOverController, IFullNovelController
    {
        private List<Novel> Novels => Data.Of(translator).Novels;
        private Novel Find(string query) => Novels.FirstOrDefault(n => n.Query == query);

        private W_WorldData ToData(Novel n, bool chapters) => new()
        {
            Name = n.Name,
            Cover = $"{context.BaseUrl}/BookFiles/BookImages/{n.Query}.jpg",
            QueryName = n.Query,
            Description = n.Description,
            Genres = n.Genres,
            Language = n.Language,
            Total_Chapters = n.Chapters.Count,
            Chapters = !chapters ? new() : n.Chapters.Select((c, i) => new Chapter
            {
                Id = $"{n.Query}/{i + 1}", ChapterUrl = $"{n.Query}/{i + 1}", Name = c.Name, Tranlsator = translator, ChapterNumber = i + 1
            }).ToList()
        };

        public W_WorldData GetChapterInfo(string id, string title) => Find(id) is { } n ? ToData(n, true) : null;

        public string GetChapterContent(string chapterId)
        {
            var at = chapterId.LastIndexOf('/');
            var chapters = Find(chapterId[..Math.Max(at, 0)])?.Chapters;
            return int.TryParse(chapterId[(at + 1)..], out var n) && chapters != null && n >= 1 && n <= chapters.Count ? chapters[n - 1].Text : null;
        }

        public Dictionary<string, string> GetGenres() => Data.Of(translator).Genres;

        public List<W_WorldData> Latest(int pageNumber) => Novels.Page(pageNumber, Data.PageSize).Select(n => ToData(n, false)).ToList();

        public List<W_WorldData> Search(W_WorldSearchFilter filter, int pageNumber, int totalPerPage)
        {
            filter ??= new();
            return Novels.Where(n => string.IsNullOrEmpty(filter.SearchFor) || n.Name.Contains(filter.SearchFor, StringComparison.OrdinalIgnoreCase))
                .Where(n => (filter.Genres ?? new()).All(n.Genres.Contains))
                .Where(n => filter.Active == null || filter.Active == !n.Completed)
                .Where(n => (filter.SearchTags ?? new()).All(n.Tags.Contains))
                .Page(pageNumber, totalPerPage).Select(n => ToData(n, false)).ToList();
        }

        public W_WordDataUpdate SerieUpdates(string id, bool notifier) =>
            context.Update(translator, id, Find(id)?.Chapters.Count ?? 0, () => GetChapterInfo(id, null).Chapters, notifier);

        public List<W_WorldData> AutoFill(string query) =>
            Novels.Where(n => n.Name.Contains(query ?? "", StringComparison.OrdinalIgnoreCase)).Select(n => ToData(n, false)).ToList();
    }

    /// <summary>
    /// NoveLive: hands each call on to Comic.Modols' WuxiaworldCo_Translator, which reads the site stand-in.
    /// </summary>
    public class NoveLiveApi(Context context) : IWuxiaworldCoController
    {
        private static T Use<T>(Func<WuxiaworldCo_Translator, T> call)
        {
            using var translator = new WuxiaworldCo_Translator();
            return call(translator);
        }

        public W_WorldData GetChapterInfo(string id, string title) => Use(t => t.GetChapterInfo(id).First());

        public string GetChapterContent(string chapterId) => Use(t => t.GetChapterContent(chapterId));

        public Dictionary<string, string> GetGenres() => WuxiaworldCo_Translator.Genres;

        // The site's home and genre pages hold every novel they list, so only page 1 has any.
        public List<W_WorldData> Latest(int pageNumber) => pageNumber > 1 ? new() : Use(t => t.Latest(pageNumber));

        public List<W_WorldData> Search(W_WorldSearchFilter filter, int pageNumber, int totalPerPage)
        {
            if (!string.IsNullOrEmpty(filter?.SearchFor)) return Use(t => t.Search(filter.SearchFor, pageNumber));
            if (filter?.Genres?.Any() != true) return Latest(pageNumber);
            if (pageNumber > 1) return new();
            var found = Use(t => filter.Genres.Select(t.GenricSearch).ToList());
            return found[0].Where(n => found.All(list => list.Any(x => x.QueryName == n.QueryName))).ToList();
        }

        public W_WordDataUpdate SerieUpdates(string id, bool notifier) =>
            Use(t => context.Update(Translator.NoveLive, id, t.GetChapterCount(id), () => t.GetChapterInfo(id).First().Chapters, notifier));
    }
}
