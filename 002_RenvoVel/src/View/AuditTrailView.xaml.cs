using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for AuditTrailView.xaml
    /// </summary>
    public partial class AuditTrailView : UserControl
    {
        /// <summary>
        /// Code-behind only builds the controls declared in the matching XAML.
        /// </summary>
        public AuditTrailView()
        {
            InitializeComponent();
        }
    }
}
