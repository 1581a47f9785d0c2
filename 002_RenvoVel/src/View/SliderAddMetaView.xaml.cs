using System.Windows.Controls;
using System.Windows;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for SliderAddMetaView.xaml
    /// </summary>
    public partial class SliderAddMetaView : UserControl
    {
        public SliderAddMetaView()
        {
            // InitializeComponent loads the XAML layout; named elements from the markup are null
            // until it runs, so code touching them must follow it.
            InitializeComponent();
        }
    }
}
