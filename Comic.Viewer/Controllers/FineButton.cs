/*
 * Turns a StackLayout into a tappable button. Any change to its four bindable properties rebuilds
 * the content as an optional 24x24 icon followed by a centred label. On a tap, the button shrinks,
 * takes on TabColor and disables itself. After a timer delay, on the main thread, it raises
 * Clicked, then restores its background, re-enables itself and scales back. Disabling the button
 * for that window means repeat taps are ignored until the feedback ends.
 */
using System;

using Xamarin.Forms;

namespace Comic.Viewer.Controllers
{
    public class FineButton : StackLayout
    {
        public static readonly BindableProperty TabColorProperty =
          BindableProperty.Create("TabColor", typeof(Color), typeof(FineButton), null, BindingMode.TwoWay, propertyChanged: DataChanged);

        /// <summary>
        /// Nullable so that a null value can fall back to the application resource "author" in
        /// SetData; that resource must exist and hold a Color.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
          BindableProperty.Create("TextColor", typeof(Color?), typeof(FineButton), null, BindingMode.TwoWay, propertyChanged: DataChanged);


        public static readonly BindableProperty TextProperty =
          BindableProperty.Create("Text", typeof(String), typeof(FineButton), null, BindingMode.TwoWay, propertyChanged: DataChanged);

        public static readonly BindableProperty ImageSourceProperty =
          BindableProperty.Create("ImageSource", typeof(ImageSource), typeof(FineButton), null, BindingMode.TwoWay, propertyChanged: DataChanged);


        public event EventHandler Clicked;

        public Color TabColor
        {
            get { return (Color)GetValue(TabColorProperty); }
            set { SetValue(TabColorProperty, value); }
        }
        public Color? TextColor
        {
            get { return (Color?)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }




        /// <summary>
        /// Shared by all four properties, so setting each property separately rebuilds the children
        /// once per property.
        /// </summary>
        static void DataChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((FineButton)bindable).SetData();
        }

        void SetData()
        {

            // Clearing first keeps repeated rebuilds from stacking duplicate images and labels.
            this.Children.Clear();
            if (ImageSource != null)
            {
                // Horizontal orientation puts the icon to the left of the label; without an image,
                // the orientation is left as it is.
                this.Orientation = StackOrientation.Horizontal;
                this.Children.Add(new Image()
                {
                    Source = ImageSource,
                    WidthRequest = 24,
                    HeightRequest = 24
                });
            }
            this.Children.Add(new Label()
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = Text,
                TextColor = TextColor ?? (Color)Application.Current.Resources["author"]
            });

        }

        public FineButton()
        {
            Padding = new Thickness(5);
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                // IsEnabled is false between the tap and the timer callback, so taps during the
                // feedback window return here.
                if (!IsEnabled)
                    return;
                this.ScaleTo(0.8, 50, Easing.CubicOut);
                // The current background is captured so the TabColor highlight can be undone
                // afterwards.
                var color = this.BackgroundColor;
                this.BackgroundColor = this.TabColor;
                this.IsEnabled = false;
                // The callback is scheduled through Helper.CreateTimer with 100 and false; all
                // visual restoration waits for it.
                Helper.CreateTimer(this, () =>
               {
                   // UI properties and Clicked handlers are marshalled onto the main thread,
                   // whichever thread the timer calls back on.
                   Device.BeginInvokeOnMainThread(() =>
                   {
                       // Clicked fires while the button is still highlighted and disabled, before
                       // its state is restored.
                       Clicked?.Invoke(this, e);
                       this.BackgroundColor = color;
                       this.IsEnabled = true;
                       this.ScaleTo(1, 50, Easing.CubicIn);
                   });

               }, 100, false);
            };
            this.GestureRecognizers.Add(tapGestureRecognizer);
        }

    }
}
