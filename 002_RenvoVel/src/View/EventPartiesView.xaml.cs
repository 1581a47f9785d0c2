/*
 * Code-behind for a WPF user control that adds no behavior; all content comes from its markup.
 */
namespace RenvoVel.View {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EventPartiesView.xaml
    /// </summary>
    public partial class EventPartiesView : UserControl {

        #region constructor

        public EventPartiesView() {
            // Loads the markup and its named elements; anything in the constructor must follow
            // this call.
            this.InitializeComponent();
        }

        #endregion constructor

    }
}
