/*
 * Plays a new game from the title with GameRun and checks each Home app by pressing buttons,
 * reading the printed log lines and reaching private fields and methods by reflection. NewGame and
 * NextDay both end in ToHome, which presses A until a Home other than the one last used waits on
 * its grid. The static field used carries that Home between helpers. Open relies on HomeScene's
 * m_select being a row-major index into the 3x3 grid. Tests reach GameData and the system
 * singleton through the Sys, Data and Call helpers.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // A new game, the prologue, and Home with its apps, played from the title as the Player does.
    public class HomeTests
    {
        // Home's apps, in HomeScene.HomeItem order (a 3x3 grid)
        const int BAR = 0, SHOP = 1, CALENDAR = 2, GAMBLE = 3, HOLIDAY_AFTER = 4, WORK = 5, CHEKI = 6, SLEEP = 7, SAVE = 8;

        /// <summary>
        /// The singleton is found by type name in GameData's assembly and typed as object, so its
        /// methods are reached through Call rather than through compiled calls.
        /// </summary>
        static object Sys => typeof(GameData).Assembly.GetType("DRAVOVIA.GBSystem").GetProperty("Instance").GetValue(null);
        static GameData Data => (GameData)Call(Sys, "RefGameData");
        static DRAVOVIA.Game.Params.PurchasableParam[] Presents => ((DRAVOVIA.Game.Params.PurchasableParams)Call(Sys, "RefPurchasableParams")).PresentParams;

        /// <summary>
        /// The overload is matched on the runtime types of the arguments, so boxed ints look for
        /// int parameters: Call(Sys, "SaveCheki", 1, 0) finds a method taking (int, int). A null
        /// argument throws at GetType, and a method that isn't found leaves GetMethod null, so
        /// Invoke throws.
        /// </summary>
        static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, args.Select(a => a.GetType()).ToArray()).Invoke(o, args);

        static object Field(object o, string name)
        {
            // GetField with NonPublic does not return private fields declared on a base class, so
            // each type in the chain is tried in turn.
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f.GetValue(o);
            }
            // Reached only when no type in the chain declares the name.
            throw new MissingFieldException(name);
        }

        static HomeScene Home => UnityEngine.Object.FindObjectOfType<HomeScene>();
        /// <summary>
        /// The enum's ToString gives names such as "MAIN" or "CALENDAR", which the tests compare as
        /// text.
        /// </summary>
        static string State => Field(Home, "m_state").ToString();
        /// <summary>
        /// NewGame resets this to null, so a Home left over from an earlier test is not mistaken
        /// for a used one.
        /// </summary>
        static HomeScene used;

        // a Home that has finished its day start and waits on the app grid (not the one last used)
        static bool HomeReady()
        {
            var h = Home;
            // Excluding the last accepted Home keeps ToHome, after NextDay, from accepting the old
            // Home while it still sits in MAIN before the next day's Home loads.
            return h != null && h != used && !(bool)Field(h, "m_returnTitle") && Field(h, "m_state").ToString() == "MAIN";
        }

        // presses A (conversations, tutorials, dialogs) until Home waits on its grid
        static void ToHome(GameRun run)
        {
            // At most 120 rounds of 30 frames plus a press, about a minute of game time at the 60
            // frames a second GameRun assumes.
            for (int i = 0; i < 120; i++)
            {
                run.Do("wait 30");
                // Checked again after 20 more frames, so a Home that only passes through MAIN, for
                // example before a talk or tutorial starts, gets another A instead of being
                // accepted.
                if (HomeReady()) run.Do("wait 20");
                if (HomeReady()) break;
                run.Do("A");
            }
            Assert.True(HomeReady(), "Home\n" + string.Join("\n", run.Lines.TakeLast(30)));
            // Recorded so that the next ToHome waits for a different Home.
            used = Home;
        }

        static GameRun NewGame()
        {
            used = null;
            // The 600 frames let the title come up before A starts the game.
            var run = new GameRun().Do("wait 600", "A");
            ToHome(run);
            return run;
        }

        // the day ends as the bar ends it at closing (BarScene), then Home opens on the next day
        static void NextDay(GameRun run)
        {
            // The returned task is not awaited. ToHome's waits and presses then run the frames
            // that carry the day change through to the next Home.
            Data.ToNextDay(CancellationToken.None).Forget();
            ToHome(run);
        }

        // moves the cursor to an app and presses A
        static void Open(GameRun run, int app)
        {
            // The column is m_select % 3 and the row is m_select / 3. For SLEEP (7) that means
            // column 1 and row 2, so one Right and two Downs from 0. Each loop stops after three
            // presses, and the Assert catches a cursor that never arrives.
            for (int i = 0; i < 3 && (int)Field(Home, "m_select") % 3 != app % 3; i++) run.Do("Right", "wait 5");
            for (int i = 0; i < 3 && (int)Field(Home, "m_select") / 3 != app / 3; i++) run.Do("Down", "wait 5");
            Assert.Equal(app, (int)Field(Home, "m_select"));
            run.Do("A", "wait 60");
        }

        // the first time an app opens it shows its tutorial: A closes it
        static void CloseTutorial(GameRun run, string button = "A")
        {
            // Five seconds is 300 frames for IsTutorialDone to turn true.
            run.Do(button).Until(() => (bool)Call(Sys, "IsTutorialDone"), 5, "the tutorial closed").Do("wait 30");
        }

        /// <summary>
        /// Matches whole lines, unlike GameRun.Count, which counts lines that contain the text.
        /// </summary>
        static int Count(GameRun run, string line) => run.Lines.Count(l => l == line);

        // the printed lines of money labels (CURRENCY_UNIT), one after another
        static string Yen(params int[] money) => string.Join("\n", money.Select(m => "[text] text: " + m.ToString("#,0", CultureInfo.InvariantCulture) + "円"));

        [Fact]
        public void NewGamePlaysThePrologueThenHome()
        {
            using var run = NewGame();
            Assert.Contains("[sound] SE: GameStart", run.Lines);
            Assert.Contains("[scene] loaded PrologueScene", run.Lines);
            Assert.Contains("[text] text: Location road", run.Lines);
            Assert.Contains("[text] text: 今日からこの街で暮らす。", run.Lines);
            Assert.Contains("[text] text: 明日からがんばろう。", run.Lines);
            // IndexOf is -1 when a line is missing, so a missing Home line also fails this check.
            Assert.True(run.Lines.IndexOf("[scene] loaded HomeScene") > run.Lines.IndexOf("[text] text: 明日からがんばろう。"));
            Assert.Equal(GameData.GAME_START_DATE, Data.GetGameDate());
        }

        [Fact]
        public void HomeOpensOnlyBarAndSaveOnTheFirstDayThenEveryApp()
        {
            using var run = NewGame();
            Assert.Contains("[text] text: 今日から新しい生活だ。", run.Lines);
            var icons = (System.Collections.IList)Field(Home, "m_icons");
            // Where yields the selectable indexes in order, so the first day must give exactly [0,
            // 8].
            Assert.Equal(new[] { BAR, SAVE }, Enumerable.Range(0, 9).Where(i => (bool)Field(icons[i], "m_isSelectable")));
            Open(run, SHOP);
            // Key-help lines and the dialog's button label are skipped so that the last remaining
            // text line is the refusal message.
            Assert.Equal("[text] text: Home not available", run.Lines.Last(l => l.StartsWith("[text]") && !l.Contains("Keyhelp") && l != "[text] text: はい"));
            run.Do("A", "wait 30");
            Assert.Equal("MAIN", State);
            run.Do("Start", "wait 30");
            // The pause menu belongs to the system singleton, not to Home.
            var pause = Field(Sys, "m_pauseMenu");
            Assert.True((bool)pause.GetType().GetProperty("IsActive").GetValue(pause));
            run.Do("B", "wait 60");

            // the next day every app opens, the shop has new items; in debt the day begins with a debt talk and the DEBT tutorial
            Data.SpendMoney(200000);
            NextDay(run);
            icons = (System.Collections.IList)Field(Home, "m_icons");
            Assert.True(Enumerable.Range(0, 9).All(i => (bool)Field(icons[i], "m_isSelectable")));
            Assert.True(((Component)Field(icons[SHOP], "m_noticeIcon")).gameObject.activeSelf);
            // Any of three voice ids is accepted for the next day's talk.
            Assert.Contains(run.Lines, l => l.StartsWith("[sound] Voice: ACTION_10910") && (l.Contains("18_0_0") || l.Contains("19_0_0") || l.Contains("20_0_0")));
            Assert.Contains("[text] text: チュートリアル：debt", run.Lines);
        }

        [Fact]
        public void PaydayAddsTheSalaryOnSaturday()
        {
            using var run = NewGame();
            Assert.Contains("[text] text: 給料日！30,000円もらった。", run.Lines);
            // The start money plus the first payday's 30,000.
            Assert.Equal(80000, Data.GetMoney());
            NextDay(run); // Sunday: no salary
            Assert.Equal(80000, Data.GetMoney());
            Assert.Equal(1, Count(run, "[text] text: 給料日！30,000円もらった。"));
        }

        [Fact]
        public void ShopSellsAPresentAfterConfirming()
        {
            using var run = NewGame();
            NextDay(run);
            var lineup = Data.GetShopLineup();
            Open(run, SHOP);
            CloseTutorial(run, "Right"); // Right: A would also reach the shop in the frame the tutorial closes
            // All tile prices must appear in lineup order on consecutive lines.
            Assert.Contains(Yen(lineup.Select(i => Presents[i].Price).ToArray()), string.Join("\n", run.Lines)); // each tile's price
            var selector = Field(Field(Home, "m_shop"), "m_selector");
            // Index 3 is the fourth tile, reached with at most five Right presses.
            for (int i = 0; i < 5 && (int)Field(selector, "m_select") != 3; i++) run.Do("Right", "wait 10");
            Assert.True(!Data.GetNewItemState(lineup[1]) && Data.GetNewItemState(lineup[9])); // NEW is cleared only where the cursor went
            run.Do("A", "wait 60"); // the fourth item
            Assert.Contains("[text] text: 買う", run.Lines);
            run.Do("Right", "wait 10", "A", "wait 60"); // No
            Assert.Equal(80000, Data.GetMoney());
            // After No closes the dialog, the first A opens it again and the second answers Yes.
            run.Do("A", "wait 60", "A", "wait 60"); // again, Yes
            int price = Presents[lineup[3]].Price;
            Assert.Equal(80000 - price, Data.GetMoney());
            Assert.True(Data.HasPresent(lineup[3]));
            run.Do("A", "wait 60"); // sold out
            // Buying the same present again only beeps.
            Assert.Equal("[sound] SE: Beep", run.Lines.Last());
            run.Do("B", "wait 60");
            Assert.Equal("MAIN", State);
        }

        // The shop sells the ten ordinary presents; a girl's birthday present only after her birthday invitation
        [Fact]
        public void ShopSellsABirthdayPresentOnlyAfterTheInvitation()
        {
            using var run = NewGame();
            NextDay(run);
            // An ordinary present has no once-only type (the Num value) and is not a birthday
            // present.
            bool Ordinary(int i) => Presents[i].PresentType == DRAVOVIA.Game.Params.OnlyOncePresentType.Num && !Presents[i].IsBirthdayPresent;
            Assert.Equal(10, Data.GetShopLineup().Length);
            Assert.All(Data.GetShopLineup(), i => Assert.True(Ordinary(i)));

            // Kana's invitation, as her fourth After leaves it (GameData.ToNextDay): her present heads the next day's shop
            var kana = ((Array)Field(Data, "m_perCharacterDatas")).GetValue((int)CharID.KANA);
            // The invitation flag is set directly on her per-character data, found by indexing the
            // private array with her CharID.
            kana.GetType().GetProperty("IsInvitedBirthday").SetValue(kana, true);
            NextDay(run);
            Open(run, SHOP);
            CloseTutorial(run, "Right");
            Assert.Contains("[text] text: Birthday present for Kana", run.Lines);
            var lineup = Data.GetShopLineup();
            Assert.True(Presents[lineup[0]].IsBirthdayPresent && Presents[lineup[0]].WhoseItems() == CharID.KANA);
            Assert.All(lineup.Skip(1), i => Assert.True(Ordinary(i)));
        }

        // A lineup of three rows scrolls down to its last row and wraps to the first; the shop opens again on the first
        [Fact]
        public void ShopScrollsPastTheSecondRow()
        {
            using var run = NewGame();
            NextDay(run);
            // Thirteen items make rows of 5, 5 and 3, since the row is m_select / 5. Two Downs
            // reach row 2, and a third Down wraps to row 0.
            typeof(GameData).GetField("m_shopLineup", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Data, Enumerable.Range(0, 13).ToArray());
            Open(run, SHOP);
            CloseTutorial(run, "Right");
            var selector = Field(Field(Home, "m_shop"), "m_selector");
            var items = ((GameObject)Field(selector, "m_itemContainer")).transform;
            run.Do("Down", "wait 10", "Down", "wait 30");
            Assert.Equal(2, (int)Field(selector, "m_select") / 5);
            // The item container has scrolled up so that the last row shows.
            Assert.Equal(400f, items.localPosition.y);
            run.Do("Down", "wait 30");
            Assert.Equal((0, 0f), ((int)Field(selector, "m_select") / 5, items.localPosition.y));
            run.Do("Up", "wait 30", "B", "wait 60");
            Open(run, SHOP);
            // The selection and the scroll both reset when the shop opens again.
            Assert.Equal((0, 0f), ((int)Field(selector, "m_select") / 5, items.localPosition.y));
        }

        [Fact]
        public void CalendarShowsTheMonthAndClosesOnB()
        {
            using var run = NewGame();
            NextDay(run);
            Open(run, CALENDAR);
            var calendar = Field(Home, "m_calendar");
            // 42 panels are six weeks of seven days. Closing the calendar clears the list, as
            // checked below.
            Assert.Equal(42, ((System.Collections.IList)Field(calendar, "m_dayPanels")).Count);
            Assert.Equal("CALENDAR", State);
            run.Do("B", "wait 60");
            Assert.Equal("MAIN", State);
            Assert.Empty((System.Collections.IList)Field(calendar, "m_dayPanels"));
        }

        [Fact]
        public void GambleAddsItsAmountAndTheTenthPlayEndsTheDay()
        {
            using var run = NewGame();
            NextDay(run);
            Open(run, GAMBLE);
            CloseTutorial(run);
            run.Do("A", "wait 20s");
            var gamble = Field(Home, "m_gamble");
            string Text(string label) => ((TMPro.TextMeshProUGUI)Field(Field(gamble, label), "m_text")).text;
            // Shadows the static Yen. For example, "+12,000円" gives 12000.
            int Yen(string text) => int.Parse(text.Replace("円", "").Replace(",", "").Replace("+", ""));
            Assert.Equal(80000, Yen(Text("m_moneyText")));
            // The total label shows the money after the play, and the gamble label shows the
            // difference from the 80,000 before it.
            Assert.Equal(Data.GetMoney(), Yen(Text("m_totalText")));
            Assert.Equal(Data.GetMoney() - 80000, Yen(Text("m_gambleText")));
            Assert.Equal(1, Data.GetGambleTotalPlayCount());

            // 1 + 8 makes nine plays, so the next press is the tenth, and the date moving on
            // proves that it ended the day.
            for (int i = 0; i < 8; i++) Data.AddGambleCount(); // the ninth and tenth plays of the day
            run.Do("A", "wait 20s");
            Assert.Equal(new DateTime(2023, 5, 13), Data.GetGameDate());
        }

        [Fact]
        public void HolidayAfterTakesAnInvitedGirlOutOnSaturday()
        {
            using var run = NewGame();
            // Set before the night, so her outing is offered from the next day.
            Data.SetHolidayAfterAvailable(CharID.RIN);
            NextDay(run);
            Open(run, HOLIDAY_AFTER);
            CloseTutorial(run);
            // Right selects the second girl. On this day the outing is refused, and SLEEP moves to
            // a day on which it is allowed.
            run.Do("Right", "wait 10", "A", "wait 60"); // Rin
            Assert.Contains("[text] text: Holiday after cannot", run.Lines);
            run.Do("A", "wait 60", "B", "wait 60");
            Open(run, SLEEP);
            CloseTutorial(run);
            run.Do("A", "wait 60"); // Yes
            ToHome(run);

            Open(run, HOLIDAY_AFTER);
            run.Do("Right", "wait 10", "A", "wait 60", "A", "wait 60");
            // Sleeping brings another 30,000 payday, so 80,000 becomes 110,000, and the outing
            // then costs 30,000.
            Assert.Equal(110000 - 30000, Data.GetMoney());
            Assert.Contains("[scene] loaded HolidayAfterScene", run.Lines);
            ToHome(run);
            Assert.Contains("[sound] Voice: ACTION_1091013_0_0_0_TEXT", run.Lines);
            Assert.Equal(new DateTime(2023, 5, 20), Data.GetGameDate());
            Assert.True(Data.IsHolidayAfterGone(CharID.RIN));
            // The outing adds 100 to her likability, which started at 0.
            Assert.Contains("[log] AddLikability [RIN] : 0 + 100 => 100", run.Lines);
        }
        [Fact]
        public void WorkPaysTheDaysSalaryOnSaturdayOnly()
        {
            using var run = NewGame();
            NextDay(run);
            Open(run, WORK);
            Assert.Contains("[text] text: 今日は仕事がない。", run.Lines);
            run.Do("A", "wait 60");
            Open(run, SLEEP);
            CloseTutorial(run);
            run.Do("A", "wait 60");
            ToHome(run);

            // The dynamic call reads the salary from the day's schedule params. The money is taken
            // before working so that the result labels can be checked.
            int salary = ((dynamic)Call(Sys, "RefScheduleParamToday")).GetSalary(), money = Data.GetMoney();
            Open(run, WORK);
            CloseTutorial(run);
            Assert.Contains(Yen(salary), run.Lines); // the offered salary
            run.Do("A", "wait 12s", "A");
            // The result screen prints the money before, the salary and the sum on consecutive
            // lines.
            Assert.Contains(Yen(money, salary, money + salary), string.Join("\n", run.Lines)); // the result
            ToHome(run);
            Assert.Equal(money + salary + 30000, Data.GetMoney()); // the day's salary, then the next Saturday's pay
            Assert.Equal(new DateTime(2023, 5, 20), Data.GetGameDate());
            // One day of work starts the consecutive count at 1.
            Assert.Equal(1, Data.GetWorkConsecutiveDays());
            Assert.Contains("[sound] Voice: ACTION_1091015_0_0_0_TEXT", run.Lines);
        }

        [Fact]
        public void ChekiAlbumShowsTakenPhotosAndBeepsOnEmptySlots()
        {
            using var run = NewGame();
            NextDay(run);
            Call(Sys, "SaveCheki", 1, 0); // the photo the bar's cheki game takes
            run.Do("wait 5");
            Open(run, CHEKI);
            CloseTutorial(run);
            var selector = Field(Field(Home, "m_cheki"), "m_chekiListSelector");
            run.Do("A", "wait 30");
            // The album's first slot is empty and only beeps. Right moves to the slot holding the
            // saved photo, which opens as SELECTED.
            Assert.Equal("[sound] SE: Beep", run.Lines.Last());
            run.Do("Right", "wait 10", "A", "wait 30");
            Assert.Equal("SELECTED", Field(selector, "m_state").ToString());
            run.Do("B", "wait 30", "B", "wait 60");
            Assert.Equal("MAIN", State);
        }

        [Fact]
        public void SleepMovesToTheNextPlayDay()
        {
            using var run = NewGame();
            NextDay(run);
            Open(run, SLEEP);
            CloseTutorial(run);
            Assert.Contains("[text] text: 寝る？", run.Lines);
            run.Do("Right", "wait 10", "A", "wait 60"); // No
            Assert.Equal("MAIN", State);
            Open(run, SLEEP);
            run.Do("A", "wait 60");
            ToHome(run);
            Assert.Equal(new DateTime(2023, 5, 13), Data.GetGameDate());
            Assert.Equal(new DateTime(2023, 5, 7), Data.GetGamePreDate());

            // The date window entered again counts the six days again, from where its scale began
            var window = (DRAVOVIA.DateWindow)Field(Home, "m_dateWindow");
            var scale = ((Component)Field(window, "m_dateScaleContainer")).transform;
            float x = scale.localPosition.x;
            // The weekday sound plays once per step between days, so six days give five more
            // sounds.
            int steps = Count(run, "[sound] SE: CalendarWeekday");
            window.Enter();
            window.Play();
            run.Until(() => window.IsDone, 30, "the date window");
            Assert.Equal(steps + 5, Count(run, "[sound] SE: CalendarWeekday"));
            // The scale returns to its starting x, so replaying the window starts from the same
            // place.
            Assert.Equal(x, scale.localPosition.x);
        }

        [Fact]
        public void SaveMenuSavesASlotAndLoadsIt()
        {
            using var run = NewGame();
            Open(run, SAVE);
            // The first A chooses Save, and the second chooses slot 1, whose info line prints the
            // game date.
            run.Do("A", "wait 60", "A", "wait 60"); // Save, slot 1
            Assert.Contains("[text] gameDate: 05/06", run.Lines);
            run.Do("A", "wait 60");
            Assert.Contains("[text] text: セーブしますか？", run.Lines);
            run.Do("A", "wait 60", "B", "wait 60", "B", "wait 60");
            // DataDir is the run's own temporary directory, so any file in it comes from this
            // save.
            Assert.True(System.IO.Directory.GetFiles(run.DataDir).Length > 0);

            NextDay(run);
            // The day and the money are changed so that the load has something to restore.
            Data.SpendMoney(1000);
            Open(run, SAVE);
            run.Do("Down", "wait 30", "A", "wait 60", "Down", "wait 30", "A", "wait 60"); // Load, the empty slot 2
            Assert.Equal("[sound] SE: Beep", run.Lines.Last());
            // Up returns to slot 1, and A then confirms the load.
            run.Do("Up", "wait 30", "A", "wait 60", "A");
            ToHome(run);
            // Loading restores the saved day and its 80,000.
            Assert.Equal(GameData.GAME_START_DATE, Data.GetGameDate());
            Assert.Equal(80000, Data.GetMoney());
        }

        [Fact]
        public void HiddenCommandChangesTheClothes()
        {
            using var run = NewGame();
            object Clothes() => Call(Sys, "GetClothesOverride");
            var before = Clothes();
            // This sequence changes the clothes override. The second sequence differs in one key,
            // so the sound count must stay at 1.
            run.Do("Up", "Up", "Right", "Right", "Down", "Down", "B", "B", "B", "wait 60");
            Assert.Equal("[sound] SE: LikabilityUp_High", run.Lines.Last(l => l.StartsWith("[sound]")));
            Assert.NotEqual(before, Clothes());
            run.Do("Up", "Up", "Right", "Right", "Down", "Left", "B", "B", "B", "wait 60"); // a wrong key
            Assert.Equal(1, Count(run, "[sound] SE: LikabilityUp_High"));
        }

        // The params load and a new game sleeps through the season to an ending
        [Fact]
        public void ANewGameSleepsThroughTheSeason()
        {
            using var run = NewGame();
            NextDay(run); // the first night is the bar's
            // Each pass sleeps once. The SLEEP tutorial is shown only on the first sleep.
            while (Data.GetGameDate() < new DateTime(2023, 9, 30))
            {
                var day = Data.GetGameDate();
                Open(run, SLEEP);
                if (day == new DateTime(2023, 5, 7)) CloseTutorial(run);
                run.Do("A", "wait 30");
                // On the last day the ending goes to the title instead of Home, so ToHome is
                // skipped.
                if (Data.GetGameDate() < new DateTime(2023, 9, 30)) ToHome(run);
                Assert.True(Data.GetGameDate() > day);
            }
            // The first TitleScene load is the one at the start of the run, so a second load marks
            // the ending's return to the title.
            for (int i = 0; i < 60 && Count(run, "[scene] loaded TitleScene") < 2; i++) run.Do("A", "wait 30"); // the ending's talk
            Assert.Equal(2, Count(run, "[scene] loaded TitleScene"));
            Assert.Contains("[text] text: Swimwear event notice", run.Lines);
            Assert.Contains("[text] text: 誰とも仲良くなれなかった。", run.Lines); // BAD_LONELY
            // Logged errors that mention that motion update are the only ones allowed.
            Assert.DoesNotContain(run.Errors, e => !e.Contains("updateTalkReactionMotion"));
        }
    }
}
