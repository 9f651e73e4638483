/*
 * Shows a search panel for one translator. A background task polls every 200 ms until the current
 * user is set. It then builds a filtered NovelSearchModuleView, makes it the binding context,
 * inserts it at the top of the container and binds the grid to its results. Reaching the last grid
 * row loads the next page. Picking a row opens a detail page for that entry.
 */
using Comic.Modols;
using Comic.Modols.Attributes;
using Comic.Modols.Modols;
using Comic.Viewer.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views.Tabs.NovelOver
{
    [XamlView(XamlType.Search, Translator.BoxNovelDotCom, Translator.NoveLive, Translator.NovelOver, Translator.FullNovelTranslator)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchBox : ContentView
    {
        NovelSearchModuleView item;
        private Translator _translator;

        public SearchBox(Translator translator)
        {
            _translator = translator;

            // Runs before InitializeComponent, so whatever it registers is in place when the XAML
            // is loaded.
            Helper.LoadValueConverters(this);
            InitializeComponent();

            Task.Run(async () =>
            {
                // Blocks a pool thread, not the UI, until a user exists; there is no timeout.
                while (DataStore.CurrentUserView.User == null)
                    System.Threading.Thread.Sleep(200);


                item = new NovelSearchModuleView(this._translator);
                item.FilterSearch = true;

                // The task runs off the UI thread, so view and binding changes are marshalled back
                // here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.BindingContext = item;
                    container.Children.Insert(0, item);
                    dataGrid.ItemsSource = item.SearchResult;
                });
            });

            dataGrid.OnLastItemViewed += (object sender, EventArgs o) =>
            {
                item.NextPage();
            };
        }

        private void dataGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            // A selection that is not a W_WorldData leaves novel null, and that null is passed to
            // the detail page.
            W_WorldData novel = (sender as Controllers.PagedCollectionView).SelectedItem as W_WorldData;
            item.IsVisible = true;

            Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new Shared.Detalj(novel, _translator));
                    item.IsVisible = false;
                });
            });
        }
    }
}
