// Stand-in for Google Play services (Xamarin.GooglePlayServices.Ads, .Base, .Auth): ads and the Google
// sign-in, as the Android head calls them. An ad is a line the device prints; it reports loaded, shown
// (opened), rewarded (a reward video is watched to its end) and closed to its listener on the main
// thread. The sign-in asks the device's user for the account: an email, optionally followed by a space
// and the URL of the account's picture; a blank one fails.
using System;
using Android.Content;
using Xamarin.Forms.Platform.Android;

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode)
        {
        }

        /// <summary>
        /// A new ad object comes back on each call, whereas Google Play services returns one shared
        /// instance for the app.
        /// </summary>
        public static Reward.IRewardedVideoAd GetRewardedVideoAdInstance(Context context) => new Reward.RewardedVideoAd();
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdOpened()
        {
        }

        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }
    }

    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context)
        {
        }

        public AdListener AdListener { get; set; }
        public string AdUnitId { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request) => MainThread.Post(() =>
        {
            IsLoaded = true;
            AdListener?.OnAdLoaded();
        });

        public void Show()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            Android.Device.Print("[ad] interstitial shown");
            AdListener?.OnAdOpened();
            MainThread.Post(() =>
            {
                Android.Device.Print("[ad] interstitial closed");
                AdListener?.OnAdClosed();
            });
        }
    }
}

namespace Android.Gms.Ads.Reward
{
    public interface IRewardItem
    {
        int Amount { get; }
        string Type { get; }
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);
        void OnRewardedVideoAdClosed();
        void OnRewardedVideoAdFailedToLoad(int errorCode);
        void OnRewardedVideoAdLeftApplication();
        void OnRewardedVideoAdLoaded();
        void OnRewardedVideoAdOpened();
        void OnRewardedVideoCompleted();
        void OnRewardedVideoStarted();
    }

    public interface IRewardedVideoAd : IDisposable
    {
        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        bool IsLoaded { get; }
        void LoadAd(string adUnitId, AdRequest request);
        void Show();
    }

    internal sealed class RewardedVideoAd : Java.Lang.Object, IRewardedVideoAd, IRewardItem
    {
        public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// The reward is always 10 coins, whereas Google Play services reports the reward set up
        /// for the ad unit.
        /// </summary>
        public int Amount => 10;
        public string Type => "coins";

        /// <summary>
        /// Loading always succeeds, so OnRewardedVideoAdFailedToLoad is never called, whereas a
        /// real load goes over the network and can fail.
        /// </summary>
        public void LoadAd(string adUnitId, AdRequest request) => MainThread.Post(() =>
        {
            IsLoaded = true;
            RewardedVideoAdListener?.OnRewardedVideoAdLoaded();
        });

        public void Show()
        {
            if (!IsLoaded)
                return;
            IsLoaded = false;
            Android.Device.Print("[ad] reward video shown");
            RewardedVideoAdListener?.OnRewardedVideoAdOpened();
            RewardedVideoAdListener?.OnRewardedVideoStarted();
            MainThread.Post(() =>
            {
                Android.Device.Print($"[ad] reward video watched: {Amount} {Type}");
                RewardedVideoAdListener?.OnRewardedVideoCompleted();
                RewardedVideoAdListener?.OnRewarded(this);
                Android.Device.Print("[ad] reward video closed");
                RewardedVideoAdListener?.OnRewardedVideoAdClosed();
            });
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
    }

    public class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri)
        {
        }
    }

    public abstract class GoogleApiClient : Java.Lang.Object
    {
        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public abstract void Connect();

        public class Builder : Java.Lang.Object
        {
            public Builder(Context context)
            {
            }

            public Builder AddApi(Api api, Java.Lang.Object options) => this;

            public Builder AddScope(Scope scope) => this;

            public GoogleApiClient Build() => new Client();
        }

        private sealed class Client : GoogleApiClient
        {
            /// <summary>
            /// Connecting does nothing here and no connection callback ever fires, whereas the real
            /// client connects to Google Play services and reports the outcome.
            /// </summary>
            public override void Connect()
            {
            }
        }
    }
}

namespace Android.Gms.Auth.Api
{
    using Android.Gms.Auth.Api.SignIn;

    public static class Auth
    {
        public static readonly Android.Gms.Common.Apis.Api GOOGLE_SIGN_IN_API = new Android.Gms.Common.Apis.Api();
        public static readonly IGoogleSignInApi GoogleSignInApi = new SignIn.GoogleSignInApi();
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    using Android.Gms.Common.Apis;

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions options)
            {
            }

            public Builder RequestEmail() => this;

            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string Email { get; internal set; }
        public Android.Net.Uri PhotoUrl { get; internal set; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        public bool IsSuccess => SignInAccount != null;
        public GoogleSignInAccount SignInAccount { get; internal set; }
    }

    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    internal sealed class GoogleSignInApi : IGoogleSignInApi
    {
        internal const string SignInAction = "com.google.android.gms.auth.GOOGLE_SIGN_IN";

        public Intent GetSignInIntent(GoogleApiClient client) => new Intent { Action = SignInAction };

        /// <summary>The account the user typed: an email, then optionally a space and a picture URL.</summary>
        public GoogleSignInResult GetSignInResultFromIntent(Intent data)
        {
            var parts = (data?.GetStringExtra("account") ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return new GoogleSignInResult();
            return new GoogleSignInResult
            {
                SignInAccount = new GoogleSignInAccount
                {
                    Email = parts[0],
                    PhotoUrl = parts.Length > 1 ? Android.Net.Uri.Parse(parts[1].Trim()) : null
                }
            };
        }
    }
}
