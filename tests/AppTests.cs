using System.Collections.ObjectModel;
using System.ComponentModel;
using Comic.Modols;
using Comic.Modols.Modols;
using Comic.Modols.Modols.DbLibrary;
using Comic.Viewer;
using Comic.Viewer.Controllers;
using Comic.Viewer.Droid;
using Comic.Viewer.Droid.Services;
using Comic.Viewer.ViewModels;
using Comic.Viewer.Views.Tabs.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Comic.Tests
{
    /// <summary>
    /// The app started in this process on the Android stand-in, signed in as platform@test, for what
    /// the device can't reach: the platform calls no page makes, and the rules under the pages.
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Filled from whichever thread prints, so every read and write locks the list.
        /// </summary>
        public readonly List<string> Printed = new();

        public Phone()
        {
            // Reading the field runs Shared's static initializer, which starts the server once per
            // process and disposes it at exit.
            _ = Shared.Server;
            global::Android.Device.Print = line => { lock (Printed) Printed.Add(line); };
            new Thread(() => MainThread.Run(TimeSpan.FromMilliseconds(100), () => true)) { IsBackground = true }.Start();
            MainThread.Post(() => new MainActivity().PerformCreate(null));
            // Device.Account stays null until the app asks for an account; calling it on the main
            // thread gives the answer.
            Until(() => global::Android.Device.Account != null);
            MainThread.Post(() => global::Android.Device.Account("platform@test"));
            Until(() => DataStore.CurrentUserView.User != null);
        }

        /// <summary>
        /// Polls every 50 ms and throws TimeoutException after the deadline; done is checked before
        /// the clock, so a condition that turns true late still counts.
        /// </summary>
        public static void Until(Func<bool> done, int seconds = 30)
        {
            for (var until = DateTime.Now.AddSeconds(seconds); !done(); Thread.Sleep(50))
                if (DateTime.Now > until) throw new TimeoutException();
        }

        public bool Shown(string line) { lock (Printed) return Printed.Contains(line); }
    }

    public class AppTests(Phone phone) : IClassFixture<Phone>
    {
        /// <summary>
        /// Signs in again as the same account to read the user record the server holds, not the
        /// app's copy.
        /// </summary>
        private static User Stored() => Api.As("platform@test").Execute(x => x.Authenticate("platform@test", ""));

        [Fact]
        public async Task PlatformCalls_OfSettings()
        {
            var settings = DataStore.AppSettings;
            Assert.True(settings.IsOnline());
            // Phone is shared, so this holds only while nothing earlier in the process has granted
            // storage permission.
            Assert.False(settings.CheckPermission());
            Assert.True(await settings.ValidateStoragePermission());
            Assert.True(settings.CheckPermission());

            settings.Loading(true);
            Assert.True(phone.Shown("[loading]"));
            settings.Loading(false);
            settings.FullScrean();
            // Masking with 4 checks only that bit, whatever other flags FullScrean sets.
            Assert.Equal(4, (int)MainActivity.CurrentActivity.Window.DecorView.SystemUiVisibility & 4);

            // The review is asked for until the user says yes, then never again for that user.
            settings.OpenStoreListing();
            Phone.Until(() => global::Android.Device.Answer != null);
            global::Android.Device.Answer(false);
            settings.OpenStoreListing();
            Phone.Until(() => global::Android.Device.Answer != null);
            global::Android.Device.Answer(true);
            Phone.Until(() => phone.Shown("[store] com.talvevo.apps.novel_lator"));
            settings.OpenStoreListing();
            // Once the user has said yes, no dialog should open, so the test waits a fixed second;
            // waiting for null would pass at once.
            Thread.Sleep(1000);
            Assert.Null(global::Android.Device.Answer);
        }

        [Fact]
        public void Unlock_CostsACoinButNotForHavelyUsers_RewardAddsTen()
        {
            // Worked with 20 coins: Unlock gives 19 on the app and the server, the Havely unlock
            // leaves 19, and the reward gives 29, coins + 9.
            var view = DataStore.CurrentUserView;
            var changed = 0;
            view.OnCoinsChanged = () => changed++;
            var coins = view.Coins;
            view.Unlock();
            Assert.Equal((coins - 1, coins - 1m), (view.Coins, Stored().DownloadCoins));
            view.User.UserType = UserType.Havely;
            view.Unlock();
            view.User.UserType = UserType.User;
            Assert.Equal(coins - 1, view.Coins);
            view.RewardVideo();
            // A count of 1 shows that only RewardVideo raised OnCoinsChanged; neither Unlock did.
            Assert.Equal((coins + 9, coins + 9m, 1), (view.Coins, Stored().DownloadCoins, changed));
            view.OnCoinsChanged = null;
        }

        [Fact]
        public void SearchFilter_IsBuiltFromTheCheckBoxes()
        {
            var search = new NovelSearchModuleView(Translator.ReadLightNovel) { FilterSearch = true };
            List<string> Found(string expected)
            {
                // Results can arrive after a checkbox change, so this polls until the sorted,
                // comma-joined names equal the expected list; the names come from the server's
                // data file.
                Phone.Until(() => string.Join(",", search.SearchResult.Select(x => x.Name).OrderBy(x => x)) == expected);
                return search.SearchResult.Select(x => x.Name).ToList();
            }
            search.States.Single(x => x.Text == "Completed").IsChecked = true;
            Found("Signal From the Deep Station");
            // One state at a time: OnGoing clears Completed.
            search.States.Single(x => x.Text == "OnGoing").IsChecked = true;
            Assert.False(search.States.Single(x => x.Text == "Completed").IsChecked);
            Found("Haunted Inn of the Pine Road,Mercenary of the Broken Crown,Rebirth of the Frost Empress");
            search.Genres.Single(x => x.Text == "Fantasy").IsChecked = true;
            Found("Mercenary of the Broken Crown,Rebirth of the Frost Empress");
            search.SearchTags.Single(x => x.Text == "Popular").IsChecked = true;
            Found("Rebirth of the Frost Empress");
            // Text is no filter for this source, and checked genres count only without text.
            search.SearchTags.Single(x => x.Text == "Popular").IsChecked = false;
            search.Text = "x";
            search.States.Single(x => x.Text == "OnGoing").IsChecked = false;
            // Fantasy is still checked here, yet all four novels return; clearing OnGoing removes
            // the last state filter.
            Found("Haunted Inn of the Pine Road,Mercenary of the Broken Crown,Rebirth of the Frost Empress,Signal From the Deep Station");
        }

        [Fact]
        public void PagedCollectionView_RendersInBatches_ThenReportsTheEnd()
        {
            // With five items in batches of two, the inner list grows to 2, 4, then 5 as each end
            // is reached, and the third end, with nothing left, raises OnLastItemViewed once.
            var items = new ObservableCollection<object>(Enumerable.Range(0, 5).Select(i => (object)$"item {i}"));
            var view = new PagedCollectionView { ItemDisplayCount = 2 };
            var ends = 0;
            view.OnLastItemViewed += (s, e) => ends++;
            MainThread.Post(() => view.ItemsSource = items);
            CollectionView List() => view.Children.OfType<CollectionView>().FirstOrDefault();
            int Rendered() => ((IList<object>)List()?.ItemsSource)?.Count ?? -1;
            // Fakes a scroll whose last visible item is the last one rendered, which asks for the
            // next batch.
            void End() => MainThread.Post(() => List().SendScrolled(new ItemsViewScrolledEventArgs { LastVisibleItemIndex = Rendered() - 1 }));
            Phone.Until(() => Rendered() == 2);
            End();
            Phone.Until(() => Rendered() == 4);
            End();
            Phone.Until(() => Rendered() == 5);
            End();
            Phone.Until(() => ends == 1);
            // A grown collection gets the next batch; a cleared one is rebuilt.
            MainThread.Post(() => items.Add("item 5"));
            Phone.Until(() => Rendered() == 6);
            MainThread.Post(() => { items.Clear(); items.Add("new 0"); items.Add("new 1"); items.Add("new 2"); });
            // Checking the first item makes sure the two rendered items are new ones, not a
            // leftover batch.
            Phone.Until(() => Rendered() == 2 && List().ItemsSource.Cast<object>().First().Equals("new 0"));

            // A selection before the source is set finds nothing; one right after renders batch by
            // batch up to the item, each item once.
            MainThread.Post(() => view = new PagedCollectionView { ItemDisplayCount = 2, SelectedItem = "item 3" });
            // Setting null first makes the next assignment a change, since "item 3" was already
            // set.
            MainThread.Post(() => { view.ItemsSource = Enumerable.Range(0, 5).Select(i => (object)$"item {i}").ToList(); view.SelectedItem = null; view.SelectedItem = "item 3"; });
            Phone.Until(() => "item 3".Equals(List()?.SelectedItem));
            // List() reads the captured variable, now the new view. Item 3 sits at index 3, which
            // takes two batches (item 0 to item 3); the assert compares against however many were
            // rendered, so it checks order and that nothing repeats.
            Assert.Equal(Enumerable.Range(0, Rendered()).Select(i => $"item {i}"), List().ItemsSource.Cast<object>());
        }

        [Fact]
        public void StartRatings_DrawsTheBarByRankAndRead()
        {
            var ratings = new StartRatings { Rank = 100 };
            Assert.Empty(ratings.Children);
            ratings.Read = 300;
            // Every change of Rank or Read replaces the single bar, so the test fetches it again
            // after each one.
            var bar = (AbsoluteLayout)ratings.Children.Single();
            var image = bar.Children.OfType<Image>().Single();
            // Laying out the image at 142 by 20 gives the bar its width of 142; the fill,
            // Children[0], is then 4 wide for rank 100 with 300 reads.
            image.Layout(new Rectangle(0, 0, 142, 20));
            Assert.Equal((4d, 20d, 142d), (bar.Children[0].WidthRequest, bar.Children[0].HeightRequest, bar.WidthRequest));
            ratings.Rank = 3000;
            bar = (AbsoluteLayout)ratings.Children.Single();
            bar.Children.OfType<Image>().Single().Layout(new Rectangle(0, 0, 142, 20));
            Assert.Equal(14d, bar.Children[0].WidthRequest);
            // No reads: the widest ratio, the full bar.
            ratings.Read = 0;
            bar = (AbsoluteLayout)ratings.Children.Single();
            bar.Children.OfType<Image>().Single().Layout(new Rectangle(0, 0, 142, 20));
            Assert.Equal(142d, bar.Children[0].WidthRequest);
        }

        [Fact]
        public void Reader_ListsAndUnlocksItsChaptersOnTheMainThread()
        {
            var wrapper = Translator.NovelOver.GetWrapper();
            var latest = wrapper.Latest(1)[0];
            bool? onMain = null;
            PropertyChangedEventHandler coins = (s, e) => { if (e.PropertyName == "Coins") onMain ??= MainThread.IsCurrent; };
            DataStore.CurrentUserView.PropertyChanged += coins;
            // The view is built on the test thread, not the main one, so a Coins change raised on
            // the building thread would record false.
            _ = new ReadNovelChapterModuleView(wrapper.GetChapterInfo(latest.QueryName, latest.Name), null, new ClickableWebView(), Translator.NovelOver);
            Phone.Until(() => onMain != null);
            // The handler is removed before the assert so that a failure does not leave it on the
            // shared user view.
            DataStore.CurrentUserView.PropertyChanged -= coins;
            Assert.True(onMain);
        }

        [Fact]
        public void Details_OfANovelTheSourceNoLongerHas_StopLoading()
        {
            Detalj page = null;
            MainThread.Post(() => page = new Detalj(new W_WorldData { QueryName = "gone", Name = "Gone" }, Translator.BoxNovelDotCom));
            // The null check and == false keep waiting until the page exists and its loader is
            // hidden.
            Phone.Until(() => page?.FindByName<LoaderIndicator>("loader").IsVisible == false);
            Assert.False(page.FindByName<ToolbarItem>("btnRead").IsEnabled);
        }

        [Fact]
        public void ChapterNotifier_RestartedWithoutAnIntent_Starts()
        {
            // Android restarts a sticky service with a null intent, so the call has to accept null
            // and still ask to stay sticky.
            Assert.Equal(global::Android.App.StartCommandResult.Sticky, new ChapterNotifier().OnStartCommand(null, global::Android.App.StartCommandFlags.None, 1));
        }
    }
}
