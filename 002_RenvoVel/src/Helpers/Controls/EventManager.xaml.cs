using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for EventManager.xaml
    /// </summary>
    public partial class EventManager : Window
    {        
        public EventManager()
        {
            InitializeComponent();

            //Use of style defined in App.xaml for main menu (DON'T REMOVE IT)
            this.Style = (Style)this.FindResource(typeof(Window));
        }


        #region outside style event handlers

        /// <summary>
        /// Wired by an implicit ScrollViewer style in brdMain's resources, so it applies to every
        /// ScrollViewer inside the panel. Each wheel notch moves 210 units: wheel up scrolls left,
        /// wheel down scrolls right.
        /// </summary>
        private void scrollviewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {            
            var scrollviewer = sender as ScrollViewer;
            int direction = e.Delta > 0 ? 1 : -1;            
            scrollviewer.ScrollToHorizontalOffset(scrollviewer.HorizontalOffset - 210 * direction);
            // Marking handled stops the default vertical scroll.
            e.Handled = true;
        }

        #endregion

    }
}
