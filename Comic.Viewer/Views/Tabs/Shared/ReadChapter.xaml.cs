/*
 * A full-screen chapter reader page. The second constructor builds a ReadNovelChapterModuleView
 * from world data, a translator and an optional chapter index, makes it the binding context and
 * adds it to the container. Button and grid handlers forward navigation, zoom and chapter jumps to
 * that view, whose callback keeps grdChapters' selection on the current chapter. OnSizeAllocated
 * resizes the overlay panels for the page orientation. A coin-change handler that unlocks content
 * is installed when a reward is requested and cleared when the page is left.
 */
using System;
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Viewer.Controllers;
using Comic.Viewer.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views.Tabs.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadChapter : ContentPage
    {
        /// <summary>
        /// Last allocated size, kept so the layout only reruns when the size actually changes.
        /// </summary>
        private  double _height;
        private  double _width;
        private  PageOrientation _pageOrientation;
        private  ReadNovelChapterModuleView _moduleView;

        public ReadChapter()
        {
            Helper.LoadValueConverters(this);
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Runs the tap handler once at construction, so the overlay toggle and full-screen
            // call also happen when the page opens.
            TapGestureRecognizer_Tapped(null, null);
        }

        protected override bool OnBackButtonPressed()
        {
            // Clears the coin handler installed by btnEarnCoins_Clicked, so coin changes stop
            // calling Unlock on this page's view after it is left.
            DataStore.CurrentUserView.OnCoinsChanged = null;
            return base.OnBackButtonPressed();
        }

        public ReadChapter(W_WorldData data, Translator translator,int? chapterIndex=null) : this()
        {
            // The callback receives the module view and selects the grid row at its
            // CurrentChapterIndex, keeping the chapter list in step with the chapter being shown.
            _moduleView = new ReadNovelChapterModuleView(data, chapterIndex,chapterContent,translator,
                w =>
                {
                    grdChapters.SelectedItem = w.Chapters[w.CurrentChapterIndex];
                });

            BindingContext = _moduleView;

            container.Children.Add(_moduleView);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            var oldWidth = _width;
            // Equals on the boxed doubles compares their values, so the block runs only when width
            // or height differs from the stored size.
            if (!Equals(_width, width) || !Equals(_height, height))
            {
                _width = width;
                _height = height;
                if (Equals(oldWidth, -1d))
                    return;

                // Width below height means Vertical, e.g. 400x800; a square or wider page, e.g.
                // 800x800, counts as Horizontal.
                _pageOrientation = (width < height)  ?  PageOrientation.Vertical :  PageOrientation.Horizontal ;

                if (_pageOrientation == PageOrientation.Vertical)
                {
                    // With AbsoluteLayoutFlags.All the rectangle is proportional: the chapter list
                    // sits top-left at half the width and 80% of the height, and the property
                    // panel fills the bottom 20%.
                    AbsoluteLayout.SetLayoutBounds(frmChapters, new Rectangle(0, 0, 0.5, 0.8));
                    AbsoluteLayout.SetLayoutFlags(frmChapters, AbsoluteLayoutFlags.All); 
                    AbsoluteLayout.SetLayoutBounds(frProperty, new Rectangle(0, 1, 1, 0.2));
                    AbsoluteLayout.SetLayoutFlags(frProperty, AbsoluteLayoutFlags.All); 
                }
                else
                {
                    // In landscape the chapter list takes 60% of the height and the property panel
                    // the bottom 40%.
                    AbsoluteLayout.SetLayoutBounds(frmChapters, new Rectangle(0, 0, 0.5, 0.6));
                    AbsoluteLayout.SetLayoutFlags(frmChapters, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(frProperty, new Rectangle(0, 1, 1, 0.4));
                    AbsoluteLayout.SetLayoutFlags(frProperty, AbsoluteLayoutFlags.All);
                }
                // Centres the module view and the reward frame at their natural size, with only
                // the position proportional.
                AbsoluteLayout.SetLayoutBounds(_moduleView ,new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(_moduleView, AbsoluteLayoutFlags.PositionProportional);

                AbsoluteLayout.SetLayoutBounds(frmReward, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(frmReward, AbsoluteLayoutFlags.PositionProportional);
                
                base.OnSizeAllocated(width, height);

                // Stretches the chapter content to the full page size after the base layout pass.
                chapterContent.HeightRequest = height;
                chapterContent.WidthRequest = width;
                return;
            }
        }

        private void BtnNext_Clicked(object sender, EventArgs e)
        {
            _moduleView.NextChapter();
        }

        private void BtnPrev_Clicked(object sender, EventArgs e)
        {
            _moduleView.PrevChapter();
        }

        private void DataGrid_OnLastItemViewed(object sender, EventArgs e)
        {
                // Scrolling to the last item advances to the next chapter, as the Next button
                // does.
                BtnNext_Clicked(null, null);
        }

        private void BtnZoomIn_Clicked(object sender, EventArgs e)
        {
            _moduleView.NativeScale += 1;
        }

        private void BtnZoomOut_Clicked(object sender, EventArgs e)
        {
            _moduleView.NativeScale -= 1;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Helper.CreateTimer(this, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Chained assignment: both panels get the negation of frProperty's current
                    // visibility, so navigation always ends up matching frProperty. The chapter
                    // list is hidden on every toggle.
                    frProperty.IsVisible =
                    navigation.IsVisible = !frProperty.IsVisible;
                    frmChapters.IsVisible = false;
                    // Exceptions from FullScrean are swallowed so the visibility toggle still
                    // takes effect.
                    try
                    {
                        DataStore.AppSettings.FullScrean();
                    }
                    catch (Exception)
                    {
                    }
                });
            }, 1);
        }

        private void BtnChapters_Clicked(object sender, EventArgs e)
        {
            frmChapters.IsVisible = !frmChapters.IsVisible;
        }

        private async void btnNavigation_Clicked(object sender, System.EventArgs e)
        {
                    DataStore.CurrentUserView.OnCoinsChanged = null;
                    await Navigation.PopAsync();
        }
        
        private void grdChapters_SelectedItemChanged(object sender, EventArgs e)
        {
            // The as-cast gives null when the selected item is not a ChapterRenderer, and that
            // null is passed on to JumpToChapter.
            _moduleView.JumpToChapter(grdChapters.SelectedItem as ChapterRenderer);
        }

        private void btnEarnCoins_Clicked(object sender, EventArgs e)
        {
            // Replaces any earlier handler, so each reward request leaves only one Unlock callback
            // registered.
            DataStore.CurrentUserView.OnCoinsChanged = () =>
            {
                _moduleView.Unlock();
            };
            DataStore.AppSettings.RequestReward();
        }
    }
}
