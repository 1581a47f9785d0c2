/*
 * Code-behind for the network status window, which loads its XAML and then applies the style found
 * in resources under the Window type key.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;
using System.Windows.Automation;
using Newtonsoft.Json.Linq;
using System.Data.Common;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for NetworkStatus.xaml
    /// </summary>
    public partial class NetworkStatus : Window
    {
        public NetworkStatus()
        {
            InitializeComponent();            

            Style = (Style)FindResource(typeof(Window));
        }            
    }

}
