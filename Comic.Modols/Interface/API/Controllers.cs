/*
 * Declares the calls the app makes to its API server. IDbController covers the signed-in user's
 * own data: series, chapter settings, favourites and key/value settings. ISourceController covers
 * one source's catalogue: latest page, search, a novel's info, chapter text, genres and update
 * checks. The per-source interfaces below add no members, except the Wuxiaworld one, which adds
 * AutoFill.
 */
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using System.Collections.Generic;

namespace Comic.Modols.Interface.API
{
    /// <summary>
    /// The user's data on the app's API server. Every call but Authenticate needs the user's token.
    /// </summary>
    public interface IDbController
    {
        User Authenticate(string email, string picture);

        User SaveUser(User user);

        IEnumerable<Serie> GetSerieByIdentifier(string id, Translator translator);

        Serie GetSerie(long id);

        Serie SaveSerie(Serie serie);

        ChapterSettings SaveChapter(ChapterSettings chapter);

        ComicCollection GetComic(Translator translator);

        List<UserFavorit> GetFavorits();

        IEnumerable<W_WordDataUpdate> GetFavoritUpdates();

        bool AddFavorit(long serieId);

        bool RemoveFavorit(long serieId);

        Serie UpdateChapter(Serie serie);

        ApplicationSettings GetSetting(string key);

        ApplicationSettings SaveApplicationSettings(ApplicationSettings settings);
    }

    /// <summary>
    /// One source's novels on the app's API server.
    /// </summary>
    public interface ISourceController
    {
        string GetChapterContent(string chapterId);

        W_WorldData GetChapterInfo(string id, string title);

        Dictionary<string, string> GetGenres();

        List<W_WorldData> Latest(int pageNumber);

        /// <summary>
        /// Paging is by page number plus page size, unlike Latest, which takes only the page
        /// number.
        /// </summary>
        List<W_WorldData> Search(W_WorldSearchFilter filter, int pageNumber, int totalPerPage);

        W_WordDataUpdate SerieUpdates(string id, bool notifier);
    }

    /// <summary>
    /// Only this source interface adds a member; the four after it declare nothing beyond
    /// ISourceController.
    /// </summary>
    public interface IWuxiaworldController : ISourceController
    {
        List<W_WorldData> AutoFill(string query);
    }

    public interface IBoxNovelController : ISourceController { }

    public interface INovelOverController : ISourceController { }

    public interface IFullNovelController : ISourceController { }

    public interface IWuxiaworldCoController : ISourceController { }
}
