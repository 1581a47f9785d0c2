/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View {
    public partial class PartyDetailsView : UserControl {
        public PartyDetailsView() {
            // Builds the control's elements from its XAML markup.
            InitializeComponent();
        }
    }
}
