/*
 * Drives the built game through GameRun, which takes inputs such as "A", "Down" or "wait 30". Each
 * test checks the lines the game logs in run.Lines and the state held by GBSystem.Instance and the
 * title scene. Private fields are read through reflection with Get. Most tests reach the title
 * with ToTitle, act, and then start a second GameRun on the same DataDir to see what the save file
 * kept. Ready comes before inputs that follow a dialog or a save, so those inputs reach the game.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Save;
using DRAVOVIA.Scene;
using DRAVOVIA.Title;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Boot, title, options, quit, continue and the save file,
    // run as the Player runs them.
    public class TitleTests
    {
        /// <summary>
        /// These accessors read GBSystem.Instance at each call rather than caching it, so once a
        /// second run has started they see that run's game.
        /// </summary>
        static GBSystem Sys => GBSystem.Instance;
        static SaveData Save => Sys.RefSaveData();
        static string Text(MSGID id) => Sys.RefMessage().RefText(id);
        /// <summary>
        /// The second runs pass the same DataDir so that they find this file.
        /// </summary>
        static string SaveFile(GameRun run) => Path.Combine(run.DataDir, "savedata.dat");

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed field fails here with a
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(object obj, string field) =>
            (T)obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);

        static TitleScene Title => UnityEngine.Object.FindObjectOfType<TitleScene>();
        static int Selected => Get<int>(Title, "m_select");
        /// <summary>
        /// Compares m_state by its ToString, so the enum's type is never referenced.
        /// </summary>
        static bool AtTop => Get<object>(Title, "m_state").ToString() == "TOP";

        // Waits for the title's menu to take input (after its voice and popups).
        static GameRun ToTitle(GameRun run) =>
            run.Until(() => run.Lines.Any(l => l.StartsWith("[sound] Voice: ACTION_")) && AtTop, 30, "the title menu");

        // Waits until the game takes input again (dialogs and the save icon hold it for a moment), as a player would.
        static GameRun Ready(GameRun run) => run.Until(() => !Sys.IsInputDisabled(), 5, "input");

        /// <summary>
        /// Counts whole-line matches, so a sound logged twice counts 2.
        /// </summary>
        static int Count(GameRun run, string line) => run.Lines.Count(l => l == line);

        [Fact]
        public void BootShowsTheTitleAndFindsItsSaveNextTime()
        {
            using var run = ToTitle(new GameRun());
            foreach (var scene in new[] { "HoleFix", "VIPRoom", "GamingRoom", "Afternoon", "CampFire", "Evening", "Night", "NightPool", "TitleScene" })
                Assert.Contains("[scene] loaded " + scene, run.Lines);
            Assert.Contains("[scene] unloaded FirstScene", run.Lines);
            Assert.Contains("[text] text: " + Text(MSGID.TITLE_NEWGAME), run.Lines);
            Assert.Equal(DRAVOVIA.Game.GameData.GAME_START_DATE, Sys.RefGameData().GetGameDate());
            // An old timestamp lets the second boot prove it read this file; writing a fresh save
            // would change the time.
            var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(SaveFile(run), old);

            using var again = ToTitle(new GameRun(dataDir: run.DataDir));
            Assert.Equal(old, File.GetLastWriteTimeUtc(SaveFile(run))); // found, not made afresh
            Assert.Empty(run.Errors);
        }

        [Fact]
        public void TitleMenuAndItsPopups()
        {
            using var run = new GameRun();
            // Garbage in place of a save makes the game show the load failed dialog. After A
            // dismisses it, the save is remade, which is the first SE: Save counted later.
            File.WriteAllText(SaveFile(run), "not a save"); // before the first frame reads it
            run.Until(() => Sys != null && Sys.GetConfirmDialog().IsActive(), 30, "the load failed dialog");
            Assert.Contains("[text] text: " + Text(MSGID.SAVEDATA_LOAD_FAILED), run.Lines);
            ToTitle(Ready(run).Do("A"));
            Assert.Contains("[sound] BGM: Title", run.Lines);
            Assert.Contains(run.Lines, l => l.StartsWith("[sound] Voice: ACTION_"));
            Assert.Contains("[text] verText: Ver.1.0.0", run.Lines);

            // no saved game: NEWGAME selected, LOADGAME greyed and beeps
            var buttons = Get<System.Collections.Generic.List<TitleButton>>(Title, "m_menuItemList");
            // buttons[1] is LOADGAME, whose label turns grey while there is no saved game.
            Assert.Equal(Color.gray, Get<TMPro.TextMeshProUGUI>(Get<TextLabel>(buttons[1], "m_textLabel"), "m_text").color);
            Assert.Equal(0, Selected);
            Ready(run).Do("Down", "A");
            Assert.Equal(1, Selected);
            // A on the greyed LOADGAME beeps once and opens no load menu.
            Assert.Equal(1, Count(run, "[sound] SE: Beep"));
            Assert.False(Get<LoadMenu>(Title, "m_loadMenu").IsActive());
            run.Do("Up", "Up");
            // From 1, two Ups pass 0 and wrap to 4, the last entry.
            Assert.Equal(4, Selected); // wrapped
            // There are three moves in all: one Down and two Ups.
            Assert.Equal(3, Count(run, "[sound] SE: Select_1"));

            // the three routes cleared: rich mode opens on the next boot
            foreach (var route in new[] { EndingType.KANA, EndingType.RIN, EndingType.MIUKA }) Save.SetClearRoute((int)route);
            Sys.Save();
            // Two Save sounds are expected: the remade save after the failed load, and this one.
            run.Until(() => run.Count("[sound] SE: Save") == 2, 5); // the first was the remade save's
            using var again = new GameRun(dataDir: run.DataDir);
            // The next boot shows the rich mode notice and then the harem notice, each dismissed
            // with A before the title.
            Ready(again.UntilShown(Text(MSGID.RICH_MODE_OPEN), 30)).Do("A");
            Ready(again.UntilShown(Text(MSGID.HAREM_NOTIFY), 5)).Do("A");
            ToTitle(again);
            Assert.True(Save.IsRichModeUnlocked());
            Assert.DoesNotContain("[text] text: " + Text(MSGID.SAVEDATA_LOAD_FAILED), again.Lines);
            // A on NEWGAME now asks the rich mode question first.
            Ready(again).Do("A").UntilShown(Text(MSGID.RICH_MODE_CONFIRM), 5);
        }

        [Fact]
        public void OptionsChangeTheSettingsAndKeepThem()
        {
            using var run = ToTitle(new GameRun());
            var menu = Get<OptionMenu>(Title, "m_optionMenu");
            // Three Downs from NEWGAME reach the fourth entry, the options.
            run.Do("Down", "Down", "Down", "A");
            Ready(run);
            Assert.True(menu.IsActive());
            run.Do("Right", "Down", "Right");                       // display, text speed
            // These moves set the values the next boot checks: 1080p, text speed 2 and voice
            // volume 7.
            run.Do("Down", "Down", "Down", "Down", "Down", "Down", "Left"); // voice volume
            // Changing the voice volume plays a sample voice.
            Assert.Contains(run.Lines, l => l.StartsWith("[sound] Voice: ACTION_KANA_4101101"));
            Assert.Equal(0f, GBInput.ScrollAxis);                    // the wheel not turned
            // Lines logged after this point show the texts redrawn in English.
            int before = run.Lines.Count;
            run.Do("Down", "Right");                                // language
            Assert.Equal(Language.English, Save.GetLanguage());
            Assert.Contains("[text] text: " + Text(MSGID.OPTION_EXIT), run.Lines.Skip(before));
            Assert.Contains("[text] text: " + Text(MSGID.TITLE_NEWGAME), run.Lines.Skip(before));
            // B leaves the menu, A confirms what follows, and then the settings are saved.
            run.Do("B", "A").Until(() => !menu.IsActive(), 2).UntilShown("[sound] SE: Save", 5);

            using var again = ToTitle(new GameRun(dataDir: run.DataDir));
            Assert.Equal(DisplaySize.DISPLAY_1080P, Save.GetDisplaySize());
            Assert.Equal(2, Save.GetTextSpeed());
            Assert.Equal(7, Save.GetVoiceVolume());
            Assert.Equal(Language.English, Save.GetLanguage());
            Assert.Contains("[text] text: " + Text(MSGID.TITLE_NEWGAME), again.Lines);
        }

        [Fact]
        public void QuitAsksAndEndsOnYes()
        {
            // This first run quits from the warning screen, before the title; a fresh run is then
            // used for the title.
            using (var boot = new GameRun())   // before the title: no env scene shown yet
            {
                boot.UntilShown("warning text fade in done", 10).Do("quit").UntilShown(Text(MSGID.TITLE_QUIT_CONFIRM), 2);
                Ready(boot).Do("A").Until(() => Application.HasQuit, 10);
            }

            using var run = ToTitle(new GameRun());
            run.Do("quit").UntilShown(Text(MSGID.TITLE_QUIT_CONFIRM), 2);
            // Right moves to No, so the dialog closes and the game keeps running.
            Ready(run).Do("Right", "A").Until(() => !Sys.IsInConfirmQuit, 2);
            Assert.False(Application.HasQuit);
            Ready(run).Do("Down");
            Assert.Equal(1, Selected); // the title goes on

            // From 1, three Downs reach 4, the last entry, which also opens the quit dialog.
            run.Do("Down", "Down", "Down", "A").Until(() => Sys.IsInConfirmQuit, 2);
            Ready(run).Do("A").Until(() => Application.HasQuit, 10);
            // A voice line matching this pattern is played while quitting.
            Assert.Contains(run.Lines, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\[sound\] Voice: ACTION_\w+_4\d01121_"));
        }

        [Fact]
        public void ContinueLoadsTheChosenSlot()
        {
            using var run = ToTitle(new GameRun());
            var game = Sys.RefGameData();
            // m_gameDate is private, so it is set through reflection to give each slot its own
            // date.
            var date = typeof(DRAVOVIA.Game.GameData).GetField("m_gameDate", BindingFlags.Instance | BindingFlags.NonPublic);
            int money = game.GetMoney();
            // Money adds up: slot 2 is saved at money plus 2000 and start plus 1 day, and slot 5
            // at money plus 7000 and start plus 8 days.
            foreach (var (slot, days) in new[] { (2, 1), (5, 8) })
            {
                date.SetValue(game, DRAVOVIA.Game.GameData.GAME_START_DATE.AddDays(days));
                game.AddMoney(1000 * slot, true);
                Sys.UpdateSaveSlot(slot);
                // The second argument works out to 0 for slot 2, since 2 - 3 is negative, and to 2
                // for slot 5.
                Save.SetLastSavedSlot(slot, slot - 3 < 0 ? 0 : slot - 3);
            }
            Sys.Save();
            run.UntilShown("[sound] SE: Save", 5);

            using var again = ToTitle(new GameRun(dataDir: run.DataDir));
            // With a saved game, the menu starts on LOADGAME.
            Assert.Equal(1, Selected); // LOADGAME
            var menu = Get<LoadMenu>(Title, "m_loadMenu");
            again.Do("A");
            Ready(again);
            Assert.True(menu.IsActive());
            // The load menu opens on slot 5, the last one saved.
            Assert.Equal(5, Get<int>(menu, "m_select"));
            again.Do("B").Until(() => AtTop, 2).Do("A");
            // Down from 5 goes to slot 6, which is empty and beeps.
            Ready(again).Do("Down", "A");
            Assert.Equal(1, Count(again, "[sound] SE: Beep")); // slot 6 is empty
            // Four Ups from 6 reach slot 2, which asks to confirm the load.
            again.Do("Up", "Up", "Up", "Up", "A").UntilShown(Text(MSGID.SAVE_LOAD_LOAD_CONFIRM), 2);
            // No, and at once a click on the slot: asked again
            var slot2 = Get<System.Collections.Generic.List<GameObject>>(Get<LoadMenuUI>(menu, "m_ui"), "m_saveSlot")[2];
            // B answers No, and the click on slot 2 that follows at once must bring the question
            // back.
            Ready(again).Do("B");
            Engine.ClickHook(slot2);
            Ready(again.Do("wait 2"));
            Assert.True(Sys.GetConfirmDialog().IsActive());
            again.Do("A").UntilShown("[scene] loaded HomeScene", 10);
            // Money and date are slot 2's values, plus 2000 and start plus 1 day, not slot 5's.
            Assert.Equal(money + 2000, Sys.RefGameData().GetMoney());
            Assert.Equal(DRAVOVIA.Game.GameData.GAME_START_DATE.AddDays(1), Sys.RefGameData().GetGameDate());
        }

        [Fact]
        public void SavingWritesTheFileOrSaysItFailed()
        {
            using var run = ToTitle(new GameRun());
            Save.SetTextSpeed(3);
            Sys.Save();
            // The loading icon shows as soon as Save is called, before the file is written.
            Assert.True(Get<LoadingIcon>(Sys, "m_loadingIcon").IsActive());
            run.UntilShown("[sound] SE: Save", 5);
            // Reading the written file back through the serializer shows the new text speed.
            Assert.Equal(3, SaveSerializer.Read<SaveData>(File.ReadAllBytes(SaveFile(run))).GetTextSpeed());

            File.Delete(SaveFile(run));
            // A directory at the file's path makes the next write fail.
            Directory.CreateDirectory(SaveFile(run)); // the file can't be written
            Sys.Save();
            Assert.False(Sys.ForcePauseGBBehaviour); // the write fails later, through the awaited UniTask
            run.UntilShown(Text(MSGID.SAVEDATA_SAVE_FAILED), 5);
            // The failure dialog pauses the game until A dismisses it.
            Assert.True(Sys.ForcePauseGBBehaviour);
            Ready(run).Do("A").Until(() => !Sys.ForcePauseGBBehaviour, 2);
            Ready(run).Do("Down");
            // Down from NEWGAME reaches 1, so the title still takes input after the failure.
            Assert.Equal(1, Selected); // the game goes on
        }
    }
}
