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
            // Applies the shared window style keyed by the Window type.
            this.Style = (Style) this.FindResource(typeof (Window));
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            ControlTemplate ct = this.cmbFilter.Template;
            // The template part is looked up after Loaded because the template is applied by then;
            // the cast yields null if the template has no part named "Popup".
            Popup pp = ct.FindName("Popup", this.cmbFilter) as Popup;
            // Opens the list beside the box, on the side matching reading direction.
            if (pp.FlowDirection == FlowDirection.LeftToRight)
            {
                pp.Placement = PlacementMode.Right;
            }
            else
            {
                pp.Placement = PlacementMode.Left;
            }
            pp.Width = 150;
        }
    }
}
