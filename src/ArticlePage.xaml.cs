using Windows.UI.Xaml.Controls;

namespace RenraFen
{
    /// <summary>
    /// Shows one article.
    /// </summary>
    public sealed partial class ArticlePage : Page
    {
        public ArticlePage()
        {
            this.InitializeComponent();
        }
    }
}
