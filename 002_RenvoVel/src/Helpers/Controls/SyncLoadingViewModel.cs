/*
 * View model for the sync progress dialog, whose Sync property reads and writes the shared model's
 * SyncLoading rather than a field of its own. From construction, a thread-pool timer checks Sync
 * once a second. When IsDone is true, it stores a JSON result, stops the timer and sets
 * DialogResult to true.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Dynamic;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenvoVel.Model;
using RenvoVel.ViewModel;
using System.Runtime.Serialization.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Windows.Interactivity;
using Microsoft.AspNet.SignalR.Client;

namespace RenvoVel.Helpers.Controls
{
    class SyncLoadingViewModel : BaseViewModel
    {
        public JObject SyncLoadingResult;

        System.Threading.Timer _timerClose;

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

        /// <summary>
        /// Setting Sync to null, as the window's closing handler does, clears the model's
        /// SyncLoading for every reader of that data.
        /// </summary>
        public SyncDTO Sync
        {
            get
            {
                return _model.Data.SyncLoading;
            }
            set
            {
                _model.Data.SyncLoading = value;
                RaisePropertyChanged(() => Sync);
            }
        }

        public SyncLoadingViewModel(KioskModel model, Object obj)
        {
            _model = model;

            SetTimer();
        }

        void SetTimer()
        {
            // A due time of 0 makes the first check run immediately, and a period of 1000 ms
            // repeats it every second. The empty catch keeps a failing check from escaping the
            // thread-pool callback.
            _timerClose = new System.Threading.Timer((e) =>
            {
                try
                {
                    if (Sync != null && Sync.IsDone == true)
                    {
                        SetDialogServiceRequest(true);
                    }
                }
                catch
                {
                }
            }, null, 0, 1000);
        }

        private void SetDialogServiceRequest(bool dialogResult)
        {
            SyncLoadingResult = JObject.FromObject(new
            {
                DialogResult = dialogResult,
            });

            // Changing both times to Infinite stops further ticks before the reference is dropped.
            _timerClose.Change(Timeout.Infinite, Timeout.Infinite);
            _timerClose = null;

            DialogResult = dialogResult;
        }

        RelayCommand _clickedCancelCommand;
        public System.Windows.Input.ICommand ClickedCancelCommand
        {
            get
            {
                return _clickedCancelCommand ?? (_clickedCancelCommand = new RelayCommand(() =>
                {
                }));
            }
        }
    }
}
