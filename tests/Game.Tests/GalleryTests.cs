/*
 * Each test first builds a data folder: it boots the game, changes SaveData at the title and lets
 * the game's own save code write it. It then boots again on that folder and walks title → GALLERY
 * with GameRun input. The tests check the gallery menu's locks, the event CG album, mini-game and
 * ASMR replays, the cheki-by-slot selector, the tutorial list, the staff credit and the license.
 * They read private and public fields through reflection and match logged lines. Each test deletes
 * the folder it made once its run has been disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Bar.MiniGame;
using DRAVOVIA.Game;
using DRAVOVIA.Gallery;
using DRAVOVIA.ListSelector;
using DRAVOVIA.Save;
using DRAVOVIA.Scene;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The gallery (title → GALLERY).
    public class GalleryTests
    {
        static GBSystem Sys => GBSystem.Instance;

        /// <summary>
        /// Unlike the other files' helper, this one also finds public fields. A missing field makes
        /// GetField return null, and the GetValue call then throws NullReferenceException.
        /// </summary>
        static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// Null while no GalleryScene is loaded.
        /// </summary>
        static GalleryScene Gallery => UnityEngine.Object.FindObjectOfType<GalleryScene>();

        // A data folder whose SaveData the game's own save code wrote after `set` changed it at the title.
        static string Data(Action<SaveData> set)
        {
            // Each call gets a new temp folder, so tests never share save data.
            var dir = Path.Combine(Path.GetTempPath(), "gb-gallery-" + Guid.NewGuid().ToString("N"));
            using (var run = new GameRun(dataDir: dir))
            {
                // The title BGM marks the title as reached before set changes the loaded SaveData.
                run.UntilShown("[sound] BGM: Title");
                set(Sys.RefSaveData());
                // The run is disposed only after the Save sound is logged, so the file is complete
                // before the folder is booted again.
                Sys.Save();
                run.UntilShown("[sound] SE: Save");
            }
            // The caller boots on the folder and deletes it afterwards.
            return dir;
        }

        // Boots on the folder and goes title → GALLERY.
        static GameRun ToGallery(string dir)
        {
            var run = new GameRun(dataDir: dir);
            // Waits for the first scene to finish, plus 30 frames, before sending input to the
            // title.
            run.UntilShown("[finish first scene]").Do("wait 30");
            // the title's cursor starts on LOADGAME when a game is saved, else on NEWGAME
            for (int i = Sys.RefSaveData().HasSavedGameData() ? 1 : 0; i < 2; i++) run.Do("Down", "wait 5");
            // After the gallery BGM starts, 90 more frames let the menu settle before the test
            // sends input.
            run.Do("A").UntilShown("[sound] BGM: Gallery").Do("wait 90");
            return run;
        }

        /// <summary>
        /// Matches anywhere in a line, so a prefix such as "[log] " does not matter.
        /// </summary>
        static int Count(GameRun run, string text) => run.Lines.Count(l => l.Contains(text));

        [Fact]
        public void MenuLocksReplaysUntilACastIsClearedAndBGoesBackToTheTitle()
        {
            // Nothing is changed, so the gallery shows a save with no route cleared.
            var dir = Data(s => { });
            using (var run = ToGallery(dir))
            {
                var items = Get<List<TextPanel>>(Gallery, "m_menuItemList");
                // Eight menu items; Back is the last, at index 7.
                Assert.Equal(8, items.Count);
                Assert.True(run.Shown("[text] text: Extra eventcg") && run.Shown("[text] text: Extra license"), string.Join("\n", run.Lines.TakeLast(30)));
                // ASMR and mini-game are locked: their label is blank and A beeps
                Assert.True(Get<UnityEngine.UI.Image>(items[1], "m_lockedImage").gameObject.activeSelf);
                Assert.True(Get<UnityEngine.UI.Image>(items[2], "m_lockedImage").gameObject.activeSelf);
                // The third entry has no lock image in this save.
                Assert.False(Get<UnityEngine.UI.Image>(items[3], "m_lockedImage").gameObject.activeSelf);
                // Down moves to the first locked entry; A beeps and the album stays closed.
                run.Do("Down", "wait 5", "A", "wait 30");
                Assert.True(run.Shown("[sound] SE: Beep"));
                Assert.False(Get<Album>(Gallery, "m_album").gameObject.activeSelf);

                // B moves to Back, then B returns to the title
                run.Do("B", "wait 5");
                // The first B only moves the cursor to Back; the second B, on Back, leaves for the
                // title.
                Assert.Equal(7, Get<int>(Gallery, "m_select"));
                run.Do("B").UntilShown("[scene] unloaded GalleryScene");
                Assert.True(run.Shown("[scene] loaded TitleScene"));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void EventCGAlbumShowsUnlockedCGsPagesThemAndSavesWhatWasSeen()
        {
            var dir = Data(s =>
            {
                // Two CGs are NEW and one is already seen, to tell apart marking on sight from the
                // stored state.
                s.SetEventCGUnlockState((int)EventCG.CGType.KANA_BIRTHDAY, GalleryUnlockState.UNLOCKED_NEW);
                s.SetEventCGUnlockState((int)EventCG.CGType.KANA_HOLIDAY_AFTER_1, GalleryUnlockState.UNLOCKED);
                s.SetEventCGUnlockState((int)EventCG.CGType.KANA_PROPOSE, GalleryUnlockState.UNLOCKED_NEW);
            });
            using (var run = ToGallery(dir))
            {
                run.Do("A", "wait 30");
                var album = Get<Album>(Gallery, "m_album");
                Assert.True(album.gameObject.activeSelf);
                // Seven items are shown on the first tab.
                Assert.Equal(7, Get<List<AlbumItem>>(album, "m_displayedItem").Count);   // Kana's tab
                Assert.True(run.Shown("[text] text: CG：kana birthday") && run.Shown("[text] text: CG：kana holiday after 1"));

                // a locked CG beeps and opens nothing
                run.Do("Right", "wait 5", "Right", "wait 5", "A", "wait 20");
                Assert.Equal(1, Count(run, "[sound] SE: Beep"));
                var zoomed = Get<UnityEngine.UI.Image>(album, "m_zoomedImage");
                Assert.False(zoomed.gameObject.activeSelf);

                // the unlocked one opens full screen; A pages to its second image, then back to the album
                run.Do("Left", "wait 5", "A", "wait 30");
                Assert.True(zoomed.gameObject.activeSelf);
                run.Do("A", "wait 60");
                Assert.Equal(1, Get<int>(album, "m_imageIndex"));
                run.Do("A", "wait 30");
                Assert.False(zoomed.gameObject.activeSelf);

                // leaving the NEW item marked it seen; leaving the album saves
                run.Do("B").UntilShown("[sound] SE: Save");
                Assert.False(album.gameObject.activeSelf);
            }
            // A new boot on the same folder reads the states back from disk, not from the run that
            // changed them.
            using (var run = new GameRun(dataDir: dir))
            {
                run.UntilShown("[sound] BGM: Title");
                // The cursor starts on the birthday CG, so it was passed over and stored as seen.
                Assert.Equal(GalleryUnlockState.UNLOCKED, Sys.RefSaveData().GetEventCGUnlockState((int)EventCG.CGType.KANA_BIRTHDAY));
                // the cursor never reached the propose CG: it stays NEW
                Assert.Equal(GalleryUnlockState.UNLOCKED_NEW, Sys.RefSaveData().GetEventCGUnlockState((int)EventCG.CGType.KANA_PROPOSE));
            }
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Kana's route is marked cleared, and her ASMR and mini-game entries unlocked, so both
        /// replays can be picked.
        /// </summary>
        static string Cleared() => Data(s =>
        {
            s.SetClearRoute((int)EndingType.KANA);
            s.SetASMRUnlock((int)EndingType.KANA);
            s.SetMiniGameUnlock((int)EndingType.KANA);
        });

        [Fact]
        public void MiniGameReplayRunsInTheGameRoomWithoutPaymentAndPauseBackReturnsToTheAlbum()
        {
            var dir = Cleared();
            using (var run = ToGallery(dir))
            {
                // Money and Kana's likability are read before the replay and compared after it, to
                // show the replay pays nothing and changes nothing.
                int money = Sys.RefGameData().GetMoney();
                float likability = Sys.RefGameData().GetLikability(CharID.KANA);
                // Two Downs reach the mini-game entry.
                run.Do("Down", "wait 5", "Down", "wait 5", "A", "wait 30");
                var album = Get<Album>(Gallery, "m_album");
                var replay = Get<GalleryMiniGame>(album, "m_miniGame");

                // Hand Sumo: normal or drunk is asked; Down picks drunk
                run.Do("Right", "wait 5", "A", "wait 20");
                Assert.True(run.Shown("[text] text: Minigame situation normal") && run.Shown("[text] text: Minigame situation drunk"));
                run.Do("Down", "wait 5", "A").UntilShown("[sound] BGM: Handsumo");
                // The logged start line shows the situation picked with Down: drunk is True,
                // swimwear False.
                Assert.True(run.Shown("Start Mini Game : HAND_SUMO, Chara : KANA, IsSwimwear : False, IsDrunk : True"));
                Assert.IsType<HandSumo>(Get<MiniGameBase>(replay, "m_miniGame"));
                // The replay puts the game in the bar while it runs; after the return IsInBar is
                // false again.
                Assert.True(Sys.RefGameData().IsInBar());
                Assert.False(album.gameObject.activeInHierarchy);                 // the album is hidden and takes no input

                // A while the game runs does not reach the album
                run.Do("wait 60", "A", "wait 60");
                // One start line only: the A presses during the game did not make the hidden album
                // start another.
                Assert.Equal(1, Count(run, "Start Mini Game"));

                // Start opens the pause menu; its Back returns to the album
                run.Do("Start", "wait 20");
                Assert.True(Sys.IsPauseMenuActive());
                // Down, Down, A picks the pause menu's Back. The gallery BGM logged a second time
                // (after the one on entering) marks the return.
                run.Do("Down", "wait 5", "Down", "wait 5", "A").Until(() => run.Lines.Count(l => l == "[sound] BGM: Gallery") == 2, 10, "BGM Gallery");
                run.Do("wait 90");
                Assert.True(album.gameObject.activeInHierarchy);
                Assert.False(Sys.RefGameData().IsInBar());
                Assert.Equal(money, Sys.RefGameData().GetMoney());
                Assert.Equal(likability, Sys.RefGameData().GetLikability(CharID.KANA));
                // No stat line and no error line in the whole run: the replay records no
                // achievement.
                Assert.DoesNotContain(run.Lines, l => l.StartsWith("[steam]") || l.StartsWith("[error]"));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ASMRReplayRunsThePickedCastsSessionAndReturnsToTheAlbum()
        {
            // Only Rin is cleared, so Kana's ASMR tab stays locked.
            var dir = Data(s =>
            {
                s.SetClearRoute((int)EndingType.RIN);
                s.SetASMRUnlock((int)EndingType.RIN);
            });
            using (var run = ToGallery(dir))
            {
                // One Down reaches the ASMR entry.
                run.Do("Down", "wait 5", "A", "wait 30");
                var album = Get<Album>(Gallery, "m_album");
                // Kana's tab is locked; R goes to Rin's
                run.Do("A", "wait 20");
                Assert.True(run.Shown("[sound] SE: Beep"));
                // R switches to Rin's tab, Right picks an entry, and A starts it.
                run.Do("R", "wait 10", "Right", "wait 5", "A", "wait 120");
                Assert.True(run.Shown("[Start ASMR] Chara : RIN, IsDrunk : True, Name : RIN_4212001_0_0"));
                // The replay sets Rin as the cast character for the session.
                Assert.Equal(CharID.RIN, Sys.RefGameData().GetCastCharacter());
                run.Do("A", "A", "wait 60");                     // the guide, then the session
                Assert.Equal(1, Count(run, "[Start ASMR]"));    // the album does not take the A
                // Up to 10 rounds of A and 90 frames, until the gallery BGM is logged a second
                // time.
                for (int i = 0; i < 10 && run.Lines.Count(l => l == "[sound] BGM: Gallery") < 2; i++) run.Do("A", "wait 90");
                Assert.True(run.Shown("[text] text: おつかれさま。"));
                run.Do("wait 90");
                Assert.True(album.gameObject.activeInHierarchy);
                Assert.DoesNotContain(run.Lines, l => l.StartsWith("[error]"));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ChekiBySaveSlotOpensASavedSlotsChekiAndRefusesAnEmptySlot()
        {
            var dir = Data(s =>
            {
                // Two chekis are stored in the game data. Storing slot index 2 then writes that
                // game into the third slot, which the test later opens.
                Sys.RefGameData().SaveCheki(0, new Texture2D(300, 400, TextureFormat.RGBA32, false), 1);
                Sys.RefGameData().SaveCheki(1, new Texture2D(300, 400, TextureFormat.RGBA32, false), 2);
                Sys.UpdateSaveSlot(2);
            });
            using (var run = ToGallery(dir))
            {
                // Three Downs reach the cheki-by-slot entry.
                run.Do("Down", "wait 5", "Down", "wait 5", "Down", "wait 5", "A", "wait 30");
                var selector = Get<GalleryChekiSelector>(Gallery, "m_galleryChekiSelector");
                Assert.True(run.Shown("[text] slotNumber: No.10"));
                var list = Get<ChekiListSelector>(selector, "m_chekiListSelector");

                // The first slot holds no game, so A beeps and the cheki list stays hidden.
                run.Do("A", "wait 20");                                  // slot 1 is empty
                Assert.True(run.Shown("[sound] SE: Beep"));
                Assert.False(list.gameObject.activeSelf);

                // Two Downs from the first slot reach the third, the one stored at the title.
                run.Do("Down", "wait 5", "Down", "wait 5", "A", "wait 30");   // slot 3 holds a game
                Assert.True(list.gameObject.activeSelf);
                // Exactly the two chekis stored at the title can be selected.
                Assert.Equal(2, Get<List<ChekiItem>>(list, "m_chekiItems").Count(x => x.IsSelectable));

                // The first B closes the cheki list, the second closes the selector, and the
                // gallery returns to its menu.
                run.Do("B", "wait 30", "B", "wait 30");
                Assert.True(selector.IsDone);
                Assert.Equal("MENU", Get<object>(Gallery, "m_state").ToString());
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TutorialListShowsACompletedTutorialAgainAndHidesAnUncompletedOne()
        {
            // Only DRINK is completed, so every other tutorial is listed under the ？？？ label.
            var dir = Data(s => s.SetCompleteTutorial(TutorialType.DRINK));
            using (var run = ToGallery(dir))
            {
                // Four Downs reach the tutorial list entry.
                for (int i = 0; i < 4; i++) run.Do("Down", "wait 5");
                run.Do("A", "wait 30");
                Assert.True(run.Shown("[text] text: ？？？") && run.Shown("[text] text: チュートリアル：drink"));

                // A on the first entry, which is not completed, beeps and opens no tutorial, so
                // IsTutorialDone stays true.
                run.Do("A", "wait 20");                                  // PAYDAY is not completed
                Assert.Equal(1, Count(run, "[sound] SE: Beep"));
                Assert.True(Sys.IsTutorialDone());

                // Down moves to the completed DRINK entry; while it is open, IsTutorialDone is
                // false.
                run.Do("Down", "wait 5", "A", "wait 60");
                Assert.True(run.Shown("[text] text: drinkの説明。"));
                Assert.False(Sys.IsTutorialDone());
                run.Do("A", "wait 60");                                  // closes it, and does not open it again
                Assert.True(Sys.IsTutorialDone());
                // The tutorial's text was logged only once: the A that closed it did not open it
                // again.
                Assert.Equal(1, Count(run, "[text] text: drinkの説明。"));

                run.Do("B", "wait 30");
                Assert.Equal("MENU", Get<object>(Gallery, "m_state").ToString());
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StaffCreditRunsAndComesBackToTheGallery()
        {
            var dir = Data(s => { });
            using (var run = ToGallery(dir))
            {
                // Three Ups from the first entry reach the staff credit; its BGM marks it started.
                run.Do("Up", "wait 5", "Up", "wait 5", "Up", "wait 5", "A").UntilShown("[sound] BGM: StaffCredit");
                Assert.True(run.Shown("[text] text: スタッフ"));
                // Waits until the last logged BGM is the gallery's again, not just any gallery BGM
                // line in the log.
                run.Do("wait 60", "A").Until(() => run.Lines.Last(l => l.StartsWith("[sound] BGM")) == "[sound] BGM: Gallery", 10, "BGM Gallery");
                Assert.True(run.Shown("[scene] unloaded StaffCreditScene"));
                Assert.NotNull(Gallery);
                // The from-gallery mark may clear a little after the return, so it is awaited
                // rather than checked at once.
                run.Until(() => !DRAVOVIA.Scene.StaffCreditScene.IsFromGallery(), 5, "the from-gallery mark cleared");
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void LicenseScrollsWithUpDownAndBCloses()
        {
            var dir = Data(s => { });
            using (var run = ToGallery(dir))
            {
                // Two Ups from the first entry reach the license.
                run.Do("Up", "wait 5", "Up", "wait 5", "A", "wait 30");
                Assert.True(run.Shown("[text] text: This software uses the following libraries."));
                var license = Get<License>(Gallery, "m_license");
                run.Do("Down", "wait 5", "Down", "wait 5", "Down", "wait 5");
                // Each Down scrolls by one line: three presses give index 3.
                Assert.Equal(3, Get<int>(license, "m_showLineIndex"));
                // Five Ups from index 3 would give −2, but the index stops at 0, the first line.
                for (int i = 0; i < 5; i++) run.Do("Up", "wait 5");
                Assert.Equal(0, Get<int>(license, "m_showLineIndex"));
                run.Do("B", "wait 30");
                Assert.False(license.gameObject.activeSelf);
                // B closes the license and the gallery is back in its menu state.
                Assert.Equal("MENU", Get<object>(Gallery, "m_state").ToString());
            }
            Directory.Delete(dir, true);
        }
    }
}
