// Stand-in for Android itself (Mono.Android and the support library's notifications): the members the
// Android head calls. What a phone would show (toasts, notifications) is printed through Android.Device;
// work that Android would do later on the main thread (starting a service, an activity's result) is
// posted to the device's main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Platform.Android;

namespace Android
{
    /// <summary>
    /// The one hook between the stand-in and the device that shows it: the device sets Print, and hands
    /// the user's typed account to Account, or the user's answer to Answer, while these are set.
    /// </summary>
    public static class Device
    {
        public static Action<string> Print { get; set; } = Console.WriteLine;

        /// <summary>Set while the sign-in asks for an account.</summary>
        public static Action<string> Account { get; internal set; }

        /// <summary>Set while a dialog waits for yes (true) or no.</summary>
        public static Action<bool> Answer { get; internal set; }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogInfo = 17301659;
        }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string _path;

        public File(string path) => _path = path;

        public override string ToString() => _path;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Libraries' resource ids need no update on the stand-in.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string text) => new Uri(text);

        public override string ToString() => _text;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        P = 28,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at Q (29) in this stub, unlike a device, which reports its own level;
            /// NotificationHelper therefore always takes the channel path.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public static class Environment
    {
        public static string DirectoryDocuments => "Documents";

        /// <summary>The device's shared storage lies under the machine's temporary folder.</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(Path.Combine(Path.GetTempPath(), "sdcard", type));
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x4000000
    }

    public class Intent : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _extras = new Dictionary<string, string>();

        public Intent()
        {
        }

        public Intent(Context context, Type type) => Component = type;

        /// <summary>The class the intent starts, or null.</summary>
        public Type Component { get; }

        /// <summary>The action the intent asks of another app, e.g. the sign-in.</summary>
        public string Action { get; set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value : null;
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        private static readonly Dictionary<Type, Android.App.Service> Services = new Dictionary<Type, Android.App.Service>();
        private static int _startId;

        /// <summary>
        /// Only the notification service exists here; every other name gives null, unlike Android,
        /// which returns many system services.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? new Android.App.NotificationManager() : null;

        /// <summary>
        /// The app's string of that id: its name in the app's Resource.String, its value in the app's
        /// Resources/values/strings.xml beside the program.
        /// </summary>
        public string GetString(int resId)
        {
            // An unknown id throws ArgumentException here, where Android throws
            // Resources.NotFoundException.
            var name = GetType().Assembly.GetTypes()
                .Where(t => t.Name == "String" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == resId)?.Name
                ?? throw new ArgumentException($"No string resource {resId}");
            var strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "values", "strings.xml"));
            return strings.Root.Elements("string").First(e => (string)e.Attribute("name") == name).Value;
        }

        /// <summary>As Android does: the service is created once, and each start calls its OnStartCommand.</summary>
        public void StartService(Intent service)
        {
            MainThread.Post(() =>
            {
                if (!Services.TryGetValue(service.Component, out var instance))
                {
                    Services[service.Component] = instance = (Android.App.Service)Activator.CreateInstance(service.Component);
                    instance.OnCreate();
                }
                instance.OnStartCommand(service, Android.App.StartCommandFlags.None, ++_startId);
            });
        }

        public void StartForegroundService(Intent service) => StartService(service);
    }
}

namespace Android.Views
{
    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        Immersive = 2048
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    public class View : Java.Lang.Object
    {
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short,
        Long
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Android.Device.Print($"[toast] {_text}");
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0,
        Redelivery = 1,
        Retry = 2
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public bool IsolatedProcess { get; set; }
    }

    public class Activity : Context
    {
        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>What Android's ActivityThread calls to create the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// Starts another app's activity; the sign-in (the only one the head starts) asks the user for
        /// the account and hands it back to OnActivityResult.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // Any intent but the sign-in throws here, unlike Android, which starts whatever
            // activity the intent resolves to.
            if (intent.Action != Android.Gms.Auth.Api.SignIn.GoogleSignInApi.SignInAction)
                throw new NotSupportedException($"No activity for {intent.Action ?? intent.Component?.Name}");
            Android.Device.Account = account =>
            {
                Android.Device.Account = null;
                OnActivityResult(requestCode, Result.Ok, new Intent().PutExtra("account", account));
            };
            Android.Device.Print("sign in: account?");
        }
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        /// <summary>
        /// Only prints the notification; Android would also move the service to the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification) => notification.Post();
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }

        /// <summary>
        /// The request code and flags are ignored here; Android uses them to match or update an
        /// existing pending intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; set; }
        public string Text { get; set; }

        internal void Post() => Android.Device.Print($"[notification] {Title}: {Text}");
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Empty here; Android registers the channel so that notifications can be posted on it.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.App;
    using Android.Content;

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// Icon, content intent and auto-cancel are dropped here, so tapping does nothing,
            /// unlike the support library, which stores them in the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Notification Build() => new Notification { Title = _notification.Title, Text = _notification.Text };
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => notification.Post();
    }
}
