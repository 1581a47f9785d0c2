/*
 * Backs a WPF user control whose constructor only builds its XAML-declared layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    public partial class VenuesView : UserControl
    {
        public VenuesView()
        {
            InitializeComponent();
        }
    }
}
