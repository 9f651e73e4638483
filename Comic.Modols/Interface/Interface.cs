using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Comic.Modols.Interface
{
    /// <summary>
    /// What the app asks of the phone it runs on.
    /// </summary>
    public interface IMainActivity
    {
        string BannerAdd { get; set; }

        string AdsApplicationIds { get; set; }

        string InterstitialId { get; set; }

        string RewardId { get; set; }

        Action<User, string> OnLoginComplete { get; set; }

        string DatabaseDirectory { get; }

        Logger Logger { get; }

        void OnSettingsLoaded();

        void OnLoginClick();

        void RequestNewAdd();

        void RequestReward();

        void Loading(bool isRunning);

        void FullScrean();

        bool IsOnline();

        bool CheckPermission();

        Task<bool> ValidateStoragePermission();

        void OpenStoreListing();

        void StartService();
    }

    /// <summary>
    /// One source's calls to the app's API server.
    /// </summary>
    public interface Wrapper
    {
        Serie GetSerieByIdentifier(string id);

        List<W_WorldData> AutoFill(string query);

        string GetChapterContent(string chapterId);

        W_WorldData GetChapterInfo(string id, string title);

        Dictionary<string, string> GetGenres();

        List<W_WorldData> Latest(int pageNumber = 1);

        List<W_WorldData> Search(W_WorldSearchFilter w_WorldSearchFilter, int pageNumber, int totalPerPage);

        IEnumerable<W_WordDataUpdate> GetFavoritUpdates();

        ComicCollection GetComic();

        W_WordDataUpdate SerieUpdates(string id, bool notifier = false);
    }

    /// <summary>
    /// The pages of the site that WuxiaworldCo_Translator reads: each call gives one page's HTML.
    /// </summary>
    public interface IWuxiaworldCo_Translator
    {
        string HtmlSearch(string url);

        string Search(string url);

        string Info(string url);

        string GetChapterContent(string id);

        string Latest();
    }
}
