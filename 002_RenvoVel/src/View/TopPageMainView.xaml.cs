/*
 * Code-behind that only loads the control's XAML through InitializeComponent and adds no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoVel.Model;
using RenvoVel.Helpers;
using RenvoVel.ViewModel;
using System.Windows.Threading;


namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for TopPageMainView.xaml
    /// </summary>
    public partial class TopPageMainView : UserControl
    {
        public TopPageMainView()
        {
            InitializeComponent();
        }
    }
}
