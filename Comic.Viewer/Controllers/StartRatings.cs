/*
 * Draws a rating bar: a grey AbsoluteLayout holding a yellow fill, overlaid by a transparent
 * rating image. The fill's width comes from Rank and Read. Both properties start at -1, and every
 * change to either reruns Render. Render does nothing until both are non-negative, then rebuilds
 * its children. The fill is sized only once the image reports its size through SizeChanged.
 */
using System;
using Xamarin.Forms;

namespace Comic.Viewer.Controllers {
    public class StartRatings : StackLayout {
        public static readonly BindableProperty RankProperty = BindableProperty.Create("Rank", typeof(int), typeof(StartRatings), -1, BindingMode.TwoWay, null, (o, oldValue, newValue) => {
            ((StartRatings)o).Render();
        });
            
        public static readonly BindableProperty ReadProperty = BindableProperty.Create("Read", typeof(int), typeof(StartRatings), -1, BindingMode.TwoWay, null, (o, oldValue, newValue) => {
            ((StartRatings)o).Render();
        });
        

        public int Rank {
            get { return (int)GetValue(RankProperty); }
            set { SetValue(RankProperty, value); }
        }
        public int Read {
            get { return (int)GetValue(ReadProperty); }
            set { SetValue(ReadProperty, value); }
        }
        public StartRatings () {
            Orientation = StackOrientation.Horizontal;
            Spacing = 0;

            Margin = new Thickness(5);
        }

        private void Render () {
            if (Rank < 0 || Read < 0) {
                return;
            }
            Children.Clear();

            AbsoluteLayout absoluteLayout = new AbsoluteLayout {
                BackgroundColor = Color.Gray,
                WidthRequest = 142,

                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            // The yellow fill is Children[0], which the SizeChanged handler reaches by index. It
            // is added before the image so the image draws over it.
            absoluteLayout.Children.Add(new StackLayout {
                BackgroundColor = Color.Yellow,

                Margin = new Thickness(0),
                Padding = new Thickness(0),
            });

            Image img = new Image {
                Source = ImageSource.FromFile("ratingTransparent.png"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Aspect = Aspect.AspectFit
            };

            img.SizeChanged += (sender, e) => {
                // Integer ratio of the larger value to the smaller (a zero counts as one), so
                // argument order does not matter. Example: Read 300, Rank 100 and width 142 give
                // 142*3/100 = 4. The result is capped at the image width.
                int w = (int)(img.Width * (Math.Max(Read, Rank) / Math.Max(1, Math.Min(Read, Rank)))) / 100;
                absoluteLayout.Children[0].WidthRequest = Math.Min(w, img.Width);
                // The fill matches the image height and the container width follows the image, so
                // the bar spans exactly the picture.
                absoluteLayout.Children[0].HeightRequest = img.Height;
                absoluteLayout.WidthRequest = img.Width;
            };

            absoluteLayout.Children.Add(img);

            AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.PositionProportional);
            // The image keeps its own measured size at the top-left.
            AbsoluteLayout.SetLayoutBounds(img, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));


            Children.Add(absoluteLayout);
        }
    }
}
