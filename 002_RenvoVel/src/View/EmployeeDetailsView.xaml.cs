/*
 * WPF user control whose constructor only builds the layout declared in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for EmployeeDetailsView.xaml
    /// </summary>
    public partial class EmployeeDetailsView : UserControl
    {
        public EmployeeDetailsView()
        {
            InitializeComponent();
        }
    }
}
