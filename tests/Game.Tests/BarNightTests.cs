using System;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Bar;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // Issue 16: a night at the bar, played from a new game (title, prologue, Home's BAR icon).
    public class BarNightTests
    {
        // GBSystem is internal to the game: its RefGameData() through reflection.
        static readonly Type SysType = typeof(GameData).Assembly.GetType("DRAVOVIA.GBSystem");
        static GameData Data => (GameData)SysType.GetMethod("RefGameData").Invoke(SysType.GetProperty("Instance").GetValue(null), null);

        static string StateOf<T>() where T : Object
        {
            var o = Object.FindObjectOfType<T>();
            return o == null ? "" : typeof(T).GetField("m_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o).ToString();
        }

        static string Bar => StateOf<BarScene>();
        static bool InMenu() => Bar == "MENU" && Object.FindObjectOfType<BarMainMenu>().GetState() == BarMainMenu.State.SELECTING;
        static bool Ordering() => Bar == "PURCHASE_DRINK" && StateOf<DrinkPurchase>() == "SELECT";
        static int Count(GameRun r, string text) => r.Lines.Count(l => l.Contains(text));

        // Errors printed since the bar scene was first loaded.
        static string[] BarErrors(GameRun r) => r.Lines.SkipWhile(l => !l.Contains("loaded BarScene")).Where(l => l.StartsWith("[error]")).ToArray();

        // Presses the button every `every` frames until the condition holds.
        static void PressUntil(GameRun r, string button, Func<bool> cond, float seconds = 90, int every = 20, string what = null)
        {
            for (int f = 0; f < seconds * 60 && !cond(); f += every + 2) r.Do(button, "wait " + every);
            r.Until(cond, 0, what);
        }

        // New game: A on the title and through the prologue; on Home, `atHome` (a state set through GameData), then BAR.
        static GameRun NewGameToBar(Action atHome = null)
        {
            var r = new GameRun();
            r.UntilShown("BGM: Title", 30).Do("wait 30");
            PressUntil(r, "A", () => r.Shown("loaded HomeScene"), 120, 30, "Home");
            atHome?.Invoke();
            PressUntil(r, "A", () => r.Shown("loaded BarScene"), 60, 30, "the bar");
            return r;
        }

        // Plays the rest of the night with A (first item, Yes, first answer) until the next day's Home.
        static void PlayNightWithA(GameRun r)
        {
            int homes = Count(r, "loaded HomeScene");
            PressUntil(r, "A", () => Count(r, "loaded HomeScene") > homes, 120, 20, "the next day");
            PressUntil(r, "A", () => r.Shown("loaded BarScene") && Count(r, "loaded BarScene") > homes - 0, 60, 30, "the bar");
        }

        [Fact]
        public void EnteringTheFirstNight()
        {
            using var r = NewGameToBar();
            PressUntil(r, "A", Ordering, what: "the drink order");
            Assert.True(r.Shown("Voice: ACTION_1091027_0_0_0_TEXT"), "pre-entry talk");
            Assert.True(r.Shown("SE: EnterBell") && r.Shown("SE: EnterDoor"));
            Assert.Equal(Data.GetTodayCastOrderList()[0], Data.GetCastCharacter());
            Assert.Equal(CharID.KANA, Data.GetCastCharacter());
            Assert.True(r.Shown("Voice: ACTION_KANA_4101100_0_0_0_TEXT"), "the bow's voice");
            Assert.True(r.Shown("Conversation start [ACTION_KANA_4100000_0_0_0_TEXT]"), "the first-day welcome talk");
            Assert.True(r.Shown("Location bar"), "location BAR");
            Assert.Empty(BarErrors(r));
        }
    }
}
