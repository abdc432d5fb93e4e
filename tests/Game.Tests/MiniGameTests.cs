using System;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Bar;
using DRAVOVIA.Game;
using DRAVOVIA.Scene;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The bar mini-games, played from a new game: Home's SLEEP to June, then a night at the bar to the invitation.
    public class MiniGameTests
    {
        static GameData Data => GBSystem.Instance.RefGameData();

        /// <summary>
        /// Read as a string and compared with state names such as "CONFIRM", "CANCEL", "START" and
        /// "WAIT".
        /// </summary>
        static string MiniGameState => GameRun.StateOf<Conversation>("m_minigameState");

        // Home's SLEEP to June.
        static GameRun NewGameToJune(int day = 3) => GameRun.NewGameTo(new DateTime(2023, 6, day));

        /// <summary>
        /// Read fresh on each access, so it follows the current game. It is null before a game
        /// starts, which the sumo loop checks.
        /// </summary>
        static object MiniGame => typeof(Conversation).GetField("m_miniGame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectOfType<Conversation>());
        /// <summary>
        /// GetField here sees only the fields declared on the object's runtime type. A private
        /// field declared on a base class is not found, and the GetValue call then throws.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        // From Home's menu: today's cast made close (her likability set through GameData: below the VIP room's 200
        // unless `vip`), BAR, then the night with A to her invitation.
        static void ToInvitation(GameRun r, bool vip = false)
        {
            Befriend(vip);
            r.PressUntil("A", () => GameRun.StateOf<Conversation>() == "MINIGAME" && MiniGameState == "CONFIRM", 180, 20, "the invitation");
        }

        static void Befriend(bool vip = false)
        {
            var cast = Data.GetTodayCastOrderList()[0];
            // AddLikability takes a change, so adding the target minus the current value lands
            // exactly on 250 or 120. For example, 30 now gives +90, to 120.
            Data.AddLikability(cast, (vip ? 250 : 120) - Data.GetLikability(cast), 40, GameData.AddLikabilityEffect.None);
        }

        // No to the invitation (the decline talk), No to her dinner, to the next day's Home menu.
        static void Decline(GameRun r)
        {
            // B is No to the invitation. The wait comes before watching for the decline state.
            r.Do("B", "wait 10");
            r.Until(() => MiniGameState == "CANCEL", 10, "the decline");
            ToNextHome(r);
        }

        // A through the rest of the night, Down on her dinner invitation, to the next day's Home menu.
        static void ToNextHome(GameRun r)
        {
            // Counts taken before the loop, so only a HomeScene load or a dinner choice line
            // logged after this point counts.
            int homes = r.Count("] loaded HomeScene"), choices = r.Count("ごめん、今日は帰るよ。");
            // Ends on a new HomeScene load plus the Home menu. Each round steps f by 22 (the
            // 20-frame wait plus the press), so there are at most 328 rounds.
            for (int f = 0; f < 120 * 60 && !(r.Count("] loaded HomeScene") > homes && r.HomeMain()); f += 22)
            {
                // Down only in the round the dinner line first appears, and A otherwise. The
                // counter is updated every round, so one appearance gets one Down.
                bool dinner = r.Count("ごめん、今日は帰るよ。") > choices;
                choices = r.Count("ごめん、今日は帰るよ。");
                r.Do(dinner ? "Down" : "A", "wait 20");
            }
            // Also catches the loop running out of frames without reaching Home.
            r.Until(() => r.HomeMain(), 0, "the next day's Home");
        }

        // Yes to the invitation, then A every 20 frames until the game is over and her done talk has been played.
        static void PlayWithA(GameRun r, Func<bool> until = null)
        {
            // && binds tighter than ||. The game ends when m_isDone is set, or when the state is
            // WAIT after the KANA_4101170 talk.
            r.PressUntil("A", until ?? (() => GameRun.StateOf<Conversation>("m_isDone") == "True" || MiniGameState == "WAIT" && r.Shown("Conversation start [KANA_4101170")), 240, 20, "the game's end");
        }

        /// <summary>
        /// Only lines logged from `line` on, so errors from the new-game setup do not fail a test.
        /// </summary>
        static string[] ErrorsFrom(GameRun r, int line) => r.Lines.Skip(line).Where(l => l.StartsWith("[error]")).ToArray();

        [Fact]
        public void Cheki()
        {
            using var r = NewGameToJune();
            UnityEngine.InputSystem.Mouse.Unplug();   // a gamepad-only machine: the camera reads the wheel and the mouse
            ToInvitation(r);
            int start = r.Lines.Count;
            Assert.True(r.Shown("チェキを撮る？（2,000円）"), "the price dialog");
            // Yes, the MINIGAME/CHEKI tutorials, a pose, A to photograph, A to take it; No to the retake question retakes
            r.PressUntil("A", () => r.Count("この写真でいい？（撮り直しは2,000円）") == 1, 60, 20, "the first photo");
            // Distinct counts a repeated pose log line once, so this expects eight different
            // poses.
            Assert.Equal(8, r.Lines.Where(l => l.Contains("Cheki pose ")).Distinct().Count());
            // B is No to the retake question, which takes the photo again.
            r.Do("wait 30", "B", "wait 30");
            r.PressUntil("A", () => r.Count("この写真でいい？（撮り直しは2,000円）") == 2, 60, 20, "the second photo");
            r.Do("wait 30");
            PlayWithA(r, () => r.Shown("Conversation start [KANA_4101170"));
            Assert.True(r.Shown("Conversation start [KANA_4101015") || r.Shown("Conversation start [KANA_4101016"), "the cheki done talk");
            Assert.True(r.Shown("stat PlayCheki = 1"));
            // The first photo and the retake, at 2,000 each: 4,000.
            Assert.Equal(2 * 2000, Data.GetMiniGamePayment());
            // The retake replaces the first photo, so only slot 0 holds one.
            Assert.True(Data.IsChekiValid(0), "the photo in the first slot");
            Assert.False(Data.IsChekiValid(1));
            // the pose items go with the game, so the next cheki's list does not pile on them
            var ui = Object.FindObjectOfType<Conversation>().GetComponentInChildren<DRAVOVIA.Bar.MiniGame.ChekiUI>(true);
            Assert.Equal(0, Field<GameObject>(ui, "m_itemsRoot").transform.childCount);
            Assert.Empty(ErrorsFrom(r, start));
        }

        [Fact]
        public void ChekiWithTheAlbumFull()
        {
            using var r = NewGameToJune();
            // Fills slots 0 to 11, which the test expects to leave no free slot.
            for (int i = 0; i < 12; i++) Data.SaveCheki(i, new Texture2D(4, 4), i);
            Befriend();
            ToNextHome(r);
            Assert.False(r.Shown("チェキを撮る？"), "no cheki invitation with no free slot");
            Assert.Equal(0, Data.GetMiniGamePayment());
            // FindLastIndex gives -1 if BarScene never loaded, and Skip(-1) skips nothing, so then
            // the whole log is checked.
            Assert.Empty(ErrorsFrom(r, r.Lines.FindLastIndex(l => l.Contains("[scene] loaded BarScene"))));
        }

        [Fact]
        public void Twister()
        {
            using var r = NewGameToJune();
            ToInvitation(r);
            // After one declined night, the next invitation is to the twister, as asserted below.
            Decline(r);
            Assert.True(r.Shown("Conversation start [KANA_4101014"), "the decline talk");
            ToInvitation(r);
            int start = r.Lines.Count;
            Assert.Equal(MiniGameType.TWISTER, Field<MiniGameType>(Object.FindObjectOfType<Conversation>(), "m_miniGameType"));
            PlayWithA(r);
            // Each of the seven talks ACTION_1091050 to ACTION_1091056 must have started.
            Assert.Equal(7, Enumerable.Range(0, 7).Count(m => r.Shown($"Conversation start [ACTION_109105{m}_0_0")));
            Assert.True(r.Shown("stat PlayTGame = 1"));
            // Six charges of 5,000.
            Assert.Equal(6 * 5000, Data.GetMiniGamePayment());
            Assert.Empty(ErrorsFrom(r, start));
        }

        [Fact]
        public void HandSumo()
        {
            using var r = NewGameToJune();
            ToInvitation(r);
            Decline(r);
            ToInvitation(r);
            Decline(r);
            ToInvitation(r);
            int start = r.Lines.Count;
            // Yes, the tutorial, the countdown; A at once misses and asks to continue (Yes)
            r.PressUntil("A", () => r.Count("もう一回遊ぶ？（3,000円）") == 1, 60, 20, "the continue question");
            // A is Yes to the continue question.
            r.Do("wait 30", "A");
            // five hits in the timing window: she falls
            for (int level = 0; level < 5; level++)
            {
                // Waits for this level to be PLAYING, so the press does not land on the level
                // before.
                r.Until(() => MiniGame != null && Field<object>(MiniGame, "m_state").ToString() == "PLAYING" && Field<int>(MiniGame, "m_level") == level, 20, "level " + level);
                // Presses at the middle of the window, counted from m_startTime. For example,
                // (1.2, 0.8) gives 1.0 s after the start.
                var (late, early) = Field<(float, float)>(MiniGame, "m_goodTime");
                r.Until(() => Time.time - Field<float>(MiniGame, "m_startTime") >= (late + early) / 2, 10).Do("A");
            }
            r.UntilShown("SE: Minigame_End", 10);
            PlayWithA(r);
            Assert.True(r.Shown("Voice: ACTION_KANA_4101066"), "she falls");
            Assert.True(r.Shown("stat PlayHandSumo = 1"));
            // The missed first play and the continue, at 3,000 each.
            Assert.Equal(2 * 3000, Data.GetMiniGamePayment());
            Assert.Empty(ErrorsFrom(r, start));
        }

        [Fact]
        public void ASMR()
        {
            using var r = NewGameToJune(4); // the VIP room opens on Sundays
            ToInvitation(r, vip: true);
            int start = r.Lines.Count;
            Assert.True(Data.IsInVipRoom());
            Assert.Equal(MiniGameType.ASMR, Field<MiniGameType>(Object.FindObjectOfType<Conversation>(), "m_miniGameType"));
            // Yes, the guide (A), the talk in ASMR mode; L asks to skip, Yes
            r.PressUntil("A", () => MiniGameState == "START" && !Field<bool>(MiniGame, "m_inSetup"), 60, 20, "the ASMR talk");
            r.Do("wait 60", "L", "wait 30", "A");
            PlayWithA(r);
            Assert.True(r.Shown("Conversation start [KANA_4102001"), "the ASMR talk");
            Assert.True(Data.IsInVipRoom(), "back in the VIP room");
            // One charge of 10,000.
            Assert.Equal(10000, Data.GetMiniGamePayment());
            Assert.Empty(ErrorsFrom(r, start));
        }
    }
}
