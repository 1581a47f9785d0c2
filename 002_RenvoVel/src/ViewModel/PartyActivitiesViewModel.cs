/*
 * Pages through one party's activities, twelve per page. Init, the JumpPage setter and the
 * navigation command each set Page and start a lazily created BackgroundWorker. Its work queues a
 * task through the UI dispatcher, and that task fetches one page from the model and fills
 * Activities, Count, MaxPage and the FromItem to UntilItem range. Because the worker ends as soon
 * as the task is queued, loads may overlap. A request counter stops an overtaken load from
 * publishing its data or clearing IsBusy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using RenvoVel.Helpers;
using RenvoVel.Model;
using System.Threading.Tasks;
using System.Windows;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// IsBusy, _model and RaisePropertyChanged come from the base class, and all paging state is
    /// held in the nullable fields below.
    /// </summary>
    class PartyActivitiesViewModel : ValidatableViewModelBase
    {
        private BackgroundWorker _workerGetActivities;
        private RelayCommand<string> _navigationCommand;
        private List<PartyActivityDTO> _activities;
        /// <summary>
        /// Number of activities per page; it serves as the take count and skip multiplier for the
        /// model and as the divisor for MaxPage.
        /// </summary>
        private int _step = 12;
        /// <summary>
        /// _count is filled from the model call's out parameter by the latest load.
        /// </summary>
        private int? _count = 0, _page = 1, _jumpPage = 1, _maxPage = 1, _fromItem = 1, _untilItem = 1;
        /// <summary>
        /// Incremented by every GetActivities call; each load keeps its own value and compares it
        /// with this counter after the model returns.
        /// </summary>
        private int _request;

        /// <summary>
        /// The only filter passed to the model's activity query.
        /// </summary>
        public Guid? PartyId { get; set; }

        #region Constructor
        public PartyActivitiesViewModel(KioskModel model)
        {
            _model = model;
        }
        #endregion Constructor

        #region Initialize
        /// <summary>
        /// Resets the paging figures so earlier ones are not shown during the first load, then
        /// starts a load if the worker is idle. sliderParams is accepted but not read here.
        /// </summary>
        public void Init(Guid? partyId = null, dynamic sliderParams = null)
        {
            PartyId = partyId;
            Page = 1;
            Count = 0;
            FromItem = 0;
            UntilItem = 0;
            MaxPage = 0;

            if (!WorkerGetActivities.IsBusy)
                WorkerGetActivities.RunWorkerAsync();
        }
        #endregion Initialize

        #region Methods
        public override void OnClosing()
        {
            CloseSlider();
        }
        #endregion Methods

        #region Worker
        /// <summary>
        /// Built on first use. DoWork calls GetActivities on a pool thread and returns once the
        /// task is queued, so checking IsBusy on the worker does not on its own prevent two loads
        /// from running together.
        /// </summary>
        private BackgroundWorker WorkerGetActivities
        {
            get
            {
                if (_workerGetActivities == null)
                {
                    _workerGetActivities = new BackgroundWorker();
                    _workerGetActivities.DoWork += (sender, args) =>
                    {
                        GetActivities();
                    };
                }
                return _workerGetActivities;
            }
        }
        #endregion Worker

        #region Properties
        public int? Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }

        public int? Page
        {
            get
            {
                return _page;
            }
            // The setter also sets JumpPage, keeping the jump field in step with paging from the
            // command or Init. No load starts from this setter alone.
            set
            {
                _page = value;
                RaisePropertyChanged(() => Page);

                _jumpPage = value;
                RaisePropertyChanged(() => JumpPage);
            }
        }

        public int? MaxPage
        {
            get { return _maxPage; }
            set
            {
                _maxPage = value;
                RaisePropertyChanged(() => MaxPage);
            }
        }

        public int? FromItem
        {
            get { return _fromItem; }
            set
            {
                _fromItem = value;
                RaisePropertyChanged(() => FromItem);
            }
        }

        public int? UntilItem
        {
            get { return _untilItem; }
            set
            {
                _untilItem = value;
                RaisePropertyChanged(() => UntilItem);
            }
        }

        public int? JumpPage
        {
            get
            {
                return _jumpPage;
            }
            set
            {
                // Null and any value outside 1 to MaxPage are ignored without notification. For
                // example, with MaxPage 4, 5 does nothing, while 3 sets Page and loads activities
                // 25 to 36.
                if (value > 0 && value <= MaxPage)
                {
                    Page = value;

                    if (!WorkerGetActivities.IsBusy)
                        WorkerGetActivities.RunWorkerAsync();

                    _jumpPage = value;
                    RaisePropertyChanged(() => JumpPage);
                }

            }
        }

        public ICommand NavigationCommand
        {
            get
            {
                // '+' advances only below MaxPage and '-' goes back only above 1. The load
                // afterwards always runs, so an unknown parameter, or a step refused at the first
                // or last page, reloads the current page.
                return _navigationCommand ?? (_navigationCommand = new RelayCommand<string>(sign =>
                {
                    if (sign == "+")
                    {
                        if (Page < MaxPage)
                            Page = Page + 1;
                    }
                    else if (sign == "-")
                    {
                        if (Page > 1)
                            Page = Page - 1;
                    }

                    if (!WorkerGetActivities.IsBusy)
                        WorkerGetActivities.RunWorkerAsync();
                }));
            }
        }
        #endregion Properties

        #region Activities
        public List<PartyActivityDTO> Activities
        {
            get { return _activities; }
            set
            {
                _activities = value;
                RaisePropertyChanged(() => Activities);
            }
        }
        #endregion Activities

        #region Private Methods
        private void CloseSlider()
        {
            _model.CloseSlider();
        }

        private void GetActivities()
        {
            // IsBusy is raised and the request number taken here, before the dispatcher hop and
            // the task that runs the model call off the UI thread.
            this.IsBusy = true;
            // Numbers the load, so that one overtaken by a newer load leaves the page and IsBusy
            // to it.
            int request = ++_request;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        int? count;
                        // Requests one page; page 2 skips 12 activities and takes 12, and count
                        // gets the total number of activities for the party.
                        var activities = _model.GetPartyActivities(PartyId, out count, (Page - 1) * _step, _step);
                        // Leaving here still runs finally, where IsBusy stays set because a newer
                        // load is responsible for it.
                        if (request != _request) return;
                        Activities = activities;
                        // Written without notice, hence the explicit Count notification below.
                        _count = count;
                        // Rounds up: 13 activities give (13 + 11) / 12 = 2 pages, and 12 give 23 /
                        // 12 = 1.
                        MaxPage = (_count + _step - 1) / _step;
                        
                        // With 13 activities on page 2, FromItem is 13 and UntilItem is min(24,
                        // 13) = 13. With none, the range is 1 to 0.
                        FromItem = (Page - 1) * _step + 1;
                        UntilItem = Math.Min((FromItem - 1 + _step).Value, _count.Value);

                        RaisePropertyChanged(() => Count);
                    }
                    catch (Exception e)
                    {
                        // Logs the exception under this method's name and shows a localized
                        // failure toast. Values not yet reassigned keep their previous state.
                        Logger.WriteMessage("PartyActivitiesViewModel.GetActivities()", e);
                        _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                    }
                    finally
                    {
                        // IsBusy is cleared only by the load that is still the newest, after
                        // either success or failure.
                        if (request == _request)
                            IsBusy = false;
                    }
                });
            });
        }
        #endregion Private Methods
    }
}
