/*
 * WPF user control whose constructor builds the layout declared in its XAML markup.
 */
using System.Windows.Controls;

namespace RenvoVel.View
{
    public partial class LiveCalendarView : UserControl
    {
        public LiveCalendarView()
        {
            // Without this call the control shows none of its XAML content.
            InitializeComponent();
        }
    }
}
