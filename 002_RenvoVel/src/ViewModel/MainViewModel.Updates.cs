/*
 * Relays each "Update Employees" message as "Notify Employees" through the app-wide messenger,
 * once RegisterUpdates has been called.
 */
using RenvoVel.Model;
using RenvoVel.View;
using System.Windows;

namespace RenvoVel.ViewModel
{
    partial class MainViewModel : BaseViewModel
    {
        private void RegisterUpdates()
        {
            App.Messenger.Register("Update Employees", () =>
            {
                App.Messenger.NotifyColleagues("Notify Employees");    
            });
        }
    }
}
