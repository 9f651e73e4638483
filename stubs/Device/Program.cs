// Stand-in for the phone that runs the Android head: starts the app's launcher activity on the Android
// stand-in as Android does, runs its main thread, prints each screen as text and takes the user's actions
// as lines on standard input, until standard input ends.
//
// A screen is printed once the main thread has been idle for 300 ms (with no HTTP request of the app in
// flight) and its text differs from the last one printed. The next line of input is taken once the screen
// has also stayed the same for a second, as a user acts on what they see. Once input has ended, the device
// stops when the screen has stayed the same for three seconds.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Activity = Android.App.Activity;
using ActivityAttribute = Android.App.ActivityAttribute;
using LabelHtml.Forms.Plugin.Abstractions;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Forms.Controls;

namespace Phone
{
    public static class Program
    {
        private static readonly TimeSpan Idle = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan Settled = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan Ended = TimeSpan.FromSeconds(3);
        private static readonly BlockingCollection<string> Input = new BlockingCollection<string>();
        private static readonly Stopwatch SinceChange = Stopwatch.StartNew();
        private static int _httpInFlight;
        private static string _lastScreen;
        private static List<object> _targets = new List<object>();

        public static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            global::Android.Device.Print = Print;
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    Input.Add(line);
                Input.CompleteAdding();
            }) { IsBackground = true }.Start();

            var launcher = LauncherActivity() ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] class");
            MainThread.Post(() => ((Activity)Activator.CreateInstance(launcher)).PerformCreate(null));
            MainThread.Run(Idle, OnIdle);
        }

        private static void Print(string text)
        {
            lock (Input)
                Console.WriteLine(text);
        }

        /// <summary>The app's [Activity(MainLauncher = true)] class, in the assemblies beside the device.</summary>
        private static Type LauncherActivity()
        {
            var android = typeof(Activity).Assembly.GetName().Name;
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    var assembly = Assembly.LoadFrom(file);
                    if (!assembly.GetReferencedAssemblies().Any(a => a.Name == android))
                        continue;
                    var type = assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                        && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                    if (type != null)
                        return type;
                }
                catch (BadImageFormatException)
                {
                }
            }
            return null;
        }

        /// <summary>Runs on the main thread each time it has been idle: shows the screen, then takes a line.</summary>
        private static bool OnIdle()
        {
            if (Volatile.Read(ref _httpInFlight) > 0)
                return true;
            ShowScreen();
            if (SinceChange.Elapsed < Settled)
                return true;
            if (!Input.TryTake(out var line))
                return !Input.IsCompleted || SinceChange.Elapsed < Ended;
            SinceChange.Restart();
            try
            {
                var account = global::Android.Device.Account;
                if (account != null)
                    account(line);
                else if (!Run(line))
                    Print($"? {line}");
            }
            catch (Exception e)
            {
                // The exception is written in the form Android logs a crash of the main thread,
                // but the device then goes on to the next line, unlike Android, where an uncaught
                // exception on the main thread ends the app's process.
                Console.Error.WriteLine($"E/AndroidRuntime: FATAL EXCEPTION: main{Environment.NewLine}{e}");
            }
            return true;
        }

        private static void ShowScreen()
        {
            var page = Application.Current?.MainPage;
            if (page == null)
                return;
            var screen = new Screen();
            screen.Show(page);
            _targets = screen.Targets;
            var text = screen.Text.ToString().TrimEnd();
            if (text == _lastScreen)
                return;
            _lastScreen = text;
            SinceChange.Restart();
            Print(text);
        }

        private static bool Run(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return false;
            object Target() => words.Length > 1 && int.TryParse(words[1], out var n) && n >= 1 && n <= _targets.Count ? _targets[n - 1] : null;
            int? Number(int i) => words.Length > i && int.TryParse(words[i], out var n) ? n : (int?)null;
            var reader = _targets.OfType<HybridWebView>().FirstOrDefault();
            var flyout = Application.Current?.MainPage as FlyoutPage;

            switch (words[0])
            {
                case "tap" when words.Length == 2:
                    return Tap(Target());
                case "pick" when words.Length == 3 && Target() is Picker picker && Number(2) is int index && index >= 0 && index < picker.Items.Count:
                    picker.SelectedIndex = index;
                    return true;
                case "check" when words.Length == 2 && Target() is CheckBox check && check.IsEnabled:
                    check.IsChecked = !check.IsChecked;
                    return true;
                case "select" when words.Length == 3 && Target() is CollectionView list && Number(2) is int item && item >= 0 && item < Items(list).Count:
                    list.SelectedItem = Items(list)[item];
                    return true;
                case "type" when words.Length >= 2 && Target() is SearchBar search:
                    // The whole text is set in one step, so the SearchBar's TextChanged fires
                    // once, where typing on a device changes Text as keys are entered; "type 2 red
                    // fox" sets "red fox", and "type 2" alone sets an empty text.
                    search.Text = Regex.Match(line, @"^\s*type\s+\d+\s?(.*)$").Groups[1].Value;
                    return true;
                case "slide" when words.Length == 3 && Target() is Slider slider && double.TryParse(words[2], out var value):
                    slider.Value = value;
                    return true;
                case "end" when words.Length == 2 && Target() is CollectionView list && Items(list).Count > 0:
                    var last = Items(list).Count - 1;
                    // The visible indices are fixed from the last item and the event is raised
                    // directly (for 10 items: first 6, center 8, last 9), where on a device the
                    // Android renderer reports the items actually in view as the list scrolls.
                    list.SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = Math.Max(0, last - 3), CenterItemIndex = Math.Max(0, last - 1), LastVisibleItemIndex = last, VerticalDelta = 1 });
                    return true;
                case "bottom" when words.Length == 1:
                    return Script(reader, "onScrolledBottomReached", "100000");
                case "top" when words.Length == 1:
                    return Script(reader, "OnScrolledTopReached", "0");
                case "scroll" when words.Length == 2 && double.TryParse(words[1], out _):
                    return Script(reader, "onScroll", words[1]);
                case "yes" when words.Length == 1 && global::Android.Device.Answer != null:
                case "no" when words.Length == 1 && global::Android.Device.Answer != null:
                    global::Android.Device.Answer(words[0] == "yes");
                    return true;
                case "back" when words.Length == 1:
                    // When the page does not handle the press, this gives false and the line is
                    // printed as not understood, where on Android the Xamarin.Forms activity goes
                    // on to the activity's own back handling, which leaves the app.
                    return Application.Current.MainPage.SendBackButtonPressed();
                case "menu" when words.Length == 1 && flyout != null:
                    flyout.IsPresented = true;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>A tap as a renderer hands it on: a click, a toolbar item's activation or the tap gestures.</summary>
        private static bool Tap(object target)
        {
            switch (target)
            {
                case ToolbarItem item when item.IsEnabled:
                    ((IMenuItemController)item).Activate();
                    return true;
                case Button button when button.IsEnabled:
                    ((IButtonController)button).SendClicked();
                    return true;
                case HybridWebView web:
                    return Script(web, "invokeClick", "tag=P id= name=undefined");
                case View view when view.IsEnabled && Tappable(view):
                    // Every TapGestureRecognizer is fired, whatever its NumberOfTapsRequired,
                    // unlike Xamarin.Forms on Android, where a single tap fires only the
                    // recognizers that need one tap.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>What the page's script would send to the web view's registered callback.</summary>
        private static bool Script(HybridWebView web, string callback, string argument)
        {
            if (web == null || !web.TryGetAction(callback, out var action))
                return false;
            action(argument);
            return true;
        }

        private static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        private static IList<object> Items(ItemsView list) => (list.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();

        /// <summary>The text of a screen, and the elements that its numbers [n] stand for.</summary>
        private sealed class Screen
        {
            public readonly StringBuilder Text = new StringBuilder();
            public readonly List<object> Targets = new List<object>();
            private readonly HashSet<Element> _shown = new HashSet<Element>();

            public void Show(Page page)
            {
                while (true)
                {
                    if (page is FlyoutPage flyout)
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                    else if (page is NavigationPage navigation && navigation.CurrentPage != null)
                        page = navigation.CurrentPage;
                    else
                        break;
                }
                Text.AppendLine($"=== {(string.IsNullOrWhiteSpace(page.Title) ? page.GetType().Name : page.Title)} ===");
                if (NavigationPage.GetHasNavigationBar(page))
                    foreach (var item in page.ToolbarItems)
                        Add(0, Number(item), "tool", item.Text, null);
                if (page is ContentPage content && content.Content != null)
                    Walk(content.Content, 0, null);
            }

            private string Number(object target)
            {
                Targets.Add(target);
                return $"[{Targets.Count}]";
            }

            /// <summary>A line of the screen, or within a list item (parts) one part of the item's line.</summary>
            private void Add(int depth, string number, string kind, string text, List<string> parts)
            {
                if (parts == null)
                    Text.Append(' ', depth * 2).AppendLine($"{(number == null ? "" : number + " ")}{kind}: {text}");
                else if (number != null)
                    parts.Add($"{number} {kind}: {text}");
                else
                    parts.Add(kind == "label" || kind == "image" ? text : $"{kind}: {text}");
            }

            private void Walk(Element element, int depth, List<string> parts)
            {
                if (element is VisualElement visual && !visual.IsVisible || !_shown.Add(element))
                    return;
                switch (element)
                {
                    case BottomTabItem tab:
                        Add(depth, Number(tab), "tab", tab.Label ?? Source(tab.IconImageSource), parts);
                        break;
                    case Button button:
                        Add(depth, Number(button), "button", button.Text, parts);
                        break;
                    case Layout<View> layout when Tappable(layout) && layout.Children.OfType<Label>().Any():
                        var label = layout.Children.OfType<Label>().First();
                        var caption = string.IsNullOrEmpty(label.Text) ? Source(layout.Children.OfType<Image>().FirstOrDefault()?.Source) : LabelText(label);
                        Add(depth, Number(layout), "button", caption, parts);
                        break;
                    case Picker picker:
                        var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                        Add(depth, Number(picker), "picker", $"{selected} ({string.Join("|", picker.Items)})", parts);
                        break;
                    case CheckBox check:
                        var sibling = (check.Parent as Layout<View>)?.Children.OfType<Label>().FirstOrDefault(l => l.IsVisible && !_shown.Contains(l));
                        if (sibling != null)
                            _shown.Add(sibling);
                        Add(depth, Number(check), "check", (check.IsChecked ? "[x]" : "[ ]") + (sibling == null ? "" : " " + LabelText(sibling)), parts);
                        break;
                    case SearchBar search:
                        Add(depth, Number(search), "search", $"{search.Text} ({search.Placeholder})", parts);
                        break;
                    case Slider slider:
                        Add(depth, Number(slider), "slider", slider.Value.ToString(), parts);
                        break;
                    case CollectionView list:
                        var items = Items(list);
                        Add(depth, Number(list), "list", $"{items.Count} items", parts);
                        for (var i = 0; i < items.Count; i++)
                        {
                            var itemParts = new List<string>();
                            var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(items[i], list) : list.ItemTemplate;
                            if (template?.CreateContent() is View view)
                            {
                                view.BindingContext = items[i];
                                view.Parent = list;
                                Walk(view, depth + 1, itemParts);
                            }
                            else
                                itemParts.Add(items[i]?.ToString());
                            Add(depth + 1, null, $"item {i}", string.Join(" | ", itemParts), null);
                        }
                        break;
                    case HybridWebView web:
                        Add(depth, Number(web), "reader", Plain((web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url, true), parts);
                        var look = web.Scripts.LastOrDefault(s => s.StartsWith("font("));
                        if (look != null)
                            Add(depth, null, "look", look, parts);
                        break;
                    case Label text when !string.IsNullOrWhiteSpace(LabelText(text)):
                        Add(depth, Tappable(text) ? Number(text) : null, "label", LabelText(text), parts);
                        break;
                    case Image image when image.Source != null:
                        Add(depth, Tappable(image) ? Number(image) : null, "image", Source(image.Source), parts);
                        break;
                    default:
                        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                            Walk(child, depth, parts);
                        break;
                }
            }

            private static string LabelText(Label label) => Plain(label.Text ?? label.FormattedText?.ToString(), label is HtmlLabel);

            private static string Source(ImageSource source) => source switch
            {
                null => "",
                FileImageSource file => file.File,
                UriImageSource uri => uri.Uri?.ToString(),
                _ => source.GetType().Name
            };

            /// <summary>Text on one line; HTML without its head, styles, scripts and markup.</summary>
            private static string Plain(string text, bool html)
            {
                if (text == null)
                    return "";
                if (html)
                {
                    text = Regex.Replace(text, @"<(head|style|script)\b[\s\S]*?</\1\s*>", " ", RegexOptions.IgnoreCase);
                    text = WebUtility.HtmlDecode(Regex.Replace(text, @"<[^>]*>", " "));
                }
                return Regex.Replace(text, @"\s+", " ").Trim();
            }
        }

        /// <summary>Counts the app's HTTP requests in flight, from the diagnostics HttpClient reports.</summary>
        private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this, (Predicate<string>)(name => name.StartsWith("System.Net.Http.HttpRequestOut")));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                    Interlocked.Increment(ref _httpInFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                    Interlocked.Decrement(ref _httpInFlight);
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
