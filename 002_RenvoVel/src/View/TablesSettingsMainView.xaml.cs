using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for TablesSettingsMainView.xaml
    /// </summary>
    public partial class TablesSettingsMainView : UserControl
    {
        public TablesSettingsMainView()
        {
            // InitializeComponent builds this control from its XAML: the tab buttons and the sub-page.
            InitializeComponent();
        }
    }
}
