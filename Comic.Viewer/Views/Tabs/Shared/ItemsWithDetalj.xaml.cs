/*
 * A view that lists the series for one translator and opens a detail or reading page for an entry.
 * The constructor shows a loader, fills the translator's local series from the database on a
 * background task when it holds none, and binds the grid to that local list. Three tap paths (grid
 * selection, web view, HTML label) each resolve a W_WorldData, show the loader and push Detalj
 * from a Helper timer callback. The continue-reading button instead fetches chapter info for the
 * user's last read series and pushes ReadChapter.
 */
using Comic.Modols;
using Comic.Modols.Attributes;
using Comic.Modols.Interface.API;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Comic.Viewer.Controllers;
using Comic.Viewer.Service;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views.Tabs.Shared
{
    [XamlView(XamlType.Update, Translator.ReadLightNovel)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemsWithDetalj : ContentView
    {
        /// <summary>
        /// Passed to every page this view opens and used to pick the data source.
        /// </summary>
        private Translator _translator;
        public ItemsWithDetalj(Translator translator)
        {
            _translator = translator;
            Helper.LoadValueConverters(this);
            InitializeComponent();
            loader.IsVisible = true;
            // Both this view's loader and the app-wide loading flag are set here and cleared
            // together on the main thread once the background load ends.
            DataStore.AppSettings.Loading(true);
            Task.Run(async () =>
            {
                // The database is only queried when the local store has no items for this
                // translator, so later instances reuse the cached list.
                if (!DataStore.AppLocalData.LocalSeries.GetItems(translator).Any())
                {
                    DataStore.AppLocalData.LocalSeries.Load(_translator, DataStore.Db.Execute<ComicCollection>(x => x.GetComic(_translator)));
                }
                // UI changes must run on the main thread because this code runs inside Task.Run.
                Device.BeginInvokeOnMainThread(() =>
                {
                    loader.IsVisible = false;
                    DataStore.AppSettings.Loading(false);
                });
            });
            // Assigned right after the load is started, not after it ends, so it reads whatever
            // GetItems returns at this moment.
            dataGrid.ItemsSource = DataStore.AppLocalData.LocalSeries.GetItems(translator);
        }

        public string Header
        {
            get => lblHeader.Text;
            set
            {
                lblHeader.Text = value;
                // Hides the header label when it is given null, empty or whitespace-only text.
                lblHeader.IsVisible = !string.IsNullOrWhiteSpace(lblHeader.Text);
            }
        }

        private void DataGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            // The selected item is cast with as, so any other item type gives null.
            var novel = dataGrid.SelectedItem as W_WorldData;
            loader.IsVisible = true;
            Helper.CreateTimer(this, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new Detalj(novel, _translator));
                    loader.IsVisible = false;
                    // The timer is keyed by this view and cleared after the push.
                    Helper.ClearTimer(this);
                });
            });
        }

        private void CustomButton_Clicked(object sender, EventArgs e)
        {
        }

        private void ClickableWebView_Clicked(object sender, ClickEventArgs e)
        {
            // The tapped item is the binding context of the web view's parent, not of the web view
            // itself.
            var novel = (sender as ClickableWebView).Parent.BindingContext as W_WorldData;
            loader.IsVisible = true;
            Helper.CreateTimer(this, () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new Detalj(novel, _translator));
                    loader.IsVisible = false;
                    Helper.ClearTimer(this);
                });
            });
        }

        private void btnContinueRead_Clicked(object sender, EventArgs e)
        {
            loader.IsVisible = true;
            Task.Run(async () =>
            {
                // Runs off the UI thread; the series query and name come from the current user's
                // last read entry.
                var novel =
                    Helper.GetWrapper(_translator).GetChapterInfo(
                        DataStore.CurrentUserView.LastRead.Serie.Query,
                        DataStore.CurrentUserView.LastRead.Serie.SerieName);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new ReadChapter(novel, _translator));
                    loader.IsVisible = false;
                });
            });
        }

        private void ClickableHtmlLabel_OnClicked(ClickableHtmlLabel obj)
        {
            // Here the item is read from the label's own binding context.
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
            });
        }
    }
}
