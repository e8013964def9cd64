/*
 * Fills the shared suggestion list held by WordFilters, together with a parallel list of links,
 * for two search modes. The Get...Variants methods seed the list with distinct phrases from a
 * caller's results and set hasVariants. The following Get...Suggestions call then adds to those
 * seeds instead of clearing them. GetSuggestions caps the list at 16 and also starts timer-driven
 * word and fuzzy filters, while the standard search path caps it at 9 and runs its filters
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;


namespace RenraFen
{
    public class Suggestions
    {
        public static String searchWord = "";
        public static Boolean showSuggestions = false;
        public static Boolean hasVariants = false;
        public static uint position = 0;

        public static IList<String> variants = new List<String>();
        /// <summary>
        /// phrases and hrefs are parallel, so hrefs needs an entry for every phrase index reached.
        /// For example, phrases a, b, a, c with links h1 to h4 yield suggestions a, b, c and
        /// variants h1, h2, h4, because the repeated a and its link are skipped.
        /// </summary>
        public static void GetVariants(IList<String> phrases, IList<String> hrefs)
        {
            WordFilters.suggestions.Clear();
            WordFilters.positions.Clear();
            variants.Clear();
            for (int i = 0; i < phrases.Count && WordFilters.suggestions.Count < 16; i++)
            {
                if (WordFilters.suggestions.Contains(phrases[i]) == false)
                {                    
                    WordFilters.suggestions.Add(phrases[i]);
                    variants.Add(hrefs[i]);
                }
            }
            hasVariants = true;
        }

        public static void GetSuggestions(String searchText)
        {
            WordFilters.stop_timers();
            if (!hasVariants)
            {
                WordFilters.suggestions.Clear();
                WordFilters.positions.Clear();
                variants.Clear();
            }
            WordFilters.searchText = searchText;
            if (WordFilters.suggestions.Count < 16)
            {               
                WordFilters.pos = position;
                WordFilters.ApplyFastSearch();
            }

            if (WordFilters.suggestions.Count < 16)
            {
                WordFilters.pos = 0;
                WordFilters.dp.Tick += WordFilters.ApplyWordFilter;
                // This TimeSpan constructor counts 100-nanosecond ticks, so 200 is 20
                // microseconds.
                WordFilters.dp.Interval = new TimeSpan(200);
                WordFilters.dp.Start();
            }

            // Fuzzy matching starts only when the fast search left the list empty and the text has
            // at least two characters.
            if (WordFilters.suggestions.Count == 0 && searchText.Length > 1)
            {

                WordFilters.fuzzyPos = 0;
                WordFilters.fuzzyDp.Tick += WordFilters.ApplyFuzzyWordFilter;
                WordFilters.fuzzyDp.Interval = new TimeSpan(200);
                WordFilters.fuzzyDp.Start();
            }
        }


        public static IList<String> standartSearchVariants = new List<String>();
        public static void GetStandartSearchVariants(IList<String> phrases, IList<String> hrefs)
        {
            WordFilters.suggestions.Clear();
            WordFilters.positions.Clear();
            variants.Clear();
            for (int i = 0; i < phrases.Count && WordFilters.suggestions.Count < 9; i++)
            {
                if (WordFilters.suggestions.Contains(phrases[i]) == false)
                {
                    WordFilters.suggestions.Add(phrases[i]);
                    variants.Add(hrefs[i]);
                }
            }
            hasVariants = true;
        }

        public static void GetStandartSearchSuggestions(String searchText)
        {
            if (!hasVariants)
            {
                WordFilters.suggestions.Clear();
                WordFilters.positions.Clear();
                variants.Clear();
            }

            if (WordFilters.suggestions.Count < 9)
            {
                WordFilters.searchText = searchText;
                WordFilters.pos = position;
                WordFilters.StandartSearchWordFilter();
            }

            // In this mode fuzzy matching needs at least four characters and runs whenever fewer
            // than 9 suggestions exist.
            if (WordFilters.suggestions.Count < 9 && searchText.Length > 3)
            {
                WordFilters.searchText = searchText;
                WordFilters.fuzzyPos = 0;
                WordFilters.StandartSearchFuzzyWordFilter();
            }
        }


    }
}
