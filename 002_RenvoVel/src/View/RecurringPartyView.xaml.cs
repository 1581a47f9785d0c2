/*
 * Code-behind that loads the recurring party view's XAML markup on construction.
 */
namespace RenvoVel.View
{
    public partial class RecurringPartyView
    {
        public RecurringPartyView()
        {
            InitializeComponent();
        }
    }
}
