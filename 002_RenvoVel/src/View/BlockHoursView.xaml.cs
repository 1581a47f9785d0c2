/*
 * Code-behind that loads the block hours view's XAML markup on construction.
 */
namespace RenvoVel.View
{
    public partial class BlockHoursView
    {
        public BlockHoursView()
        {
            InitializeComponent();
        }
    }
}
