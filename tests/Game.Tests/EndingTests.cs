/*
 * A shared fixture builds one save folder by playing a new game and ending its days through the
 * game's own day flow, storing three slots. Each ending test boots on a private copy of that
 * folder, loads a slot from the title's LOADGAME and drives input through GameRun until an ending
 * plays. Bad endings come from sleeping on the debt slot or on the last bar day. The good ending
 * and rich mode come from confirming a proposal in code before sleeping. UntilHome is shared by
 * the fixture and the tests, so both wait for a fresh Home the same way; checks read game state,
 * logged lines and the save file written back to disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using DRAVOVIA;
using DRAVOVIA.Game;
using DRAVOVIA.Save;
using DRAVOVIA.Scene;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // A save near the end of the season, written by the game's own save code: a new game played through the
    // prologue, its days ended by the game's day flow (GameData.ToNextDay, as Work and Sleep end them), saved in
    //   slot 0: Sat 09-16, the first propose day, nobody proposed to yet;
    //   slot 1: Sun 09-10, 1,000,000 yen in debt (the propose season starts next day);
    //   slot 2: Sun 09-24, the last bar day, nobody proposed to.
    public sealed class NearTheEnd : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format makes the folder name unique per fixture, and every copy made by
        /// Copy starts with this name, which is what Dispose matches on.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "gb-ending-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit creates the fixture once for the EndingTests class, so this long play-through runs
        /// once and all three tests share its result.
        /// </summary>
        public NearTheEnd()
        {
            using var run = new GameRun(dataDir: Dir);
            // The folder is new and holds no saved game, so the title's cursor starts on NEWGAME
            // and this A begins a new game.
            run.Do("wait 600", "A");
            // prologue is true, so A is also pressed while no Home exists yet, answering the
            // prologue's lines.
            EndingTests.UntilHome(run, null, true);
            var sys = GBSystem.Instance;
            var game = sys.RefGameData();
            // The work flag sets the consecutive-work counter before the day ends. The current
            // Home is captured first, so UntilHome waits for a different Home instance rather than
            // returning on the one being left.
            void toNextDay(bool work)
            {
                if (work) game.AddWorkConsecutiveDays(); else game.ResetWorkConsecutiveDays();
                var home = EndingTests.Home;
                // The task is not awaited; UntilHome stands in for awaiting it by stepping frames
                // until the next Home takes input.
                game.ToNextDay(CancellationToken.None).Forget();
                EndingTests.UntilHome(run, home, false);
            }
            while (game.GetGameDate() < new DateTime(2023, 9, 9)) toNextDay(true);
            toNextDay(false);
            // The debt exists only in slot 1. The money is spent, the slot is stored, then the
            // same sum is added back, so slots stored later keep the money they had.
            game.SpendMoney(1000000, true);
            sys.UpdateSaveSlot(1);
            game.AddMoney(1000000, true);
            toNextDay(false);
            sys.UpdateSaveSlot(0);
            toNextDay(false);
            toNextDay(false);
            toNextDay(false);
            // Pins the date that slot 2 is stored on. If the day flow changes how far a day moves
            // the date, the failure shows up here instead of in a test.
            Assert.Equal(new DateTime(2023, 9, 24), game.GetGameDate());
            sys.UpdateSaveSlot(2);
            // The constructor returns only once the Save sound is logged, so the folder holds the
            // written data before any test copies it.
            sys.Save();
            run.UntilShown("[sound] SE: Save", 5);
        }

        // A copy for one test, which writes to it.
        public string Copy()
        {
            // Only the top-level files are copied. Each test writes to its own copy, so the
            // fixture's slots stay as built for the next test.
            var dir = Dir + "-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(Dir)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        public void Dispose()
        {
            // The pattern matches Dir itself and every Dir-plus-suffix copy in the temp folder;
            // each is deleted recursively.
            foreach (var dir in Directory.GetDirectories(Path.GetTempPath(), Path.GetFileName(Dir) + "*")) Directory.Delete(dir, true);
        }
    }

    // Bad endings, the good ending through the staff credits and the epilogue, rich mode.
    public class EndingTests : IClassFixture<NearTheEnd>
    {
        readonly NearTheEnd save;
        public EndingTests(NearTheEnd save) { this.save = save; }

        static GBSystem Sys => GBSystem.Instance;
        static GameData Game => Sys.RefGameData();
        static SaveData Save => Sys.RefSaveData();
        static string Text(MSGID id) => Sys.RefMessage().RefText(id);

        static T Get<T>(object obj, string field) =>
            (T)obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);

        /// <summary>
        /// Internal so the fixture can use it. It is null while no HomeScene is loaded.
        /// </summary>
        internal static HomeScene Home => UnityEngine.Object.FindObjectOfType<HomeScene>();
        static TitleScene Title => UnityEngine.Object.FindObjectOfType<TitleScene>();
        /// <summary>
        /// Returns the same run, so calls can chain after input is enabled again.
        /// </summary>
        static GameRun Ready(GameRun run) => run.Until(() => !Sys.IsInputDisabled(), 5, "input");

        // Until a Home other than `old` takes input; A answers its day-start talk and dialogs (and the prologue's).
        internal static void UntilHome(GameRun run, HomeScene old, bool prologue)
        {
            // Up to 600 rounds of at least 20 frames. It returns (after 30 more frames) as soon as
            // a Home other than old exists with m_returnTitle false.
            for (int i = 0; i < 600; i++)
            {
                var home = Home;
                bool starting = home != null && home != old;
                if (starting && !Get<bool>(home, "m_returnTitle")) { run.Do("wait 30"); return; }
                run.Do("wait 20");
                home = Home;
                // Home is read again after the wait because the scene can change during it. A is
                // sent only to a new Home with m_returnTitle set, or in the prologue when no Home
                // exists, so the Home being left gets no input.
                if ((home != null && home != old && Get<bool>(home, "m_returnTitle")) || (home == null && prologue)) run.Do("A");
            }
            // On time-out, the last 30 log lines go into the failure message to show where the run
            // stopped.
            Assert.Fail("no Home\n" + string.Join("\n", run.Lines.TakeLast(30)));
        }

        // Boots on the save and loads a slot from the title's LOADGAME.
        GameRun Load(int slot)
        {
            // Every load boots on a fresh copy, so what one run writes never reaches another.
            var run = new GameRun(dataDir: save.Copy());
            // Besides the TOP state, it also waits for a logged voice whose name starts with
            // ACTION_, so the title's opening has got that far before input is sent.
            run.Until(() => Title != null && Get<object>(Title, "m_state").ToString() == "TOP" && run.Shown("[sound] Voice: ACTION_"), 30, "the title");
            // With a saved game the title's cursor starts on LOADGAME, so this A opens the slot
            // list.
            Ready(run).Do("A");
            Ready(run);
            // Down is pressed once per slot index from the first slot: slot 2 takes two presses.
            for (int i = 0; i < slot; i++) run.Do("Down");
            run.Do("A").UntilShown(Text(MSGID.SAVE_LOAD_LOAD_CONFIRM), 2);
            Ready(run).Do("A");
            UntilHome(run, null, false);
            return run;
        }

        // The Home's SLEEP app (its tutorial the first time), answered No once, then Yes.
        static void Sleep(GameRun run)
        {
            run.Do("Down", "Down", "Right", "A", "wait 60");
            // No confirm dialog means the SLEEP tutorial came up first; A closes it and the sleep
            // question follows.
            if (!Sys.GetConfirmDialog().IsActive()) run.Do("A", "wait 60");
            run.UntilShown(Text(MSGID.SLEEP_CONFIRM), 2);
            // B answers No. The dialog must close, and the day must not end.
            Ready(run).Do("B", "wait 30");
            Assert.False(Sys.GetConfirmDialog().IsActive());
            // The cursor is still on SLEEP, so A asks again, and the next A answers Yes.
            Ready(run).Do("A", "wait 60");
            Ready(run).Do("A");
        }

        // A until the text is shown (the conversation's lines typed out), then A until the title.
        static void TalkToTitle(GameRun run, MSGID last)
        {
            // Only log lines after this point count, so a title loaded earlier in the run does not
            // end the loop at once.
            int before = run.Lines.Count;
            for (int i = 0; i < 100 && !run.Lines.Skip(before).Contains("[scene] loaded TitleScene"); i++) run.Do("wait 60", "A");
            // The last line only has to appear somewhere in the log; the loop's A presses type it
            // out and advance past it.
            Assert.Contains("[text] text: " + Text(last), run.Lines);
            Assert.Contains("[scene] loaded TitleScene", run.Lines.Skip(before));
            run.Until(() => !Sys.IsIngame, 10, "the game left");
        }

        [Fact]
        public void BadEndingsPlayTheirTalkAndReturnToTheTitle()
        {
            // Slot 1 holds the debt saved on Sep 10, so the sleep leads to the debt ending.
            using (var run = Load(1))
            {
                Assert.Equal(new DateTime(2023, 9, 10), Game.GetGameDate());
                Sleep(run);
                run.UntilShown("[log] Conversation start [OTHER_5000001_0_0_0_TEXT]", 30);
                // The ending type is queried while the ending talk plays, before the game is left.
                Assert.Equal(EndingType.BAD_DEBT, Game.QueryEndingType());
                TalkToTitle(run, MSGID.OTHER_5000001_0_0_6_TEXT);
                Assert.True(Save.IsClearRoute((int)EndingType.BAD_DEBT));
                Assert.False(Sys.IsIngame);
            }
            // This second run boots on a new copy, so the debt clear written by the first run is
            // absent; the check that BAD_DEBT is not cleared depends on that.
            using (var run = Load(2))
            {
                Sleep(run);
                run.UntilShown("[log] Conversation start [OTHER_5000002_0_0_0_TEXT]", 30);
                // Sleeping on the last bar day moves the date to Sep 30 when the lonely ending
                // starts.
                Assert.Equal(new DateTime(2023, 9, 30), Game.GetGameDate());
                TalkToTitle(run, MSGID.OTHER_5000002_0_0_11_TEXT);
                Assert.True(Save.IsClearRoute((int)EndingType.BAD_LONELY));
                Assert.False(Save.IsClearRoute((int)EndingType.BAD_DEBT));
            }
        }

        [Fact]
        public void GoodEndingRunsTheCreditsThenTheEpilogue()
        {
            using var run = Load(0);
            // Confirming the proposal in code takes the place of playing the propose scene, so the
            // next sleep leads to Kana's ending.
            Game.ConfirmPropose(CharID.KANA); // as the propose After does
            Sleep(run);
            run.UntilShown("[scene] loaded StaffCreditScene", 10);
            Assert.Contains("[log] EndingType = KANA", run.Lines);
            Assert.Contains("[text] text: " + Text(MSGID.STAFF_CREDIT), run.Lines);
            Assert.True(Save.IsClearRoute((int)EndingType.KANA));
            // the first clear of Kana's route opens her mini-games and ASMR in the gallery
            Assert.All(Save.GetMiniGameArray().Take(SaveData.MINIGAME_COUNT_PER_CAST), x => Assert.Equal(GalleryUnlockState.UNLOCKED_NEW, x));
            // The mini-game array is laid out per cast in blocks of MINIGAME_COUNT_PER_CAST. By
            // the check above, Kana's block comes first, and every later block stays locked.
            Assert.All(Save.GetMiniGameArray().Skip(SaveData.MINIGAME_COUNT_PER_CAST), x => Assert.Equal(GalleryUnlockState.LOCKED, x));
            Assert.All(Save.GetASMRArray().Take(SaveData.ASMR_COUNT_PER_CAST), x => Assert.Equal(GalleryUnlockState.UNLOCKED_NEW, x));

            // the credits scroll until A
            var credit = Get<TextLabel>(UnityEngine.Object.FindObjectOfType<StaffCreditScene>(), "m_credit").transform;
            // The credit's y is read now and again after 5 seconds; a larger y means it scrolled
            // up without any input.
            float y = credit.localPosition.y;
            run.Do("wait 5s");
            Assert.True(credit.localPosition.y > y);
            // Without A, the credits never move on to the epilogue.
            Assert.DoesNotContain("[scene] loaded EpilogueScene", run.Lines);
            Ready(run).Do("A").UntilShown("[log] Conversation start [OTHER_6100001_0_0_0_TEXT]", 5);
            Assert.True(Sys.IsEpilogue);

            // its talk, then "fin" until A
            var epilogue = UnityEngine.Object.FindObjectOfType<EpilogueScene>();
            // Up to 20 rounds of 60 frames and A, until the epilogue sets m_isDone.
            for (int i = 0; i < 20 && !Get<bool>(epilogue, "m_isDone"); i++) run.Do("wait 60", "A");
            Assert.Contains("[text] text: " + Text(MSGID.OTHER_6100001_0_0_2_TEXT), run.Lines);
            // Waits for the fin image to be fully opaque, then 2 more seconds; the next check
            // proves no title was loaded after the epilogue during that time.
            run.Until(() => Get<Image>(epilogue, "m_fin").color.a >= 1f, 10, "fin").Do("wait 2s");
            Assert.DoesNotContain("[scene] loaded TitleScene", run.Lines.SkipWhile(l => !l.Contains("EpilogueScene")));
            // Only this A leaves the epilogue. The Kana clear stat and the Save sound must follow
            // within their timeouts.
            run.Do("A").UntilShown("[steam] stat ClearKana = 1", 10).UntilShown("[sound] SE: Save", 5);
            Assert.False(Sys.IsIngame);
            Assert.False(Sys.IsEpilogue);
            Assert.NotNull(Title);
            // Reads the save file straight from disk, so the clear and the ASMR unlock are proved
            // written, not only held in memory.
            var file = SaveSerializer.Read<SaveData>(File.ReadAllBytes(Path.Combine(run.DataDir, "savedata.dat")));
            Assert.True(file.IsClearRoute((int)EndingType.KANA));
            Assert.Equal(GalleryUnlockState.UNLOCKED_NEW, file.GetASMRArray().First());
        }

        [Fact]
        public void ThirdRouteClearedOpensRichMode()
        {
            using var run = Load(0);
            // Two routes are marked cleared in memory before the ending, so Miuka's clear is the
            // third.
            Save.SetClearRoute((int)EndingType.KANA); // cleared in earlier seasons
            Save.SetClearRoute((int)EndingType.RIN);
            Game.ConfirmPropose(CharID.MIUKA);
            Sleep(run);
            run.UntilShown("[scene] loaded StaffCreditScene", 10);
            Ready(run).Do("A").UntilShown("[log] Conversation start [OTHER_6300001_0_0_0_TEXT]", 5);
            TalkToTitle(run, MSGID.OTHER_6300001_0_0_2_TEXT);
            Assert.True(Save.IsClearRoute((int)EndingType.MIUKA));

            // The rich-mode and harem notices are answered in order, each once input is enabled
            // again.
            Ready(run.UntilShown(Text(MSGID.RICH_MODE_OPEN), 10)).Do("A");
            Ready(run.UntilShown(Text(MSGID.HAREM_NOTIFY), 5)).Do("A");
            run.Until(() => Get<object>(Title, "m_state").ToString() == "TOP", 5, "the title menu");
            // Up then A on the title picks the entry whose confirmation is the rich-mode text; A
            // there starts the new game.
            Ready(run).Do("Up", "A").UntilShown(Text(MSGID.RICH_MODE_CONFIRM), 5);
            Ready(run).Do("A").UntilShown("[scene] loaded PrologueScene", 5);
            // A rich-mode game starts with MoneyRichMode as its money and on the usual start date.
            Assert.Equal(Sys.RefSalaryParam().MoneyRichMode, Game.GetMoney());
            Assert.Equal(GameData.GAME_START_DATE, Game.GetGameDate());
        }
    }
}
