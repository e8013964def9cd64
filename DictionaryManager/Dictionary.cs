using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DictionaryManager
{
    /// <summary>
    /// One dictionary file from the DB_files folder, registered under its file name. Its phrases
    /// are sorted ignoring case; homonyms stay separate entries in file order.
    /// </summary>
    public sealed class Dictionary
    {
        private static readonly Dictionary<string, Dictionary> dictionaries = new Dictionary<string, Dictionary>();
        private static Dictionary current = null;

        private readonly string id_;
        private readonly string name;
        private readonly string publisher;
        private readonly string lang;
        private readonly List<string> phrases;
        private readonly List<string> articles;
        private readonly Dictionary<string, byte[]> sounds;
        internal readonly TOCPage toc;

        private Dictionary(string fileName)
        {
            XElement root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "DB_files", fileName)).Root;
            id_ = fileName;
            name = (string)root.Attribute("name") ?? "";
            publisher = (string)root.Attribute("publisher") ?? "";
            lang = (string)root.Attribute("lang") ?? "";
            var entries = root.Elements("entry").OrderBy(e => (string)e.Attribute("phrase"), StringComparer.OrdinalIgnoreCase).ToList();
            phrases = entries.Select(e => (string)e.Attribute("phrase")).ToList();
            articles = entries.Select(e => e.Value).ToList();
            sounds = root.Elements("sound").ToDictionary(e => (string)e.Attribute("name"), e => Convert.FromBase64String(e.Value));
            toc = new TOCPage(root.Element("toc"));
        }

        /// <summary>
        /// Loads DB_files/fileName and registers it under fileName; adding the name again
        /// replaces the earlier one.
        /// </summary>
        public static void AddDictionary(string fileName)
        {
            dictionaries[fileName] = new Dictionary(fileName);
        }

        /// <summary>
        /// The dictionary of the last operation posted, or null before any.
        /// </summary>
        public static Dictionary currentDictionary()
        {
            return current;
        }

        internal static Dictionary find(string id)
        {
            Dictionary d;
            return id != null && dictionaries.TryGetValue(id, out d) ? d : null;
        }

        internal void makeCurrent()
        {
            current = this;
        }

        public string id() { return id_; }
        public string getName() { return name; }
        public string getPublisher() { return publisher; }
        /// <summary>
        /// The language of the headwords, e.g. "en".
        /// </summary>
        public string getLang() { return lang; }
        public string phrase(uint index) { return phrases[(int)index]; }
        public uint phraseCount() { return (uint)phrases.Count; }

        internal string article(uint index) { return articles[(int)index]; }

        internal byte[] sound(string soundName)
        {
            byte[] bytes;
            return sounds.TryGetValue(soundName, out bytes) ? bytes : null;
        }

        /// <summary>
        /// The first list position whose phrase is not less than text, ignoring case, or
        /// phraseCount() when there is none.
        /// </summary>
        internal uint position(string text)
        {
            int low = 0, high = phrases.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (StringComparer.OrdinalIgnoreCase.Compare(phrases[middle], text) < 0)
                    low = middle + 1;
                else
                    high = middle;
            }
            return (uint)low;
        }

        /// <summary>
        /// The list positions of every entry whose phrase equals text ignoring case.
        /// </summary>
        internal List<uint> find_phrase(string text)
        {
            var found = new List<uint>();
            for (uint i = position(text); i < phraseCount() && string.Equals(phrase(i), text, StringComparison.OrdinalIgnoreCase); i++)
                found.Add(i);
            return found;
        }
    }
}
