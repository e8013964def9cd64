/*
 * Wires the first page to the dictionary engine. Each arrival rebuilds the header, buttons,
 * suggestion list, tables of contents, history and favorites from static state held by App,
 * ContentPage, WordFilters, Suggestions, HistoryList and Favorites. Typing posts a phrase-list
 * operation whose events pass the variants and list position to Suggestions. Switching
 * dictionaries posts a TOC operation only to make that dictionary current, then repeats the
 * search. Clicks on suggestions, history and favorites, and the Enter key, each build an Operation
 * and navigate to ArticlePage with it as the parameter.
 */
using DictionaryManager;
using RenraFen.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.System;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace RenraFen
{
    /// <summary>
    /// The first page: the main buttons, the dictionary switch, the standard search, both tables
    /// of contents, the history and the favorites.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The buttons named in AppResources.xml, in file order; App may add them after the page
        /// exists.
        /// </summary>
        public static ObservableCollection<string> mainButtons = new ObservableCollection<string>();

        private NavigationHelper navigationHelper;
        /// <summary>
        /// The flat list behind ContentList. Each ListItem is given contents.Count as it is added,
        /// so it records its own index here, which is also the SelectedIndex that Content_Selected
        /// receives.
        /// </summary>
        private ObservableCollection<ListItem> contents = new ObservableCollection<ListItem>();
        /// <summary>
        /// Passed by ref to Favorites.Refresh_Listview, which fills it from curNode. Folders come
        /// before bookmarks, as FavoritesListView_ItemClick relies on.
        /// </summary>
        private ObservableCollection<FavoriteListItem> favoriteItems = new ObservableCollection<FavoriteListItem>();

        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        /// <summary>
        /// The handlers are attached here so that the first OnNavigatedTo, which the helper turns
        /// into LoadState, already finds them.
        /// </summary>
        public MainPage()
        {
            this.InitializeComponent();
            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Runs on every arrival, Back included, and uses neither the navigation parameter nor the
        /// page state. Everything is rebuilt from static state, so a return to the page shows the
        /// current history, favorites and suggestions.
        /// </summary>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            this.Header.Background = new SolidColorBrush(App.mainColor);
            this.MainButtons.ItemsSource = mainButtons;
            this.FirstDictButton.Content = App.firstDName;
            this.SecondDictButton.Content = App.secondDName;
            // With fewer than two dictionaries the second switch is hidden. LoadContents and
            // ContentList_SelectionChanged make the same dictCount test.
            if (App.dictCount < 2)
            {
                this.SecondDictButton.Visibility = Visibility.Collapsed;
            }
            this.SuggestionList.ItemsSource = WordFilters.suggestions;
            LoadContents();
            this.HistoryListView.ItemsSource = HistoryList.historyItems;
            // curNode lives in Favorites.Instance, so the page reopens in the folder last browsed.
            // It starts at the root only while curNode is still null.
            if (Favorites.Instance.curNode == null)
            {
                Favorites.Instance.curNode = Favorites.Instance.items;
            }
            this.FavoritesListView.ItemsSource = favoriteItems;
            RefreshFavorites();
            // SnapViewPage hands its search text back when the window leaves the snapped view.
            if (Suggestions.showSuggestions)
            {
                this.SearchBox.Text = Suggestions.searchWord;
                // The flag is reset so that a later arrival does not overwrite the search box
                // again with the same stored word.
                Suggestions.showSuggestions = false;
            }
        }

        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        /// <summary>
        /// Dispatches on the button's content, which is a name from mainButtons; names not listed
        /// here do nothing. Every case acts on the dictionary that the last posted operation or
        /// served article made current.
        /// </summary>
        private async void MainButton_Click(object sender, RoutedEventArgs e)
        {
            Dictionary current = Dictionary.currentDictionary();
            switch ((string)((Button)sender).Content)
            {
                case "DayWord":
                    // The list is chosen by comparing the current id with App.firstDict; any other
                    // id takes the second list.
                    IList<string> words = current.id() == App.firstDict ? App.firstDWordList : App.secondDWordList;
                    if (words != null && words.Count > 0)
                    {
                        // Day of year modulo the list length gives one word per day. With 10
                        // words, day 45 gives index 5, and so does day 365.
                        string word = words[DateTime.Now.DayOfYear % words.Count];
                        this.Frame.Navigate(typeof(ArticlePage), Operation.crateLoadPhraseDefinitionOperation(current.id(), word));
                    }
                    break;
                case "UserGuide":
                    this.Frame.Navigate(typeof(UserGuide));
                    break;
                case "About":
                    // MessageDialog takes content first and title second, so the publisher is the
                    // body and the name is the title.
                    await new MessageDialog(current.getPublisher(), current.getName()).ShowAsync();
                    break;
                case "MoreProducts":
                    // The publisher goes into a query string, so it is escaped; a space becomes
                    // %20.
                    await Launcher.LaunchUriAsync(new Uri("ms-windows-store://publisher/?name=" + Uri.EscapeDataString(current.getPublisher())));
                    break;
            }
        }

        private void FirstDictButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchDictionary(App.firstDict);
        }

        private void SecondDictButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchDictionary(App.secondDict);
        }

        /// <summary>
        /// Posting a TOC operation with no handlers has one effect: post makes dictId current
        /// before raising events. An unregistered id raises only errorHandler, so the previous
        /// dictionary stays current. A non-empty search is then run again so the suggestions come
        /// from the newly current dictionary.
        /// </summary>
        private void SwitchDictionary(string dictId)
        {
            Operation.crateLoadTOC(dictId).post();
            if (this.SearchBox.Text.Length > 0)
            {
                Search();
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            Search();
        }

        /// <summary>
        /// The standard search: the variants of the text first, then the phrases that follow its
        /// list position, as Suggestions gathers them.
        /// </summary>
        private void Search()
        {
            string text = this.SearchBox.Text;
            // Empty text only clears the list; the timers and the post are skipped.
            if (text == "")
            {
                WordFilters.suggestions.Clear();
                return;
            }
            WordFilters.stop_timers();
            Suggestions.hasVariants = false;
            // The search always goes to the current dictionary, which is the one the last posted
            // operation or served article selected.
            Operation p = Operation.crateLoadPhraseListDefinitionOperation(Dictionary.currentDictionary().id(), text);
            p.variantsHandler += Suggestions.GetStandartSearchVariants;
            p.listPositionChangedHandler += (operation, pos) => Suggestions.position = pos;
            p.documentLaodedHandler += title => Suggestions.GetStandartSearchSuggestions(text);
            p.documentNotFoundHandler += notFound => Suggestions.GetStandartSearchSuggestions(text);
            // post raises variants, then list position, then loaded or not found, so
            // Suggestions.position is set before GetStandartSearchSuggestions runs. Both outcomes
            // gather suggestions from the typed text, not from the title. For example, "good day"
            // in the English dictionary gives empty variants, position 8, then not found.
            p.post();
        }

        /// <summary>
        /// The list holds Suggestions.variants first, then the phrases at WordFilters.positions,
        /// as in SnapViewPage.
        /// </summary>
        private void SuggestionList_ItemClick(object sender, ItemClickEventArgs e)
        {
            int index = this.SuggestionList.Items.IndexOf(e.ClickedItem);
            string id = Dictionary.currentDictionary().id();
            WordFilters.stop_timers();
            // Variants are relative hrefs such as "?idx=2", so prefixing the id gives a full url.
            // Past the variants, the index is shifted by their count into WordFilters.positions:
            // with 2 variants, item 5 opens id + "?idx=" + positions[3].
            string url = index < Suggestions.variants.Count
                ? id + Suggestions.variants[index]
                : id + "?idx=" + WordFilters.positions[index - Suggestions.variants.Count];
            this.Frame.Navigate(typeof(ArticlePage), new Operation(url));
        }

        private void SearchBox_KeyUp(object sender, KeyRoutedEventArgs e)
        {
            // Enter opens the typed text directly as a phrase operation without waiting for
            // suggestions; text that matches nothing still navigates.
            if (e.Key == VirtualKey.Enter)
            {
                string id = Dictionary.currentDictionary().id();
                this.Frame.Navigate(typeof(ArticlePage), Operation.crateLoadPhraseDefinitionOperation(id, this.SearchBox.Text));
            }
        }

        /// <summary>
        /// Loads both tables of contents once, the second first so that the first dictionary
        /// stays current, and lists them in the layout ContentPage.Content_Selected expects: the
        /// first dictionary's name, its titles, then the second's name and its titles.
        /// </summary>
        private void LoadContents()
        {
            // ContentPage's static pages act as a cache. The TOC posts run only on the first
            // arrival, so later arrivals neither reload the pages nor change the current
            // dictionary.
            if (ContentPage.firstPage == null)
            {
                if (App.dictCount == 2)
                {
                    Operation second = Operation.crateLoadTOC(App.secondDict);
                    second.TOCLoadedHandler += (operation, page) => ContentPage.secondPage = page;
                    second.post();
                }
                Operation first = Operation.crateLoadTOC(App.firstDict);
                first.TOCLoadedHandler += (operation, page) => ContentPage.firstPage = page;
                first.post();
            }
            contents.Clear();
            AddContents(App.firstDName, ContentPage.firstPage);
            if (App.dictCount == 2)
            {
                AddContents(App.secondDName, ContentPage.secondPage);
            }
            this.ContentList.ItemsSource = contents;
        }

        /// <summary>
        /// Only the root level of page is listed, and the dictionary name is marked as a header by
        /// true. For example, with 3 first titles and 2 second titles, indices 0 and 4 are headers,
        /// 1 to 3 and 5 to 6 are titles.
        /// </summary>
        private void AddContents(string dictName, TOCPage page)
        {
            contents.Add(new ListItem(dictName, contents.Count, true));
            for (uint i = 0; i < page.size(); i++)
            {
                contents.Add(new ListItem(page.title(i), contents.Count));
            }
        }

        private void ContentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 means nothing is selected, and there is nothing to open.
            if (this.ContentList.SelectedIndex == -1)
            {
                return;
            }
            // The pages are in the same dictCount order as the list, so Content_Selected can map
            // the index back to a dictionary and a title.
            List<TOCPage> pages = new List<TOCPage> { ContentPage.firstPage };
            if (App.dictCount == 2)
            {
                pages.Add(ContentPage.secondPage);
            }
            ContentPage.Content_Selected(this, pages, (uint)this.ContentList.SelectedIndex);
        }

        private void HistoryListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // History items hold a full article url. The new Operation takes the part before '?'
            // as its dictionary id.
            this.Frame.Navigate(typeof(ArticlePage), new Operation(((HistoryList.HistoryItem)e.ClickedItem).Uri));
        }

        private void ClearHistory_Click(object sender, RoutedEventArgs e)
        {
            HistoryList.ClearVisited();
        }

        private void ClearSelectedHistory_Click(object sender, RoutedEventArgs e)
        {
            HistoryList.ClearSelected(this.HistoryListView.SelectedItems);
        }

        private void RefreshFavorites()
        {
            // Both arguments go by ref, so Refresh_Listview may change curNode and the collection
            // in place.
            Favorites.Instance.Refresh_Listview(ref Favorites.Instance.curNode, ref favoriteItems);
        }

        /// <summary>
        /// The list holds curNode's folders, then its bookmarks.
        /// </summary>
        private void FavoritesListView_ItemClick(object sender, ItemClickEventArgs e)
        {
            FavoriteListItem clicked = (FavoriteListItem)e.ClickedItem;
            // curNode is read before a folder click replaces it, because a bookmark's index is
            // computed against this node.
            Favorites.FavoriteItems node = Favorites.Instance.curNode;
            // A non-null node marks a folder, so the click descends into it instead of navigating.
            if (clicked.node != null)
            {
                Favorites.Instance.curNode = clicked.node;
                RefreshFavorites();
                return;
            }
            int index = this.FavoritesListView.Items.IndexOf(clicked);
            // Folders fill the first branches.Count rows, so the row minus that count is the
            // bookmark's index in leafs: with 2 folders, row 3 is leafs[1].
            this.Frame.Navigate(typeof(ArticlePage), new Operation(node.leafs[index - node.branches.Count].Uri));
        }

        private void FavoritesRoot_Click(object sender, RoutedEventArgs e)
        {
            Favorites.Instance.curNode = Favorites.Instance.items;
            RefreshFavorites();
        }

        private void NewFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.FolderNameBox.Text == "")
            {
                return;
            }
            // The folder is added under the node being browsed, and modified records that
            // favorites have changed.
            Favorites.Instance.curNode.branches.Add(new Favorites.FavoriteItems(this.FolderNameBox.Text));
            Favorites.Instance.modified = true;
            RefreshFavorites();
        }

        /// <summary>
        /// Full height with less than full width is the snapped view, as in ContentPage.
        /// </summary>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = Window.Current.Bounds.Width;
            double height = Window.Current.Bounds.Height;
            // The height must equal the stored screen height exactly. A full-height window
            // narrower than the screen matches; any change in height does not.
            if (height == App.screenHeight && width < App.screenWidth)
            {
                // The text travels through Suggestions.searchWord, the same field LoadState reads
                // back.
                Suggestions.searchWord = this.SearchBox.Text;
                this.Frame.Navigate(typeof(SnapViewPage));
            }
        }
    }
}
