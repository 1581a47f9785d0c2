using System.Windows;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for PartiesManager.xaml
    /// </summary>
    public partial class PartiesManager : Window
    {
        public PartiesManager()
        {
            InitializeComponent();

            // Applies the Window style explicitly; FindResource throws if no such resource is
            // found.
            Style = (Style)FindResource(typeof(Window));
        }
    }
}
