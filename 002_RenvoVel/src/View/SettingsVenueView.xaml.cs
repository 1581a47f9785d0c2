/*
 * Code-behind for a WPF user control laid out in XAML.
 */
namespace RenvoVel.View
{
    using System.Windows.Controls;

    /// <summary>Interaction logic for SettingsVenueView.xaml</summary>
    public partial class SettingsVenueView : UserControl
    {
        public SettingsVenueView()
        {
            // Builds the element tree declared in the XAML.
            this.InitializeComponent();
        }
    }
}
