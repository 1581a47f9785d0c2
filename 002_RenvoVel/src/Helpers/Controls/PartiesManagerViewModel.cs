/*
 * Shows upcoming parties from the kiosk model's live data in a dialog, grouped by day and filtered
 * by party statuses the user can toggle. The constructor builds one filter per metadata status,
 * picks the starting selection and calls FilterParties, which rebuilds Parties on a background
 * task and then clears IsBusy. Filter toggles are ignored while IsBusy is set, so a new rebuild
 * starts only after the previous one has finished. Cancel and party selection both close through
 * SetDialogServiceRequest; selection first sends the chosen party to the live view model through
 * the messenger.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using RenvoVel.Model;
using Newtonsoft.Json.Linq;
using MvvmFoundation.Wpf;
using RenvoVel.ViewModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Windows;
using System.Windows.Threading;

namespace RenvoVel.Helpers.Controls
{
    class PartiesManagerViewModel : BaseViewModel
    {
        #region "Public Properties"

        public JObject PartiesManagerResult;
        private bool? _dialogResult;
        public bool? DialogResult 
        { 
            get
            {
                return _dialogResult;
            }
            set
            {
                // Skips the change notification when the value is unchanged, so setting false
                // twice raises PropertyChanged only once.
                if (value == _dialogResult)
                {
                    return;
                }

                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        private IEnumerable<PartyTreeViewItem> _parties;
        public IEnumerable<PartyTreeViewItem> Parties
        {
            get
            {
                return _parties;
            }
            set
            {
                _parties = value;
                RaisePropertyChanged(() => Parties);
            }
        }

        private List<FilterStatus> _filterStatuses;
        public List<FilterStatus> FilterStatuses
        {
            get
            {
                return _filterStatuses;
            }
            set
            {
                _filterStatuses = value;
                RaisePropertyChanged(() => FilterStatuses);
            }
        }

        private bool? _expandTreeView;
        public bool? ExpandTreeView
        {
            get
            {
                return _expandTreeView;
            }
            set
            {
                _expandTreeView = value;
                RaisePropertyChanged(() => ExpandTreeView);
            }
        }

        private bool? _canSelectParty;
        public bool? CanSelectParty
        {
            get
            {
                return _canSelectParty;
            }
            set
            {
                _canSelectParty = value;
                RaisePropertyChanged(() => CanSelectParty);
            }
        }
        #endregion "Public Properties"

        #region "Constructor"

        /// <summary>
        /// The dynamic obj may carry FilterStatusId and CanSelectParty, and a null obj means
        /// defaults. IsBusy is set first so filter toggles are refused until the first load
        /// completes.
        /// </summary>
        public PartiesManagerViewModel(KioskModel model, dynamic obj)
        {
            _model = model;
            IsBusy = true;
            FilterStatuses = GetFilterStatuses();

            // If a FilterStatusId is passed, only that status starts selected. If no status has
            // that id, none is selected, and FilterParties then shows every status.
            if (obj != null && obj.FilterStatusId != null)
            {
                var filter = FilterStatuses.FirstOrDefault(x => x.Status.Id == obj.FilterStatusId);

                if (filter != null)
                {
                    filter.IsSelected = true;
                }
            }
            else
            {
                // Without a passed status, the Invited, Reserved and Arrived filters start
                // selected together.
                foreach (var x in FilterStatuses.Where(x => x.Status.Id == PartyStatuses.Invited || x.Status.Id == PartyStatuses.Reserved || x.Status.Id == PartyStatuses.Arrived))
                {
                    x.IsSelected = true;
                }
            }

            // CanSelectParty stays null unless supplied, and SelectPartyCommand only acts when it
            // is true.
            if (obj != null && obj.CanSelectParty != null)
            {
                CanSelectParty = obj.CanSelectParty;
            }

            FilterParties();
        }

        #endregion "Constructor"

        #region "Functions"

        private List<FilterStatus> GetFilterStatuses()
        {
            List<FilterStatus> filters = new List<FilterStatus>();

            // Filters follow the order of the metadata status list, one per status.
            foreach (var stat in _model.Data.Metadata.PartyStatuses)
            {
                filters.Add(new FilterStatus() { Status = stat });
            }

            return filters;
        }

        private void FilterParties()
        {
            IsBusy = true;

            // The work is queued on the dispatcher at Loaded priority, and the query then runs in
            // Task.Run off the UI thread. Parties, ExpandTreeView and IsBusy are assigned from
            // that task.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                System.Threading.Tasks.Task.Run(() =>
                {
                    // Compares against midnight today. A party at exactly 00:00 today is dropped
                    // and one at 00:01 is kept, and a party with no ExpectedDateTime fails the
                    // comparison and is dropped.
                    var parties = _model.Data.LiveParties.Where(x => x.ExpectedDateTime > DateTime.Today);

                    // When no status is selected, the status filter is skipped and all upcoming
                    // parties remain.
                    if (FilterStatuses.Any(x => x.IsSelected))
                    {
                        // The selected ids are copied into a list here, so later toggles don't
                        // change this query's filter.
                        var fStatuses = FilterStatuses.Where(s => s.IsSelected).Select(s => s.Status.Id).ToList();

                        parties = parties.Where(x => fStatuses.Contains(x.PartyStatusId));
                    }

                    // Groups by calendar day. For example, parties at 18:00 and 10:00 on the same
                    // day become one node, ordered 10:00 then 18:00, with title breaking ties.
                    // Nodes are ordered by date. The result is not materialized, so the query runs
                    // again each time Parties is enumerated.
                    Parties = parties.GroupBy(x => new { year = x.ExpectedDateTime.Value.Year, month = x.ExpectedDateTime.Value.Month, day = x.ExpectedDateTime.Value.Day })
                            .Select(x => new PartyTreeViewItem()
                            {
                                Date = new DateTime(x.Key.year, x.Key.month, x.Key.day),
                                List = x
                                    .OrderBy(p => p.ExpectedDateTime)
                                    .ThenBy(p => p.Title),
                                IsExpanded = true
                            })
                            .OrderBy(x => x.Date);

                    ExpandTreeView = true;
                    IsBusy = false;
                });
            }));
        }

#endregion "Functions"

        private void SetDialogServiceRequest(bool dialogResult)
        {
            // The result object holds only the boolean. It is stored before DialogResult changes,
            // so code reacting to that change can already read it.
            PartiesManagerResult = JObject.FromObject(new
            {
                DialogResult = dialogResult
            });

            DialogResult = dialogResult;
        }

        #region "Commands"

        private RelayCommand _clickedCancelCommand;
        public System.Windows.Input.ICommand ClickedCancelCommand
        {
            get
            {
                // The command is created on first access and then reused.
                return _clickedCancelCommand ?? (_clickedCancelCommand = new RelayCommand(() =>
                {
                    SetDialogServiceRequest(false);
                }));
            }
        }

        private RelayCommand<FilterStatus> _filterStatusCommand;
        public System.Windows.Input.ICommand FilterStatusCommand
        {
            get
            {
                return _filterStatusCommand ?? (_filterStatusCommand = new RelayCommand<FilterStatus>(status =>
                {
                    // A click during a rebuild is dropped rather than queued.
                    if (status == null || IsBusy)
                    {
                        return;
                    }

                    // Flips the clicked filter, then rebuilds the list with the new selection.
                    status.IsSelected = !status.IsSelected;
                    FilterParties();
                }));
            }
        }

        private RelayCommand<PartyDTO> _selectPartyCommand;
        public System.Windows.Input.ICommand SelectPartyCommand
        {
            get
            {
                return _selectPartyCommand ?? (_selectPartyCommand = new RelayCommand<PartyDTO>(p =>
                {
                    // A null CanSelectParty counts as not allowed.
                    if (p == null || CanSelectParty != true)
                    {
                        return;
                    }

                    // Sends the SelectParty event type and the chosen party under this message key
                    // before the dialog closes with true.
                    App.Messenger.NotifyColleagues("Notify Live ViewModel", new
                    {
                        LiveEventTypeId = (int)LiveEventType.SelectParty,
                        Party = p
                    });

                    SetDialogServiceRequest(true);
                }));
            }
        }

        #endregion "Commands"

        /// <summary>
        /// Adds a selectable flag that raises change notification by property name.
        /// </summary>
        internal class SelectionBase : BaseDTO
        {
            private bool _isSelected;
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// One toggleable filter entry wrapping a party status from metadata.
        /// </summary>
        internal class FilterStatus : SelectionBase
        {
            public PartyStatusDTO Status { get; set; }
        }

        /// <summary>
        /// One tree node per calendar day, holding that day's ordered parties. FilterParties
        /// creates each node with IsExpanded already true.
        /// </summary>
        internal class PartyTreeViewItem : BaseDTO
        {
            public bool _isExpanded;

            public DateTime Date { get; set; }
            public IEnumerable<PartyDTO> List { get; set; }
            public bool IsExpanded
            {
                get
                {
                    return _isExpanded;
                }
                set
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }
    }
}
