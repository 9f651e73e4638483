// Stand-in for XLabs.Forms' HybridWebView (not served here), with no browser engine: it keeps the
// page it is given, the scripts injected and the script functions called, and raises LoadFinished
// once a Source is set. The registered callbacks are what the page's scripts would call.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class HybridWebView : WebView
    {
        private readonly Dictionary<string, Action<string>> _callbacks = new Dictionary<string, Action<string>>();

        public event EventHandler LoadFinished;

        /// <summary>
        /// The scripts injected and the function calls made, as "name(arg, ...)", in order.
        /// </summary>
        public List<string> Scripts { get; } = new List<string>();

        public void RegisterCallback(string name, Action<string> action) => _callbacks[name] = action;

        public bool TryGetAction(string name, out Action<string> action) => _callbacks.TryGetValue(name, out action);

        public void InjectJavaScript(string script) => Scripts.Add(script);

        public void CallJsFunction(string funcName, params object[] parameters) => Scripts.Add($"{funcName}({string.Join(", ", parameters)})");

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName && Source != null)
                LoadFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
