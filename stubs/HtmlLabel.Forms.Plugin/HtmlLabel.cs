// Stand-in for the HtmlLabel.Forms.Plugin package (not served here): a plain Label holding HTML text.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
    }
}
