/*
 * Searches the current dictionary's phrases for matches to searchText and collects each new match
 * in suggestions, with its dictionary index in positions. Matching itself is delegated to Filter's
 * exact, fuzzy and wildcard comparisons. ApplyFastSearch makes one pass from pos. The two Tick
 * handlers scan in batches that end at each multiple of 200 and resume from pos or fuzzyPos. The
 * Standart methods run synchronously and stop at nine suggestions. Callers must set searchText and
 * the cursors before any of these run, and stop_timers halts both timers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Windows.UI.Xaml;
using DictionaryManager;

namespace RenraFen
{
    /// <summary>
    /// Static search state shared by the fast, batched and standard filters; suggestions and
    /// positions are appended together after the Suggestions.variants entries, so positions[k]
    /// belongs to suggestions[Suggestions.variants.Count + k].
    /// </summary>
    public class WordFilters
    {
        public static ObservableCollection<string> suggestions = new ObservableCollection<string>();
        public static List<uint> positions = new List<uint>();
        public static bool run = true;
        public static bool check = true;
        /// <summary>
        /// Read cursor for the exact-match filters; ApplyWordFilter and StandartSearchWordFilter
        /// advance it, ApplyFastSearch only reads it.
        /// </summary>
        public static uint pos = 0;
        /// <summary>
        /// Separate read cursor for the fuzzy filters, so exact and fuzzy scans can progress
        /// independently over the same dictionary.
        /// </summary>
        public static uint fuzzyPos = 0;
        public static DispatcherTimer dp = new DispatcherTimer();
        public static DispatcherTimer fuzzyDp = new DispatcherTimer();
        public static string searchText;
        /// <summary>
        /// Detaches both handlers from both timers, so it works whichever handler was attached to
        /// which timer; removing a handler that was never added does nothing.
        /// </summary>
        public static void stop_timers()
        {
            dp.Stop();
            fuzzyDp.Stop();
            dp.Tick -= ApplyWordFilter;
            dp.Tick -= ApplyFuzzyWordFilter;
            fuzzyDp.Tick -= ApplyWordFilter;
            fuzzyDp.Tick -= ApplyFuzzyWordFilter;
        }

        private static bool WordsCorrespond(string first, string second)
        {
            return Filter.CorrespondToWord(first, second);
        }

        private static bool FuzzyWordsCorrespond(string first, string second)
        {
            return Filter.CorrespondToFuzzy(first, second);
        }

        private static bool WildWordsCorrespond(string first, string second)
        {
            return Filter.CorrespondToWild(first, second);
        }

        /// <summary>
        /// Without * or ?, only 16 phrases are examined, for example indices 100 to 115 when pos is
        /// 100. With a wildcard, the scan runs from pos to the last phrase. Either way it stops at
        /// 16 suggestions or once check is false, and pos is left unchanged.
        /// </summary>
        public static void ApplyFastSearch()
        {
            Dictionary d = Dictionary.currentDictionary();
            string phrase;
            uint end = 16;
            bool correspond = false;
            if ((searchText.IndexOf("*") != -1) || (searchText.IndexOf("?") != -1))
            {
                correspond = true;
                end = d.phraseCount();
            }
            for (uint i = 0; (i < end) && (suggestions.Count < 16) && check; ++i)
            {
                uint curPos = pos + i;
                if (curPos >= d.phraseCount()) break;
                phrase = d.phrase(curPos);
                if (correspond)
                {
                    if (WildWordsCorrespond(phrase, searchText))
                    {
                        int j;
                        for (j = 0; j < suggestions.Count; ++j)
                            if (phrase == suggestions[j]) break;
                        if (j == suggestions.Count)
                        {
                            suggestions.Add(phrase);
                            positions.Add(curPos);
                        }
                    }
                }
                else
                {
                    if (WordsCorrespond(phrase, searchText))
                    {
                        if (!suggestions.Contains(phrase))
                        {
                            suggestions.Add(phrase);
                            positions.Add(curPos);
                        }
                    }
                }
            }
        }

        public static void ApplyWordFilter(object sender, object e)
        {
            Dictionary d = Dictionary.currentDictionary();
            if (d == null)
                return;
            do
            {
                // The Count == 0 test means this handler only extends a list that already holds a
                // match. Searches shorter than two characters also end it here.
                if (suggestions.Count >= 16 || suggestions.Count == 0 || pos >= d.phraseCount() || (searchText.Length < 2))
                {
                    // Stopping and detaching together prevents a later restart of dp from firing
                    // this handler again.
                    dp.Stop();
                    dp.Tick -= ApplyWordFilter;
                    return;
                }
                string x = d.phrase(pos);
                bool correspond = WordsCorrespond(x, searchText);
                if (correspond)
                    if (!suggestions.Contains(x))
                    {
                        suggestions.Add(x);
                        positions.Add(pos);
                    }
                pos++;
            } while (pos % 200 != 0);
        }

        /// <summary>
        /// Unlike ApplyWordFilter, there is no cap on the number of suggestions. It stops only when
        /// fuzzyPos passes the last phrase.
        /// </summary>
        public static void ApplyFuzzyWordFilter(object sender, object e)
        {
            Dictionary d = Dictionary.currentDictionary();
            string x;
            bool correspond = false;
            do
            {
                if (fuzzyPos >= d.phraseCount())
                {
                    fuzzyDp.Stop();
                    fuzzyDp.Tick -= ApplyFuzzyWordFilter;
                    return;
                }
                x = d.phrase(fuzzyPos);
                correspond = FuzzyWordsCorrespond(x, searchText);
                if (correspond)
                    if (!suggestions.Contains(x))
                    {
                        suggestions.Add(x);
                        positions.Add(fuzzyPos);
                    }
                fuzzyPos++;
            } while (fuzzyPos % 200 != 0);
        }

        /// <summary>
        /// Collects only the unbroken run of matching phrases that starts at pos. It returns at the
        /// first non-matching phrase without advancing, so pos is left pointing at that phrase.
        /// </summary>
        public static void StandartSearchWordFilter()
        {
            Dictionary d = Dictionary.currentDictionary();
            while (true)
            {
                if (suggestions.Count >= 9 || pos >= d.phraseCount()) return;
                string x = d.phrase(pos);
                bool correspond = WordsCorrespond(x, searchText);
                if (!correspond) return;
                if (!suggestions.Contains(x))
                {
                    suggestions.Add(x);
                    positions.Add(pos);
                }
                ++pos;
            }
        }

        /// <summary>
        /// Skips non-matching phrases instead of stopping at them, so it keeps scanning until nine
        /// suggestions exist or the dictionary ends.
        /// </summary>
        public static void StandartSearchFuzzyWordFilter()
        {
            Dictionary d = Dictionary.currentDictionary();
            string x;
            bool correspond = false;
            while (true)
            {
                if (suggestions.Count >= 9 || fuzzyPos >= d.phraseCount()) return;
                x = d.phrase(fuzzyPos);
                correspond = FuzzyWordsCorrespond(x, searchText);
                if (correspond)
                    if (!suggestions.Contains(x))
                    {
                        suggestions.Add(x);
                        positions.Add(fuzzyPos);
                    }
                ++fuzzyPos;
            }
        }
    }
}
