/*
 * Shows a list of series for one translator and fills the local store in the background when it
 * has none yet. When the user scrolls to the end, it loads further pages of latest items.
 * Selecting a row, or tapping a web view or HTML label, opens a detail page after a short timer
 * delay. The continue-read button fetches chapter info for the last-read series and then opens the
 * reader. A loader overlay is shown when each action starts and hidden on the main thread when it
 * finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Comic.Modols.Attributes;
using Xamarin.Forms.Internals;
using Comic.Viewer.Controllers;

namespace Comic.Viewer.Views.Tabs.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlView(XamlType.Update, Translator.BoxNovelDotCom, Translator.NoveLive, Translator.NovelOver, Translator.FullNovelTranslator)]
    public partial class BoxItems : ContentView
    {
        public string Header
        {
            get => lblHeader.Text;
            // Hides the label whenever the header is null, empty or whitespace.
            set
            {
                lblHeader.Text = value;
                lblHeader.IsVisible = !String.IsNullOrWhiteSpace(lblHeader.Text);
            }
        }

        private Translator _translator;
        /// <summary>
        /// Starts at 1 and is incremented before each fetch, so the first scroll to the end
        /// requests page 2.
        /// </summary>
        private int _pageNumber = 1;
        public BoxItems(Translator translator)
        {
            _translator = translator;
            Helper.LoadValueConverters(this);
            InitializeComponent();

            loader.IsVisible = true;
            DataStore.AppSettings.Loading(true);

            // The grid is bound to the store right away, while this task loads the initial comics
            // only when the store has no items for this translator.
            Task.Run(async () =>
            {
                if (!DataStore.AppLocalData.LocalSeries.GetItems(translator).Any())
                {
                    DataStore.AppLocalData.LocalSeries.Load(_translator, Helper.GetWrapper(_translator).GetComic());
                }

                // This runs on a thread-pool thread, so UI changes are marshalled back to the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    loader.IsVisible = false;
                    DataStore.AppSettings.Loading(false);
                });
            });

            dataGrid.ItemsSource = DataStore.AppLocalData.LocalSeries.GetItems(_translator);
            // Each time the last item is viewed, the loader is shown and the next page is fetched
            // after a 1000 ms timer. The fetched items are added to the local store.
            dataGrid.OnLastItemViewed += (o, e) =>
            {
                loader.IsVisible = true;
                Helper.CreateTimer(this, () =>
                {
                    _pageNumber++;
                    Helper.GetWrapper(translator).Latest(_pageNumber)
                        .ForEach((x) => { DataStore.AppLocalData.LocalSeries.Add(_translator, x); });

                    Device.BeginInvokeOnMainThread(() => { loader.IsVisible = false; });
                }, 1000);
            };
        }

        private void DataGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            var novel = dataGrid.SelectedItem as W_WorldData;
            loader.IsVisible = true;

            // After 500 ms, the detail page is pushed on the main thread and the timer registered
            // for this view is cleared.
            Helper.CreateTimer(this, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new Detalj(novel, _translator));
                    loader.IsVisible = false;
                    Helper.ClearTimer(this);
                });
            }, 500);
        }

        void CustomButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        private void ClickableWebView_Clicked(object sender, ClickEventArgs e)
        {
            // The series is read from the binding context of the Grid that directly contains the
            // tapped web view.
            W_WorldData novel = ((sender as ClickableWebView).Parent as Grid).BindingContext as W_WorldData;
            loader.IsVisible = true;

            Helper.CreateTimer(this, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new Detalj(novel, _translator));
                    loader.IsVisible = false;
                    Helper.ClearTimer(this);
                });
            }, 500);
        }

        private void btnContinueRead_Clicked(object sender, EventArgs e)
        {
            loader.IsVisible = true;
            Task.Run(async () =>
            {
                // The lookup uses the Query and SerieName of the current user's last-read series.
                var novel = Helper.GetWrapper(_translator).GetChapterInfo(DataStore.CurrentUserView.LastRead.Serie.Query, DataStore.CurrentUserView.LastRead.Serie.SerieName);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new ReadChapter(novel, _translator));
                    loader.IsVisible = false;
                });
            });
        }

        private void ClickableHtmlLabel_OnClicked(ClickableHtmlLabel obj)
        {
            // Follows the same delayed flow as the other tap handlers, taking the series from the
            // label's binding context.
            var novel = obj.BindingContext as W_WorldData;
            loader.IsVisible = true;

            Helper.CreateTimer(this, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new Detalj(novel, _translator));

                    loader.IsVisible = false;
                    Helper.ClearTimer(this);
                });
            }, 500);
        }
    }
}
