using System.Collections.ObjectModel;
using Windows.UI.Xaml.Controls;

namespace RenraFen
{
    /// <summary>
    /// The first page.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// The buttons named in AppResources.xml, in file order; App may add them after the page
        /// exists.
        /// </summary>
        public static ObservableCollection<string> mainButtons = new ObservableCollection<string>();

        public MainPage()
        {
            this.InitializeComponent();
        }
    }
}
