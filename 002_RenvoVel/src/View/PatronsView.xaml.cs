using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for PatronsView.xaml
    /// </summary>
    public partial class PatronsView : UserControl
    {
        public PatronsView()
        {
            InitializeComponent();
        }
    }
}
