/*
 * Starts the app and holds the state that pages read through static fields. The constructor loads
 * history and favorites, then starts reading AppResources.xml without waiting for it; that read
 * sets the main colour and the list of main-page buttons. OnLaunched stores the screen size in
 * landscape order, creates the root Frame, and loads one or two dictionaries from the DB_files
 * folder before it navigates to MainPage. Loading the dictionaries fills the static file names,
 * display names and word lists. When the app is suspended, favorites and history are saved under a
 * deferral.
 */
using RenraFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Data.Xml.Dom;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Interop;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;

namespace RenraFen
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class App : Application
    {
        /// <summary>
        /// Returns the dispatcher captured in OnWindowCreated, so it is null until the first window
        /// has been created.
        /// </summary>
        public  Windows.UI.Core.CoreDispatcher Dispatcher { get { return _dispatcher; } }

        /// <summary>
        /// Load is async void, so the constructor returns at its first await and does not wait for
        /// AppResources.xml to be read.
        /// </summary>
        public App()
        {
            InitializeComponent();
            this.Suspending += OnSuspending;
            HistoryList.LoadHistory();
            Favorites.Instance.Load();
            Load();
        }

        /// <summary>
        /// Creates the license data source on first use; every later call returns that same
        /// instance.
        /// </summary>
        public AppLicenseDataSource getLicense()
        {
            if (license_ == null) {
                license_ = new AppLicenseDataSource();
            }
            return license_;
        }


        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used when the application is launched to open a specific file, to display
        /// search results, and so forth.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected async override void OnLaunched(LaunchActivatedEventArgs e)
        {
            var rect = Window.Current.Bounds;
            App.screenWidth = rect.Width;
            App.screenHeight = rect.Height;

            // Swaps the two values so that screenWidth is always the larger one, e.g. bounds of
            // 768 wide by 1366 high give screenWidth 1366 and screenHeight 768.
            if (screenHeight > screenWidth) {
                double hilf = screenHeight;
                screenHeight = screenWidth;
                screenWidth = hilf;


            }


            Frame rootFrame = Window.Current.Content as Frame;
            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active

            if (rootFrame == null) {
                // Create a Frame to act as the navigation context and navigate to the first page
                rootFrame = new Frame();
                // Keeps at most one page in the frame's page cache.
                rootFrame.CacheSize = 1;

                // Place the frame in the current Window
                Window.Current.Content = rootFrame;
            }

            // Dictionaries must be loaded before navigating, since MainPage reads the names and
            // word lists set here. A launch into a window that already shows a page keeps them.
            if (rootFrame.Content == null) {
                await LoadDicts();
            }

            if (rootFrame.Content == null) {
                // When the navigation stack isn't restored navigate to the first page,
                // configuring the new page by passing required information as a navigation
                // parameter
                if (!rootFrame.Navigate(typeof(MainPage), e.Arguments)) {
                    throw new Exception("Failed to create initial page");
                }
            }

            // Ensure the current window is active
            Window.Current.Activate();
        }

        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        private async void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral holds off suspension until both saves finish, and Complete must be
            // called after them or suspension stays deferred.
            var deferral = e.SuspendingOperation.GetDeferral();

            await Save();
            deferral.Complete();
        }



        void HandleError(DictionaryManager.Operation operation, int err)
        {
        }

        /// <summary>
        /// Called when an operation posted by testDictionaryManager completes.
        /// </summary>
        void OperationCompleted(DictionaryManager.Operation operation)
        {
            DictionaryManager.Dictionary dict = DictionaryManager.Dictionary.currentDictionary();
        }

        /// <summary>
        /// Walks the pages of a loaded TOC by index from 0 to size() - 1, reading each title and
        /// url and the size of any sub-TOC that the page has.
        /// </summary>
        void TOCLoaded(DictionaryManager.Operation operation, DictionaryManager.TOCPage TOC)
        {

            for (uint pageNum = 0; pageNum < TOC.size(); pageNum++) {
         
                string title = TOC.title(pageNum);
                string url = TOC.url(pageNum);
              
                var subTOC = TOC.page(pageNum);

                if (subTOC != null) {
                    var sz = subTOC.size();
             
                }
            }
        }

        /// <summary>
        /// Builds a TOC-load operation for "Test.dict" and attaches the completion, error and TOC
        /// handlers before post(), so they are in place when the operation reports back.
        /// </summary>
        private void testDictionaryManager()
        {
            string dict_name = "Test.dict";

            DictionaryManager.Operation operation = DictionaryManager.Operation.crateLoadTOC(dict_name);

            operation.operationCompletedHandler += OperationCompleted;

            operation.errorHandler += HandleError;

            operation.TOCLoadedHandler += TOCLoaded;

            operation.post();
        }

        /// <summary>
        /// Wraps LoadResources so the constructor can start it without awaiting.
        /// </summary>
        private async void Load() {
            await LoadResources();
        }
        
        /// <summary>
        /// Saves favorites first and then history, one after the other.
        /// </summary>
        private async Task Save() {
            await Favorites.Instance.Save();
            await HistoryList.Save();
        }

        /// <summary>
        /// File names and display names of the dictionaries, filled by LoadDicts before the first
        /// navigation.
        /// </summary>
        public static string firstDict = "";
        public static string firstDName = "";
        public static string secondDict = "";
        public static string secondDName = "";
        
        /// <summary>
        /// Handles the second dictionary before the first. Each dictionary's name, publisher and
        /// language are read from currentDictionary() straight after it is added and its TOC load
        /// is posted, so the first dictionary is the one handled last.
        /// </summary>
        private async Task LoadDicts() {
            StorageFolder storageFolder = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFolderAsync("DB_files");

            IReadOnlyList<StorageFile> fileList = await storageFolder.GetFilesAsync();
            
            // Only a count of exactly 2 takes the two-dictionary branch; any other count uses just
            // the first file, and an empty folder makes fileList[0] throw.
            App.dictCount = fileList.Count();
            
            StorageFolder langFolder = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFolderAsync("Resources");
            if (App.dictCount == 2) {
              
                // When SwitchDicts() is true, the second file in the folder becomes the first
                // dictionary.
                if (Traits.SwitchDicts()) {
                    firstDict = fileList[1].Name;
                    secondDict = fileList[0].Name;
                } else {
                    firstDict = fileList[0].Name;
                    secondDict = fileList[1].Name;
                }

                DictionaryManager.Dictionary.AddDictionary(secondDict);

                DictionaryManager.Operation operation = DictionaryManager.Operation.crateLoadTOC(secondDict);
                operation.post();
          
                secondDName = DictionaryManager.Dictionary.currentDictionary().getName();
                
                // Cuts the publisher string out of the display name before any label override is
                // applied.
                removePublishersubstring(ref secondDName, DictionaryManager.Dictionary.currentDictionary().getPublisher());

                // A non-null label from Traits replaces the display name that was read from the
                // dictionary.
                if (Traits.SecondSwithBtnLabel != null) {
                    secondDName = Traits.SecondSwithBtnLabel;
                }

                string second_lang = DictionaryManager.Dictionary.currentDictionary().getLang();

                try {
                    
                    // The word list is a text file named after the dictionary's language, e.g. a
                    // language "xx" reads Resources/xx.txt one line per entry; any failure leaves
                    // the list as it was, null at first.
                    StorageFile sf = await langFolder.GetFileAsync(second_lang + ".txt");
                    if (sf != null) {
                        secondDWordList = await FileIO.ReadLinesAsync(sf);
                    }
                }
                catch (ArgumentException) {

                }
                catch (System.IO.FileNotFoundException) {

                }
                catch (Exception) {

                }

            } else {

                // With one dictionary, the second name and word list keep their defaults.
                firstDict = fileList[0].Name;
            }

            DictionaryManager.Dictionary.AddDictionary(firstDict);

            DictionaryManager.Operation operation2 = DictionaryManager.Operation.crateLoadTOC(firstDict);
            operation2.post();

            firstDName = DictionaryManager.Dictionary.currentDictionary().getName();
                            

            removePublishersubstring(ref firstDName, DictionaryManager.Dictionary.currentDictionary().getPublisher());

            if (Traits.FirstSwithBtnLabel != null) {
                firstDName = Traits.FirstSwithBtnLabel;
            }



            string first_lang = DictionaryManager.Dictionary.currentDictionary().getLang();

            try {
                
                StorageFile sf = await langFolder.GetFileAsync(first_lang + ".txt");
                if (sf != null) {
                    firstDWordList = await FileIO.ReadLinesAsync(sf);
                }
            }
            catch (ArgumentException) {

            }
            catch (System.IO.FileNotFoundException) {

            }
            catch (Exception) {

            }
        }

        /// <summary>
        /// Set in OnLaunched, where screenWidth is made the larger dimension.
        /// </summary>
        public static double screenHeight, screenWidth;

        /// <summary>
        /// Stay null until the matching language file has been read.
        /// </summary>
        public static IList<string> firstDWordList = null;
        public static IList<string> secondDWordList = null;
        public static int dictCount = 0;

        private const string APP_RESOURCES = "AppResources.xml";
        private const string APP_EXCLUDED_WORDS = "ExcludedRandomWords.txt";


        /// <summary>
        /// Returns without any change if AppResources.xml can't be opened. It then reads each child
        /// of the root element by name: MainColor sets mainColor, and DayWord, UserGuide, About and
        /// MoreProducts are appended to MainPage.mainButtons in the order they appear in the file.
        /// </summary>
        private async Task LoadResources() {
            StorageFolder storageFolder = await Windows.ApplicationModel.Package.Current.InstalledLocation.GetFolderAsync("Resources");

            StorageFile sf;
            try {
                sf = await storageFolder.GetFileAsync(APP_RESOURCES);
            }
            catch (System.IO.FileNotFoundException) {
                return;
            }
            catch (Windows.UI.Xaml.Markup.XamlParseException) {
                return;
            }
            catch {
                return;
            }

            XmlDocument xdoc = await XmlDocument.LoadFromFileAsync(sf);

            XmlElement root = xdoc.DocumentElement;

            XmlNodeList nodList = root.ChildNodes;
            for (uint i = 0; i < nodList.Count; ++i) {
                // Each child node is cast to XmlElement, so a child that is not an element makes
                // this cast throw.
                XmlElement casenodElement = (XmlElement)nodList.Item(i);
                // Elements with any other name are ignored.
                switch (casenodElement.NodeName) {
                    case ("MainColor"):
                        R = casenodElement.GetAttribute("R");
                        G = casenodElement.GetAttribute("G");
                        B = casenodElement.GetAttribute("B");
                        // R, G and B are two-digit hex strings, e.g. "1A" gives 26; anything that
                        // isn't hex or is above FF throws. Alpha is set to 255, so the colour is opaque.
                        App.mainColor.A = 255;
                        App.mainColor.R = byte.Parse(R, System.Globalization.NumberStyles.HexNumber);
                        App.mainColor.G = byte.Parse(G, System.Globalization.NumberStyles.HexNumber);
                        App.mainColor.B = byte.Parse(B, System.Globalization.NumberStyles.HexNumber);
                        break;
                    case ("DayWord"):
                        // The element's own name is what gets added, so the button list follows
                        // the order of the elements in the file.
                        MainPage.mainButtons.Add(casenodElement.NodeName);
                        break;
                    case ("UserGuide"):
                        MainPage.mainButtons.Add(casenodElement.NodeName);
                        break;
                    case ("About"):
                        MainPage.mainButtons.Add(casenodElement.NodeName);
                        break;
                    case ("MoreProducts"):
                        MainPage.mainButtons.Add(casenodElement.NodeName);
                        break;
                }
            }
            
        }
        
        private Windows.UI.Core.CoreDispatcher _dispatcher;
        private AppLicenseDataSource license_;

        /// <summary>
        /// Removes only the first occurrence of publisher, e.g. "Lexicon Pub" with "Pub" becomes
        /// "Lexicon " with its trailing space kept. An empty publisher matches at index 0 and
        /// removes nothing, and a null or empty given_s is left unchanged.
        /// </summary>
        public static void removePublishersubstring(ref string given_s, string publisher)
        {
            if (!String.IsNullOrEmpty(given_s)) {
                var publisherIndex = given_s.IndexOf(publisher);
                if (publisherIndex >= 0) {
                    given_s = given_s.Remove(publisherIndex, publisher.Length);
                }
            }
        }


        public static void OnGoToRootPage() {
            
            // Goes back repeatedly until the back stack is empty, which leaves the frame on its
            // first page; nothing happens if the window content is not a Frame.
            var rootFrame = Window.Current.Content as Frame;
            while (rootFrame != null && rootFrame.CanGoBack) {
                rootFrame.GoBack();
                
            }
        }

        protected override void OnWindowCreated(WindowCreatedEventArgs args) {
            // Captures the dispatcher of the created window for the Dispatcher property.
            _dispatcher = args.Window.Dispatcher;
            base.OnWindowCreated(args);
        }

        /// <summary>
        /// All channels are zero, which is transparent, until a MainColor element in
        /// AppResources.xml sets them.
        /// </summary>
        public static Windows.UI.Color mainColor = new Windows.UI.Color();

        /// <summary>
        /// Raw hex strings from the last MainColor element, kept after parsing.
        /// </summary>
        private string R;
        private string G;
        private string B;        
    }
}
