/*
 * Holds app-wide static state: local data, the host activity that receives ad settings, the
 * current user, and one API controller per backend interface, each built on ApiBaseUrl. Every
 * controller is given Auth as a callback that receives HttpRequestHeaders. Auth uses a separate
 * controller, built without that callback, to authenticate the current user and write a Bearer
 * token. LoadSettings must run before anything that reads AppSettings, such as Helper.Reader.
 */
using Comic.Modols;
using static Comic.Modols.Actions;
using Comic.Modols.Interface;
using Comic.Modols.Interface.API;
using Comic.Modols.Modols.DbLibrary;
using Comic.Viewer.Models;
using Comic.Viewer.ViewModels;
using Rest.API.Translator;
using System.Net.Http.Headers;

namespace Comic.Viewer
{
    public static class DataStore
    {
        #region AppData
        public static AppLocalData AppLocalData { get; set; } = new AppLocalData();
        public static IMainActivity AppSettings { get; private set; }
        #endregion

        #region CurrentUser
        public static UserModuleView CurrentUserView = new UserModuleView();

        /// <summary>
        /// Needs CurrentUserView.User to be set, because its Email and Picture are sent as the
        /// credentials. The returned token replaces any earlier Authorization header.
        /// </summary>
        public static void Auth(HttpRequestHeaders headers)
        {
            using (var apiController = new APIController<IDbController>(ApiBaseUrl))
            {
                var authData = apiController.Execute<User>(x => x.Authenticate(CurrentUserView.User.Email,
                    CurrentUserView.User.Picture));
                headers.Authorization = new AuthenticationHeaderValue("Bearer", authData.Token);
            }
        }

        #endregion

        #region Apiweb
        public static APIController<IDbController> Db = new APIController<IDbController>(ApiBaseUrl, Auth);
        public static APIController<IWuxiaworldController> Wuxiaworld = new APIController<IWuxiaworldController>(ApiBaseUrl, Auth);
        public static APIController<IBoxNovelController> BoxNovel = new APIController<IBoxNovelController>(ApiBaseUrl, Auth);
        public static APIController<INovelOverController> NovelOver = new APIController<INovelOverController>(ApiBaseUrl, Auth);
        public static APIController<IFullNovelController> IFullNovel = new APIController<IFullNovelController>(ApiBaseUrl, Auth);
        public static APIController<IWuxiaworldCoController> IWuxiaworldCo = new APIController<IWuxiaworldCoController>(ApiBaseUrl, Auth);
        #endregion

        #region AppSettings
        public static void LoadSettings(IMainActivity mainActivity)
        {
            AppSettings = mainActivity;
            AppSettings.BannerAdd = "YOUR_BANNER_AD_UNIT_ID";
            AppSettings.AdsApplicationIds = "YOUR_ADS_APPLICATION_ID";
            AppSettings.InterstitialId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
            AppSettings.RewardId = "YOUR_REWARD_AD_UNIT_ID";
            // Called last so the activity sees every ad identifier already assigned.
            AppSettings.OnSettingsLoaded();
        }

        #endregion
    }
}
