using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for PatronsMergeView.xaml
    /// </summary>
    public partial class PatronsMergeView : UserControl
    {
        public PatronsMergeView()
        {
            InitializeComponent();
        }
    }
}
