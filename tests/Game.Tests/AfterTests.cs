using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Bar;
using DRAVOVIA.Game;
using DRAVOVIA.Save;
using DRAVOVIA.Scene;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // The After at closing (the date, its bill, the walk home; the decline and the send-off;
    // the propose After), the drunk talk and an event picture. Played from a new game, days passed by Home's SLEEP.
    public class AfterTests
    {
        static GameData Data => GBSystem.Instance.RefGameData();

        /// <summary>
        /// GetField returns null for a name that does not exist, so a renamed field fails here with
        /// a NullReferenceException rather than a clear assertion.
        /// </summary>
        static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        /// <summary>
        /// Only lines from index `line` on are searched, so errors logged before the test's own
        /// start are not counted.
        /// </summary>
        static string[] ErrorsFrom(GameRun r, int line) => r.Lines.Skip(line).Where(l => l.StartsWith("[error]")).ToArray();

        // Today's cast (KANA) made close enough for the After: likability at least `like`, day likability +60.
        static void Befriend(float like = 200) =>
            Data.AddLikability(CharID.KANA, Math.Max(0, like - Data.GetLikability(CharID.KANA)), 60, GameData.AddLikabilityEffect.None);

        const string Decline = "ごめん、今日は帰るよ。";   // the After invitation's second answer

        // From Home: BAR, then A through the night (B on a mini-game invitation, `invite` on the After invitation, Right x4
        // to the Champagne on the cast's drink orders when `champagne`) until `until`, or else the next day's Home menu.
        static void Night(GameRun r, string invite = "A", bool champagne = false, Func<bool> until = null)
        {
            // These counts are taken on entry, so the default end and the invitation check react
            // only to lines logged during this call.
            int days = r.Count("Date Changed"), asked = r.Count(Decline), begs = 0;
            // The default end needs both a new date change and the Home menu, so a date change
            // logged before Home is up does not end the night early.
            until ??= () => r.Count("Date Changed") > days && r.HomeMain();
            // Each pass counts as 22 frames, the 20-frame wait plus two for the press. The budget
            // is 240 s at 60 frames a second, and the Until below reports the failure if the end
            // never came.
            for (int f = 0; f < 240 * 60 && !until(); f += 22)
            {
                // This is true only on the pass where a new decline line appeared, so `invite` is
                // pressed once per invitation and A or B the rest of the time.
                bool inviting = r.Count(Decline) > asked;
                asked = r.Count(Decline);
                int b = r.Count("Conversation start [ACTION_KANA_410115");   // her "buy me one too?"
                // `begs` follows the count of her requests, so the Right x4 is sent once per
                // request, and only while the drink carousel is selecting.
                if (champagne && b > begs && GameRun.StateOf<BarScene>() == "PURCHASE_DRINK" && GameRun.StateOf<DrinkPurchase>() == "SELECT")
                {
                    begs = b;
                    r.Do("Right", "wait 5", "Right", "wait 5", "Right", "wait 5", "Right", "wait 5");
                }
                r.Do(inviting ? invite : GameRun.StateOf<Conversation>("m_minigameState") == "CONFIRM" ? "B" : "A", "wait 20");
            }
            r.Until(until, 0, "the end of the night");
        }

        [Fact]
        public void AfterDateThenDeclineWithSendOff()
        {
            // Sun 06-04, KANA's first After day: Yes
            using var r = GameRun.NewGameTo(new DateTime(2023, 6, 4));
            int start = r.Lines.Count;
            Befriend();
            int money = 0, afters = r.Count("] loaded AfterScene");
            Night(r, "A", until: () =>
            {
                // The balance is sampled only until AfterScene loads, so it holds the money after
                // the bar's bill and before the After's.
                if (r.Count("] loaded AfterScene") == afters) money = Data.GetMoney();      // the bar's bill paid, not the After's
                return r.Shown("Conversation start [ACTION_1091003_0_0_0_TEXT]");          // the walk home
            });
            Assert.True(r.Shown(Decline), "the invitation's choice");
            Assert.True(r.Shown("Location pub") && r.Shown("BGM: NormalAfter"));
            Assert.True(r.Shown("Conversation start [KANA_4140001_0_0_0_TEXT]"), "her first After talk");
            Assert.True(r.Shown("Bar bill after") && r.Shown("20,000円"), "the After bill");
            // For example, 100,000 before the After leaves 80,000.
            Assert.Equal(money - 20000, Data.GetMoney());                          // PaymentParams.NormalAfter
            Night(r);
            Assert.Equal(new DateTime(2023, 6, 10), Data.GetGameDate());
            Assert.False(Data.IsAfter());

            // Sat 06-24, her fourth After day: No -> her goodbye in front of the bar, the walk home, the next day
            r.SleepTo(new DateTime(2023, 6, 24));
            Befriend();
            int night = r.Lines.Count;
            // Down picks the second answer, the decline.
            Night(r, "Down");
            var lines = r.Lines.Skip(night).ToList();
            Assert.Contains(lines, l => l.Contains("Conversation start [KANA_4101029") || l.Contains("Conversation start [KANA_4101030"));
            Assert.DoesNotContain(lines, l => l.Contains("Conversation start [KANA_4140004"));            // no After talk
            Assert.Contains(lines, l => l.Contains("Location bar entrance"));                              // the send-off
            Assert.Contains(lines, l => l.Contains("Conversation start [ACTION_KANA_4") && (l.Contains("1038_") || l.Contains("1039_")));   // her exit talk
            Assert.Contains(lines, l => l.Contains("Conversation start [ACTION_109102"));                  // the walk home
            Assert.Equal(new DateTime(2023, 6, 25), Data.GetGameDate());
            Assert.Empty(ErrorsFrom(r, start));
        }

        [Fact]
        public void ProposeAfterConfirmed()
        {
            using var r = GameRun.NewGameTo(new DateTime(2023, 9, 16));
            int start = r.Lines.Count;
            // Adding the difference sets likability to exactly 850 whatever it was, with no day
            // likability.
            Data.AddLikability(CharID.KANA, 850 - Data.GetLikability(CharID.KANA), 0, GameData.AddLikabilityEffect.None);   // past LikabilityParams.Propose
            Night(r, "A", until: () => r.Shown("Date Changed 09/16 (Sat) => 09/17 (Sun)"));
            Assert.True(r.Shown("Location park") && r.Shown("BGM: PrePropose"));
            Assert.True(r.Shown("Conversation start [KANA_4180001_0_0_0_TEXT]"), "her propose talk");
            Assert.True(r.Shown("text: ごめん。"), "the propose choice");
            Assert.Equal(EndingType.KANA, Data.QueryEndingType());               // ConfirmPropose(KANA)
            // FindIndex gives -1 when AfterScene never loaded, and Skip(-1) then searches the
            // whole log.
            Assert.False(r.Lines.Skip(r.Lines.FindIndex(l => l.Contains("loaded AfterScene"))).Any(l => l.Contains("Bar bill after")), "no After bill");
            Assert.Empty(ErrorsFrom(r, start));
        }

        [Fact]
        public void DrunkNightThenBirthdayEventCG()
        {
            // five nights with KANA (AdvNo 6: she may get drunk), then Sat 06-24, her fourth After day, with champagne
            using var r = GameRun.NewGameTo(new DateTime(2023, 6, 4));
            int start = r.Lines.Count;
            while (Data.GetGameDate() < new DateTime(2023, 6, 24)) Night(r);
            Befriend();
            // Stops at that talk, before the After, so the drunk state can be checked while it
            // lasts.
            Night(r, "A", true, () => r.Shown("Conversation start [KANA_4120001_0_0_0_TEXT]"));
            Assert.True(Data.IsDrunkConversation());
            Assert.True(r.Shown("SE: Drunk") && new[] { 17, 18, 19 }.Any(n => r.Shown($"Conversation start [KANA_41010{n}_0_0_0_TEXT]")), "her drunk reaction");
            Assert.True(r.Shown("BGM: Drunk"));
            Assert.True(GBSystem.Instance.IsDrunkEffectActive(), "the drunk effect");
            // the After: she sobers up first; the effect goes
            Night(r, "A");
            Assert.True(r.Shown("Conversation start [KANA_4101031_0_0_0_TEXT]"), "the sober-up talk");
            Assert.False(GBSystem.Instance.IsDrunkEffectActive());
            Assert.True(Data.IsInvitedBirthday(CharID.KANA));

            // Sat 07-15, her birthday: the third round's talk shows her birthday picture and unlocks it in the gallery
            r.SleepTo(new DateTime(2023, 7, 15));
            Night(r, "A", until: () => r.Shown("EventCG [KANA_BIRTHDAY] Unlock"));
            Assert.True(r.Shown("Conversation start [KANA_4130001_0_3_0_TEXT]"));
            var cg = Object.FindObjectOfType<EventCG>();
            Assert.True(cg.gameObject.activeInHierarchy);
            var picture = cg.GetEventCGParams().Params.First(x => x.Type == EventCG.CGType.KANA_BIRTHDAY).Sprites[0];
            // Index 1 of `m_image` must hold the shown picture, the same sprite object as the
            // params' first sprite.
            Assert.Same(picture, Field<List<Image>>(cg, "m_image")[1].sprite);
            Assert.Equal(GalleryUnlockState.UNLOCKED_NEW, GBSystem.Instance.RefSaveData().GetEventCGUnlockState((int)EventCG.CGType.KANA_BIRTHDAY));
            Assert.Empty(ErrorsFrom(r, start));
        }
    }
}
