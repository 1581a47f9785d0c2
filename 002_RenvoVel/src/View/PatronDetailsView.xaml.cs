using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for PatronDetailsView.xaml
    /// </summary>
    public partial class PatronDetailsView : UserControl
    {
        public PatronDetailsView()
        {
            InitializeComponent();
        }
    }
}
