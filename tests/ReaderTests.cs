/*
 * Exercises the reader through DeviceSession, mostly on Source Five's novels opened by the Read
 * helper, and confirms stored progress, look and coins through Api. The coin tests follow one
 * balance: a new account shows 10, opening a locked chapter costs 1, and a reward video adds 10.
 * The last two classes sit in their own named collections because they wait on the app's timers.
 */
using Comic.Modols;
using Xunit;

namespace Comic.Tests
{
    /// <summary>Reading, the reader's look, coins, continue reading, ads.</summary>
    public class ReaderTests
    {
        /// <summary>Opens the reader on the first chapter of Source Five's novel at index.</summary>
        private static DeviceSession Read(string account, int index, string chapter)
        {
            // The chapter argument is just the text awaited after tapping Read, so a caller can
            // wait for a message or a look line instead.
            var device = new DeviceSession(account);
            device.Send($"pick {device.Number("picker:")} 5");
            device.WaitFor("list: 3 items");
            device.Send($"select {device.Number("list:")} {index}");
            device.WaitFor("tool: Read");
            device.Tap("tool: Read");
            device.WaitFor(chapter);
            return device;
        }

        private static void ShowControls(DeviceSession device)
        {
            // Tapping the reader shows its controls, and the slider appearing marks them ready.
            device.Tap("reader:");
            device.WaitFor("slider:");
        }

        [Fact]
        public void Read_MovesByButtonsListSliderAndScrolling_KeepsTheScroll()
        {
            using var device = Read("read@test", 2, "Chapter 1: Summoning Day");
            ShowControls(device);
            var slider = device.Number("slider:");
            // The elements numbered just after and just before the slider step to the next and
            // previous chapter. The bottom and top commands then do the same from the ends of the
            // chapter.
            device.Send($"tap {slider + 1}");
            device.WaitFor("Chapter 2: Steeped in Trouble");
            device.Send($"tap {slider - 1}");
            device.WaitFor("label: Chapter 1: Summoning Day");
            device.Send("bottom");
            device.WaitFor("label: Chapter 2: Steeped in Trouble");
            device.Send("top");
            device.WaitFor("label: Chapter 1: Summoning Day");
            device.Send($"slide {slider} 100");
            device.WaitFor("label: 100%");
            // The chapter list opened from menu.png jumps straight to chapter 4, at index 3.
            device.Send($"tap {device.Number("menu.png")}");
            device.Send($"select {device.Number("list:")} 3");
            device.WaitFor("label: Chapter 4");
            // The assertions read what the server stored, so the test waits three seconds after
            // scrolling before asking. The novel then holds 640 as chapter index 3's scroll and 3
            // as the current index.
            device.Send("scroll 640");
            Thread.Sleep(3000);
            var serie = Api.As("read@test").Execute(x => x.GetSerieByIdentifier("my-familiar-is-a-teapot", Translator.FullNovelTranslator)).Single();
            Assert.Equal(640m, serie.Chapters[3].ScrollY);
            Assert.Equal(3, serie.CurrentChapterIndex);
        }

        [Fact]
        public void ReaderLook_ColourAndSizeAreKeptForTheNovel()
        {
            using (var device = Read("look@test", 0, "Chapter 1: Flour Over Fate"))
            {
                ShowControls(device);
                // Each picker is addressed by its current text, which changes with every pick. A+
                // raises the font size by one, from 20 to 21, and a new session on the same novel
                // shows that look at once.
                device.Send($"pick {device.Number("picker: White")} 2");
                device.WaitFor("look: font(20, beige, Black)");
                device.Send($"pick {device.Number("picker: Sepia")} 1");
                device.WaitFor("look: font(20, Black, White)");
                device.Tap("button: A+");
                device.WaitFor("look: font(21, Black, White)");
            }
            using var again = Read("look@test", 0, "look: font(21, Black, White)");
        }

        [Fact]
        public void Coins_LockedChapterCostsOne_WithNoneTheRewardVideoUnlocksIt()
        {
            using (var device = Read("coins@test", 1, "Chapter 1: The Burned Library"))
            {
                // Leaving the reader twice reaches the page with the coin label: 10 less one for
                // the chapter just opened.
                device.Send("back");
                device.Send("back");
                device.WaitFor("label: 9");
            }
            var user = Api.As("coins@test").Execute(x => x.Authenticate("coins@test", ""));
            // With the stored coins set to zero, the next chapter can't be paid for, and the
            // reader shows the message instead of the text. The video's 10 coins then open the
            // chapter, and its cost leaves 9.
            user.DownloadCoins = 0;
            Api.As("coins@test").Execute(x => x.SaveUser(user));
            using var poor = Read("coins@test", 0, "You dont have enough coins");
            // WaitFor returns the text it saw, so the chapter's reader line can be checked as
            // absent.
            Assert.DoesNotContain("reader: Flour", poor.WaitFor("You dont have enough coins"));
            poor.Tap("Watch Video and earn 10 coins");
            poor.WaitForLine("[ad] reward video watched: 10 coins");
            poor.WaitFor("Chapter 1: Flour Over Fate");
            Assert.Equal(9, Api.As("coins@test").Execute(x => x.Authenticate("coins@test", "")).DownloadCoins);
        }

        [Fact]
        public void ContinueReading_OpensTheLastReadNovel()
        {
            // Opening and closing a reader session is enough to record the last-read novel that
            // Continue reopens.
            using (var device = Read("continue@test", 1, "Chapter 1: The Burned Library")) { }
            using var again = new DeviceSession("continue@test");
            again.WaitFor("button: Continue");
            again.Tap("button: Continue");
            again.WaitFor("Chapter 1: The Burned Library");
        }

        [Fact]
        public void RewardVideo_FromTheCoinsButton_AddsTenCoins()
        {
            using var device = new DeviceSession("reward@test");
            // The coin button plays a reward video that raises a new account's 10 coins to 20.
            device.Tap("button: +");
            device.WaitForLine("[ad] reward video shown");
            device.WaitFor("label: 20");
        }
    }

    /// <summary>Tests that wait out the app's own long timers: each alone in its collection, beside the others.</summary>
    [Collection("interstitial")]
    public class InterstitialTests
    {
        [Fact]
        public void Interstitial_ShowsForNonPremiumUsers()
        {
            using var device = new DeviceSession("interstitial@test");
            device.WaitForLine("[ad] interstitial", 2100);
        }
    }

    [Collection("notifier")]
    public class NotifierTests
    {
        [Fact]
        public void ChapterNotifier_TellsOfNewChaptersOfFavourites_AndStoresThem()
        {
            using var device = new DeviceSession("notifier@test");
            device.Send($"pick {device.Number("picker:")} 3");
            device.WaitFor("list: 3 items");
            device.Send($"select {device.Number("list:")} 1");
            device.WaitFor("tool: Add Favorit");
            device.Tap("tool: Add Favorit");
            device.WaitFor("tool: Remove Favorit");
            // The notice for three new chapters is awaited with its own limit after adding the
            // favourite. The two-second sleep gives the app time to store the new-chapter marks
            // before they are counted.
            device.WaitForLine("[notification] Quiet Days at Fern Station: Has 3 new chapter", 700);
            Thread.Sleep(2000);
            var serie = Api.As("notifier@test").Execute(x => x.GetFavorits()).Single();
            Assert.Equal(3, serie.Chapters.Count(c => c.IsNewAdded));
        }
    }
}
