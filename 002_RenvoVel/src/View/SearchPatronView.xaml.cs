/*
 * Code-behind that loads the search patron view's XAML markup on construction.
 */
namespace RenvoVel.View
{
    public partial class SearchPatronView
    {
        public SearchPatronView()
        {
            InitializeComponent();
        }
    }
}
