/*
 * Keeps a history of visited entries, each a title, dictionary and URI, newest first and capped at
 * 50, and stores it as XML in the app's local folder. LoadHistory fills the plain list from the
 * file and copies it into the observable collection. AddToVisited, ClearVisited and ClearSelected
 * edit the plain list, then rebuild the observable copy and renumber each item's index by its
 * position. Every edit sets a shared dirty flag, and Save rewrites the file from the observable
 * collection only while that flag is set, then clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Windows.UI;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Threading.Tasks;
using System.Xml;


namespace RenraFen
{
    public class HistoryList
    {
        public class HistoryItem
        {
            public HistoryItem(string title, string dictionary, string uri)
            {
                this.Title = title;
                this.Dictionary = dictionary;
                this.Uri = uri;
                this.index = 1;

                // Every entry gets the same fixed colour, and nothing in this class changes it
                // afterwards.
                this.col = new Color()
                {
                    A = 0x0C,
                    R = 0x00,
                    G = 0x2D,
                    B = 0x74
                };

            }
            public string Title { get; internal set; }
            public string Dictionary { get; internal set; }
            public string Uri { get; internal set; }
            public int index { get; internal set; }
            public Color col { get; internal set; }
        }
        /// <summary>
        /// Backing list, newest first. The observable collection below is rebuilt from it after
        /// each change, so both hold the same items in the same order.
        /// </summary>
        public static List<HistoryItem> _historyItems = new List<HistoryItem>();
        private static bool _modified = false;
        public static ObservableCollection<HistoryItem> historyItems = new ObservableCollection<HistoryItem>();
        private static string PATH_HISTORY = "history.xml";
        /// <summary>
        /// Because this is async void, callers cannot await it, so the collections may still be
        /// empty right after the call returns.
        /// </summary>
        public static async void LoadHistory()
        {
            var folder = ApplicationData.Current.LocalFolder;
            StorageFile file;
            try
            {
                file = await folder.GetFileAsync(PATH_HISTORY);
            }
            catch (FileNotFoundException)
            {
                // With no file yet, marking the list dirty makes the next Save create one, even if
                // it holds no items.
                _modified = true;
                return;
            }
            try
            {
                using var doc = XmlReader.Create(file.Path);
                while (doc.Read())
                {
                    // Depth 1 selects the item elements directly under the root, which matches
                    // what Save writes; an attribute missing from an element comes back as null.
                    if (doc.NodeType == XmlNodeType.Element &&
                        doc.Depth == 1 &&
                        doc.Name == "item")
                    {
                        String attrTitle = doc.GetAttribute("title");
                        String attrDictionary = doc.GetAttribute("dictionary");
                        String attrUri = doc.GetAttribute("uri");
                        HistoryItem h = new HistoryItem(attrTitle, attrDictionary, attrUri);
                        _historyItems.Add(h);
                    }

                }
            }
            catch (Exception)
            {
                // A malformed file keeps whatever items were read before the error, and the dirty
                // flag makes the next Save overwrite the file with them.
                _modified = true;
            }
            historyItems.Clear();
            for (int i = 0; i < _historyItems.Count; i++)
            {
                _historyItems[i].index = i;
                historyItems.Add(_historyItems[i]);
            }
        }
        public static async Task Save()
        {
            if (_modified)
            {
                StorageFolder folder = ApplicationData.Current.LocalFolder;
                // ReplaceExisting truncates the old file, so the XML written below is the whole
                // history: a history root with one item element per entry, carrying title,
                // dictionary and uri attributes.
                StorageFile file = await folder.CreateFileAsync(PATH_HISTORY, CreationCollisionOption.ReplaceExisting);
                IRandomAccessStream iaccess = await file.OpenAsync(FileAccessMode.ReadWrite);
                Stream outstream = iaccess.AsStreamForWrite();
                var settings = new XmlWriterSettings() { Async = true };
                using (var xf = XmlWriter.Create(outstream, settings))
                {
                    await xf.WriteStartElementAsync(null, "history", null);
                    for (int i = 0; i < historyItems.Count; i++)
                    {
                        HistoryItem h = historyItems[i];
                        await xf.WriteStartElementAsync(null, "item", null);
                        await xf.WriteAttributeStringAsync(null, "title", null, h.Title);
                        await xf.WriteAttributeStringAsync(null, "dictionary", null, h.Dictionary);
                        await xf.WriteAttributeStringAsync(null, "uri", null, h.Uri);
                        await xf.WriteEndElementAsync();
                    }
                    await xf.WriteEndElementAsync();
                    await xf.FlushAsync();
                    xf.Dispose();
                    outstream.Dispose();
                }
                _modified = false;
            }
        }
        public HistoryList()
        {
        }
        public static void AddToVisited(String title, String dictionary, String uri)
        {
            if ((title == null) || (dictionary == null) || (uri == null))
                return;
            _modified = true;

            HistoryItem item = new HistoryItem(title, dictionary, uri);

            // Entries are unique by URI. Revisiting a URI moves it to the front with the new title
            // and dictionary, and the count stays the same, so this path needs no trimming.
            for (int i = 0; i < _historyItems.Count; ++i)
                if (_historyItems[i].Uri == item.Uri)
                {
                    _historyItems.RemoveAt(i);
                    item.index = 0;
                    _historyItems.Insert(0, item);
                    historyItems.Clear();
                    for (int j = 0; j < _historyItems.Count; j++)
                    {
                        _historyItems[j].index = j;
                        historyItems.Add(_historyItems[j]);
                    }
                    return;
                }

            _historyItems.Insert(0, item);
            item.index = 0;

            // Trims from the tail down to 50 entries. With 50 stored, inserting a 51st at the
            // front drops the oldest, now at slot 50.
            while (_historyItems.Count > 50)
            {
                _historyItems.Remove(_historyItems[50]);
            }

            historyItems.Clear();
            for (int j = 0; j < _historyItems.Count; j++)
            {
                _historyItems[j].index = j;
                historyItems.Add(_historyItems[j]);
            }
        }
        public static void ClearVisited()
        {
            _modified = true;
            _historyItems.Clear();
            historyItems.Clear();
        }
        /// <summary>
        /// Arguments that are not HistoryItem instances cast to null and remove nothing. The rest
        /// are removed by reference, and the remaining items are renumbered from 0.
        /// </summary>
        public static void ClearSelected(IList<object> indexes)
        {
            _modified = true;
            foreach (var i in indexes)
            {
                var j = i as HistoryItem;
                _historyItems.Remove(j);
            }
            historyItems.Clear();
            for (int j = 0; j < _historyItems.Count; j++)
            {
                _historyItems[j].index = j;
                historyItems.Add(_historyItems[j]);
            }
        }
    }
}
