using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DRAVOVIA;
using DRAVOVIA.Debug_;
using DRAVOVIA.Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The scenario viewer (--scene ScenarioCheck): list, moves, reading, language, sort, the girl loaded.
    public class ScenarioCheckTests
    {
        // The viewer's list: each conversation's BEGIN, after the two DUMMY rows
        static readonly System.Collections.Generic.List<string> Groups = Enum.GetValues<MSGGROUP>().Skip(2).Where((g, i) => i % 2 == 0).Select(g => g.ToString()).ToList();

        // The list's i-th entry: Start (the first), Right by ten, Down by one
        static void Pick(GameRun run, int i) => run.Do("Start").Do(Enumerable.Repeat("Right", i / 10).Concat(Enumerable.Repeat("Down", i % 10)).ToArray());

        [Fact]
        public void ViewerListsSetsAndReadsEveryConversation()
        {
            var groups = Groups;
            int n = groups.Count;
            var rows = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Addressables", "msg.csv")).Split("\n");
            // An MSGGROUP value is a row index in msg.csv. The rows from BEGIN are NAME, TEXT,
            // NAME, TEXT, so +3 is the second line's text. Its ",,"-separated columns are the
            // languages ZR and ZL switch between.
            var second = rows[(int)Enum.Parse<MSGGROUP>(groups[0]) + 3].Split(",,"); // the first conversation's second line
            using var run = new GameRun("ScenarioCheck");
            string index() => run.Lines.Last(l => l.StartsWith("[text] indexMesh: "));

            // The list starts on the first of the n entries.
            run.UntilShown($"[text] indexMesh: 1/{n}");
            Assert.All(groups, g => Assert.True(run.Shown("[text] Line(Clone): " + g), g));
            Assert.True(run.Shown($"Conversation start [{groups[0].Replace("_BEGIN", "_0_TEXT")}]"));
            Assert.Empty(run.Errors);

            // reading: the list does not move, A reads on, ZR/ZL change the language; L goes back to the list
            run.Do("R", "Down", "wait 30", "A", "wait 30", "A").UntilShown("[text] text: " + second[0]);
            // The list stays on 1 while reading, even after Down.
            Assert.Equal($"[text] indexMesh: 1/{n}", index());
            run.Do("ZR").UntilShown("[text] text: " + second[1]);
            // Back to the first language: its text is now logged a second time.
            run.Do("ZL").Until(() => run.Lines.Count(l => l == "[text] text: " + second[0]) == 2);
            run.Do("L", "Down");
            Assert.Equal($"[text] indexMesh: 2/{n}", index());

            // Up/Down by one, Left/Right by ten, wrapping; Start/Select first and last
            run.Do("Up", "Up");
            // From 2, two Ups wrap through 1 to n.
            Assert.Equal($"[text] indexMesh: {n}/{n}", index());
            run.Do("Right");
            // The index is 1-based and wraps by ten. For example, with n = 50, Right from 50 gives
            // 10.
            Assert.Equal($"[text] indexMesh: {(n - 1 + 10) % n + 1}/{n}", index());
            run.Do("Left", "Start");
            Assert.Equal($"[text] indexMesh: 1/{n}", index());
            run.Do("Select");
            Assert.Equal($"[text] indexMesh: {n}/{n}", index());

            // Kana's drunk talk: Kana loaded drunk
            Pick(run, groups.IndexOf("KANA_4120001_0_0_BEGIN"));
            // The field is declared on EnvSceneBase, so it is looked up there. A lookup on
            // ScenarioCheck's own type would not find it.
            var kanaHandle = ((System.Collections.IList)typeof(DRAVOVIA.Scene.EnvSceneBase).GetField("m_characters", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(UnityEngine.Object.FindObjectOfType<ScenarioCheck>()))[0];
            Assert.True((bool)kanaHandle.GetType().GetField("m_isDrunk", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(kanaHandle));

            // Kana's first conversation: set in the window with Kana loaded
            int kana = groups.FindIndex(g => g.StartsWith("KANA_"));
            Pick(run, kana);
            Assert.Equal($"[text] indexMesh: {kana + 1}/{n}", index());
            Assert.True(run.Shown($"Conversation start [{groups[kana].Replace("_BEGIN", "_0_TEXT")}]"));
            // The character root is looked up only after its prefab has preloaded.
            run.UntilShown("[Character/PC01_Kana/01_Uniform/PC01_Kana.prefab] preload done.");
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<ScenarioCheck>().FindCharacterRootByCharID(CharID.KANA));

            // Space sorts by name and keeps the chosen conversation
            run.Do("space");
            // The position the chosen conversation has in name order.
            Assert.Equal($"[text] indexMesh: {groups.OrderBy(g => g).ToList().IndexOf(groups[kana]) + 1}/{n}", index());
        }

        [Fact]
        public void WordGameLeftAtItsVerdictKeepsTheNextOne()
        {
            // Kana's first word game: its line, tutorial and three rows; the verdict left for the list (L), away and back
            using var run = new GameRun("ScenarioCheck");
            // The list is waited for first, so Pick's moves have entries to move through.
            Pick(run.UntilShown("[text] indexMesh: 1/"), Groups.IndexOf(nameof(MSGGROUP.KANA_4100001_0_2_BEGIN)));
            run.Do("wait 60", "R", "A", "wait 40", "A", "wait 40", "A", "wait 40", "A", "wait 40", "A").UntilShown("SE: AddLikability", 5);
            // read again, skipped (Y) to the word game: its first row leaves it on the second
            run.Do("wait 60", "L", "Down", "Up", "wait 60", "R", "hold Y 90", "A", "wait 30");
            Assert.Equal(2, run.Count("SE: Choice_2"));
            Assert.True(UnityEngine.Object.FindObjectOfType<ConversationWindow>().IsConjunctionConversationActive(), "the word game");
        }
    }
}
