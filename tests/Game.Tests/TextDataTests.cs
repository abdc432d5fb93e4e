/*
 * Checks that the MSGID and MSGGROUP enums line up with the rows of msg.csv and with the
 * ConversationParams assets. MSGID values serve as row indices. MSGGROUP values come in BEGIN/END
 * pairs that bound each group's rows. The rows inside each pair alternate between NAME and TEXT
 * ids of that group. A final pass maps every conversation-shaped MSGID back to its group's range.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DRAVOVIA;
using Xunit;

namespace Game.Tests
{
    // MSGID / MSGGROUP and msg.csv / ConversationParams agree.
    public class TextDataTests
    {
        [Fact]
        public void EnumsAgreeWithMsgCsv()
        {
            var root = Path.Combine(AppContext.BaseDirectory, "Addressables");
            // split as MessageManager.Setup does
            var rows = File.ReadAllText(Path.Combine(root, "msg.csv")).Split("\n");

            // MSGID: one member per row, in row order
            var ids = Enum.GetValues<MSGID>();
            // The values must be exactly 0, 1, 2 and so on, because each one is used as a row
            // index; a gap or a duplicate fails here.
            Assert.Equal(Enumerable.Range(0, ids.Length), ids.Select(x => (int)x));
            Assert.True(rows.Length >= ids.Length, $"msg.csv has {rows.Length} rows for {ids.Length} MSGIDs");

            // MSGGROUP: DUMMY first, then BEGIN/END pairs in row order, each over its own rows
            var groups = Enum.GetValues<MSGGROUP>();
            Assert.Equal(MSGGROUP.DUMMY_BEGIN, groups[0]);
            Assert.Equal(MSGGROUP.DUMMY_END, groups[1]);
            // Steps by two over the BEGIN/END pairs; an odd member count would make groups[i + 1]
            // throw.
            for (int i = 0; i < groups.Length; i += 2)
            {
                var name = groups[i].ToString().Replace("_BEGIN", "");
                Assert.Equal(name + "_END", groups[i + 1].ToString());
                int begin = (int)groups[i], end = (int)groups[i + 1];
                // Both ends are inclusive, so an odd difference means an even row count; for
                // example, begin 10 and end 13 covers rows 10 to 13, which is two NAME/TEXT pairs.
                Assert.True((end - begin) % 2 == 1, name + ": rows come in (name, text) pairs");
                // groups[i - 1] is the previous pair's END, so this also rules out overlapping
                // groups.
                Assert.True(i == 0 || begin > (int)groups[i - 1], name + ": groups in row order");
                for (int row = begin; row <= end; row++)
                {
                    // Captures the group prefix and the NAME or TEXT suffix; for example, G_3_TEXT
                    // gives G and TEXT.
                    var m = Regex.Match(((MSGID)row).ToString(), @"^(.+)_\d+_(NAME|TEXT)$");
                    Assert.True(m.Success && m.Groups[1].Value == name, $"{name}: row {row} is {(MSGID)row}");
                    // Even offsets from BEGIN are names and odd offsets are texts.
                    Assert.Equal((row - begin) % 2 == 0 ? "NAME" : "TEXT", m.Groups[2].Value);
                }
                Assert.True(File.Exists(Path.Combine(root, "ConversationParams", name + ".asset")), name + ".asset");
            }

            // every conversation row (<GROUP>_<n>_NAME/_TEXT) belongs to its group
            var ranges = groups.Where((x, i) => i % 2 == 0).ToDictionary(x => x.ToString().Replace("_BEGIN", ""), x => (int)x);
            foreach (var id in ids)
            {
                // Only ids shaped like conversation rows are checked; the pattern needs DUMMY or a
                // name with a seven-digit part, and any other message is skipped.
                var m = Regex.Match(id.ToString(), @"^(DUMMY|\w+_\d{7}_\d+_\d+)_\d+_(NAME|TEXT)$");
                if (!m.Success) continue;
                var group = m.Groups[1].Value;
                Assert.True(ranges.ContainsKey(group), $"{id}: no MSGGROUP {group}");
                var end = (int)Enum.Parse<MSGGROUP>(group + "_END");
                Assert.InRange((int)id, ranges[group], end);
            }
        }
    }
}
