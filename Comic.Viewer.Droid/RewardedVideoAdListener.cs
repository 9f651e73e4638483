/*
 * Connects the Android app to Google Mobile Ads, Google Sign-In, storage permissions, connectivity
 * checks, loading dialogs and a background service through an IMainActivity implementation.
 * Settings builds the sign-in client in its constructor. OnSettingsLoaded must run after the ad
 * ids are set, because it creates the interstitial and rewarded ad objects that RequestNewAdd and
 * RequestReward use later. RewardedVideoAdListener shows the rewarded ad once it loads, reports
 * rewards to DataStore.CurrentUserView and hides the loading dialog that RequestReward opened.
 * Sign-in goes from OnLoginClick to the activity result, then OnActivityResult, then
 * OnAuthCompleted, which authenticates through DataStore.Db and reports through OnLoginComplete.
 */
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Android.Widget;
using EntityWorker.Core.Helper;
using System;
using System.Threading.Tasks;
using Comic.Viewer.Models;
using Comic.Modols;
using Comic.Modols.Interface;
using Comic.Modols.Modols.DbLibrary;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Acr.UserDialogs;
using Plugin.StoreReview;
using static Android.Gms.Common.Apis.GoogleApiClient;
using Android.Gms.Common;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Auth.Api;
using Android.Gms.Common.Apis;
using System.Linq;
using Plugin.InAppBilling;
using Android.Content;
using Android.App;
using Android.OS;
using System.IO;
using Android.Views;
using Xamarin.Essentials;

namespace Comic.Viewer.Droid
{
    /// <summary>
    /// Listener attached to the rewarded ad in OnSettingsLoaded; it keeps the ad instance so it can
    /// show the ad on load and dispose of it along with itself.
    /// </summary>
    public class RewardedVideoAdListener : Java.Lang.Object, IRewardedVideoAdListener
    {
        private readonly IRewardedVideoAd _rewardedVideoAd;
        public RewardedVideoAdListener(IRewardedVideoAd rewardedVideoAd)
        {
            _rewardedVideoAd = rewardedVideoAd;
        }

        /// <summary>
        /// This hides the base Dispose rather than overriding it, so the ad instance is disposed
        /// only when the call is made through a RewardedVideoAdListener reference.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
            _rewardedVideoAd.Dispose();
        }

        /// <summary>
        /// The reward is credited to the current user view; the reward's amount and type are not
        /// read.
        /// </summary>
        public void OnRewarded(IRewardItem reward)
        {
            DataStore.CurrentUserView.RewardVideo();
        }

        /// <summary>
        /// Hides the loading dialog and reapplies the immersive flags from FullScrean on return
        /// from the ad.
        /// </summary>
        public void OnRewardedVideoAdClosed()
        {
            DataStore.AppSettings.Loading(false);
            DataStore.AppSettings?.FullScrean();
        }

        /// <summary>
        /// A failed load only hides the loading dialog; the error code is ignored.
        /// </summary>
        public void OnRewardedVideoAdFailedToLoad(int errorCode)
        {
            DataStore.AppSettings.Loading(false);
        }

        public void OnRewardedVideoAdLeftApplication()
        {
            
        }

        /// <summary>
        /// The load is started by RequestReward, and the ad is shown as soon as it loads; IsLoaded
        /// is checked again before Show.
        /// </summary>
        public void OnRewardedVideoAdLoaded()
        {
            if (_rewardedVideoAd.IsLoaded)
            {
                _rewardedVideoAd.Show();
            }
            DataStore.AppSettings.Loading(false);
        }

        public void OnRewardedVideoAdOpened()
        {
            
        }

        public void OnRewardedVideoCompleted()
        {
        }

