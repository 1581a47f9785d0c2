/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML content.
 */
using System.Data.OleDb;
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;
using System.Net.Http;
using Newtonsoft.Json;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for BoardFairPlanView.xaml
    /// </summary>
    public partial class BoardFairPlanView : System.Windows.Controls.UserControl
    {
        public BoardFairPlanView()
        {
            // Named XAML elements stay null until this call returns.
            InitializeComponent();
        }
    }
}
