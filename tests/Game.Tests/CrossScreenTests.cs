using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DRAVOVIA;
using DRAVOVIA.Save;
using DRAVOVIA.Scene;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // Pause menu, conversation controls, backlog, tutorials, achievements,
    // played from a new game (the prologue's conversation, Home's first day, the first bar night).
    public class CrossScreenTests
    {
        static GBSystem Sys => GBSystem.Instance;

        static T Get<T>(object obj, string field) =>
            (T)obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);

        static ConversationWindow Window => Get<ConversationWindow>(Sys.GetUIManager(), "m_conversationWindow");
        static MSGID Line => Get<MSGID>(Window, "m_text");
        /// <summary>
        /// A line counts as typed once the shown character count reaches its text length.
        /// </summary>
        static bool Typed => Get<int>(Window, "m_dispCount") >= Sys.RefMessage().RefText(Line).Length;
        static GameObject MoneyUI => Get<Component>(Sys.GetUIManager(), "m_moneyUI").gameObject;
        static DRAVOVIA.BackLog.BackLog BackLog => Get<DRAVOVIA.BackLog.BackLog>(Sys, "m_backLog");
        static TutorialWindow Tutorial => Get<TutorialWindow>(Sys, "m_tutorialWindow");
        static int Count(GameRun r, string text) => r.Lines.Count(l => l.Contains(text));

        // Presses the button every `every` frames until the condition holds.
        static void PressUntil(GameRun r, string button, Func<bool> cond, float seconds = 90, int every = 30, string what = null)
        {
            // Each pass counts as `every` frames plus two for the press.
            for (int f = 0; f < seconds * 60 && !cond(); f += every + 2) r.Do(button, "wait " + every);
            r.Until(cond, 0, what);
        }

        // NEWGAME on the title (A), until the prologue's first line starts.
        static GameRun NewGame(GameRun r = null)
        {
            r ??= new GameRun();
            int starts = Count(r, "Conversation start [OTHER_0000001_0_0_0_TEXT]");
            // Pressing before the title reaches TOP with input enabled would lose the press.
            r.Until(() => Object.FindObjectOfType<TitleScene>() is TitleScene t && Get<object>(t, "m_state").ToString() == "TOP" && !Sys.IsInputDisabled(), 30, "the title");
            // the title's cursor starts on LOADGAME when a game is saved, else on NEWGAME
            r.Do("wait 30", Sys.RefSaveData().HasSavedGameData() ? "Up" : "wait 1", "wait 5", "A");
            // Compared with the count on entry, so a second new game in the same run is detected.
            return r.Until(() => Count(r, "Conversation start [OTHER_0000001_0_0_0_TEXT]") > starts, 10, "the prologue");
        }

        // Start, Back to title, Yes.
        static void BackToTitle(GameRun r)
        {
            int titles = Count(r, "[scene] loaded TitleScene");
            // Two Downs reach Back to title; A opens the confirm and the next A is Yes.
            r.Do("Start", "wait 20", "Down", "wait 5", "Down", "wait 5", "A", "wait 30", "A");
            r.Until(() => Count(r, "[scene] loaded TitleScene") > titles && !Sys.IsScreenFadeActive(), 10, "the title");
        }

        [Fact]
        public void PauseMenuContinuesOpensSettingsAndGoesBackToTheTitle()
        {
            using var r = NewGame();
            r.Until(() => Typed, 5);
            var line = Line;

            // Continue: the game stops while the menu is up, and A there does not reach the conversation
            r.Do("Start", "wait 20");
            Assert.True(Sys.IsPauseMenuActive());
            // The pause menu stops game time; Continue must restore it to 1.
            Assert.Equal(0f, Time.timeScale);
            r.Do("A").Until(() => !Sys.IsPauseMenuActive(), 2, "the menu closed");
            Assert.Equal(1f, Time.timeScale);
            // The line is unchanged, so the A was taken by the menu, not the conversation.
            Assert.Equal(line, Line);

            // Settings opens the options; B then A on EXIT closes them and the menu is back
            r.Do("Start", "wait 20", "Down", "wait 5", "A", "wait 30");
            var options = Get<OptionMenu>(Object.FindObjectOfType<DRAVOVIA.PauseMenu.PauseMenu>(), "m_settingMenu");
            Assert.True(options.IsActive());
            // Waiting for input to come back waits out the save that closing the options starts.
            r.Do("B", "wait 5", "A", "wait 30").Until(() => !Sys.IsInputDisabled(), 5, "the save after the options");
            Assert.False(options.IsActive());
            Assert.True(Sys.IsPauseMenuActive());

            // Back to title asks first; No (B) stays in the game, Yes goes to the title with the game's state cleared
            r.Do("Down", "wait 5", "A", "wait 30");
            Assert.True(Sys.GetConfirmDialog().IsActive());
            Assert.True(r.Shown("[text] text: " + Sys.RefMessage().RefText(MSGID.PAUSEMENU_BACK_TO_TITLE_CONFIRM)));
            r.Do("B", "wait 30");
            Assert.False(Sys.GetConfirmDialog().IsActive());
            Assert.True(Sys.IsPauseMenuActive() && Sys.IsIngame);
            // The cursor is still on Back to title, so A reopens the confirm and A says Yes.
            r.Do("A", "wait 30", "A").Until(() => r.Shown("[scene] loaded TitleScene") && !Sys.IsScreenFadeActive(), 10, "the title");
            Assert.True(r.Shown("[scene] unloaded PrologueScene"));
            Assert.False(Sys.IsIngame);
            Assert.False(Sys.IsPauseMenuActive());
            Assert.True(Sys.IsConversationDone());
            Assert.False(MoneyUI.activeSelf);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ConversationTypesSkipsAutoAdvancesHidesAndGreysReadLines()
        {
            using var r = NewGame();
            var first = Line;

            // typed at the options' speed (normal: 0.05 s a character); A shows it all, then advances
            int frames = 0;
            while (!Typed && frames < 600) { r.Do("wait 1"); frames++; }
            int length = Sys.RefMessage().RefText(first).Length;
            // 0.05 s is 3 frames at 60 a second. For 20 characters the bounds are 57 to 83 frames.
            Assert.InRange(frames, (length - 1) * 3, length * 4 + 3); // a character each 3-4 frames of 1/60 s
            r.Do("A", "wait 30");
            Assert.NotEqual(first, Line);
            var second = MSGID.OTHER_0000001_0_0_14_TEXT; // after the event that walks to the bar
            r.Until(() => Typed && Line == second, 10, "the second line");

            // Y on a line not read yet does not skip it (skip mode: read text only)
            Assert.Equal(TextSkipMode.ALREADY_READ_ONLY, Sys.RefSaveData().GetTextSkipMode());
            // Held for 60 frames, about 1 s.
            r.Do("hold Y 60", "wait 5");
            Assert.Equal(second, Line);

            // B hides the window and the HUD, any button shows them again without advancing; Delete too
            r.Do("B", "wait 5");
            Assert.False(Window.gameObject.activeSelf || MoneyUI.activeSelf);
            r.Do("A", "wait 5");
            Assert.True(Window.gameObject.activeSelf && MoneyUI.activeSelf);
            r.Do("Delete", "wait 5");
            Assert.False(Window.gameObject.activeSelf);
            r.Do("X", "wait 5");
            Assert.True(Window.gameObject.activeSelf);
            Assert.False(BackLog.IsActive());
            Assert.Equal(second, Line);

            // Auto advances by itself after the auto wait (normal: 2 s)
            r.Do("Auto", "wait 100");
            // 100 frames is short of the 2 s auto wait, 120 frames, so the line must not have
            // moved yet.
            Assert.Equal(second, Line);
            r.Until(() => Line != second, 3, "auto");
            r.Until(() => Line == MSGID.OTHER_0000001_0_0_16_TEXT && !Sys.IsInputDisabled(), 10, "the third line");
            // 180 frames is past the auto wait, so any auto advance left on would have shown.
            r.Do("Auto", "wait 180"); // off again
            Assert.Equal(MSGID.OTHER_0000001_0_0_16_TEXT, Line);

            // A second new game: the read lines are greyed and Y skips them, up to the first unread one
            BackToTitle(r);
            NewGame(r);
            r.Do("wait 5");
            Assert.Equal(first, Line);
            // Read lines are drawn in this grey, and unread ones in white.
            Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 1f), Get<Color>(Window, "m_textColor"));
            r.Do("hold Y 900");
            Assert.NotEqual(first, Line);
            Assert.NotEqual(second, Line);
            Assert.False(Sys.RefSaveData().IsTextRead(Line));
            Assert.Equal(Color.white, Get<Color>(Window, "m_textColor"));
        }

        [Fact]
        public void BackLogShowsTheLastLinesFourAtATimeScrollsReplaysAndCloses()
        {
            using var r = NewGame();
            PressUntil(r, "A", () => Typed && Sys.RefMessage().RefText(Line) == "明日からがんばろう。", what: "the sixth line");
            var line = Line;
            var items = Get<System.Collections.IList>(BackLog, "m_backLogItems");

            r.Do("X", "wait 30");
            Assert.True(BackLog.IsActive());
            // Six lines logged, but only four items are shown at a time.
            Assert.Equal(6, Get<System.Collections.IList>(BackLog, "m_log").Count);
            Assert.Equal(4, items.Count);
            Assert.Equal(0, Get<int>(BackLog, "m_showIndex"));

            // Up moves to older lines and scrolls; past the oldest it stays there
            r.Do(Enumerable.Repeat(new[] { "Up", "wait 5" }, 8).SelectMany(x => x).ToArray());
            // Eight Ups stop at 5, the oldest of six. The view's top is then 2, which shows the
            // last four.
            Assert.Equal(5, Get<int>(BackLog, "m_selectIndex"));
            Assert.Equal(2, Get<int>(BackLog, "m_showIndex"));
            // Keyhelp text is left out, so the last text line logged is the oldest conversation
            // line now in view.
            Assert.Equal("[text] text: " + Sys.RefMessage().RefText(MSGID.OTHER_0000001_0_0_0_TEXT), r.Lines.Last(l => l.StartsWith("[text] text: ") && !l.Contains("Keyhelp")));

            // A replays the chosen line's voice; Down moves back; B closes and the conversation is where it was
            r.Do("A", "wait 5");
            Assert.Equal("[sound] Voice: OTHER_0000001_0_0_0_TEXT", r.Lines.Last(l => l.StartsWith("[sound] Voice:")));
            r.Do("Down", "wait 5");
            Assert.Equal(4, Get<int>(BackLog, "m_selectIndex"));
            r.Do("B", "wait 30");
            Assert.False(BackLog.IsActive());
            Assert.Equal(line, Line);
        }

        [Fact]
        public void TutorialPagesThenMarkedCompleteAndNotShownAgain()
        {
            using var r = NewGame();
            Assert.False(Sys.RefSaveData().IsCompleteTutorial(TutorialType.PAYDAY));
            // The tutorial is up once IsTutorialDone turns false.
            PressUntil(r, "A", () => !Sys.IsTutorialDone(), what: "Home's first tutorial");
            r.Do("wait 30");
            Assert.True(r.Shown("[text] text: " + Sys.RefMessage().RefText(MSGID.TUTORIAL_PAYDAY_TITLE)));
            int page() => Get<int>(Tutorial, "m_select");

            // no pause menu over a tutorial; Left on the first page stays there
            r.Do("Start", "wait 10", "Left", "wait 10");
            // Start is ignored while a tutorial is shown.
            Assert.False(Sys.IsPauseMenuActive());
            Assert.Equal(0, page());
            r.Do("Right", "wait 20");
            Assert.Equal(1, page());
            r.Do("B", "wait 20");
            Assert.Equal(0, page());
            r.Do("A", "wait 20");
            Assert.Equal(1, page());
            Assert.False(Sys.IsTutorialDone());
            // A on the last page, page 1, closes it, so this tutorial has two pages.
            r.Do("A", "wait 40");
            Assert.True(Sys.IsTutorialDone());
            Assert.True(Sys.RefSaveData().IsCompleteTutorial(TutorialType.PAYDAY));

            // next time the screen asks for it, it is not shown
            int shown = Count(r, "[sound] SE: Dialog");
            Sys.ExecuteTutorial(CancellationToken.None, TutorialType.PAYDAY);
            r.Do("wait 5");
            Assert.True(Sys.IsTutorialDone());
            // No new Dialog sound means the window did not open.
            Assert.Equal(shown, Count(r, "[sound] SE: Dialog"));
        }

        [Fact]
        public void FirstBarAchievementIsStoredOnce()
        {
            using var r = NewGame();
            PressUntil(r, "A", () => r.Shown("Conversation start [ACTION_KANA_4100000_0_0_0_TEXT]"), 120, what: "the first bar night");
            Assert.Equal(1, Count(r, "[steam] stat FirstBar = 1"));

            // a new game from the title reaches it again: it is not stored a second time
            r.Do("wait 30");
            BackToTitle(r);
            NewGame(r);
            PressUntil(r, "A", () => Count(r, "Conversation start [ACTION_KANA_4100000_0_0_0_TEXT]") == 2, 120, what: "the bar again");
            Assert.Equal(1, Count(r, "[steam] stat FirstBar"));
            // This is the only Steam line in the whole run, so nothing else was stored either.
            Assert.Equal(1, r.Lines.Count(l => l.StartsWith("[steam]")));
        }
    }
}
