/*
 * Tests the keyed store LeafNodeDictionary and the enumerator PrinoVexDictEnum, which walks
 * several inner dictionaries as one. The file also holds NewLogLines, which the other test class
 * uses too. NewLogLines runs an action and returns only the text that action appended to a named
 * log in the temp folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORTEZA.SysReader2Helper;
using Xunit;

namespace SysReader2Helper.Tests
{
    public class StoreTests
    {
        internal static string NewLogLines(string p_sLogName, System.Action p_action)
        {
            string sPath = Path.Combine(Path.GetTempPath(), p_sLogName + ".log");
            // The log's length before the action is where the new lines start. A log that does not
            // exist yet counts as 0.
            long lStart = File.Exists(sPath) ? new FileInfo(sPath).Length : 0;
            p_action();
            // FileShare.ReadWrite lets the file be read while the logger may still append to it.
            // FileMode.Open requires the log to exist after the action.
            using (FileStream fs = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(lStart, SeekOrigin.Begin);
                return new StreamReader(fs).ReadToEnd();
            }
        }

        [Fact]
        public void KeyedStore_FindsCountsRemovesClearsAndRefusesDuplicates()
        {
            LeafNodeDictionary<string, int> oStore = new LeafNodeDictionary<string, int>(2);
            oStore.Add("a", 1);
            oStore.Add("b", 2);
            // The duplicate key is refused and the first value is kept, as the asserts on Count
            // and on ["a"] show.
            oStore.Add("a", 3);
            new LeafNodeDictionary<string, int>();   // a store of another size does not change this one's

            Assert.Equal(2, oStore.Count);
            Assert.Equal(1, oStore["a"]);
            int iValue;
            Assert.True(oStore.TryGetValue("b", out iValue));
            Assert.Equal(2, iValue);
            // Looking up a missing key writes nothing to the log.
            Assert.Equal("", NewLogLines("TORTEZA.OLMReader", () => Assert.False(oStore.ContainsKey("c"))));

            Assert.True(oStore.Remove("a"));
            Assert.False(oStore.Remove("a"));
            Assert.Equal(1, oStore.Count);
            oStore.Clear();
            Assert.Equal(0, oStore.Count);
            Assert.False(oStore.ContainsKey("b"));
        }

        [Fact]
        public void Logger_RefusedDuplicateKeyLeavesALineInTheLogFile()
        {
            LeafNodeDictionary<string, int> oStore = new LeafNodeDictionary<string, int>();
            oStore.Add("dup", 1);

            string sLines = NewLogLines("TORTEZA.OLMReader", () => oStore.Add("dup", 2));

            Assert.Contains("\tLeafNodeDictionary\tAdd\t", sLines);
        }

        [Fact]
        public void WalkStore_ForeachGivesEveryEntryOnceAndAgainAfterReset()
        {
            LeafNodeDictionary<int, string> oStore = new LeafNodeDictionary<int, string>();
            for (int i = 0; i < 4; i++)
            {
                oStore.Add(i, "v" + i);
            }

            List<int> lstKeys = new List<int>();
            foreach (KeyValuePair<int, string> kv in oStore)
            {
                lstKeys.Add(kv.Key);
            }
            // Reset is called on a fresh enumerator. The key added next must appear in the second
            // foreach.
            oStore.GetEnumerator().Reset();
            oStore.Add(4, "v4");
            foreach (KeyValuePair<int, string> kv in oStore)
            {
                lstKeys.Add(kv.Key);
            }

            // Keys 0 to 3 appear once in each walk, and key 4 appears only in the second.
            Assert.Equal(new[] { 0, 0, 1, 1, 2, 2, 3, 3, 4 }, lstKeys.OrderBy(k => k));
        }

        [Fact]
        public void Enumerator_WalksAcrossInnerDictionariesAndRemovesFromTheOneHoldingTheKey()
        {
            // The empty middle dictionary checks that the walk moves on past an inner dictionary
            // with no entries.
            Dictionary<int, int>[] arrDicts =
            {
                new Dictionary<int, int> { { 1, 1 } },
                new Dictionary<int, int>(),
                new Dictionary<int, int> { { 2, 2 }, { 3, 3 } }
            };
            PrinoVexDictEnum<int, int> oEnum = new PrinoVexDictEnum<int, int>(arrDicts);
            List<int> lstFirst = new List<int>();
            while (oEnum.MoveNext())
            {
                lstFirst.Add(((KeyValuePair<int, int>)oEnum.Current).Key);
            }

            // Key 3 is removed from the third dictionary, the one holding it. Key 4 is in none, so
            // Remove returns false.
            Assert.True(oEnum.Remove(3));
            Assert.False(oEnum.Remove(4));
            // After Reset, the second walk reflects the removal and yields only 1 and 2.
            oEnum.Reset();
            List<int> lstSecond = new List<int>();
            while (oEnum.MoveNext())
            {
                lstSecond.Add(((KeyValuePair<int, int>)oEnum.Current).Key);
            }

            Assert.Equal(new[] { 1, 2, 3 }, lstFirst.OrderBy(k => k));
            Assert.Equal(new[] { 1, 2 }, lstSecond.OrderBy(k => k));
        }
    }
}
