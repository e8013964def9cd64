/*
 * Checks the static HistoryList, which keeps visited entries newest first, numbers their index
 * from 0 and keeps at most fifty; the constructor clears it so no test sees another test's
 * entries.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RenraFen.Tests
{
    public class HistoryListTests
    {
        public HistoryListTests()
        {
            HistoryList.ClearVisited();
        }

        private static string[] Titles()
        {
            return HistoryList.historyItems.Select(h => h.index + " " + h.Title + " " + h.Dictionary).ToArray();
        }

        [Fact]
        public void AddToVisitedPutsNewestFirstAndMovesRepeatsUp()
        {
            HistoryList.AddToVisited("cat", "EnglishGerman.dict", "EnglishGerman.dict?idx=5");
            HistoryList.AddToVisited("dog", "EnglishGerman.dict", "EnglishGerman.dict?idx=6");
            // Same Uri as cat, so that entry moves to the top and takes the new title and
            // dictionary, and cat no longer appears.
            HistoryList.AddToVisited("Katze", "GermanEnglish.dict", "EnglishGerman.dict?idx=5");
            // A null title, dictionary or Uri adds nothing, so these three calls leave the list as
            // it is.
            HistoryList.AddToVisited(null, "EnglishGerman.dict", "EnglishGerman.dict?idx=7");
            HistoryList.AddToVisited("tree", null, "EnglishGerman.dict?idx=7");
            HistoryList.AddToVisited("tree", "EnglishGerman.dict", null);

            Assert.Equal(new[] { "0 Katze GermanEnglish.dict", "1 dog EnglishGerman.dict" }, Titles());
            Assert.Equal(HistoryList.historyItems, HistoryList._historyItems);
        }

        [Fact]
        public void AddToVisitedKeepsFiftyNewest()
        {
            for (int i = 0; i < 55; i++)
                HistoryList.AddToVisited("w" + i, "EnglishGerman.dict", "EnglishGerman.dict?idx=" + i);

            Assert.Equal(50, HistoryList.historyItems.Count);
            // The calls add w0 to w54, and the five oldest, w0 to w4, fall out, leaving w54 at
            // index 0 and w5 at 49.
            Assert.Equal("0 w54 EnglishGerman.dict", Titles().First());
            Assert.Equal("49 w5 EnglishGerman.dict", Titles().Last());
        }

        [Fact]
        public void ClearSelectedRemovesOnlyTheSelectedItems()
        {
            HistoryList.AddToVisited("cat", "EnglishGerman.dict", "EnglishGerman.dict?idx=5");
            HistoryList.AddToVisited("dog", "EnglishGerman.dict", "EnglishGerman.dict?idx=6");
            HistoryList.AddToVisited("tree", "EnglishGerman.dict", "EnglishGerman.dict?idx=12");

            // historyItems[1] is dog; the string is not a history entry and removes nothing, and
            // the remaining items are renumbered from 0.
            HistoryList.ClearSelected(new List<object> { HistoryList.historyItems[1], "not an item" });

            Assert.Equal(new[] { "0 tree EnglishGerman.dict", "1 cat EnglishGerman.dict" }, Titles());
        }
    }
}
