/*
 * View model for a network status dialog that shows the model's live parties, split into local and
 * server lists, and its orders, newest first. The constructor builds these lists and then
 * subscribes to the model's update event, which rebuilds only the list type that the event names.
 * A keep-alive command posts to the server on a background task and reports progress in
 * KeepAliveStatus, using IsBusy to stop overlapping requests. Cancelling records a JSON result,
 * unsubscribes from the model event and then sets DialogResult.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    class NetworkStatusViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Stays null until SetDialogServiceRequest fills it with a JSON object that holds only the
        /// DialogResult flag.
        /// </summary>
        public JObject NetworkStatusResult;

        private bool? _dialogResult;
        public bool? DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                // Setting the same value again raises no change notification.
                if (value == _dialogResult)
                    return;

                _dialogResult = value;

                RaisePropertyChanged("DialogResult");
            }
        }

        public IEnumerable<PartyDTO> LocalParties { get; set; }
        public IEnumerable<PartyDTO> ServerParties { get; set; }

        public IEnumerable<OrderDTO> Orders { get; set; }

        private string _keepAliveStatus;
        public string KeepAliveStatus
        {
            get
            {
                return _keepAliveStatus;
            }
            set
            {
                _keepAliveStatus = value;

                RaisePropertyChanged(() => KeepAliveStatus);
            }
        }

        public NetworkStatusViewModel(KioskModel model, Object obj)
        {
            _model = model;
            Init();

            _model.OnUpdateDataEvent += UpdateDataNetworkStatus;
        }

        private void Init()
        {
            // Parties whose IsLocalParty is exactly true are sorted by invitation time; every
            // other party goes to ServerParties, sorted by modification time.
            LocalParties = _model.Data.LiveParties.Where(x => x.IsLocalParty == true).OrderByDescending(x => x.InvitedDateTime);
            ServerParties = _model.Data.LiveParties.Where(x => x.IsLocalParty != true).OrderByDescending(x => x.ModifiedDateTime);
            Orders = _model.Data.Orders.OrderByDescending(x => x.ModifiedDateTime);
        }

        /// <summary>
        /// Only PartyDTO and OrderDTO updates rebuild a list, and other list types are ignored. The
        /// empty catch swallows any failure, so the previous lists and notifications stay in place.
        /// </summary>
        private void UpdateDataNetworkStatus(object sender, KioskModel.UpdateDataEventArgs e)
        {
            try
            {
                if (e.ListType == typeof(PartyDTO))
                {
                    LocalParties = _model.Data.LiveParties.Where(x => x.IsLocalParty == true).OrderByDescending(x => x.InvitedDateTime);
                    ServerParties = _model.Data.LiveParties.Where(x => x.IsLocalParty != true).OrderByDescending(x => x.ModifiedDateTime);

                    RaisePropertyChanged(() => LocalParties);
                    RaisePropertyChanged(() => ServerParties);
                }
                else if (e.ListType == typeof(OrderDTO))
                {
                    Orders = _model.Data.Orders.OrderByDescending(x => x.ModifiedDateTime);
                    RaisePropertyChanged(() => Orders);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Order matters: the result is written and the handler removed before DialogResult
        /// changes.
        /// </summary>
        private void SetDialogServiceRequest(bool dialogResult)
        {
            NetworkStatusResult = JObject.FromObject(new
            {
                DialogResult = dialogResult,
            });

            // After the dialog closes, the model no longer calls back into this view model.
            _model.OnUpdateDataEvent -= UpdateDataNetworkStatus;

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

        RelayCommand _keepAliveCommand;
        public ICommand KeepAliveCommand
        {
            get
            {
                return _keepAliveCommand ?? (_keepAliveCommand = new RelayCommand(() =>
                {
                    // IsBusy is set on the calling thread before the task starts, so a second
                    // click during a request returns here.
                    if (IsBusy)
                        return;

                    IsBusy = true;

                    Task.Run(() =>
                    {
                        try
                        {
                            try
                            {
                                // These status updates run on the thread-pool thread, and each one
                                // raises its change notification from there.
                                KeepAliveStatus = ResourcesHelper.Get("Dict_PleaseWait");
                                _model.PostKeepAlive();
                                KeepAliveStatus = "Ok";
                            }
                            catch
                            {
                                // Any exception from PostKeepAlive shows up only as "Error"; its
                                // details are dropped.
                                KeepAliveStatus = "Error";
                            }
                        }
                        finally
                        {
                            // IsBusy is cleared in finally, so the command works again after
                            // either outcome.
                            IsBusy = false;
                        }
                    });
                }));
            }
        }

        #region Validation

        /// <summary>
        /// Returns whether every rule registered with Validator passes.
        /// </summary>
        private bool IsValid(bool showMsg = true)
        {
            if (!this.Validator.ValidateAll().IsValid)
                return false;

            return true;
        }

        private void ConfigureValidationRules()
        {
        }
        #endregion
    }
}
