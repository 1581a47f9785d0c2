/*
 * Code-behind for a WPF window whose constructor loads the layout declared in its paired XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for InvitationSummary.xaml
    /// </summary>
    public partial class InvitationSummary : Window
    {
        public InvitationSummary()
        {
            // Builds the XAML-defined content; named elements are not available to code until this
            // runs.
            InitializeComponent();
        }
    }
}
