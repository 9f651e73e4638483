/*
 * Extension helpers for the Xamarin.Forms views. Reflection over this assembly finds views tagged
 * with XamlView and fills page resources with value converters, and the chapter reader is built
 * off the UI thread before it is pushed. Small utilities hand out increasing ids, keep one timer
 * per visual element and shorten large counts. Reader depends on DataStore.LoadSettings having run
 * so that AppSettings is set.
 */
using Comic.Modols;
using Comic.Modols.Attributes;
using Comic.Modols.Interface;
using Comic.Viewer.Service;
using Comic.Viewer.Views.Tabs.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Comic.Modols.Modols;
using System.Threading.Tasks;

namespace Comic.Viewer
{
    public static class Helper
    {
        /// <summary>
        /// Scans every type on each call and returns the first one whose XamlView lists the
        /// translator and matches the XAML type. That type is constructed with the translator as
        /// its single argument, and null is returned when nothing matches.
        /// </summary>
        public static ContentView GetView(this Translator? translator, XamlType xamlType)
        {
            foreach (var type in typeof(Helper).Assembly.DefinedTypes)
            {
                var xamlView = type.GetCustomAttribute<XamlView>();
                if (xamlView != null)
                {
                    if (xamlView.Translator.Any(x => x == translator) && xamlView.XamlType == xamlType)
                    {
                        return (ContentView)Activator.CreateInstance(type, translator);
                    }
                }
            }
            return null;
        }

        public static Wrapper GetWrapper(this Translator translator) => new GenericAPiController(translator);

        /// <summary>
        /// ReadChapter is built on a thread-pool thread so its construction does not block the UI.
        /// The push and the hiding of the loading indicator run back on the main thread, and the
        /// indicator is cleared as soon as the push has started.
        /// </summary>
        public static void Reader(this INavigation navigation, W_WorldData w_WorldData, Translator translator, int? index = null)
        {
            DataStore.AppSettings.Loading(true);
            Task.Run(() =>
            {
                var reader = new ReadChapter(w_WorldData, translator, index);
                Device.BeginInvokeOnMainThread(() =>
                {
                    navigation.PushAsync(reader);
                    DataStore.AppSettings.Loading(false);
                });
            });
        }

        private static List<TypeInfo> _cachedTypes = new List<TypeInfo>();
        /// <summary>
        /// Only ContentPage and ContentView resources are filled, and other layouts return
        /// unchanged. The type scan runs on the first call and is reused after that, unless the
        /// scan found nothing.
        /// </summary>
        public static void LoadValueConverters(this ILayout page)
        {
            ResourceDictionary resourceDictionary = (page as ContentPage)?.Resources;
            if (resourceDictionary == null) resourceDictionary = (page as ContentView)?.Resources;
            if (resourceDictionary == null) return;
            void LoadFromAsm()
            {
                _cachedTypes = typeof(Helper).Assembly.DefinedTypes.Where(x =>
                x.GetCustomAttribute<ClassKey>() != null || typeof(IValueConverter).IsAssignableFrom(x)).ToList();
            }
            if (!_cachedTypes.Any()) { LoadFromAsm(); }

            _cachedTypes.ForEach(x =>
            {
                // A ClassKey attribute supplies the key; otherwise the type name minus "Converter"
                // is used, so BoolToColorConverter is registered as BoolToColor. Existing keys are
                // skipped, so calling this twice on one page does not throw. Each type needs a
                // parameterless constructor.
                string key = x.GetCustomAttribute<ClassKey>() != null ? x.GetCustomAttribute<ClassKey>().Key : x.Name.Replace("Converter", "");
                if (!resourceDictionary.ContainsKey(key))
                {
                    resourceDictionary.Add(key, Activator.CreateInstance(x));
                }
            });
        }

        public static string GetString(this string key) => Application.Current.Resources[key].ToString();

        public static List<int> UsedIds = new List<int>();
        public static int GetUniqueId()
        {
            // Starts at 100 and then returns one above the largest id in UsedIds, giving 100, 101,
            // 102. Ids added to the public list elsewhere push the next value past them.
            int value = UsedIds.Any() ? UsedIds.Max() + 1 : 100;
            if (value <= 0)
            {
                return GetUniqueId();
            }
            else
            {
                UsedIds.Add(value);
                return value;
            }
        }

        #region Timer
        static Dictionary<IVisualElementController, System.Timers.Timer> _cachedTimers = new Dictionary<IVisualElementController, System.Timers.Timer>();
        /// <summary>
        /// Any earlier timer for the same element is stopped first, so only the latest action is
        /// pending, and ClearTimer's lock is re-entrant for this thread. The action runs on a
        /// thread-pool thread. With autoReset false the timer fires once after interval
        /// milliseconds and stays in the map until it is cleared.
        /// </summary>
        public static void CreateTimer(this IVisualElementController layout, Action action,
            int interval = 2000, bool autoReset = false)
        {
            lock (_cachedTimers)
            {
                ClearTimer(layout);
                var timer = new System.Timers.Timer();
                timer.Elapsed += (sender, e) => { action.Invoke(); };
                timer.Interval = interval;
                timer.AutoReset = autoReset;
                _cachedTimers.Add(layout, timer);
                timer.Start();
            }
        }

        public static void ClearTimer(this IVisualElementController layout)
        {
            try
            {
                lock (_cachedTimers)
                {
                    if (_cachedTimers.ContainsKey(layout))
                    {
                        try
                        {
                            _cachedTimers[layout].Stop();
                            _cachedTimers[layout].Dispose();
                            _cachedTimers.Remove(layout);
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        #endregion

        #region Amounts
        /// <summary>
        /// Returns an empty string for null. The absolute value is truncated rather than rounded,
        /// then the sign and message are added back: 999 gives "999", 1500 gives "1K", 250,000,000
        /// gives "250M", and -1500 with " views" gives "-1K views".
        /// </summary>
        public static string RoundAndFormat(this long? v, string message = "")
        {
            if (v == null) return string.Empty;
            var amount = v.Value;
            string f = string.Empty;
            var isNegative = amount < 0;
            if (isNegative) amount *= -1;
            if (amount < 1000)
            {
                f = amount.ToString();
            }
            else if (amount < 1000000)
            {
                f = RoundDown(amount / 1000.0, 0).ToString() + "K";
            }
            else if (amount < 100000000)
            {
                // Anything less than 100,000,000 will be 1,239,990 to 1.23M
                f = RoundDown(amount / 1000000.0, 2).ToString() + "M";
            }
            else if (amount < 10000000000)
            {
                f = RoundDown(amount / 1000000.0, 0).ToString() + "M";
            }
            return isNegative ? $"-{f + message}" : f + message;
        }
        /// <summary>
        /// Scales by 10 to the power of digits and truncates toward zero: RoundDown(1.23999, 2)
        /// scales to 123.999, truncates to 123 and returns 1.23.
        /// </summary>
        public static double RoundDown(double value, int digits)
        {
            double multiple = Math.Pow(10, digits);
            return Math.Truncate(value * multiple) / multiple;
        }

        #endregion
    }
}
