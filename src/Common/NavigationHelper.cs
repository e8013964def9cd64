using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;

namespace RenraFen.Common
{
    /// <summary>
    /// Hands a page's navigation to its LoadState and SaveState handlers and navigates its Frame
    /// back.
    /// </summary>
    public class NavigationHelper
    {
        private Page page;
        /// <summary>
        /// What SaveState filled when the page was last left; LoadState gets it back on a Back
        /// arrival.
        /// </summary>
        private Dictionary<string, object> pageState;

        public event EventHandler<LoadStateEventArgs> LoadState;
        public event EventHandler<SaveStateEventArgs> SaveState;

        public NavigationHelper(Page page)
        {
            this.page = page;
        }

        public bool CanGoBack()
        {
            return this.page.Frame != null && this.page.Frame.CanGoBack;
        }

        public void GoBack()
        {
            if (CanGoBack())
            {
                this.page.Frame.GoBack();
            }
        }

        /// <summary>
        /// Raises LoadState on every arrival; the page state is null unless the page is
        /// reached by going back.
        /// </summary>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            Dictionary<string, object> state = e.NavigationMode == NavigationMode.Back ? this.pageState : null;
            LoadState?.Invoke(this, new LoadStateEventArgs(e.Parameter, state));
        }

        public void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.pageState = new Dictionary<string, object>();
            SaveState?.Invoke(this, new SaveStateEventArgs(this.pageState));
        }
    }

    public class LoadStateEventArgs : EventArgs
    {
        public object NavigationParameter { get; private set; }
        public Dictionary<string, object> PageState { get; private set; }

        public LoadStateEventArgs(object navigationParameter, Dictionary<string, object> pageState)
        {
            this.NavigationParameter = navigationParameter;
            this.PageState = pageState;
        }
    }

    public class SaveStateEventArgs : EventArgs
    {
        public Dictionary<string, object> PageState { get; private set; }

        public SaveStateEventArgs(Dictionary<string, object> pageState)
        {
            this.PageState = pageState;
        }
    }
}
