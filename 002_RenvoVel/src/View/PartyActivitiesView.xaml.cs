/*
 * Code-behind for a user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for PartyActivitiesView.xaml
    /// </summary>
    public partial class PartyActivitiesView : UserControl
    {
        public PartyActivitiesView()
        {
            InitializeComponent();
        }
    }
}
