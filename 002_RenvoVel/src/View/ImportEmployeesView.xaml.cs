using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for ImportEmployeesView.xaml
    /// </summary>
    public partial class ImportEmployeesView : UserControl
    {
        public ImportEmployeesView()
        {
            InitializeComponent();
        }
    }
}
