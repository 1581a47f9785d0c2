/*
 * Code-behind that only constructs a WPF user control from its XAML.
 */
namespace RenvoVel.View
{
    using System.Windows.Controls;

    /// <summary>Interaction logic for SliderShiftView.xaml</summary>
    public partial class SliderShiftView : UserControl
    {
        public SliderShiftView()

        {
            // Elements named in the XAML are unset until this runs.
            this.InitializeComponent();
        }
    }
}
