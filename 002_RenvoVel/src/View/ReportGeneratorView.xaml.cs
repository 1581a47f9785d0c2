/*
 * WPF user control whose constructor only builds its markup-defined visual tree.
 */
using System.Windows.Controls;

namespace RenvoVel.View {
    public partial class ReportGeneratorView : UserControl {
        public ReportGeneratorView() {
            InitializeComponent();
        }
    }
}
