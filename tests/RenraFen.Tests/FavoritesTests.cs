/*
 * Checks folder listing, lookup and removal by Uri, and list display on the tree of the shared
 * Favorites singleton, which the constructor refills with the same fresh tree before each test.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace RenraFen.Tests
{
    public class FavoritesTests
    {
        private readonly Favorites favorites = Favorites.Instance;
        private readonly Favorites.FavoriteItems words = new Favorites.FavoriteItems("Words");
        private readonly Favorites.FavoriteItems verbs = new Favorites.FavoriteItems("Verbs");
        private readonly Favorites.FavoriteItems places = new Favorites.FavoriteItems("Places");
        private readonly HistoryList.HistoryItem house = new HistoryList.HistoryItem("house", "EnglishGerman.dict", "EnglishGerman.dict?idx=9");

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from the root holding
        /// Words (which holds Verbs) and Places.
        /// </summary>
        public FavoritesTests()
        {
            favorites.items = new Favorites.FavoriteItems("Favorites");
            favorites.items.branches.Add(words);
            favorites.items.branches.Add(places);
            words.branches.Add(verbs);
        }

        [Fact]
        public void LoadFoldersListsEveryFolderPathBreadthFirst()
        {
            favorites.LoadFolders();

            // Paths join folder names with a backslash and go level by level: both children of the
            // root come before Verbs, which is a grandchild.
            Assert.Equal(new[] { "Favorites", @"Favorites\Words", @"Favorites\Places", @"Favorites\Words\Verbs" }, favorites.folderPaths);
            Assert.Equal(new[] { favorites.items, words, places, verbs }, favorites.folderNodes);
        }

        [Fact]
        public void ContainsAndRemoveFavoriteGoByUriInEveryFolder()
        {
            favorites.items.leafs.Add(house);
            verbs.leafs.Add(new HistoryList.HistoryItem("house", "EnglishGerman.dict", "EnglishGerman.dict?idx=9"));
            verbs.leafs.Add(new HistoryList.HistoryItem("house", "EnglishGerman.dict", "EnglishGerman.dict?idx=9"));
            places.leafs.Add(new HistoryList.HistoryItem("house", "EnglishGerman.dict", "EnglishGerman.dict?idx=8"));

            // Contains matches the Uri only, so idx=8 is found in Places, while the title "house"
            // is not a Uri and is not found.
            Assert.True(favorites.Contains("EnglishGerman.dict?idx=8"));
            Assert.False(favorites.Contains("house"));

            // Every leaf with house's Uri goes, including both duplicates in Verbs, while the
            // idx=8 leaf with the same title stays.
            favorites.RemoveFavorite(house);

            Assert.False(favorites.Contains(house.Uri));
            Assert.Empty(favorites.items.leafs);
            Assert.Empty(verbs.leafs);
            Assert.Single(places.leafs);
        }

        [Fact]
        public void RefreshListviewShowsFoldersWithTheirIconsThenBookmarks()
        {
            var list = new ObservableCollection<FavoriteListItem>();
            var root = favorites.items;
            root.leafs.Add(house);

            favorites.Refresh_Listview(ref root, ref list);

            // Words gets the SubFolder icon because it holds a folder, Places holds none and gets
            // the plain Folder icon, and the bookmark comes after the folders.
            Assert.Equal(new[] { "Words SubFolder.png", "Places Folder.png", "house Favorites.png" },
                list.Select(i => i.text + " " + i.icon.Segments.Last()));
            Assert.Equal(new[] { words, places, null }, list.Select(i => i.node));
        }
    }
}
