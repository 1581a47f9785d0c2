using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for PartyTablesView.xaml
    /// </summary>
    public partial class PartyTablesView : UserControl
    {
        public PartyTablesView()
        {
            // Builds the panel from its markup, so named elements exist only afterwards.
            InitializeComponent();
        }
    }
}
