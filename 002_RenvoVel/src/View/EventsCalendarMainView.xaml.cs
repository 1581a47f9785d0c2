/*
 * Code-behind for a WPF user control with no logic beyond building its markup-defined content.
 */
namespace RenvoVel.View {

    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EventsCalendarMainView.xaml
    /// </summary>
    public partial class EventsCalendarMainView : UserControl {

        #region constructor

        public EventsCalendarMainView() {
            // Builds the visual tree from markup, so named elements are null before this call.
            this.InitializeComponent();
        }

        #endregion constructor

    }
}
