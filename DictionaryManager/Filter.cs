using System;
using System.Text.RegularExpressions;

namespace DictionaryManager
{
    /// <summary>
    /// Phrase tests for the suggestion filters; all of them ignore case.
    /// </summary>
    public static class Filter
    {
        /// <summary>
        /// True when the phrase, or a word inside it after a space or a hyphen, begins with text.
        /// </summary>
        public static bool CorrespondToWord(string phrase, string text)
        {
            for (int i = 0; i < phrase.Length; i++)
            {
                if ((i == 0 || phrase[i - 1] == ' ' || phrase[i - 1] == '-') && phrase.AsSpan(i).StartsWith(text, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True when at most one edit (a letter changed, added or dropped) turns text into the
        /// phrase or into the beginning of it.
        /// </summary>
        public static bool CorrespondToFuzzy(string phrase, string text)
        {
            int i = 0;
            while (i < text.Length && i < phrase.Length && char.ToUpperInvariant(text[i]) == char.ToUpperInvariant(phrase[i]))
                i++;
            return i == text.Length
                || Continues(phrase, i + 1, text, i + 1)
                || Continues(phrase, i, text, i + 1)
                || Continues(phrase, i + 1, text, i);
        }

        private static bool Continues(string phrase, int phraseFrom, string text, int textFrom)
        {
            return phraseFrom <= phrase.Length && phrase.AsSpan(phraseFrom).StartsWith(text.AsSpan(textFrom), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the whole phrase matches pattern, '*' standing for any run of characters and
        /// '?' for exactly one.
        /// </summary>
        public static bool CorrespondToWild(string phrase, string pattern)
        {
            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(phrase, regex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }
    }
}
