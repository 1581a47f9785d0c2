using System.Windows.Controls;

namespace RenvoVel.View {
  /// <summary>
  /// Interaction logic for LiveWizardView.xaml
  /// </summary>
  public partial class LiveWizardView : UserControl {
    public LiveWizardView() {
      // Loads the XAML; rdbManual, lbxMain and grdHeight are null until this runs.
      InitializeComponent();
    }
  }
}
