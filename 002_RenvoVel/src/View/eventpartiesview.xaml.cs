using System.Windows;
using System.Windows.Controls;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for eventpartiesview.xaml
    /// Merged: this class repeated EventPartiesView (EventPartiesView.2.xaml.cs), whose constructor
    /// is the one kept.
    /// </summary>
    public partial class EventPartiesView : UserControl
    {
    }
}
