/*
 * Keeps one in-memory tree of favorites, made of folders that hold subfolders and history items,
 * and stores it as favorites.xml in the app's local folder. Load rebuilds the tree under the root
 * from that XML. Save writes the tree back only while the modified flag is set, then clears the
 * flag. Every walk over the tree is breadth-first with a queue. Save and Load move a queue of XML
 * elements in step with a queue of nodes, so each element they dequeue belongs to the node
 * dequeued with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace RenraFen
{
    public class Favorites
    {
        private const string FAVORITES_FILE = "favorites.xml";
        /// <summary>
        /// Created on the first read of Instance; the constructor is private, so this is the only
        /// object.
        /// </summary>
        private static Favorites instance = null;

        /// <summary>
        /// Root node titled "Favorites"; Save also uses its title as the name of the XML root
        /// element.
        /// </summary>
        public FavoriteItems items = null;
        public FavoriteItems curNode = null;
        /// <summary>
        /// Save does nothing while this is false, so code that changes the tree has to set it or
        /// the change is not written.
        /// </summary>
        public bool modified = false;
        /// <summary>
        /// Filled by LoadFolders in the same order as folderPaths, so index i in one list matches
        /// index i in the other.
        /// </summary>
        public List<FavoriteItems> folderNodes = new List<FavoriteItems>();
        public ObservableCollection<string> folderPaths = new ObservableCollection<string>();

        private string STARPNGPATH = "ms-appx:///Dictionaries/Images/Favorites.png";
        private string FOLDERPNGPATH = "ms-appx:///Dictionaries/Images/SubFolder.png";
        private string EFOLDERPNGPATH = "ms-appx:///Dictionaries/Images/Folder.png";

        /// <summary>
        /// Folder node whose leafs are the stored entries and whose branches are subfolders; both
        /// lists start empty, so the walks never see null.
        /// </summary>
        public class FavoriteItems
        {
            public string Title { get; internal set; }
            public List<HistoryList.HistoryItem> leafs = null;
            public List<FavoriteItems> branches = null;

            public FavoriteItems(string title)
            {
                Title = title;
                leafs = new List<HistoryList.HistoryItem>();
                branches = new List<FavoriteItems>();
            }
        }

        private Favorites()
        {
            items = new FavoriteItems("Favorites");
        }
        public static Favorites Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Favorites();
                }

                return instance;
            }
        }

        /// <summary>
        /// Rebuilds both folder lists in breadth-first order. A root "Favorites" with branch "A"
        /// that holds "B" gives the paths "Favorites", "Favorites\A" and "Favorites\A\B".
        /// </summary>
        public void LoadFolders()
        {
            folderNodes.Clear();
            folderPaths.Clear();
            Queue<FavoriteItems> q = new Queue<FavoriteItems>();
            // Dequeued together with q, so curPath is always the path of cur.
            Queue<string> path = new Queue<string>();
            q.Enqueue(Favorites.Instance.items);
            path.Enqueue(Favorites.Instance.items.Title);
            while (q.Count > 0)
            {
                FavoriteItems cur = q.Dequeue();
                string curPath = path.Dequeue();
                folderNodes.Add(cur);
                folderPaths.Add(curPath);
                for (int i = 0; i < cur.branches.Count; i++)
                {
                    q.Enqueue(cur.branches[i]);
                    path.Enqueue(curPath + "\\" + cur.branches[i].Title);
                }
            }
        }


        public async Task Save()
        {
            if (modified) {
                StorageFolder localFolder = ApplicationData.Current.LocalFolder;
                // ReplaceExisting overwrites the previous file, so the whole tree is written each
                // time.
                StorageFile file = await localFolder.CreateFileAsync(FAVORITES_FILE, CreationCollisionOption.ReplaceExisting);
                XmlDocument doc = new XmlDocument();
                XmlElement root = doc.CreateElement(items.Title);
                Queue<XmlElement> elems = new Queue<XmlElement>();
                elems.Enqueue(root);
                Queue<FavoriteItems> q = new Queue<FavoriteItems>();
                q.Enqueue(items);
                while (q.Count > 0)
                {
                    FavoriteItems cur = q.Dequeue();
                    // Each child element is queued together with its node, so this element is the
                    // XML form of cur.
                    XmlElement curElem = elems.Dequeue();
                    // Add children branches
                    for(int i = 0; i < cur.branches.Count; i++)
                    {
                        // Within each element, folders come before items; a folder's own contents
                        // are appended later, when it is dequeued, but under its own element, so
                        // the nesting follows the tree.
                        XmlElement newElem = doc.CreateElement("folder");
                        newElem.SetAttribute("title", cur.branches[i].Title);
                        curElem.AppendChild(newElem);
                        elems.Enqueue(newElem);
                        q.Enqueue(cur.branches[i]);
                    }

                    // Add leafs
                    for (int i = 0; i < cur.leafs.Count; i++)
                    {
                        XmlElement newElem = doc.CreateElement("item");
                        newElem.SetAttribute("title", cur.leafs[i].Title);
                        newElem.SetAttribute("dictionary", cur.leafs[i].Dictionary);
                        newElem.SetAttribute("uri", cur.leafs[i].Uri);
                        curElem.AppendChild(newElem);
                    }
                }
                // The root is attached only after the loop; this still works because every element
                // came from doc.
                doc.AppendChild(root);
                await doc.SaveToFileAsync(file);
                // Cleared only after the write finishes; if SaveToFileAsync throws, the flag stays
                // set.
                modified = false;
            }
        }

        /// <summary>
        /// Being async void, the caller cannot await this, so the tree may be read before it is
        /// filled. Nodes are added to whatever the root already holds, and the root element's name
        /// is never checked.
        /// </summary>
        public async void Load()
        {
            StorageFolder localFolder = ApplicationData.Current.LocalFolder;
            StorageFile file = null;
            try
            {
                file = await localFolder.GetFileAsync(FAVORITES_FILE);
            }
            catch (FileNotFoundException)
            {
                // With no file, the tree is left as it is.
                return;
            }
            XmlDocument doc = await XmlDocument.LoadFromFileAsync(file);
            XmlElement root = doc.DocumentElement;
            Queue<XmlElement> elems = new Queue<XmlElement>();
            elems.Enqueue(root);
            Queue<FavoriteItems> q = new Queue<FavoriteItems>();
            q.Enqueue(items);
            while (elems.Count > 0)
            {
                XmlElement cur = elems.Dequeue();
                FavoriteItems curItems = q.Dequeue();
                XmlNodeList children = cur.ChildNodes;
                for (int i = 0; i < children.Count; i++)
                {
                    // Each child node is cast straight to XmlElement, the shape Save writes.
                    XmlElement childElem = (XmlElement)children[i];
                    // Any element not named "item" is read as a folder and queued, so its children
                    // are read in a later pass.
                    if (childElem.NodeName == "item")
                    {
                        HistoryList.HistoryItem item = new HistoryList.HistoryItem(childElem.GetAttribute("title"),
                                                                   childElem.GetAttribute("dictionary"),
                                                                   childElem.GetAttribute("uri"));
                        curItems.leafs.Add(item);
                    }
                    else
                    {
                        FavoriteItems folderItem = new FavoriteItems(childElem.GetAttribute("title"));
                        curItems.branches.Add(folderItem);
                        elems.Enqueue(childElem);
                        q.Enqueue(folderItem);
                    }
                }
            }
        }


        /// <summary>
        /// Folders are listed first, then items. The index restarts at 0 for items, so the index
        /// and the folder flag together point into branches or leafs.
        /// </summary>
        public void Refresh_Listview(ref FavoriteItems item, ref ObservableCollection<ListItem> list)
        {
            list.Clear();
            for(int i = 0; i < item.branches.Count; i++)
            {
                ListItem newItem = new ListItem(item.branches[i].Title, i, true);
                list.Add(newItem);
            }
            for (int i = 0; i < item.leafs.Count; i++)
            {
                ListItem newItem = new ListItem(item.leafs[i].Title, i, false);
                list.Add(newItem);
            }
        }
        public void Refresh_Listview(ref FavoriteItems item, ref ObservableCollection<FavoriteListItem> list)
        {
            list.Clear();
            FavoriteListItem newItem;
            for (int i = 0; i < item.branches.Count; i++)
            {
                // An empty folder gets the Folder.png icon and a non-empty one gets SubFolder.png.
                if (item.branches[i].branches.Count == 0 && item.branches[i].leafs.Count == 0)
                {
                    newItem = new FavoriteListItem(item.branches[i].Title, EFOLDERPNGPATH, item.branches[i]);
                }
                else
                {
                    newItem = new FavoriteListItem(item.branches[i].Title, FOLDERPNGPATH, item.branches[i]);
                }
                list.Add(newItem);
            }
            for (int i = 0; i < item.leafs.Count; i++)
            {
                // Items carry a null node; only folders carry their FavoriteItems.
                newItem = new FavoriteListItem(item.leafs[i].Title, STARPNGPATH, null);
                list.Add(newItem);
            }
        }

        /// <summary>
        /// Removes every entry whose Uri equals the given item's Uri, in every folder, not just the
        /// first match.
        /// </summary>
        public void RemoveFavorite(HistoryList.HistoryItem item)
        {
            Queue<FavoriteItems> q = new Queue<FavoriteItems>();
            q.Enqueue(this.items);
            while (q.Count > 0)
            {
                FavoriteItems curFav = q.Dequeue();
                for (int i = 0; i < curFav.branches.Count; i++)
                {
                    q.Enqueue(curFav.branches[i]);
                }
                for (int i = 0; i < curFav.leafs.Count; i++)
                {
                    if (curFav.leafs[i].Uri == item.Uri)
                    {
                        curFav.leafs.RemoveAt(i);
                        // Steps back after RemoveAt so the entry that moved into slot i is checked
                        // too. With two matching entries, i=0 removes the first, i goes to -1 then
                        // 0, and the second is removed.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Walks breadth-first and returns on the first entry whose Uri equals uri; returns false
        /// if no folder holds one.
        /// </summary>
        public bool Contains(string uri)
        {
            Queue<FavoriteItems> q = new Queue<FavoriteItems>();
            q.Enqueue(this.items);
            while (q.Count > 0)
            {
                FavoriteItems curFav = q.Dequeue();
                for (int i = 0; i < curFav.branches.Count; i++)
                {
                    q.Enqueue(curFav.branches[i]);
                }
                for (int i = 0; i < curFav.leafs.Count; i++)
                {
                    if (curFav.leafs[i].Uri == uri)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
