/*
 * Code-behind for the system notifications window, which loads its XAML and then applies the style
 * held in resources under the Window type key.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;
using System.Windows.Automation;
using Newtonsoft.Json.Linq;
using System.Data.Common;
using RenvoVel.Model;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for SystemNotifications.xaml
    /// </summary>
    public partial class SystemNotifications : Window
    {
        public SystemNotifications()
        {
            InitializeComponent();

            Style = (Style)FindResource(typeof(Window));
        }
    }
}
