/*
 * Lists the favorite novels in a grid and opens either a novel's detail page or its reader. The
 * constructor, the row-selection handler and the button handler each show the loader overlay
 * before starting a thread-pool task. Each task hides the overlay again from a main-thread
 * callback once its work finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views.Tabs.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Favorit : ContentView
    {
        public Favorit()
        {
            Helper.LoadValueConverters(this);

            InitializeComponent();
            loader.IsVisible = true;
            Task.Run(async () =>
            {
                // Favorites are requested from the BoxNovelDotCom wrapper only when the local
                // collection is empty; otherwise the stored entries are reused.
                if (!DataStore.AppLocalData.LocalSeries.FavoritNovels.Any())
                {
                    DataStore.AppLocalData.LocalSeries.LoadFavorits(Helper.GetWrapper(Modols.Translator.BoxNovelDotCom).GetFavoritUpdates());
                }
                Device.BeginInvokeOnMainThread(() => loader.IsVisible = false);
            });
            
            // Assigned without waiting for the task, so the grid is bound to the collection while
            // loading may still be in progress.
            dataGrid.ItemsSource = DataStore.AppLocalData.LocalSeries.FavoritNovels;
        }

        private void DataGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            var item = dataGrid.SelectedItem as ViewModels.FavoritItemView;
            loader.IsVisible = true;
            Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var view = new Detalj(item.Serie);
                    Navigation.PushAsync(view);
                    loader.IsVisible = false;
                });
            });
        }

        private void btnContinueRead_Clicked(object sender, EventArgs e)
        {
            var item = (sender as Controllers.FineButton).BindingContext as ViewModels.FavoritItemView;
            loader.IsVisible = true;
            Task.Run(async () =>
            {
                // The chapter lookup runs off the UI thread, and its result is handed to the
                // reader on the main thread.
                var info = Helper.GetWrapper(item.Serie.Translator).GetChapterInfo(item.Serie.Query, item.Serie.SerieName);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Helper.Reader(Navigation, info, item.Serie.Translator);
                    loader.IsVisible = false;
                });
            });
        }
    }
}
