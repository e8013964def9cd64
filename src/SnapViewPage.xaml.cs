/*
 * Runs a dictionary lookup page that shows a search box with a suggestions popup, two dictionary
 * tabs and an article web view, and stays open while the window is narrower than the screen.
 * Typing or switching tabs posts DictionaryManager operations. Their callbacks fill the shared
 * static state in Suggestions and WordFilters, which the suggestion list is bound to. Picking a
 * suggestion, pressing Enter or clicking a word in the article builds a URL and hands it to a
 * fresh StreamUriWinRTResolver, which loads the article into ArticleHTM. The resolver's callbacks
 * return to the UI thread through the Dispatcher to refresh suggestions, record history and play
 * sounds. The curDict1, dictChange and url_ fields carry state between these handlers.
 */
namespace RenraFen
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices.WindowsRuntime;
    using RenraFen.Common;
    using Windows.ApplicationModel.Store;
    using Windows.Foundation;
    using Windows.Foundation.Collections;
    using Windows.Networking.Connectivity;
    using Windows.Storage.Streams;
    using Windows.UI;
    using Windows.UI.Core;
    using Windows.UI.ViewManagement;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Controls.Primitives;
    using Windows.UI.Xaml.Data;
    using Windows.UI.Xaml.Input;
    using Windows.UI.Xaml.Media;
    using Windows.UI.Xaml.Media.Animation;
    using Windows.UI.Xaml.Navigation;
    
    
    /// <summary>
    /// A basic page that provides characteristics common to most applications.
    /// </summary>
    public sealed partial class SnapViewPage : Page
    {
        
        /// <summary>
        /// Created in the constructor. Its LoadState and SaveState events are routed to the
        /// handlers below, and the navigation overrides forward to it.
        /// </summary>
        private NavigationHelper navigationHelper;
        
        private ObservableDictionary defaultViewModel;
        
        /// <summary>
        /// The most recent history entry, rebuilt by DocumentFoundSync or ArticleLoadPosition each
        /// time an article is recorded.
        /// </summary>
        private HistoryList.HistoryItem item;
        
        /// <summary>
        /// Set by create_stream_resolver before each navigation, so DocumentFoundSync can record
        /// the URL of the article that just loaded.
        /// </summary>
        private string url_;
        
        /// <summary>
        /// Set to true by either tab's PointerReleased. SuggestionsPopupBorder_Tapped reads it and
        /// then clears it on every tap, so a tap that follows a tab release leaves the popup open.
        /// </summary>
        private bool dictChange;
        
        /// <summary>
        /// True while the first dictionary's tab is shown as active. PointerExited uses it to
        /// restore tab colours, and PointerReleased uses it to decide whether a release switches
        /// dictionaries.
        /// </summary>
        private bool curDict1;
        
        /// <summary>
        /// Gets the dictionary used as a trivial view model.
        /// </summary>
        public ObservableDictionary DefaultViewModel
        {
            get
            {
                return this.defaultViewModel;
            }
        }
        
        /// <summary>
        /// NavigationHelper is used on each page to aid in navigation and 
        /// process lifetime management
        /// </summary>
        public NavigationHelper NavigationHelper
        {
            get
            {
                return this.navigationHelper;
            }
        }
        
        /// <summary>
        /// InitializeComponent runs first so the named elements exist. The LoadState and SaveState
        /// handlers are subscribed before any navigation reaches OnNavigatedTo.
        /// </summary>
        public SnapViewPage()
        {
            this.InitializeComponent();
            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;
        }
        
        /// <summary>
        /// Populates the page with content passed during navigation.  Any saved state is also
        /// provided when recreating a page from a prior session.
        /// </summary>
        /// <param name="sender">
        /// The source of the event; typically <see cref="NavigationHelper"/>
        /// </param>
        /// <param name="e">Event data that provides both the navigation parameter passed to
        /// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested and
        /// a dictionary of state preserved by this page during an earlier
        /// session.  The state will be null the first time a page is visited.</param>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            // The navigation parameter and saved state are not used. The tab labels come from the
            // App statics, and both tabs are hidden when only one dictionary is present.
            this.FirstDict.Text = App.firstDName;
            
            this.SecondDict.Text = App.secondDName;
            
            if (App.dictCount == 1)
            {
                this.FirstDictBorder.Visibility = Visibility.Collapsed;
                
                this.SecondDictBorder.Visibility = Visibility.Collapsed;
            }
            // A non-empty Suggestions.searchWord (WindowSizeChanged stores it) restores a search
            // in progress: the popup reopens with that text and the shared suggestion list.
            if (Suggestions.searchWord.Length > 0)
            {
                this.SuggestionsPopupBorder.Visibility = Visibility.Visible;
                
                this.SuggestionsPopupSearchBar.Text = Suggestions.searchWord;
                
                this.SuggestionItems.ItemsSource = WordFilters.suggestions;
            }
        }
        
        /// <summary>
        /// Preserves state associated with this page in case the application is suspended or the
        /// page is discarded from the navigation cache.  Values must conform to the serialization
        /// requirements of <see cref="SuspensionManager.SessionState"/>.
        /// </summary>
        /// <param name="sender">The source of the event; typically <see cref="NavigationHelper"/></param>
        /// <param name="e">Event data that provides an empty dictionary to be populated with
        /// serializable state.</param>
        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
        }

        #region NavigationHelper registration

        /// <summary>
        /// The methods provided in this section are simply used to allow
        /// NavigationHelper to respond to the page's navigation methods.
        /// <para>
        /// Page specific logic should be placed in event handlers for the  
        /// <see cref="NavigationHelper.LoadState"/>
        /// and <see cref="NavigationHelper.SaveState"/>.
        /// The navigation parameter is available in the LoadState method 
        /// in addition to page state preserved during an earlier session.
        /// </para>
        /// </summary>
        /// <param name="e">Provides data for navigation methods and event
        /// handlers that cannot cancel the navigation request.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Forwarding here lets NavigationHelper raise LoadState when the page is shown.
            this.navigationHelper.OnNavigatedTo(e);
        }
        
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }

        #endregion
        
        private void SearchBar_GotFocus(object sender, RoutedEventArgs e)
        {
            // Any dictionary id other than App.firstDict is treated as the second dictionary, so
            // curDict1 and the tab colours follow the dictionary that is current when the search
            // bar gains focus.
            string current = DictionaryManager.Dictionary.currentDictionary().id();
            if (current == App.firstDict)
            {
                curDict1 = true;
                
                this.FirstDictBorder.Background = (Brush)this.Resources["Active"];
                
                this.FirstDict.Foreground = new SolidColorBrush(Colors.White);
                
                this.SecondDictBorder.Background = (Brush)this.Resources["Inactive"];
                
                this.SecondDict.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                curDict1 = false;
                
                this.FirstDictBorder.Background = (Brush)this.Resources["Inactive"];
                
                this.FirstDict.Foreground = new SolidColorBrush(Colors.Black);
                
                this.SecondDictBorder.Background = (Brush)this.Resources["Active"];
                
                this.SecondDict.Foreground = new SolidColorBrush(Colors.White);
            }
            
            // The popup is shown bound to the shared suggestion list, and focus moves to the
            // popup's own search bar so that typing continues there.
            this.SuggestionItems.ItemsSource = WordFilters.suggestions;
            
            this.SuggestionsPopupBorder.Visibility = Visibility.Visible;
            
            this.SuggestionsPopupSearchBar.Focus(FocusState.Programmatic);
        }
        
        private void SuggestionsPopup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        
        private void SuggestionsPopupBorder_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Collapses the popup unless a tab release just set dictChange. The flag is cleared
            // afterwards either way, so only one tap is ignored.
            if (!dictChange)
            {
                this.SuggestionsPopupBorder.Visibility = Visibility.Collapsed;
            }
            dictChange = false;
        }
        
        private void FirstDictBorder_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // The hover colour applies whether or not this tab is active. PointerExited restores
            // the right colours from curDict1.
            this.FirstDictBorder.Background = (Brush)this.Resources["Pointed"];
            
            this.FirstDict.Foreground = new SolidColorBrush(Colors.White);
        }
        
        private void FirstDictBorder_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            if (curDict1)
            {
                this.FirstDictBorder.Background = (Brush)this.Resources["Active"];
                
                this.FirstDict.Foreground = new SolidColorBrush(Colors.White);
            }
            else
            {
                this.FirstDictBorder.Background = (Brush)this.Resources["Inactive"];
                
                this.FirstDict.Foreground = new SolidColorBrush(Colors.Black);
            }
        }
        
        /// <summary>
        /// Callback for phrase operations. The title is ignored, and the refresh runs on the UI
        /// thread through the dispatcher because it reads SuggestionsPopupSearchBar.Text.
        /// </summary>
        private async void DocumentFound_(string title)
        {
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                Suggestions.GetSuggestions(SuggestionsPopupSearchBar.Text);
            });
        }
        
        private void FirstDictBorder_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            // dictChange is set even when the first tab is already active, but the switch below
            // runs only if the second dictionary was active.
            dictChange = true;
            if(!curDict1)
            {
                this.FirstDictBorder.Background = (Brush)this.Resources["Active"];
                
                this.FirstDict.Foreground = new SolidColorBrush(Colors.White);
                
                this.SecondDictBorder.Background = (Brush)this.Resources["Inactive"];
                
                this.SecondDict.Foreground = new SolidColorBrush(Colors.Black);
                
                // With search text, the fuzzy filter timer is stopped and its Tick handler
                // removed. hasVariants is reset and the phrase is looked up in the first
                // dictionary with the same callbacks as the text-changed path. With empty text,
                // the dictionary's table of contents is loaded instead.
                if (SuggestionsPopupSearchBar.Text.Length > 0)
                {
                    if (WordFilters.fuzzyDp.IsEnabled)
                    {
                        WordFilters.fuzzyDp.Stop();
                        WordFilters.fuzzyDp.Tick -= WordFilters.ApplyFuzzyWordFilter;
                    }
                    
                    Suggestions.hasVariants = false;
                    
                    DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadPhraseDefinitionOperation(App.firstDict, SuggestionsPopupSearchBar.Text);
                    
                    p.variantsHandler += GetSuggestions;
                    
					p.listPositionChangedHandler += GetPosition;

					p.documentNotFoundHandler += DocumentNotFound;
					
					p.documentLaodedHandler += DocumentFound_;

                    p.post();
                }
                else
                {
                    DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadTOC(App.firstDict);
                    p.post();
                }
                
                // Updated after the operation is posted, so hover and exit colours now treat the
                // first tab as active.
                curDict1 = true;
            }
        }
        
        private void SecondDictBorder_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            this.SecondDictBorder.Background = (Brush)this.Resources["Pointed"];
            
            this.SecondDict.Foreground = new SolidColorBrush(Colors.White);
        }
        
        private void SecondDictBorder_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            // Mirrors FirstDictBorder_PointerExited, restoring the second tab from curDict1.
            if (curDict1)
            {
                this.SecondDictBorder.Background = (Brush)this.Resources["Inactive"];
                
                this.SecondDict.Foreground = new SolidColorBrush(Colors.Black);
            }
            else
            {
                this.SecondDictBorder.Background = (Brush)this.Resources["Active"];
            }
        }
        
        private void SecondDictBorder_PointerReleased(object sender, PointerRoutedEventArgs e)
        {
            // Mirrors the first tab's release for App.secondDict, using WordFilters.stop_timers to
            // halt the filter timers before the new lookup.
            dictChange = true;
            if (curDict1)
            {
                this.SecondDictBorder.Background = (Brush)this.Resources["Active"];
                
                this.SecondDict.Foreground = new SolidColorBrush(Colors.White);
                
                this.FirstDictBorder.Background = (Brush)this.Resources["Inactive"];
                
                this.FirstDict.Foreground = new SolidColorBrush(Colors.Black);
                
                if (SuggestionsPopupSearchBar.Text.Length > 0)
                {
                    WordFilters.stop_timers();
                    
                    Suggestions.hasVariants = false;
                    
                    DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadPhraseDefinitionOperation(App.secondDict, SuggestionsPopupSearchBar.Text);
                    
                    p.variantsHandler += GetSuggestions;
                    
                    p.listPositionChangedHandler += GetPosition;

					p.documentNotFoundHandler += DocumentNotFound;
					
					p.documentLaodedHandler += DocumentFound_;

                    p.post();
                }
                else
                {
                    DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadTOC(App.secondDict);
                    p.post();
                }
                
                curDict1 = false;
            }
        }
        
        private void SuggestionsPopupSearchBar_KeyUp(object sender, KeyRoutedEventArgs e)
        {
            // The operation is built only to obtain its url() and is not posted. The popup closes,
            // and the article loads through the stream resolver.
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                string id = DictionaryManager.Dictionary.currentDictionary().id();
                DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadPhraseDefinitionOperation(id, SuggestionsPopupSearchBar.Text);
                
                SuggestionsPopupBorder.Visibility = Visibility.Collapsed;
                
                create_stream_resolver(p.url());
            }
        }
        
        private void SuggestionsPopupSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty box clears the shared suggestions instead of querying. Any other text stops
            // the filter timers, resets hasVariants and posts a phrase-list lookup in the current
            // dictionary. The results come back through GetSuggestions, GetPosition and the
            // document callbacks.
            if (SuggestionsPopupSearchBar.Text == "")
            {
                WordFilters.suggestions.Clear();
            }
            else
            {
                DictionaryManager.Dictionary d = DictionaryManager.Dictionary.currentDictionary();
                
                WordFilters.stop_timers();
                Suggestions.hasVariants = false;
                
                string dictionaryId = d.id();
                
                DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadPhraseListDefinitionOperation(dictionaryId, SuggestionsPopupSearchBar.Text);
                
                p.variantsHandler += GetSuggestions;
                
                p.listPositionChangedHandler += GetPosition;

				p.documentNotFoundHandler += DocumentNotFound;

				p.documentLaodedHandler += DocumentFound_;

                p.post();
            }
        }
        
        private void SuggestionItems_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The list holds variants first, then entries mapped through WordFilters.positions.
            // Example: with 3 variants, clicking index 5 reads positions[2] and builds
            // "<id>?idx=<positions[2]>". Clicking index 1 appends variants[1] to the dictionary
            // id.
            int indexOriginal = this.SuggestionItems.Items.IndexOf(e.ClickedItem);
            string url;
            this.SuggestionsPopupBorder.Visibility = Visibility.Collapsed;
            
            WordFilters.stop_timers();
            
            if (indexOriginal < Suggestions.variants.Count)
            {
                url = Suggestions.variants[indexOriginal];
                
                DictionaryManager.Dictionary t = DictionaryManager.Dictionary.currentDictionary();
                
                url = t.id() + url;
            }
            else
            {
                DictionaryManager.Dictionary t = DictionaryManager.Dictionary.currentDictionary();
                url = t.id() + "?" + "idx=" + WordFilters.positions[indexOriginal - Suggestions.variants.Count];
            }
            
            // The built string is wrapped in an Operation, and its url() is what the resolver
            // receives.
            DictionaryManager.Operation operation = new DictionaryManager.Operation(url);
            
            // The list is unbound before the article loads; the next focus or load handler binds
            // it again.
            this.SuggestionItems.ItemsSource = null;
            
            this.create_stream_resolver(operation.url());
        }
        
        private void create_stream_resolver(string url_str)
        {
            // url_ is stored first because the resolver's DocumentFound callback relies on it for
            // the history entry.
            url_ = url_str;
            
            // BuildLocalStreamUri combines the tag and the path into a local stream URI.
            // NavigateToLocalStreamUri then makes the WebView request every resource of that page
            // through resolver r.
            Uri uri = this.ArticleHTM.BuildLocalStreamUri("MyTag", url_);

            // A new resolver is created for each navigation and carries its own found, not-found
            // and sound handlers.
            DictionaryManager.StreamUriWinRTResolver r = new DictionaryManager.StreamUriWinRTResolver();
            
            r.documentLaodedHandler += DocumentFound;

			r.documentNotFoundHandler += DocumentNotFound;
			
			r.playSound += PlaySound;

			this.ArticleHTM.NavigateToLocalStreamUri(uri, r);
        }
        
        private void GetSuggestions(IList<String> phrases, IList<String> hrefs)
        {
            // Passes the phrases and their hrefs from an operation to Suggestions, which builds
            // the variant list.
            Suggestions.GetVariants(phrases, hrefs);
        }
        
        private void GetPosition(DictionaryManager.Operation operation, uint pos)
        {
            // Stores the list position reported by an operation in the shared Suggestions state.
            Suggestions.position = pos;
        }
        
        private async void DocumentFound(string title, string dict_id, string url)
        {
            // Resolver callback, moved onto the UI thread before touching controls or history.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                DocumentFoundSync(title, dict_id, url);
            });
        }
        
        private void DocumentFoundSync(string title, string dict_id, string url)
        {
            // Suggestions are refreshed for the current text on every load. A null title records
            // nothing, an empty title builds item without adding it, and any other title is added
            // to history under the current dictionary with url_.
            Suggestions.GetSuggestions(SuggestionsPopupSearchBar.Text);
            
            if (title != null)
            {
                DictionaryManager.Dictionary t = DictionaryManager.Dictionary.currentDictionary();
                    
                item = new HistoryList.HistoryItem(title, t.id(), url_);
                
                if (title != "")
                {
                    HistoryList.AddToVisited(item.Title, item.Dictionary, item.Uri);
                }
            }
        }

        private async void DocumentNotFound(string text)
        {
            // The not-found text is ignored. Only the suggestions are refreshed, on the UI thread.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                DocumentNotFoundSync(text);
            });
        }

        private void DocumentNotFoundSync(string text)
        {
            Suggestions.GetSuggestions(SuggestionsPopupSearchBar.Text);
        }
        
        private async void PlaySound(IRandomAccessStream ras)
        {
            // The stream is played on the UI thread because PlaySoundSync creates a MediaElement.
            await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
            {
                PlaySoundSync(ras);
            });
        }
        
        internal static void PlaySoundSync(IRandomAccessStream ras)
        {
            // A new MediaElement is created for each sound and is never added to the visual tree.
            // Volume 1 is the top of its 0–1 range.
            Windows.UI.Xaml.Controls.MediaElement m = new Windows.UI.Xaml.Controls.MediaElement();
            m.Volume = 1;
            m.SetSource(ras, "");
            m.Play();
        }
        
        private void ArticleLoadPosition(DictionaryManager.Operation operation, uint pos)
        {
            // Has the shape of a list-position handler. The phrase at pos in the current
            // dictionary becomes the history title, stored with the operation's URL.
            DictionaryManager.Dictionary t = DictionaryManager.Dictionary.currentDictionary();
                    
            item = new HistoryList.HistoryItem(t.phrase(pos),
                t.id(),
                operation.url());
                
            HistoryList.AddToVisited(item.Title, item.Dictionary, item.Uri);
        }
        
        /// <summary>
        /// Invoked when this page has changed size due to orientation change or resize of window
        /// </summary>
        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window bounds are compared with App.screenWidth and App.screenHeight.
            ApplicationViewOrientation  mode = ApplicationView.GetForCurrentView().Orientation;
            double width = Window.Current.Bounds.Width;
            double height = Window.Current.Bounds.Height;
            
            // Full height with less than full width keeps this page. With one dictionary, the
            // layout rows are resized, and the method returns without navigating.
            if ((height >= App.screenHeight) && (width < App.screenWidth))
            {
                if (App.dictCount == 1)
                {
                    this.MainPopupGridRow3.Height = new GridLength(0, GridUnitType.Star);
                    
                    this.MainPopupGridRow4.Height = new GridLength(0, GridUnitType.Star);
                    
                    this.MainPopupGridRow6.Height = new GridLength(83.85, GridUnitType.Star);
                }
                return;
            }
            
            // Any other size leaves the page. The search text is first saved and showSuggestions
            // is set in the shared Suggestions state, so the search can be restored.
            Suggestions.searchWord = SuggestionsPopupSearchBar.Text;
            Suggestions.showSuggestions = true;
            
            // Landscape with full width goes back when possible, otherwise to MainPage. Only one
            // orientation matches per call, so at most one of these two navigations runs.
            if ((mode == ApplicationViewOrientation.Landscape) && (width >= App.screenWidth))
            {
                if (this.navigationHelper.CanGoBack())
                {
                    this.navigationHelper.GoBack();
                }
                else
                {
                    this.Frame.Navigate(typeof(MainPage));
                }
            }
            
            // In portrait, the window height is compared against App.screenWidth rather than
            // screenHeight.
            if ((mode == ApplicationViewOrientation.Portrait) && (height >= App.screenWidth))
            {
                if (this.navigationHelper.CanGoBack())
                {
                    this.navigationHelper.GoBack();
                }
                else
                {
                    this.Frame.Navigate(typeof(MainPage));
                }
            }
        }
        
        private void ArticleControl_WordClickSync(string text, string lang)
        {
            // A non-empty lang that differs from the current dictionary's language switches to the
            // other of the two App dictionaries. Example: the current dictionary is "en" and the
            // word is tagged "de", so App.secondDict is used when the first is current. An empty
            // lang keeps the current dictionary.
            DictionaryManager.Dictionary t = DictionaryManager.Dictionary.currentDictionary();
            
            string dictStr = t.id();
            
            if (lang.Length > 0)
            {
                string d_lang = t.getLang();
                
                if (d_lang != lang)
                {
                    if (App.firstDict == dictStr)
                    {
                        dictStr = App.secondDict;
                    }
                    else
                    {
                        dictStr = App.firstDict;
                    }
                }
            }
            
            // The definition loads straight into the web view through the resolver; no operation
            // is posted.
            DictionaryManager.Operation p = DictionaryManager.Operation.crateLoadPhraseDefinitionOperation(dictStr, text);
            
            create_stream_resolver(p.url());
        }

        private async void WebViewWithJSInjection_ScriptNotify(object sender, Windows.UI.Xaml.Controls.NotifyEventArgs e)
        {
            // The script sends "lang__text". Example: "de__Haus" gives lang "de" and text "Haus".
            // Fewer than two parts are ignored, and parts after the second are dropped.
            string[] stringSeparators = new string[] { @"__" };
            string[] result = e.Value.Split(stringSeparators, StringSplitOptions.None);
            
            if (result.Length >= 2)
            {
                string lang = result[0];
                string text = result[1];
                
                // The lookup is dispatched to the UI thread because it navigates ArticleHTM.
                await this.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, delegate()
                {
                    ArticleControl_WordClickSync(text, lang);
                });
            }
        }
    }
}