        public void OnRewardedVideoStarted()
        {
            DataStore.AppSettings.Loading(false);
        }
    }
    /// <summary>
    /// Several methods cast the stored context to Activity or MainActivity, so the context passed
    /// in must be the main activity.
    /// </summary>
    public class Settings : IMainActivity
    {
        private readonly Context _context;
        protected InterstitialAd interstitialAd;
        public string BannerAdd { get; set; }
        /// <summary>
        /// Request code used to recognise the sign-in result in OnActivityResult.
        /// </summary>
        private const int RC_SIGN_IN = 9001;
        IRewardedVideoAd mRewardedVideoAd;

        public string RewardId { get; set; }

        public string AdsApplicationIds { get; set; }
        public Action<User, string> OnLoginComplete { get; set; }
        /// <summary>
        /// Static, so every instance shares the client built by the most recently constructed
        /// Settings.
        /// </summary>
        public static GoogleApiClient _googleApiClient { get; set; }
        public string DatabaseDirectory { get; }
        public Logger Logger { get; }
        public string InterstitialId { get; set; }

        /// <summary>
        /// Registers the current activity with the plugins and the dialog library before they are
        /// used; the database directory is a subfolder of the public Documents directory.
        /// </summary>
        public Settings(Context context)
        {
            _context = context;
            GoogleSignInOptions signInOption = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestEmail().Build();

            _googleApiClient = new GoogleApiClient.Builder(_context)
                .AddApi(Auth.GOOGLE_SIGN_IN_API, signInOption)
                .AddScope(new Scope("profile"))
                .Build();

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = _context as Activity;
            UserDialogs.Init(context as Activity);
            var path = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDocuments).ToString();
            DatabaseDirectory = Path.Combine(path, "NovelLator");

        }

        /// <summary>
        /// Reads the current flags and ORs in low-profile, fullscreen, hide-navigation and
        /// immersive, so any flags already set are kept.
        /// </summary>
        public void FullScrean()
        {
            View decorView = (_context as MainActivity).Window.DecorView;
            int newUiOptions = (int)decorView.SystemUiVisibility;
            newUiOptions |= (int)SystemUiFlags.LowProfile;
            newUiOptions |= (int)SystemUiFlags.Fullscreen;
            newUiOptions |= (int)SystemUiFlags.HideNavigation;
            newUiOptions |= (int)SystemUiFlags.Immersive;
            decorView.SystemUiVisibility = (StatusBarVisibility)newUiOptions;
        }

        /// <summary>
        /// Call this after AdsApplicationIds and InterstitialId are set. The AdLoaded handler shows
        /// the interstitial as soon as a load started by RequestNewAdd finishes.
        /// </summary>
        public void OnSettingsLoaded()
        {
            Adlistener adlistener = new Adlistener();
            adlistener.AdLoaded += () =>
            {
                interstitialAd.Show();
            };
            MobileAds.Initialize(_context, AdsApplicationIds);

            interstitialAd = new InterstitialAd(_context);
            interstitialAd.AdListener = adlistener;
            interstitialAd.AdUnitId = InterstitialId;

            mRewardedVideoAd = MobileAds.GetRewardedVideoAdInstance(_context);
            mRewardedVideoAd.RewardedVideoAdListener = new RewardedVideoAdListener(mRewardedVideoAd);
        }

        /// <summary>
        /// If a user is already loaded, the callback gets that user without authenticating again.
        /// Otherwise the email and the optional photo URL are authenticated, and the user is loaded
        /// into CurrentUserView before the callback runs. On failure the callback gets a null user
        /// and a message.
        /// </summary>
        public async void OnAuthCompleted(GoogleSignInResult result)
        {
            if (result.IsSuccess)
            {
                if (DataStore.CurrentUserView.User != null)
                {
                    OnLoginComplete?.Invoke(DataStore.CurrentUserView.User, string.Empty);
                    return;
                }

                var account = result.SignInAccount;
                var photoUrl = account.PhotoUrl?.ToString();

                var user = DataStore.Db.Execute(x => x.Authenticate(account.Email, photoUrl));
                DataStore.CurrentUserView.Load(user);
                OnLoginComplete?.Invoke(user, string.Empty);
            }
            else
            {
                Toast.MakeText(_context, "An error occured, and you could not loggin, please try agen", ToastLength.Long)
                    .Show();

                OnLoginComplete?.Invoke(null, "An error occured!");
            }

        }

        /// <summary>
        /// Billing results are passed on for every request code first; only RC_SIGN_IN is read as a
        /// sign-in result.
        /// </summary>
        internal void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
            if (requestCode == RC_SIGN_IN)
            {

                GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                OnAuthCompleted(result);
            }
        }

        /// <summary>
        /// Returns the existing user at once. Otherwise it launches the sign-in intent, whose
        /// result comes back through OnActivityResult with RC_SIGN_IN.
        /// </summary>
        public void OnLoginClick()
        {
            if (DataStore.CurrentUserView.User != null)
            {
                OnLoginComplete?.Invoke(DataStore.CurrentUserView.User, string.Empty);
                return;
            }
            Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(_googleApiClient);
            (_context as MainActivity).StartActivityForResult(signInIntent, RC_SIGN_IN);
            _googleApiClient.Connect();
        }

        /// <summary>
        /// Returns true when there is full internet access, or when a WiFi profile is present even
        /// if internet access is not confirmed.
        /// </summary>
        public bool IsOnline()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                return true;
            }

            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires OnSettingsLoaded to have run; the ad listener shows the ad when the load
        /// finishes.
        /// </summary>
        public void RequestNewAdd()
        {
           
            interstitialAd.LoadAd(new AdRequest.Builder().Build());

        }

        /// <summary>
        /// The loading dialog opened here is closed by the listener when the ad loads, fails,
        /// starts or closes.
        /// </summary>
        public void RequestReward()
        {
            mRewardedVideoAd.LoadAd(RewardId, new AdRequest.Builder().Build());
            DataStore.AppSettings.Loading(true);
        }

        /// <summary>
        /// Blocks the calling thread until the check finishes; it only checks the permission and
        /// never asks for it.
        /// </summary>
        public bool CheckPermission()
        {
            var status = CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage).Result;
            return status == PermissionStatus.Granted;
        }


        public async void OpenStoreListing()
        {
            string key = $"{DataStore.CurrentUserView.User.Email}StoreListing";
            var item = DataStore.Db.Execute(x => x.GetSetting(key));
            if (item.Value.ConvertValue<bool>() == false)
            {
                var result = await UserDialogs.Instance.ConfirmAsync("Please be kind and leave a review", "Leave review", "Now", "Later");
                if (result)
                {
                    item.Value = "true";
                    DataStore.Db.Execute(x => x.SaveApplicationSettings(item));
                    CrossStoreReview.Current.OpenStoreListing("com.talvevo.apps.novel_lator");
                }
            }

           
        }

        /// <summary>
        /// Asks for the permission only when the first check is not granted; the answer in the
        /// result dictionary then decides the return value.
        /// </summary>
        public async Task<bool> ValidateStoragePermission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                status = results[Permission.Storage];
            }

            if (status == PermissionStatus.Granted)
            {
                return true;
            }
            return false;
        }

        public void Loading(bool isRunning)
        {

            if (isRunning)
            {
                UserDialogs.Instance.ShowLoading("Loading...");
                return;
            }
            UserDialogs.Instance.HideLoading();
        }

        public void StartService()
        {
            var serviceToStart = new Intent(_context, typeof(Services.ChapterNotifier));

            // Check for which Android version the app is running
            // Starting from Android Oreo (API 26) there is a restriction for
            // starting background services from another background service
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // A service started this way must call StartForeground shortly after it starts, or
                // the system stops it.
                _context.StartForegroundService(serviceToStart);
            }
            else
            {
                _context.StartService(serviceToStart);
            }
        }
    }
}
