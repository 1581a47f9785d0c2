/*
 * Code-behind whose constructor only loads the XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;
using RenvoVel.ViewModel;

namespace RenvoVel.View
{
    public partial class EmployeesMergeView : UserControl
    {
        public EmployeesMergeView()
        {
            InitializeComponent();
        }
    }
}
