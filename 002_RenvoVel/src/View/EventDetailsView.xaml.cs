using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for EventDetailsView.xaml
    /// </summary>
    public partial class EventDetailsView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the controls declared in the matching XAML.
        /// </summary>
        public EventDetailsView()
        {
            InitializeComponent();
        }
    }
}
