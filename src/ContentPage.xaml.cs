/*
 * Shows one level of a dictionary's table of contents as a list and moves deeper when an entry is
 * picked. On load the navigation parameter, either a TOCPage or a two-slot list of TOCPages, picks
 * the current page; the shared static list is cleared and refilled with its titles. Picking an
 * entry opens a new ContentPage for a child TOCPage, or otherwise opens ArticlePage with an
 * Operation built from dictId plus the entry's url. The static Content_Selected lets other pages
 * turn an index over two combined pages into the same navigation, setting dictId on the way.
 */
using DictionaryManager;
using RenraFen.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Windows.Foundation;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Media;

namespace RenraFen
{
    /// <summary>
    /// 一个基本页，许多应用都会将其用作大多数页的基础。
    /// </summary>
    public sealed partial class ContentPage : Page
    {
        private TOCPage curPage;
        private NavigationHelper navigationHelper;
        /// <summary>
        /// Prefix put in front of entry urls to form article addresses. Content_Selected sets it
        /// and the selection handler reads it, so it lasts across page instances.
        /// </summary>
        public static string dictId;

        /// <summary>
        /// One collection shared by every ContentPage instance; each load clears it and refills it.
        /// </summary>
        public static ObservableCollection<ListItem> list = new ObservableCollection<ListItem>();

        public static TOCPage firstPage = null;
        public static TOCPage secondPage = null;

        public NavigationHelper NavigationHelper
        {
            get { return this.navigationHelper; }
        }

        public ContentPage()
        {
            this.InitializeComponent();
            // Every new page binds to the same static collection, so the list shows whatever the
            // latest load put in it.
            this.ContentList.ItemsSource = list;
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
        /// 用从缓存中检索到的状态填充此页。
        /// </summary>
        /// <param name="sender">
        /// 事件的来源；通常为 <see cref="NavigationHelper"/>。
        /// </param>
        /// <param name="e">事件数据，其中既提供要显示的
        /// <see cref="Frame.Navigate(Type, Object)"/> 的导航参数，
        /// 又提供
        /// 此页以前会话期间保留的状态的
        /// 字典。首次访问页面时，此状态将为 null。</param>
        private void navigationHelper_LoadState(object sender, LoadStateEventArgs e)
        {
            List<TOCPage> pages = e.NavigationParameter as List<TOCPage>;
            if (pages != null && pages.Count == 2)
            {
                // Pairs built by Content_Selected fill only one slot, so the non-null one is
                // taken, the first if both are set.
                this.curPage = pages[0] ?? pages[1];
            }
            else
            {
                // Any other parameter must be a single TOCPage, as passed by the selection
                // handler.
                this.curPage = (TOCPage)e.NavigationParameter;
            }
            // Clearing first removes the previous level's entries and makes the numbering in
            // AddPageContent start at 0.
            list.Clear();
            AddPageContent(curPage);
        }

        /// <summary>
        /// 保留与此页关联的状态(如果需要在
        /// 挂起应用程序或从导航缓存中放弃此页之前终止应用程序时进行保留)。
        /// 值必须符合序列化要求。
        /// </summary>
        /// <param name="sender">事件的来源；通常为 <see cref="NavigationHelper"/>。</param>
        /// <param name="e">提供要使用可序列化的状态进行填充的空词典
        /// 事件数据。</param>
        private void navigationHelper_SaveState(object sender, SaveStateEventArgs e)
        {
           
        }

        private void LoadArticle(Operation operation)
        {
            
            Frame.Navigate(typeof(ArticlePage), operation);
        }
     

        private void ContentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example after the list has been
            // cleared.
            if (ContentList.SelectedIndex == -1)
            {
                return;
            }
           
           // A non-null child page means the entry is a subsection; null means it leads to an
           // article.
           TOCPage nextPage = curPage.page((uint)ContentList.SelectedIndex);
            if (nextPage != null)
            {
                curPage = nextPage;
                // A single TOCPage is passed here, so the new page's LoadState takes its cast
                // branch.
                this.Frame.Navigate(typeof(ContentPage), curPage);
                return;
            }
            // With no dictionary chosen yet, article urls use the first dictionary's prefix.
            if (string.IsNullOrEmpty(dictId))
            {
                dictId = App.firstDict;
            }
            string url = dictId + curPage.url((uint)ContentList.SelectedIndex);
           
      
            Operation operation = new Operation(url);
           
            LoadArticle(operation);
        }

