using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for EmployeePermissionsView.xaml
    /// </summary>
    public partial class EmployeePermissionsView : UserControl
    {
        public EmployeePermissionsView()
        {
            // Loads this panel's layout from its markup; without it the control stays empty.
            InitializeComponent();
        }
    }
}
