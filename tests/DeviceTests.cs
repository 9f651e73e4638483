/*
 * Drives the app end to end through DeviceSession: each test opens a session for an account, sends
 * text commands and waits until the expected text is on screen. A command addresses an element by
 * the number that Number reports for the element shown with the given text. Some tests also read
 * the stored state through Api.As(account).Execute, so a result is checked both on screen and on
 * the server.
 */
using Comic.Modols;
using Xunit;

namespace Comic.Tests
{
    /// <summary>Sign-in, the source picker, paging, the menu.</summary>
    public class BrowseTests
    {
        [Fact]
        public void SignIn_BlankAccountAsksAgain_AccountShowsItsCoins()
        {
            // A blank account is refused: the error toast comes first, then the same prompt again.
            // Only a non-blank account reaches the source picker, showing a coin count of 10.
            using var device = new DeviceSession();
            device.WaitForLine("sign in: account?");
            device.Send("");
            device.WaitForLine("[toast] An error occured");
            device.WaitForLine("sign in: account?");
            device.Send("signin@test");
            device.WaitFor("picker: Choose Source", "label: 10");
        }

        [Fact]
        public void ChooseSource_FillsLatest_AndIsKeptOnTheUser()
        {
            using (var device = new DeviceSession("source@test"))
            {
                device.Send($"pick {device.Number("picker:")} 3");
                device.WaitFor("Fist of the Lantern Street");
            }
            // Once the first session is disposed, the user record read back from the server holds
            // the picked source in SourceSelector. A new session then shows that source's novel
            // and its picker label without any pick.
            Assert.Equal(Translator.NovelOver, Api.As("source@test").Execute(x => x.Authenticate("source@test", "")).SourceSelector);
            using var again = new DeviceSession("source@test");
            again.WaitFor("The Witch of Salt Marsh", "picker: Source Three");
        }

        [Fact]
        public void EndOfLatest_AddsTheNextPage()
        {
            // Source 1 starts with six latest novels. The end command on the list loads the next
            // page and appends it, so the count goes from 6 to 8 and a second-page novel appears.
            using var device = new DeviceSession("paging@test");
            device.Send($"pick {device.Number("picker:")} 1");
            device.WaitFor("list: 6 items");
            device.Send($"end {device.Number("list:")}");
            device.WaitFor("list: 8 items", "Clockwork Orchard");
        }

        [Fact]
        public void Menu_OpensSettingsWithThePicture_AndBrowseAgain()
        {
            // The account text carries a picture address after a space, and the settings page
            // shows that same address as its image.
            using var device = new DeviceSession("menu@test http://pictures.test/menu.png");
            device.Send("menu");
            device.WaitFor("=== Menu ===");
            device.Tap("Settings");
            device.WaitFor("=== Settings ===", "image: http://pictures.test/menu.png");
            device.Send("menu");
            device.WaitFor("=== Menu ===");
            device.Tap("Browse");
            device.WaitFor("picker: Choose Source");
        }
    }

    /// <summary>A novel's details, favourites.</summary>
    public class NovelTests
    {
        /// <summary>
        /// Picks source 1 and waits for its six latest novels, so the list exists before the
        /// select. It then opens the novel at index and waits for its name label. The session comes
        /// back still open, and the caller disposes it.
        /// </summary>
        private static DeviceSession OpenNovel(string account, int index, string name)
        {
            var device = new DeviceSession(account);
            device.Send($"pick {device.Number("picker:")} 1");
            device.WaitFor("list: 6 items");
            device.Send($"select {device.Number("list:")} {index}");
            device.WaitFor($"label: {name}");
            return device;
        }

        [Fact]
        public void SelectNovel_ShowsDetails_AndMarksReadAndLockedChapters()
        {
            using var device = OpenNovel("details@test", 0, "The Lantern of Ash Hollow");
            // The multi-line expectations check neighbouring labels: the chapter count 4 just
            // before Chs, and the two genres in order.
            device.WaitFor("label: 4\nlabel: Chs", "burn with the memories of the dead", "label: fantasy\nlabel: mystery");

            // Reading chapter 1 is what marks it read. The chapters tab is checked only after
            // leaving to the list, opening another novel and reopening this one, so the marks come
            // from freshly opened details: right.png for read, chapterLock.png for locked.
            device.Tap("tool: Read");
            device.WaitFor("Chapter 1: The Last Wick");
            device.Send("back");
            device.WaitFor("=== Detalj ===");
            device.Send("back");
            device.Send($"select {device.Number("list:")} 1");
            device.WaitFor("label: Iron Petal Knight");
            device.Send("back");
            device.Send($"select {device.Number("list:")} 0");
            device.WaitFor("label: The Lantern of Ash Hollow");
            device.Tap("tab: Chapters");
            device.WaitFor("list: 4 items", "item 0: Chapter 1: The Last Wick | right.png\n", "item 1: Chapter 2: Smoke on the River | chapterLock.png\n");
        }

