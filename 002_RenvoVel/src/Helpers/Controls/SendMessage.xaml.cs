/*
 * Code-behind for a WPF window that applies the application's Window-keyed style and, once its
 * filter combo box loads, opens that box's dropdown popup beside it, on the side matching its flow
 * direction, at a fixed width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for SendMessage.xaml
    /// </summary>
    public partial class SendMessage : Window
    {
        public SendMessage()
        {
            this.InitializeComponent();
            // A derived window doesn't pick up the implicit style keyed by the Window type, so it
            // is fetched by that key and assigned explicitly.
            this.Style = (Style) this.FindResource(typeof (Window));
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs on Loaded because the template, and its part named "Popup", exists only
            // after the template is applied.
            Popup popup = this.cmbFilter.Template.FindName("Popup", this.cmbFilter) as Popup;
            if (popup.FlowDirection == FlowDirection.LeftToRight)
            {
                popup.Placement = PlacementMode.Right;
            }
            else
            {
                popup.Placement = PlacementMode.Left;
            }
            popup.Width = 150;
        }
    }
}
