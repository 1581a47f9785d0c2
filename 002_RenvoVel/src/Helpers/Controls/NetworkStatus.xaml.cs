using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for NetworkStatus.xaml
    /// </summary>
    public partial class NetworkStatus : Window
    {
        public NetworkStatus()
        {
            // Must run first so the named Window and RootGrid fields exist before use.
            InitializeComponent();
        }
    }
}