        [Fact]
        public void FavoritToolbarItem_AddsAndRemoves()
        {
            using var device = OpenNovel("favorit@test", 2, "Seven Doors Down");
            // The toolbar item's text flips after each tap, and the server's favourites follow:
            // one entry named after the novel, then none.
            device.Tap("tool: Add Favorit");
            device.WaitFor("tool: Remove Favorit");
            Assert.Equal("Seven Doors Down", Api.As("favorit@test").Execute(x => x.GetFavorits()).Single().SerieName);
            device.Tap("tool: Remove Favorit");
            device.WaitFor("tool: Add Favorit");
            Assert.Empty(Api.As("favorit@test").Execute(x => x.GetFavorits()));
        }

        [Fact]
        public void FavoritesTab_ShowsNewChaptersAndProgress_OpensDetailsAndReader()
        {
            using var device = OpenNovel("favorites@test", 3, "Skybound Caravan");
            device.Tap("tool: Add Favorit");
            device.WaitFor("tool: Remove Favorit");
            device.Send("back");
            device.Tap("tab: favorit.png");
            // The row shows 4 before the name, then the source and the progress Chapter 1 of 4.
            // The Continue button's number varies, so the pattern accepts any digits.
            device.WaitForMatch(@"item 0: .*\| 4 \| Skybound Caravan \| Source: \| Source One \| Chapter 1 of 4 \| \[\d+\] button: Continue");
            device.Send($"select {device.Number("list:")} 0");
            device.WaitFor("label: Skybound Caravan");
            device.Send("back");
            device.Tap("button: Continue");
            device.WaitFor("Chapter 1: Loading the Gondolas");
        }
    }

    /// <summary>The two searches.</summary>
    public class SearchTests
    {
        /// <summary>
        /// Waits for the expected latest count so the source is loaded before switching to the
        /// search tab.
        /// </summary>
        private static DeviceSession OpenSearch(string account, int source, int latest)
        {
            var device = new DeviceSession(account);
            device.Send($"pick {device.Number("picker:")} {source}");
            device.WaitFor($"list: {latest} items");
            device.Tap("tab: search.png");
            return device;
        }

        [Fact]
        public void SearchBox_ByTextGenresAndNextPage()
        {
            // Text matching ignores case, so door finds Seven Doors Down. Clearing the text leaves
            // the Adventure box as the only filter, giving three novels. The end command adds
            // nothing, so those three are the whole result.
            using var device = OpenSearch("search@test", 1, 6);
            device.Send($"type {device.Number("search:")} door");
            device.WaitFor("list: 1 items", "Seven Doors Down");
            device.Send($"type {device.Number("search:")} ");
            device.Send($"check {device.Number("check: [ ] Adventure")}");
            device.WaitFor("list: 3 items", "Skybound Caravan", "Clockwork Orchard");
            device.Send($"end {device.Number("list:")}");
            device.WaitFor("list: 3 items");
        }

        [Fact]
        public void SearchDetalj_FiltersByStateGenreAndTag_OrSuggestsByText()
        {
            // The boxes below filter only while Use filter is checked. Completed alone leaves one
            // novel. Unchecking it (its line now reads [x]) and checking Horror gives two, and
            // Popular narrows them to one. With Use filter unchecked again, typed text gives
            // results by name.
            using var device = OpenSearch("filter@test", 4, 4);
            device.Send($"check {device.Number("check: [ ] Use filter")}");
            device.Send($"check {device.Number("check: [ ] Completed")}");
            device.WaitFor("list: 1 items", "Signal From the Deep Station");
            device.Send($"check {device.Number("check: [x] Completed")}");
            device.Send($"check {device.Number("check: [ ] Horror")}");
            device.WaitFor("list: 2 items");
            device.Send($"check {device.Number("check: [ ] Popular")}");
            device.WaitFor("list: 1 items", "Haunted Inn of the Pine Road");
            device.Send($"check {device.Number("check: [x] Use filter")}");
            device.Send($"type {device.Number("search:")} frost");
            device.WaitFor("Rebirth of the Frost Empress");
            device.Send($"select {device.Number("list:")} 0");
            device.WaitFor("label: Rebirth of the Frost Empress");
        }
    }
}
