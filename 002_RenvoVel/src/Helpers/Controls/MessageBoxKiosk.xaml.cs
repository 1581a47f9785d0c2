/*
 * Code-behind for a kiosk message window that loads its XAML and then takes the window style
 * stored in resources under the Window type key.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;
using System.Windows.Automation;
using Newtonsoft.Json.Linq;
using RenvoVel.Model;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for MessageBoxKiosk.xaml
    /// </summary>
    public partial class MessageBoxKiosk : Window
    {
        public MessageBoxKiosk()
        {
            InitializeComponent();

            Style = (Style)FindResource(typeof(Window));
        }
    }
}
