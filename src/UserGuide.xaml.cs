/*
 * Code-behind for a page that shows the user guide in a web view and hands page navigation to a
 * NavigationHelper. Once the guide's DOM has loaded, it calls scripts in the page to hide
 * paragraphs that do not apply to the current build or number of dictionaries.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using RenraFen.Common;

namespace RenraFen
{
    public sealed partial class UserGuide : Page
    {
        private NavigationHelper navigationHelper;
        private ObservableDictionary defaultViewModel = new ObservableDictionary();

        public ObservableDictionary DefaultViewModel
        {
            get { return defaultViewModel; }
        }

        public NavigationHelper NavigationHelper
        {
            get { return navigationHelper; }
        }

        public UserGuide()
        {
            this.InitializeComponent();
            this.navigationHelper = new NavigationHelper(this);
            this.navigationHelper.LoadState += navigationHelper_LoadState;
            this.navigationHelper.SaveState += navigationHelper_SaveState;
        }

        /// <summary>
        /// With the Traits values as shown, the bundle and hide flags are false and audio is
        /// present. Only having fewer than two dictionaries hides anything, and then just the
        /// languages paragraph.
        /// </summary>
        public void LoadCompletedEventHandler(WebView sender, WebViewDOMContentLoadedEventArgs args)
        {
            if (App.dictCount < 2)
            {
                // The script calls are not awaited, so the handler returns before they finish.
                UserGiude.InvokeScriptAsync("hideSwitchingLanguagesParagraph", null);
            }

            if (Traits.IsBundle() || Traits.HideLanguagesParagraph())
            {
                UserGiude.InvokeScriptAsync("hideSwitchingLanguagesParagraph", null);
            }

            if (!Traits.HasAudio())
            {
                UserGiude.InvokeScriptAsync("hideAudioParagraph", null);
            }
        }

        /// <summary>
        /// Restoring this page from saved state navigates straight back instead of showing the
        /// guide again; a new arrival shows the guide.
        /// </summary>
        private void navigationHelper_LoadState(Object sender, LoadStateEventArgs e)
        {
            if (e.PageState != null)
            {
                Frame.GoBack();
            }
        }

        /// <summary>
        /// Nothing is stored here, so the page keeps no state of its own.
        /// </summary>
        private void navigationHelper_SaveState(Object sender, SaveStateEventArgs e)
        {
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.navigationHelper.OnNavigatedFrom(e);
        }
    }
}
