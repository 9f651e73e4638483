/*
 * An HtmlLabel whose bindable HtmlSource is copied into Text on each change. A tap recognizer
 * raises OnClicked with the label itself.
 */
using System;
using LabelHtml.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace Comic.Viewer.Controllers
{
    /// <summary>
    /// An HTML label that reports taps through OnClicked.
    /// </summary>
    public class ClickableHtmlLabel : HtmlLabel
    {
        /// <summary>
        /// Only HtmlSource changes reach Text; setting Text directly leaves HtmlSource unchanged.
        /// </summary>
        public static readonly BindableProperty HtmlSourceProperty = BindableProperty.Create("HtmlSource", typeof(string), typeof(ClickableHtmlLabel), null,
            propertyChanged: (b, o, n) => ((ClickableHtmlLabel)b).Text = (string)n);

        public event Action<ClickableHtmlLabel> OnClicked;

        public string HtmlSource
        {
            get { return (string)GetValue(HtmlSourceProperty); }
            set { SetValue(HtmlSourceProperty, value); }
        }

        public ClickableHtmlLabel()
        {
            var tap = new TapGestureRecognizer();
            // Passes the label as the argument, so one handler can serve many labels.
            tap.Tapped += (sender, e) => OnClicked?.Invoke(this);
            GestureRecognizers.Add(tap);
        }
    }
}
