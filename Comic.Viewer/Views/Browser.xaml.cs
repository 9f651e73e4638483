/*
 * Hosts a tabbed page with a source picker. At construction it asks for a login and, once a user
 * is returned, binds the page to that user's saved source and starts a repeating ad request for
 * non-premium users. Changing the source saves it on the user and marks the update and search tabs
 * for rebuilding. Tab switches rerun the picker handler and then clear the mark for the tab being
 * shown. The continue-reading button loads the last-read chapter off the UI thread and pushes a
 * reader page.
 */
using Comic.Modols;
using Comic.Modols.Interface.API;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Comic.Viewer.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Browser : ContentPage
    {
        /// <summary>
        /// Set when the source changes so the update container is rebuilt; it stays set, and
        /// rebuilds repeat on each handler call, until tab 0 is selected.
        /// </summary>
        private bool refreshUpdate = false;
        /// <summary>
        /// Same as refreshUpdate, but for the search container; cleared when tab 2 is selected.
        /// </summary>
        private bool refreshSearch = false;

        public Browser()
        {
            Helper.LoadValueConverters(this);
            InitializeComponent();
            // Index 0 is a placeholder meaning no source. Indices 1 to 5 must stay in the same
            // order as the translator mappings in Databind and Source_SelectedIndexChanged.
            Source.Items.Add("Choose Source");
            Source.Items.Add("Source One");
            Source.Items.Add("Source Two");
            Source.Items.Add("Source Three");
            Source.Items.Add("Source Four");
            Source.Items.Add("Source Five");
            tabHost.SelectedIndex = 0;

            // Assigned before OnLoginClick below so the login result reaches this page. A null
            // user reopens the login prompt, so the page is bound only after a successful login.
            DataStore.AppSettings.OnLoginComplete = (user, error) =>
            {
                if (user == null)
                    Device.BeginInvokeOnMainThread(() => DataStore.AppSettings.OnLoginClick());
                else
                    Device.BeginInvokeOnMainThread(() => Databind());
            };
            DataStore.AppSettings.OnLoginClick();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void Databind()
        {
            // Setting Source.SelectedIndex below raises Source_SelectedIndexChanged when the value
            // changes, and that handler builds the tab contents for the saved source.
            continueReadGrid.BindingContext = DataStore.CurrentUserView;

            if (DataStore.CurrentUserView.User.SourceSelector == Translator.BoxNovelDotCom)
                Source.SelectedIndex = 1;
            else if (DataStore.CurrentUserView.User.SourceSelector == Translator.NoveLive)
                Source.SelectedIndex = 2;
            else if (DataStore.CurrentUserView.User.SourceSelector == Translator.NovelOver)
                Source.SelectedIndex = 3;
            else if (DataStore.CurrentUserView.User.SourceSelector == Translator.ReadLightNovel)
                Source.SelectedIndex = 4;
            else if (DataStore.CurrentUserView.User.SourceSelector == Translator.FullNovelTranslator)
                Source.SelectedIndex = 5;
            else
                Source.SelectedIndex = 0;

            if (DataStore.CurrentUserView.User.UserType != UserType.Premium)
            {
                // Non-premium users get a repeating timer whose callback requests a new ad on the
                // main thread.
                Helper.CreateTimer(this, () =>
                {
                    Device.BeginInvokeOnMainThread(() => DataStore.AppSettings.RequestNewAdd());
                }, 2000000, true);
            }
        }

        private void Source_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Tab switches call this handler before a user exists, so it returns early until login
            // has bound a user.
            if (DataStore.CurrentUserView.User == null || Source.SelectedIndex == -1)
                return;

            // Index 0 leaves translator null. Example: the saved source is NoveLive and the
            // placeholder is picked, so null differs from NoveLive, the source is cleared and
            // saved, and both containers end up empty.
            Translator? translator = null;
            if (Source.SelectedIndex == 1)
                translator = Translator.BoxNovelDotCom;
            else if (Source.SelectedIndex == 2)
                translator = Translator.NoveLive;
            else if (Source.SelectedIndex == 3)
                translator = Translator.NovelOver;
            else if (Source.SelectedIndex == 4)
                translator = Translator.ReadLightNovel;
            else if (Source.SelectedIndex == 5)
                translator = Translator.FullNovelTranslator;

            if (translator != DataStore.CurrentUserView.User.SourceSelector)
            {
                refreshUpdate = true;
                refreshSearch = true;
                DataStore.CurrentUserView.User.SourceSelector = translator;
                // The save is started but not awaited, so the UI rebuild below does not wait for
                // it.
                DataStore.Db.ExecuteAsync<User>(x => x.SaveUser(DataStore.CurrentUserView.User));
            }

            // The container is also rebuilt when it is empty, which fills it on the first call
            // even if the source did not change.
            if (refreshUpdate || !ItemContainer.Children.Any())
            {
                ItemContainer.Children.Clear();
                if (DataStore.CurrentUserView.User.SourceSelector != null)
                    switch (DataStore.CurrentUserView.User.SourceSelector)
                    {
                        case Translator.BoxNovelDotCom:
                        case Translator.NoveLive:
                        case Translator.NovelOver:
                        case Translator.ReadLightNovel:
                        case Translator.FullNovelTranslator:
                            ItemContainer.Children.Add(Helper.GetView(DataStore.CurrentUserView.User.SourceSelector, XamlType.Update));
                            // The favorites view is added only once and is not replaced when the
                            // source changes.
                            if (!FavoritContainer.Children.Any())
                                FavoritContainer.Children.Add(new Tabs.Shared.Favorit());
                            break;
                    }
            }

            if (refreshSearch || !SearchContainer.Children.Any())
            {
                SearchContainer.Children.Clear();
                if (DataStore.CurrentUserView.User.SourceSelector != null)
                    switch (DataStore.CurrentUserView.User.SourceSelector)
                    {
                        case Translator.BoxNovelDotCom:
                        case Translator.NoveLive:
                        case Translator.NovelOver:
                        case Translator.ReadLightNovel:
                        case Translator.FullNovelTranslator:
                            SearchContainer.Children.Add(Helper.GetView(DataStore.CurrentUserView.User.SourceSelector, XamlType.Search));
                            break;
                    }
            }
        }

        private void tabHost_SelectedTabIndexChanged(object sender, SelectedPositionChangedEventArgs e)
        {
            // Reuses the picker handler to rebuild any flagged or empty container; the handler
            // ignores its sender and event arguments.
            Source_SelectedIndexChanged(null, null);
            if (tabHost.SelectedIndex == 2)
                refreshSearch = false;
            else if (tabHost.SelectedIndex == 0)
                refreshUpdate = false;
        }

        private void btnContinueRead_Clicked(object sender, EventArgs e)
        {
            DataStore.AppSettings.Loading(true);
            // Fetching chapter info runs on a worker thread. Any failure only hides the loading
            // indicator and does not open a reader.
            Task.Run(() =>
            {
                try
                {
                    W_WorldData model = Helper.GetWrapper(DataStore.CurrentUserView.LastRead.Serie.Translator).GetChapterInfo(DataStore.CurrentUserView.LastRead.Serie.Query, DataStore.CurrentUserView.LastRead.Serie.SerieName);
                    // The reader is built on the worker thread but pushed on the main thread,
                    // where the loading indicator is also hidden.
                    Tabs.Shared.ReadChapter reader = new Tabs.Shared.ReadChapter(model, DataStore.CurrentUserView.LastRead.Serie.Translator, null);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(reader);
                        DataStore.AppSettings.Loading(false);
                    });
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() => DataStore.AppSettings.Loading(false));
                }
            });
        }

        private void btnCoins_Clicked(object sender, EventArgs e)
        {
            // Coins are earned through the app's reward request; the page itself keeps no coin
            // state.
            DataStore.AppSettings.RequestReward();
        }
    }
}
