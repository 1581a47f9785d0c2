using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View {
    /// <summary>
    /// Interaction logic for EventsView.xaml
    /// </summary>
    public partial class EventsView : UserControl {
        public EventsView() {
            // InitializeComponent loads the XAML layout; named elements and bindings exist only
            // after this call returns.
            InitializeComponent();
        }
    }
}
