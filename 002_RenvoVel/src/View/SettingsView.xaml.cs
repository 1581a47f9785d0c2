/*
 * Backs a WPF user control whose constructor just loads its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
