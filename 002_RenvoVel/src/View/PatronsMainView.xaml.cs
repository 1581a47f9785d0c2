using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for PatronsMainView.xaml
    /// </summary>
    public partial class PatronsMainView : UserControl
    {
        public PatronsMainView()
        {
            InitializeComponent();
        }
    }
}
