/*
 * Launcher activity. OnCreate records itself as CurrentActivity, starts Xamarin.Forms, and builds
 * Settings and loads them into DataStore. It then builds App and only afterwards starts the
 * service. Activity results go on to Settings.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Comic.Viewer.Droid
{
    [Activity(Label = "NovelLator", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        public static MainActivity CurrentActivity { get; private set; }
        private Settings _settings;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CurrentActivity = this;
            Forms.Init(this, savedInstanceState);
            _settings = new Settings(this);
            // Settings reach DataStore before App is constructed, so App's pages are built with
            // them in place.
            DataStore.LoadSettings(_settings);
            LoadApplication(new App());
            _settings.StartService();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            _settings.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
