using System;
using System.Linq;
using System.Threading.Tasks;

using Comic.Modols.Modols.DbLibrary;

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
                if (!DataStore.AppLocalData.LocalSeries.FavoritNovels.Any())
                {
                    DataStore.AppLocalData.LocalSeries.LoadFavorits(Helper.GetWrapper(Modols.Translator.BoxNovelDotCom).GetFavoritUpdates());
                }
                Device.BeginInvokeOnMainThread(() => loader.IsVisible = false);
            });
            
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
                    var view = new Detalj((item.Serie as UserFavorit).Serie);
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
                var info = Helper.GetWrapper((item.Serie as UserFavorit).Translator).GetChapterInfo((item.Serie as UserFavorit).Query, (item.Serie as UserFavorit).SerieName);
                Device.BeginInvokeOnMainThread(() =>
                {
                    Helper.Reader(Navigation, info, (item.Serie as UserFavorit).Translator);
                    loader.IsVisible = false;
                });
            });
        }
    }
}
