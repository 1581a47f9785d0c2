/*
 * Code-behind for a sync progress window that cancels every close attempt until its view model's
 * Sync reports IsDone. Once it is done, it lets the close through and clears Sync, which also
 * resets the shared model's SyncLoading.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoVel.ViewModel;
using System.Windows.Automation;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using System.Data.Common;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Interaction logic for SyncLoading.xaml
    /// </summary>
    public partial class SyncLoading : Window
    {
        public SyncLoading()
        {
            // The handler is attached before InitializeComponent runs.
            Closing += Window_Closing;

            InitializeComponent();            

            Style = (Style)FindResource(typeof(Window));
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // If DataContext is not a SyncLoadingViewModel, the cast throws, the empty catch
                // swallows it and the window closes.
                var vm = (SyncLoadingViewModel)DataContext;

                if (vm.Sync == null || vm.Sync.IsDone != true)
                {
                    e.Cancel = true;                    
                }
                else
                {
                    if (vm.Sync != null && vm.Sync.IsDone == true)
                        vm.Sync = null;
                }

                
            }
            catch
            {
            }
        }
    }

}
