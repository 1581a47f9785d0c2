using System;
using System.Linq;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Helpers.Controls;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// The dialogs that are tools of the main workspace: the employee login, the system
    /// notifications (to-do items) and the network status.
    /// </summary>
    partial class MainViewModel : BaseViewModel
    {
        private RelayCommand _systemNotificationsCommand;
        private RelayCommand _networkStatusCommand;

        /// <summary>
        /// An item is checked in the name of the live logged employee, so one logs in first. A
        /// notification opened from the list shows its party in the party details slider.
        /// </summary>
        public ICommand SystemNotificationsCommand
        {
            get
            {
                return _systemNotificationsCommand ?? (_systemNotificationsCommand = new RelayCommand(() =>
                {
                    if (_model.Data.LiveLoggedEmployee == null)
                    {
                        EmployeeLogin(ShowSystemNotifications);
                    }
                    else
                    {
                        ShowSystemNotifications();
                    }
                }));
            }
        }

        public ICommand NetworkStatusCommand
        {
            get
            {
                return _networkStatusCommand ?? (_networkStatusCommand = new RelayCommand(() =>
                {
                    DialogService.ShowDialog(typeof(NetworkStatusViewModel), null, _model);
                }));
            }
        }

        /// <summary>
        /// The employee picked (and, when the venue asks for it, whose PIN was typed) becomes the
        /// live logged employee: reservations are booked by and notifications checked by them.
        /// </summary>
        internal void EmployeeLogin(Action loggedIn = null)
        {
            DialogService.ShowDialog(typeof(EmployeeLoginViewModel), request =>
            {
                var result = request.Result as JObject;
                if (result == null || (bool)result["Result"] != true)
                {
                    return;
                }

                _model.Data.LiveLoggedEmployee = _model.Data.Employees.First(x => x.Id == (Guid)result["Id"]);
                loggedIn?.Invoke();
            }, _model, false);
        }

        private void ShowSystemNotifications()
        {
            DialogService.ShowDialog(typeof(SystemNotificationsViewModel), request =>
            {
                var partyId = (Guid?)(request.Result as JObject)?["PartyId"];
                if (partyId.HasValue)
                {
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO { Type = SliderTypes.PartyDetails, EntityId = partyId });
                }
            }, _model);
        }
    }
}
