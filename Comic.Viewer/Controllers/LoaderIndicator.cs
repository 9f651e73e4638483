/*
 * A red, 30x30 activity indicator, centred and already running, whose visibility setter also
 * enables or disables it.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Comic.Viewer.Controllers
{
    /// <summary>
    /// custom loader indicator
    /// </summary>     
    public class LoaderIndicator : ActivityIndicator
    {
        /// <summary>
        /// Hides rather than overrides the base property, so the IsEnabled coupling only applies
        /// when set through a LoaderIndicator-typed reference, not through the base type or a
        /// binding.
        /// </summary>
        public new bool IsVisible
        {
            get
            {
                return base.IsVisible;
            }
            set
            {
                base.IsVisible = value;
                base.IsEnabled = value;
            }
        }
        public LoaderIndicator()
        {
            Color = Color.Red;
            IsRunning = true;
            IsEnabled = true;
            VerticalOptions = LayoutOptions.CenterAndExpand;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
            HeightRequest = 30;
            WidthRequest = 30;
        }
    }
}
