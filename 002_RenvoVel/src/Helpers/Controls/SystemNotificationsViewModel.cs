/*
 * View model for the system notifications dialog. On a background task it loads the model's
 * notifications into an ObservableCollection, filtered by HideHandled and newest first. Only after
 * that load does it subscribe to the model's update event, which merges incoming notifications by
 * Id. One command toggles a notification's checked state on the server. Other commands close the
 * dialog with a JSON result, which carries the PartyId of a chosen notification where there is
 * one, and unsubscribe from the update event.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    class SystemNotificationsViewModel : BaseViewModel
    {
        public JObject SystemNotificationsResult;

        private bool? _dialogResult;
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                if (value == _dialogResult)
                    return;

                _dialogResult = value;

                RaisePropertyChanged("DialogResult");
            }
        }

        public ObservableCollection<SystemNotificationDTO> Notifications { get; set; }

        /// <summary>
        /// Returns 0 before the first load. Otherwise it counts the items whose IsDeleted is not
        /// true.
        /// </summary>
        public int NotificationsCount
        {
            get
            {
                if (Notifications == null)
                    return 0;

                return Notifications.Count(x => x.IsDeleted != true);
            }
        }

        /// <summary>
        /// Starts as true, so checked notifications are hidden at first. Changing the value
        /// rebuilds the whole collection.
        /// </summary>
        private bool _hideHandled = true;
        public bool HideHandled
        {
            get
            {
                return _hideHandled;
            }
            set
            {
                if (value == _hideHandled)
                    return;

                _hideHandled = value;
                RaisePropertyChanged(() => HideHandled);
                SetNotifications();
            }
        }

        public SystemNotificationsViewModel(KioskModel model, Object obj)
        {
            _model = model;
            // Subscribing inside ContinueWith keeps updates from being merged before Notifications
            // exists. ContinueWith without options also runs when SetNotifications faults.
            Task.Run(() => { SetNotifications(); }).ContinueWith(task => { _model.OnUpdateDataEvent += UpdateDataNotification; });
        }

        private void SetNotifications()
        {
            // With HideHandled true, only unchecked items are kept; with it false, all are kept. A
            // new collection replaces the old one instead of being changed in place.
            Notifications = new ObservableCollection<SystemNotificationDTO>(_model.Data.SystemNotifications.Where(x => !HideHandled || !x.IsChecked).OrderByDescending(x => x.CreatedDateTime));
            RaisePropertyChanged(() => Notifications);
            RaisePropertyChanged(() => NotificationsCount);
        }


        private void UpdateDataNotification(object sender, KioskModel.UpdateDataEventArgs e)
        {
            try
            {
                if (e.ListType == typeof(SystemNotificationDTO))
                {
                    // If e.List is not this list type, the cast throws and the empty catch drops
                    // the whole batch.
                    List<SystemNotificationDTO> list = (List<SystemNotificationDTO>)e.List;

                    foreach (var item in list)
                    {
                        // Items not yet present are inserted at the top through the application
                        // dispatcher, so the bound collection changes on the UI thread. Items
                        // already present are updated in place by SerializerHelper.Map.
                        SystemNotificationDTO obj = this.Notifications.FirstOrDefault(x => x.Id == item.Id);
                        if (obj == null)
                        {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {                                  
                                    Notifications.Insert(0, item);
                                }));
                        }
                        else
                        {
                            SerializerHelper.Map(item, obj);
                        }
                    }

                    // The count is refreshed once, after the whole batch.
                    RaisePropertyChanged(() => NotificationsCount);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For example, ShowPartyCommand produces {"DialogResult": true, "PartyId": &lt;guid&gt;},
        /// while Cancel produces only {"DialogResult": false}.
        /// </summary>
        private void SetDialogServiceRequest(bool dialogResult, Guid? partyId = null)
        {
            SystemNotificationsResult = JObject.FromObject(new
            {
                DialogResult = dialogResult,
            });

            if (partyId.HasValue)
                SystemNotificationsResult.Add("PartyId", partyId);

            _model.OnUpdateDataEvent -= UpdateDataNotification;

            DialogResult = dialogResult;
        }



        RelayCommand _clickedCancelCommand;
        public System.Windows.Input.ICommand ClickedCancelCommand
        {
            get
            {
                return _clickedCancelCommand ?? (_clickedCancelCommand = new RelayCommand(() =>
                {
                    SetDialogServiceRequest(false);
                }));
            }
        }

        RelayCommand<SystemNotificationDTO> _showPartyCommand;
        public ICommand ShowPartyCommand {
            get
            {
                return _showPartyCommand ?? (_showPartyCommand = new RelayCommand<SystemNotificationDTO>((n) =>
                {
                    // Notifications that have no PartyId cannot open a party, so the command does
                    // nothing for them.
                    if (n == null || !n.PartyId.HasValue)
                        return;

                    SetDialogServiceRequest(true, n.PartyId.Value);
                }));
            }
        }

        RelayCommand<SystemNotificationDTO> _handleNotificationCommand;
        public ICommand HandleNotificationCommand{
            get
            {
                return _handleNotificationCommand ?? (_handleNotificationCommand = new RelayCommand<SystemNotificationDTO>((n) =>
                {
                    // IsHandled works as an in-flight flag. It is set before the task starts, so
                    // repeat clicks on the same item return here until the request ends.
                    if (n == null || n.IsHandled)
                        return;

                    n.IsHandled = true;

                    Task.Run(() =>
                    {
                        try
                        {
                            Guid? id = null;
                            string name = null;
                            JObject jObj = new JObject();

                            // This toggles the state: an unchecked notification is sent with the
                            // logged employee's Id, and a checked one with null, which clears it.
                            if (!n.IsChecked)
                            {
                                id = _model.Data.LiveLoggedEmployee.Id;
                                name = _model.Data.LiveLoggedEmployee.Name;
                            }

                            jObj.Add("CheckedById", id);

                            // The local fields change only after the server call returns. On
                            // failure, the error is logged, a toast is shown, and CheckedById and
                            // CheckedByName stay as they were.
                            _model.PutSystemNotification(n.Id, jObj);

                            n.CheckedById = id;
                            n.CheckedByName = name;
                        }
                        catch (Exception e)
                        {
                            Logger.WriteMessage("SystemNotificationsViewModel.HandleNotificationCommand", e);
                            _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                        }
                        finally
                        {
                            // Reset also when PutSystemNotification throws, so the item can be
                            // toggled again.
                            n.IsHandled = false;
                        }
                    });
                }));
            }
        }
    }
}
