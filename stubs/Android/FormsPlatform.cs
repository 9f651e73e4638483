// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init, which sets
// Forms up for a headless phone (its main thread is one queue of work that the device runs, timers and
// the animation ticker post to it, a 360x640 screen), and FormsAppCompatActivity.LoadApplication, which
// puts the app's MainPage on that screen and starts the app.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The phone's main thread: one queue of work, run by the thread that calls Run.
    /// </summary>
    public static class MainThread
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static int _threadId = -1;

        public static bool IsCurrent => Thread.CurrentThread.ManagedThreadId == _threadId;

        public static void Post(Action action) => Queue.Add(action);

        /// <summary>
        /// Runs the queue on the calling thread. Whenever the queue has been empty for the idle time,
        /// onIdle runs (on this thread); the loop ends when it returns false.
        /// </summary>
        public static void Run(TimeSpan idle, Func<bool> onIdle)
        {
            _threadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            while (true)
            {
                if (Queue.TryTake(out var action, idle))
                    Execute(action);
                else if (!onIdle())
                    return;
            }
        }

        /// <summary>An exception that would crash the app is logged, as logcat would, and the phone goes on.</summary>
        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"E/AndroidRuntime: FATAL EXCEPTION: main{System.Environment.NewLine}{e}");
            }
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsCurrent)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainThread.Post(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Forms
    {
        /// <summary>The phone's screen in Forms' units.</summary>
        public static readonly Rectangle Screen = new Rectangle(0, 0, 360, 640);

        public static bool IsInitialized { get; private set; }

        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            IsInitialized = true;
        }

        private sealed class PhoneInfo : DeviceInfo
        {
            /// <summary>
            /// The scaling factor is fixed at 3, so the pixel size is always 1080 by 1920, whereas
            /// Forms on Android reads the density and the size from the phone's display.
            /// </summary>
            public override Size PixelScreenSize => new Size(Screen.Width * ScalingFactor, Screen.Height * ScalingFactor);
            public override Size ScaledScreenSize => Screen.Size;
            public override double ScalingFactor => 3;
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private sealed class MainThreadTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => MainThread.Post(() => SendSignals(-1)), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's own storage: a folder under the machine's temporary folder.</summary>
        private sealed class AppStorage : IIsolatedStorageFile
        {
            private static readonly string Root = Path.Combine(Path.GetTempPath(), "device-app-storage");

            private static string Full(string path) => Path.Combine(Root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        private sealed class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient Http = new HttpClient();
            private readonly HashSet<Timer> _timers = new HashSet<Timer>();

            public bool IsInvokeRequired => !MainThread.IsCurrent;

            public string RuntimePlatform => Device.Android;

            /// <summary>
            /// The theme is always Light here, whereas Forms on Android reports Dark when the
            /// phone's night mode is on.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

            public Ticker CreateTicker() => new MainThreadTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                // These sizes are fixed and ignore targetElementType and useOldSizes, whereas
                // Forms on Android picks its sizes by useOldSizes and scales them with the phone's
                // font setting.
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>Text takes 7 by 20 units a character, wrapped to the width; anything else 24 by 24.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as InputView)?.GetValue(Entry.TextProperty) as string;
                if (text == null)
                    return new SizeRequest(new Size(24, 24));
                var width = Math.Max(7, Math.Min(text.Length * 7, double.IsInfinity(widthConstraint) ? double.MaxValue : widthConstraint));
                return new SizeRequest(new Size(width, 20 * Math.Max(1, Math.Ceiling(text.Length * 7 / width))), new Size(7, 20));
            }

            /// <summary>
            /// The cancellation token is ignored here, so a cancelled download still runs to its
            /// end, whereas Forms on Android passes the token to its request.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

            /// <summary>
            /// The URI is only printed, whereas Forms on Android starts an activity to view it.
            /// </summary>
            public void OpenUriAction(Uri uri) => global::Android.Device.Print($"[open] {uri}");

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => MainThread.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        lock (_timers) { _timers.Remove(timer); timer.Dispose(); }
                }), null, Timeout.Infinite, Timeout.Infinite);
                lock (_timers) _timers.Add(timer);
                timer.Change(interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication()
            {
            }
        }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Puts the app's MainPage on the screen (again whenever it changes) and starts the app. As the
        /// flyout's drawer does, the back button closes an open flyout.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            void Show()
            {
                if (application.MainPage is FlyoutPage flyout)
                {
                    ((IFlyoutPageController)flyout).FlyoutBounds = ((IFlyoutPageController)flyout).DetailBounds = Forms.Screen;
                    flyout.BackButtonPressed -= CloseFlyout;
                    flyout.BackButtonPressed += CloseFlyout;
                }
                application.MainPage?.Layout(Forms.Screen);
            }
            // Each element on the screen has a renderer, so Forms lays it out.
            application.DescendantAdded += (sender, e) => Render(e.Element);
            Render(application);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Show();
            };
            Show();
            application.SendStart();
        }

        /// <summary>As renderers are made: the whole new part at once, so it is laid out only when complete.</summary>
        private static void Render(Element element)
        {
            foreach (var visual in element.Descendants().Reverse().Append(element).OfType<VisualElement>())
                visual.IsPlatformEnabled = true;
        }

        private static void CloseFlyout(object sender, BackButtonPressedEventArgs e)
        {
            var flyout = (FlyoutPage)sender;
            if (flyout.IsPresented)
            {
                flyout.IsPresented = false;
                e.Handled = true;
            }
        }
    }
}
