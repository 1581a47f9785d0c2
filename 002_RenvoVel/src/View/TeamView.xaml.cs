/*
 * Backs a WPF user control; construction only loads the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    public partial class TeamView : UserControl
    {
        public TeamView()
        {
            InitializeComponent();
        }
    }
}
