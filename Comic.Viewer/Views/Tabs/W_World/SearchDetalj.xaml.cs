/*
 * Shows a search view for one translator source and opens a detail page for a chosen novel.
 * Construction waits on a background thread until a current user exists, then builds a
 * NovelSearchModuleView and, on the main thread, binds it, places it in the grid and feeds its
 * SearchResult to dataGrid. Each selection handler shows the module view, pushes Shared.Detalj on
 * the main thread, then hides it again.
 */
using Comic.Modols;
using Comic.Modols.Attributes;
using Comic.Modols.Modols;
using Comic.Viewer.Controllers;
using Comic.Viewer.ViewModels;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views.Tabs.W_World
{
    [XamlView(XamlType.Search, Translator.ReadLightNovel)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchDetalj : ContentView
    {
        /// <summary>
        /// Set only after the user wait finishes; every selection handler dereferences it.
        /// </summary>
        NovelSearchModuleView item;
        Translator _translator;
        public SearchDetalj(Translator translator)
        {
            _translator = translator;
            Helper.LoadValueConverters(this);
            InitializeComponent();
            Task.Run(async () =>
            {
                // Blocks a thread-pool thread, checking every 200 ms, with no timeout.
                while (DataStore.CurrentUserView.User == null) { Thread.Sleep(200); }
                item = new NovelSearchModuleView(_translator);
                // The task runs off the UI thread, so binding and adding children are marshalled
                // to the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    BindingContext = item;
                    container.Children.Add(item, 0, 0);
                    dataGrid.ItemsSource = item.SearchResult;
                });
            });
        }

        private void TxtSearch_QuerySubmitted(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxQuerySubmittedEventArgs e)
        {

        }

        private void GridTextSearch_SelectedItemChanged(object sender, EventArgs e)
        {
            item.IsVisible = true;
            Task.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Selection is read when the callback runs, not when the event fired.
                    W_WorldData novel = gridTextSearch.SelectedItem as W_WorldData;
                    Navigation.PushAsync(new Shared.Detalj(novel, _translator));
                    // PushAsync is not awaited, so this hides the view as soon as navigation
                    // starts.
                    item.IsVisible = false;
                });
            });
        }

        private void DataGrid_SelectedItemChanged(object sender, EventArgs e)
        {
            var novel = (sender as PagedCollectionView).SelectedItem as W_WorldData;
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

        private void ClickableHtmlLabel_OnClicked(ClickableHtmlLabel obj)
        {
            // The clicked label's binding context is its row's novel.
            var novel = obj.BindingContext as W_WorldData;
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