        private void AddPageContent(TOCPage curPage)
        {
            // Numbering continues from the current count, which is 0 after the Clear in LoadState.
            int start = list.Count;
            for (uint i = 0; i < curPage.size(); i++)
            {
                string title = curPage.title(i);
                ListItem li = new ListItem(title, start + (int)i);
                list.Add(li);
            }
        }

       

        private void WindowSizeChanged(object sender, SizeChangedEventArgs e)
        {

            ApplicationViewOrientation CurrentOrientation = ApplicationView.GetForCurrentView().Orientation;          
            double width = Window.Current.Bounds.Width;
            double height = Window.Current.Bounds.Height;
            // Full screen height with a width below the screen width is taken as the snapped
            // layout.
            if (height == App.screenHeight && width < App.screenWidth)
            {
                Frame.Navigate(typeof(SnapViewPage));
            }
            // There is no return after the navigation above, so the visual state is still set from
            // the orientation.
            if (CurrentOrientation == ApplicationViewOrientation.Landscape)
            {
                VisualStateManager.GoToState(this, "FullScreenLandscape", false);
            }
            else if (CurrentOrientation == ApplicationViewOrientation.Portrait)
            {
                VisualStateManager.GoToState(this, "FullScreenPortrait", false);
            }
        }

        /// <summary>
        /// Index is 1-based over both pages laid out in turn. With pages[0] of size 3, index 2
        /// opens pages[0] entry 1, and index 6 opens pages[1] entry 6-2-3=1.
        /// </summary>
        public static void Content_Selected(Page page,List<TOCPage> pages, uint index)
        {
            List<TOCPage> pagess = new List<TOCPage>();
            uint this_page_size = 0;
            // Only the second page is present, so an index in its range is taken as an entry of
            // pages[1] under the second dictionary.
            if (pages[0] == null)
            {
                this_page_size = pages[1].size();
                dictId = App.secondDict;
                if (index - 1 < this_page_size)
                {
                    TOCPage page_new_first = pages[1].page(index - 1);
                    if (page_new_first == null)
                    {
                        string url5 = pages[1].url(index - 1);
                        url5 = dictId + url5;
                        Operation operation = new Operation(url5);
                        page.Frame.Navigate(typeof(ArticlePage), operation);
                        return;
                    }
                    // A null second slot makes LoadState pick the first slot.
                    pagess.Add(page_new_first); pagess.Add(null);
                    page.Frame.Navigate(typeof(ContentPage), pagess);
                    return;
                }
            }
            else
            {
                this_page_size = pages[0].size();
                dictId = App.firstDict;
            }

            // With two pages, the index range alone decides which dictionary's prefix the url
            // gets.
            if (pages.Count == 2)
            {
                if (index - 1 < this_page_size)
                {
                    dictId = App.firstDict;
                }
                else
                {
                    dictId = App.secondDict;
                }
            }
            if (index - 1 < this_page_size)
            {
                TOCPage page_new = pages[0].page(index - 1);
                if (page_new == null)
                {
                    string url1 = pages[0].url(index - 1);
                    url1 = dictId + url1;
                    Operation operation1 = new Operation(url1);
                    page.Frame.Navigate(typeof(ArticlePage), operation1);
                    return;
                }
                pagess.Add(page_new); pagess.Add(null);
                page.Frame.Navigate(typeof(ContentPage), pagess);
                return;
            }
            else
            {
                // Index size+1 falls between the two ranges and matches no entry, so nothing
                // happens.
                if (index > 1 + this_page_size)
                {
                    uint new_index = index - 2 - this_page_size;
                    TOCPage page_new2 = pages[1].page(new_index);
                    if (page_new2 == null)
                    {
                        string url2 = pages[1].url(new_index);
                        url2 = dictId + url2;
                        Operation operation2 = new Operation(url2);
                        page.Frame.Navigate(typeof(ArticlePage), operation2);
                        return;
                    }
                    // A null first slot makes LoadState fall back to the second slot.
                    pagess.Add(null); pagess.Add(page_new2);
                    page.Frame.Navigate(typeof(ContentPage), pagess);
                }
            }
        }
    }
}
