/*
 * Shows a dictionary article in the ArticleHTM WebView. The Operation's url goes to a new
 * StreamUriWinRTResolver, which serves the page and raises found, not-found and sound events. The
 * page moves these events to the UI thread, where it updates the title, the history and the
 * favorite controls. Clicked words come back through ScriptNotify as "lang__word" and start a new
 * lookup. The item field holds the last article found, and the favorite buttons work on it.
 */
using DictionaryManager;
using RenraFen.Common;
using System;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace RenraFen
{
    /// <summary>
    /// Shows one article: records it in the history, looks clicked words up, plays its sound
    /// and adds it to or removes it from the favorites.
    /// </summary>
    public sealed partial class ArticlePage : Page
    {
        private NavigationHelper navigationHelper;
        /// <summary>
        /// Set each time an article is found and null until the first one, which
        /// FavoriteButton_Click checks before using it.
        /// </summary>
        private HistoryList.HistoryItem item;

        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        public ArticlePage()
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
        /// The navigation parameter is the Operation whose url is shown.
        /// </summary>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            // LoadState runs on every arrival, including Back, so the article is always loaded
            // again from the url and the page state is ignored.
            create_stream_resolver(((Operation)e.NavigationParameter).url());
        }

        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        private void create_stream_resolver(string url)
        {
            // The url, e.g. "EnglishGerman.dict?idx=3", becomes the path under tag "MyTag"; the
            // resolver rebuilds it from the last segment and the query.
            Uri uri = this.ArticleHTM.BuildLocalStreamUri("MyTag", url);
            // A new resolver is made for each navigation, and its handlers are attached before
            // NavigateToLocalStreamUri so this navigation's events reach the page.
            StreamUriWinRTResolver r = new StreamUriWinRTResolver();
            r.documentLaodedHandler += DocumentFound;
            r.documentNotFoundHandler += DocumentNotFound;
            r.playSound += PlaySound;
            this.ArticleHTM.NavigateToLocalStreamUri(uri, r);
        }

        /// <summary>
        /// Resolver events update controls, history and favorites, so they move to the UI thread.
        /// </summary>
        private async void DocumentFound(string title, string dict_id, string url)
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                this.pageTitle.Text = title;
                item = new HistoryList.HistoryItem(title, dict_id, url);
                // An article with an empty phrase is shown but not added to the visited history.
                if (title != "")
                {
                    HistoryList.AddToVisited(item.Title, item.Dictionary, item.Uri);
                }
                ShowFavorite();
            });
        }

        private async void DocumentNotFound(string text)
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                this.pageTitle.Text = text;
            });
        }

        private async void PlaySound(IRandomAccessStream ras)
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                SnapViewPage.PlaySoundSync(ras);
            });
        }

        /// <summary>
        /// A clicked word ("lang__word") is looked up in the other dictionary when its language
        /// differs from the current one's, as in SnapViewPage.
        /// </summary>
        private void WebViewWithJSInjection_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // "en__house" splits into ["en", "house"]; a value without "__" gives one part and is
            // ignored.
            string[] result = e.Value.Split(new string[] { "__" }, StringSplitOptions.None);
            if (result.Length < 2)
            {
                return;
            }
            // The current dictionary is the one whose article the resolver served last, because
            // serving a page calls makeCurrent.
            Dictionary t = Dictionary.currentDictionary();
            string dictStr = t.id();
            // An empty language part means the link had no lang attribute, so the word is looked
            // up in the current dictionary. With the current language "de" and "en" clicked, the
            // lookup switches to the other of App.firstDict and App.secondDict.
            if (result[0].Length > 0 && t.getLang() != result[0])
            {
                dictStr = App.firstDict == dictStr ? App.secondDict : App.firstDict;
            }
            // This builds a url such as "id?phrase=house", with the word escaped, and serves it in
            // the same WebView.
            create_stream_resolver(Operation.crateLoadPhraseDefinitionOperation(dictStr, result[1]).url());
        }

        private void ShowFavorite()
        {
            this.favoriteButton.Content = Favorites.Instance.Contains(item.Uri) ? "Remove favorite" : "Add to favorites";
            // The folder picker is hidden again after every change to the favorite state.
            this.FolderBox.Visibility = Visibility.Collapsed;
            this.AddButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Removes a favorite at once; otherwise offers the folders to add the article to.
        /// </summary>
        private void FavoriteButton_Click(object sender, RoutedEventArgs e)
        {
            if (item == null)
            {
                return;
            }
            if (Favorites.Instance.Contains(item.Uri))
            {
                Favorites.Instance.RemoveFavorite(item);
                Favorites.Instance.modified = true;
                ShowFavorite();
                return;
            }
            // The folders are reloaded before binding, and the first path is preselected so
            // AddButton always has a valid index.
            Favorites.Instance.LoadFolders();
            this.FolderBox.ItemsSource = Favorites.Instance.folderPaths;
            this.FolderBox.SelectedIndex = 0;
            this.FolderBox.Visibility = Visibility.Visible;
            this.AddButton.Visibility = Visibility.Visible;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // This adds the article to the folder node at the same index as the chosen path.
            Favorites.Instance.folderNodes[this.FolderBox.SelectedIndex].leafs.Add(item);
            Favorites.Instance.modified = true;
            ShowFavorite();
        }

        private void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            App.OnGoToRootPage();
        }

        /// <summary>
        /// Full height with less than full width is the snapped view, as in ContentPage.
        /// </summary>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = Window.Current.Bounds.Width;
            double height = Window.Current.Bounds.Height;
            // Only a full-height window narrower than the screen counts as snapped.
            if (height == App.screenHeight && width < App.screenWidth)
            {
                this.Frame.Navigate(typeof(SnapViewPage));
            }
        }
    }
}
