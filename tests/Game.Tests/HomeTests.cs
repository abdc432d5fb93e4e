using System;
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
    // Issue 15: a new game, the prologue, and Home with its apps, played from the title as the Player does.
    public class HomeTests
    {
        // Home's apps, in HomeScene.HomeItem order (a 3x3 grid)
        const int BAR = 0, SHOP = 1, CALENDAR = 2, GAMBLE = 3, HOLIDAY_AFTER = 4, WORK = 5, CHEKI = 6, SLEEP = 7, SAVE = 8;

        static object Sys => typeof(GameData).Assembly.GetType("DRAVOVIA.GBSystem").GetProperty("Instance").GetValue(null);
        static GameData Data => (GameData)Call(Sys, "RefGameData");

        static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, args.Select(a => a.GetType()).ToArray()).Invoke(o, args);

        static object Field(object o, string name)
        {
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        static HomeScene Home => UnityEngine.Object.FindObjectOfType<HomeScene>();
        static string State => Field(Home, "m_state").ToString();
        static HomeScene used;

        // a Home that has finished its day start and waits on the app grid (not the one last used)
        static bool HomeReady()
        {
            var h = Home;
            return h != null && h != used && !(bool)Field(h, "m_returnTitle") && Field(h, "m_state").ToString() == "MAIN";
        }

        // presses A (conversations, tutorials, dialogs) until Home waits on its grid
        static void ToHome(GameRun run)
        {
            for (int i = 0; i < 120 && !HomeReady(); i++) run.Do("wait 30", HomeReady() ? "wait 1" : "A");
            run.Until(HomeReady, 10, "Home");
            used = Home;
        }

        static GameRun NewGame()
        {
            used = null;
            var run = new GameRun().Do("wait 600", "A");
            ToHome(run);
            return run;
        }

        // the day ends as the bar ends it at closing (BarScene), then Home opens on the next day
        static void NextDay(GameRun run)
        {
            Data.ToNextDay(CancellationToken.None).Forget();
            ToHome(run);
        }

        // moves the cursor to an app and presses A
        static void Open(GameRun run, int app)
        {
            while ((int)Field(Home, "m_select") % 3 != app % 3) run.Do("Right", "wait 5");
            while ((int)Field(Home, "m_select") / 3 != app / 3) run.Do("Down", "wait 5");
            run.Do("A", "wait 60");
        }

        static int Count(GameRun run, string line) => run.Lines.Count(l => l == line);

        [Fact]
        public void NewGamePlaysThePrologueThenHome()
        {
            using var run = NewGame();
            Assert.Contains("[sound] SE: GameStart", run.Lines);
            Assert.Contains("[scene] loaded PrologueScene", run.Lines);
            Assert.Contains("[text] text: Location road", run.Lines);
            Assert.Contains("[text] text: 今日からこの街で暮らす。", run.Lines);
            Assert.Contains("[text] text: 明日からがんばろう。", run.Lines);
            Assert.True(run.Lines.IndexOf("[scene] loaded HomeScene") > run.Lines.IndexOf("[text] text: 明日からがんばろう。"));
            Assert.Equal(GameData.GAME_START_DATE, Data.GetGameDate());
        }
    }
}
