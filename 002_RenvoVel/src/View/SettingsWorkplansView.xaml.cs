using System.Windows.Controls;

namespace RenvoVel.View
{
	/// <summary>
	/// Interaction logic for SettingsWorkplansView.xaml
	/// </summary>
	public partial class SettingsWorkplansView : UserControl
	{
		public SettingsWorkplansView()
		{
			// Builds the panel's layout from its markup; must run before any element is used.
			InitializeComponent();
		}
	}
}
