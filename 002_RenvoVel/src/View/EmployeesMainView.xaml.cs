/*
 * Code-behind that only builds this control's XAML-defined content through InitializeComponent,
 * with no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;

namespace RenvoVel.View
{
    public partial class EmployeesMainView : UserControl
    {
        public EmployeesMainView()
        {
            InitializeComponent();
        }
    }
}
