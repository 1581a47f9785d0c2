using System.Windows.Controls;

using System.Windows;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for SliderAddAreaView.xaml
    /// </summary>
    public partial class SliderAddAreaView : UserControl
    {
        public SliderAddAreaView()
        {
            // Builds the XAML-defined tree, including the text box; focusing it before this call
            // finds no element to focus.
            InitializeComponent();
        }
    }
}
