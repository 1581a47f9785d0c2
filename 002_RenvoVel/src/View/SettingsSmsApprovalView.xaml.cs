/*
 * Code-behind for a WPF user control that only loads its markup-defined view.
 */
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for SettingsSmsApprovalView.xaml
    /// </summary>
    public partial class SettingsSmsApprovalView : UserControl
    {
        public SettingsSmsApprovalView()
        {
            // Loads the XAML element tree, so any code using named elements must come after this
            // call.
            InitializeComponent();
        }
    }
}
