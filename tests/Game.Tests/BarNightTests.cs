/*
 * Plays a new game through GameRun, pressing buttons and waiting, from the title and prologue to
 * Home and into the bar. It then checks the log lines GameRun keeps (sounds, voices, talk starts,
 * texts) and the values in the GameData that GBSystem holds. Every test begins with NewGameToBar,
 * whose optional action sets game state at Home just before the bar is entered. Scene states are
 * read by reflection from private m_state fields, and Bar, InMenu and Ordering turn them into the
 * stop conditions given to PressUntil and Until. Each test also requires that no error lines were
 * printed since the bar scene was last loaded.
 */
using System;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Bar;
using DRAVOVIA.Game;
using DRAVOVIA.Game.Params;
using DRAVOVIA.Scene;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // A night at the bar, played from a new game (title, prologue, Home's BAR icon).
    public class BarNightTests
    {
        /// <summary>
        /// Each use asks GBSystem's instance again, so the test always reads the GameData of the
        /// running game rather than a copy taken earlier.
        /// </summary>
        static GameData Data => GBSystem.Instance.RefGameData();

        /// <summary>
        /// Gives "" when no object of type T is alive, so a comparison such as Bar == "MENU" is
        /// simply false between scenes instead of throwing.
        /// </summary>
        static string StateOf<T>() where T : Object
        {
            var o = Object.FindObjectOfType<T>();
            // The private field is looked up by the name m_state, so renaming it in a scene class
            // makes GetField give null and this line throw.
            return o == null ? "" : typeof(T).GetField("m_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o).ToString();
        }

        static string Bar => StateOf<BarScene>();
        /// <summary>
        /// The &amp;&amp; means BarMainMenu is only looked up once the bar scene already reports
        /// MENU.
        /// </summary>
        static bool InMenu() => Bar == "MENU" && Object.FindObjectOfType<BarMainMenu>().GetState() == BarMainMenu.State.SELECTING;
        static bool Ordering() => Bar == "PURCHASE_DRINK" && StateOf<DrinkPurchase>() == "SELECT";

        // Errors printed since the bar scene was last loaded.
        static string[] BarErrors(GameRun r) => r.Lines.Skip(r.Lines.FindLastIndex(l => l == "[scene] loaded BarScene")).Where(l => l.StartsWith("[error]")).ToArray();


        // New game: A on the title and through the prologue; on Home, `atHome` (a state set through GameData), then BAR.
        static GameRun NewGameToBar(Action atHome = null)
        {
            var r = new GameRun();
            // Waits for the title music before the first press.
            r.UntilShown("BGM: Title", 30).Do("wait 30");
            r.PressUntil("A", () => r.Shown("loaded HomeScene"), 120, 30, "Home");
            // Runs after Home has loaded and before BAR is chosen, so what it sets through
            // GameData is in place when the bar opens; Present uses it to own a present.
            atHome?.Invoke();
            r.PressUntil("A", () => r.Shown("loaded BarScene"), 60, 30, "the bar");
            return r;
        }

        [Fact]
        public void EnteringTheFirstNight()
        {
            using var r = NewGameToBar();
            r.PressUntil("A", Ordering, what: "the drink order");
            Assert.True(r.Shown("Voice: ACTION_1091027_0_0_0_TEXT"), "pre-entry talk");
            Assert.True(r.Shown("SE: EnterBell") && r.Shown("SE: EnterDoor"));
            // The first cast of today's order list is the one seated, and on a new game that is
            // KANA.
            Assert.Equal(Data.GetTodayCastOrderList()[0], Data.GetCastCharacter());
            Assert.Equal(CharID.KANA, Data.GetCastCharacter());
            Assert.True(r.Shown("Voice: ACTION_KANA_4101100_0_0_0_TEXT"), "the bow's voice");
            Assert.True(r.Shown("Conversation start [ACTION_KANA_4100000_0_0_0_TEXT]"), "the first-day welcome talk");
            Assert.True(r.Shown("Location bar"), "location BAR");
            Assert.Empty(BarErrors(r));
        }

        [Fact]
        public void DrinkOrderAndCastChange()
        {
            using var r = NewGameToBar();
            r.PressUntil("A", Ordering, what: "the player's order");
            // The three prices are joined with line breaks, so they must appear as consecutive log
            // lines in this order: 1,000, 1,500, then 3,000.
            Assert.Contains("1,000円\n[text] text: 1,500円\n[text] text: 3,000円", string.Join("\n", r.Lines)); // the drinks' prices
            // Beer, then No on the confirm (B): back to the carousel; Highball, Yes
            r.Do("A", "wait 30", "B", "wait 30");
            r.Until(Ordering, 5, "back to the carousel");
            // Right moves from Beer to Highball, then A picks it and A answers Yes.
            r.Do("Right", "wait 30", "A", "wait 30", "A", "wait 30");
            r.PressUntil("A", () => Ordering() && r.Shown("Drink title not buy"), what: "the cast's order");
            // Still the first charge here, numbered 0; the cast change below raises it to 1.
            Assert.Equal(0, Data.GetBarCharge());
            float like = Data.GetLikability(CharID.KANA);
            // not buying for her: Left of Beer, Yes -> she walks away and the next cast sits
            r.Do("Left", "wait 30", "A", "wait 30", "A", "wait 30");
            r.PressUntil("A", () => Bar == "MENU", what: "the menu");
            Assert.True(r.Shown("Conversation start [ACTION_KANA_4101050_0_0_0_TEXT]"), "the change talk");
            Assert.Equal(1, Data.GetBarCharge());
            Assert.NotEqual(CharID.KANA, Data.GetCastCharacter());
            // The charge array is indexed by charge number, so entry 1 is the cast now seated for
            // the second charge.
            Assert.Equal(Data.GetCastCharacter(), Data.GetChargeCastArray()[1]);
            // Entries are read as charge times 4 plus a slot, so charge 1 starts at 4; the
            // CharID.NUM slot holds the player's drink (1, the Highball) and KANA's slot holds -1,
            // nothing bought for her.
            Assert.Equal(1, Data.GetPurchasedDrink()[1 * 4 + (int)CharID.NUM]);      // the player's Highball
            Assert.Equal(-1, Data.GetPurchasedDrink()[1 * 4 + (int)CharID.KANA]);
            // A Highball's 15 times the ratio 0.5 gives her 7.5 more likability.
            Assert.Equal(like + 15 * 0.5f, Data.GetLikability(CharID.KANA));           // Highball x AddDrinkHaitoRatio
            Assert.Empty(BarErrors(r));
            // a cast in the hall who is not talking walks as on the change: her talk reaction (every 7-15 s) does not cut it
            var hole = GBSystem.Instance.GetHoleScene();
            // Picks a cast of today who is neither KANA nor the one now seated, so she is in the
            // hall but not talking.
            var idle = Data.GetTodayCastOrderList().First(c => c != CharID.KANA && c != Data.GetCastCharacter());
            hole.PlayCharacterMotion(idle, EnvSceneBase.MOTION.WALK);
            // 16 seconds is past the longest 15-second gap between her talk reactions, so at least
            // one reaction falls inside the wait and must leave the walk running.
            r.Do("wait 16s");
            Assert.True(hole.FindCharacterRootByCharID(idle).GetComponentInChildren<UnityEngine.Animator>().GetCurrentAnimatorStateInfo(2).IsName("Walk"));
        }

        [Fact]
        public void MenuAndNoPresent()
        {
            using var r = NewGameToBar();
            r.PressUntil("A", InMenu, what: "the menu");
            // Down to Present, Down to Food, Up back to Present
            r.Do("Down", "wait 10", "Down", "wait 10", "Up", "wait 10", "A", "wait 60");
            Assert.Equal("PRESENT", Bar);
            // With no present owned, the dialog saying so is shown instead of a present list.
            Assert.True(r.Shown("Bar present nodialog"), "no present owned");
            r.Do("A", "wait 30");
            r.Until(InMenu, 5, "back to the menu");
            // Nothing was given, so she can still receive a present.
            Assert.True(Data.IsPresentGiveable(CharID.KANA));
            Assert.Empty(BarErrors(r));
        }

        [Fact]
        public void Food()
        {
            using var r = NewGameToBar();
            r.PressUntil("A", InMenu, what: "the menu");
            r.Do("Up", "wait 10", "A", "wait 60");
            Assert.Equal("FOOD", Bar);
            r.Do("B", "wait 30");                                  // leaves the food list
            r.Until(InMenu, 5, "back to the menu");
            float like = Data.GetLikability(CharID.KANA);
            // B left the cursor on Food, so the first A enters it again, then picks Nuts and
            // answers Yes.
            r.Do("A", "wait 60", "A", "wait 30", "A", "wait 30");  // Food, Nuts, Yes
            r.UntilShown("Conversation start [KANA_4101008_0_0_0_TEXT]", 10);
            Assert.True(r.Shown("SE: Dishes"));
            // The food entry for charge 1 holds 0, the index of the Nuts picked above.
            Assert.Equal(0, Data.GetPurchasedFood()[1]);
            r.PressUntil("A", () => r.Shown("Conversation start [KANA_4100001_0_1_0_TEXT]"), 30, what: "the main talk after the food");
            // The +5 comes from the reaction talk, so it is checked only once the main talk has
            // started.
            Assert.Equal(like + 5, Data.GetLikability(CharID.KANA));             // on the reaction's @LIKABILITY
            Assert.Empty(BarErrors(r));
        }

        [Fact]
        public void Present()
        {
            // Kana's lingerie D (PresentParams[11]) owned, as if bought in the shop
            using var r = NewGameToBar(() => Data.AddPresent(11));
            r.PressUntil("A", InMenu, what: "the menu");
            float like = Data.GetLikability(CharID.KANA);
            // Down from the starting entry reaches Present; the two presses of A open the list and
            // pick the only present owned.
            r.Do("Down", "wait 10", "A", "wait 90", "A", "wait 30");
            r.UntilShown("渡す", 5);                                // BAR_PRESENT_CONFIRM_YES
            r.Do("A", "wait 30");
            // "CONVERSTION" is the state name exactly as the bar scene uses it.
            r.PressUntil("A", () => Bar == "CONVERSTION", 20, what: "the talk after the present");
            Assert.False(Data.HasAnyPresent());
            Assert.False(Data.IsPresentGiveable(CharID.KANA));
            Assert.Equal(GameData.PresentState.Presented, Data.GetPresentState(CharID.KANA, OnlyOncePresentType.Panties_d));
            r.PressUntil("A", () => r.Shown("Conversation start [KANA_4100001_0_1_0_TEXT]"), 30, what: "the main talk after the present");
            Assert.True(r.Shown("Conversation start [ACTION_1091070_0_0_0_TEXT]"), "the present-given talk");
            Assert.Equal(like + 60, Data.GetLikability(CharID.KANA));            // on the reaction's @LIKABILITY
            Assert.Empty(BarErrors(r));
        }

        [Fact]
        public void ConversationChoiceAndWordGame()
        {
            using var r = NewGameToBar();
            // charge 1: the first night's talk; its choice answered with the second (wrong) answer
            r.PressUntil("A", () => r.Shown("SE: Choice_1"), what: "the choice");
            float like = Data.GetLikability(CharID.KANA);
            // The wait lets the choice tutorial appear before A closes it, which the Cancel sound
            // confirms.
            r.Do("wait 60", "A", "wait 30").UntilShown("SE: Cancel", 5);     // closes the choice tutorial
            // Down moves to the second answer before it is chosen.
            r.Do("Down", "wait 10", "A", "wait 30");
            r.PressUntil("A", () => Bar == "CONTINUE", 30, what: "the stay question");
            Assert.True(r.Shown("text: ふーん。"), "the second answer's branch");
            Assert.False(r.Shown("text: じゃあ、いっぱい楽しんでね！"));
            // The wrong answer's branch leaves her likability unchanged.
            Assert.Equal(like, Data.GetLikability(CharID.KANA));
            // charge 2: the word game, A three times (right answer)
            r.PressUntil("A", () => r.Shown("SE: Choice_2"), what: "the word game");
            like = Data.GetLikability(CharID.KANA);
            r.PressUntil("A", () => Bar == "CONTINUE", 30, what: "the stay question");
            Assert.True(r.Shown("text: 正解！よくわかったね。"), "the right-answer branch");
            // Pressing A three times gives the right answer, worth 30 likability.
            Assert.Equal(like + 30, Data.GetLikability(CharID.KANA));             // AddConversationConjunction
            Assert.Empty(BarErrors(r));
        }

        [Fact]
        public void StayOrLeaveAndBill()
        {
            using var r = NewGameToBar();
            r.PressUntil("A", () => Bar == "CONTINUE", what: "the stay question");
            // The prompt text carries the charge price, 5,000 yen.
            r.PressUntil("A", () => r.Shown("延長する？（5,000円）"), 10, what: "BAR_CHARGE_CONTINUE with PaymentParams.Charge");
            r.Do("wait 30", "A", "wait 30");                              // Yes: another charge
            r.PressUntil("A", () => Data.GetBarCharge() == 2 && Bar == "CONTINUE", what: "the second stay question");
            // The money is read before the bill, and asked counts the stay prompts so far, so the
            // next wait ends only on a new prompt and not on the first one still in the log.
            int money = Data.GetMoney(), asked = r.Count("延長する？");
            r.PressUntil("A", () => r.Count("延長する？") > asked, 10, what: "the second BAR_CHARGE_CONTINUE");
            r.Do("wait 30", "B", "wait 30");                            // No: the bill
            r.PressUntil("A", () => r.Shown("SE: Bill_In"), 20, what: "the goodbye line, then the bill");
            // 4 beers, 2 charges
            Assert.True(r.Shown("text: 4,000円") && r.Shown("text: 10,000円") && r.Shown("text: 14,000円"), "the bill's rows and total");
            r.PressUntil("A", () => r.Count("SE: CashRegister") == 2, 20, what: "the payment");   // the first was the payday
            // The payday came before this snapshot, so only the 14,000 bill is taken off.
            Assert.Equal(money - 14000, Data.GetMoney());
            Assert.Empty(BarErrors(r));
        }

        [Fact]
        public void VipRoomOnSunday()
        {
            using var r = NewGameToBar();
            // The second Home load is the morning of day 2, a Sunday.
            r.PressUntil("A", () => r.Count("] loaded HomeScene") == 2, 120, what: "day 2 (Sunday) at Home");
            // The 100 is added at Home so she is past the VIP room threshold before the bar opens.
            Data.AddLikability(CharID.KANA, 100, 0, GameData.AddLikabilityEffect.None);   // past LikabilityParams.VipRoom
            r.PressUntil("A", () => r.Count("] loaded BarScene") == 2, 60, 30, "the bar on Sunday");
            r.PressUntil("A", () => r.Shown("VIPルームに入る？（10,000円）"), 60, what: "BAR_VIPROOM_CONFIRM with its price");
            float like = Data.GetLikability(CharID.KANA);
            r.Do("wait 30", "A", "wait 30");                                          // Yes
            r.PressUntil("A", () => Bar == "PURCHASE_DRINK", 30, what: "the drink order in the VIP room");
            Assert.True(Data.IsInVipRoom());
            // At least 30, since other gains that night can add to the VIP room's own.
            Assert.True(Data.GetLikability(CharID.KANA) >= like + 30);                // AddVipRoom
            // The first Bill_In in the log was day 1's bill, so a count of 2 means Sunday's.
            r.PressUntil("A", () => r.Shown("SE: Bill_In") && r.Count("SE: Bill_In") == 2, 120, what: "the bill");
            Assert.True(r.Shown("Bar bill viproom"), "the VIP room row");
            Assert.Empty(BarErrors(r));
        }
    }
}
