/*
 * WPF user control whose constructor only loads its markup.
 */
using System.Windows.Controls;

namespace RenvoVel.View {
    
    /// <summary>
    /// MainView
    /// </summary>
    public partial class MainView : UserControl {
        
        public MainView() {
            // Named markup elements stay null until this runs.
            InitializeComponent();
        }
    }
}
