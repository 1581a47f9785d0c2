/*
 * Hosts the Events section's calendar and parties tabs by swapping a single page view model in the
 * bound ViewModels collection. A tab change comes from the command or the "Goto Tab Number"
 * message and goes through SetActivePage to the ActivePage setter. That setter lets the current
 * page veto the change, unloads the page and calls LoadPage. LoadPage builds or reuses a cached
 * page on a pool thread, then adds it on the UI thread. _pageRequest lets only the newest load add
 * its page, and it tells SetActivePage whether a load was started.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using RenvoVel.Helpers;
using RenvoVel.Model;
using MvvmFoundation.Wpf;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace RenvoVel.ViewModel
{
    class EventsViewModel : BaseViewModel
    {
        /// <summary>
        /// Page view models keyed by type, built on first use and then reused, so each visit to a
        /// tab gets the same instance back.
        /// </summary>
        private readonly Dictionary<Type, ObservableObject> _viewModelsCollection;
        private string _tabNumber;
        // Counts the page loads started; only the last one's page is added (UI thread only).
        private int _pageRequest;

        public EventsViewModel(KioskModel model)
        {
            _model = model;
            // A fresh ExpandoObject is set here, and OnAdded later clears its SelectedDateEvent.
            _model.Data.Events = new System.Dynamic.ExpandoObject();

            _viewModelsCollection = new Dictionary<Type, ObservableObject>();

            // Only the parties tab is acted on; any other tab value in this message is ignored.
            App.Messenger.Register("Goto Tab Number", (Action<App.ApplicationPageEnum>)delegate (App.ApplicationPageEnum tab)
            {
                if (tab == App.ApplicationPageEnum.Events_Parties)
                {
                    SetActivePage("2");
                }
            });
        }

        public override void OnAdded()
        {
            (_model.Data.Main as dynamic).Header = ResourcesHelper.Get("Dict_Events");

            SetActivePage("1");

            (_model.Data.Events as dynamic).SelectedDateEvent = null;
        }

       
        #region Properties

        public string TabNumber
        {
            get
            {
                return _tabNumber;
            }
            set
            {
                _tabNumber = value;
                RaisePropertyChanged(() => TabNumber);
            }
        }

        #endregion

        #region Tab Menu

        /// <summary>
        /// Does nothing while the slider is open. "1" maps to the calendar and "2" to parties. Any
        /// other string is shown as a system toast, and nothing else changes.
        /// </summary>
        void SetActivePage(string page = "1")
        {
            if (_model.IsSliderOpen)
            {
                return;
            }

            // A snapshot taken before the setter runs, because LoadPage increments _pageRequest.
            // If it is 3 here and a load starts, it becomes 4 and TabNumber is set. If it stays 3,
            // no load started.
            var request = _pageRequest;
            switch (page)
            {
                case "1":
                    ActivePage = App.ApplicationPageEnum.Events_Calendar;
                    break;

                case "2":
                    ActivePage = App.ApplicationPageEnum.Events_Parties;
                    break;
                default:
                    _model.AddToast(page , ToastsTypes.SystemToast);
                    return;
            }

            // The page shown refused the change, so the tab stays on it.
            if (request == _pageRequest) return;

            TabNumber = page;
        }

        private RelayCommand<string> _setActivePageCommand;

        public System.Windows.Input.ICommand SetActivePageCommand
        {
            get
            {
                if (_setActivePageCommand == null)
                {
                    _setActivePageCommand = new RelayCommand<string>((tabNumber) =>
                    {
                        SetActivePage(tabNumber);
                    });
                }
                return _setActivePageCommand;
            }
        }

        #endregion

        private ObservableCollection<ObservableObject> _viewModels;
        public ObservableCollection<ObservableObject> ViewModels
        {
            get { return _viewModels ?? (_viewModels = new ObservableCollection<ObservableObject>()); }
        }

        #region Page loading

        /// <summary>
        /// The page at index 0 can block the change through AllowViewModelChange. With no page
        /// loaded, the new page loads without that check.
        /// </summary>
        private App.ApplicationPageEnum ActivePage
        {
            set
            {
                if (ViewModels.Count > 0)
                {
                    var view = ViewModels[0] as BaseViewModel;
                    if (view.AllowViewModelChange)
                    {
                        UnloadPage();
                        LoadPage(value);
                    }
                    else
                    {
                        RenvoVel.Helpers.DialogService.ShowMessage("You cannot change views!!!");
                    }
                }
                else
                {
                    UnloadPage();
                    LoadPage(value);
                }
            }
        }

        /// <summary>
        /// On the first request for a type, the page is created with the kiosk model as its only
        /// constructor argument. After that, the cached instance is returned.
        /// </summary>
        private ObservableObject ViewModelBuilder(Type type)
        {
            // Builds run on pool threads and UnloadPage reads on the UI thread, so the cache is
            // used under its lock.
            lock (_viewModelsCollection)
            {
                if (!_viewModelsCollection.ContainsKey(type))
                {
                    _viewModelsCollection[type] = (ObservableObject)Activator.CreateInstance(type, _model);
                }

                return _viewModelsCollection[type];
            }
        }

        private void LoadPage(App.ApplicationPageEnum page)
        {
            // The pre-increment gives this load its own number. Any later load raises it again,
            // and that makes this load's dispatcher step skip the add.
            var request = ++_pageRequest;
            var loadTask = Task.Run(() =>
            {
                switch (page)
                {
                    case App.ApplicationPageEnum.Events_Calendar:
                        return ViewModelBuilder(typeof(EventsCalendarViewModel));

                    case App.ApplicationPageEnum.Events_Parties:
                        return ViewModelBuilder(typeof(EventPartiesViewModel));

                    default:
                        return null;
                }
            });

            loadTask.ContinueWith((Task<ObservableObject> task) =>
            {
                // Page values not handled in the switch produce null, so nothing is added.
                if (task.Result == null) return;

                // Runs on the UI thread at Loaded priority because ViewModels is a bound
                // collection and the page was built on a pool thread. OnAdded runs before the page
                // is shown. A page asked for later replaces this one, so this one is then not added.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)delegate
                {
                    if (request != _pageRequest) return;
                    (task.Result as BaseViewModel).OnAdded();
                    ViewModels.Add(task.Result);
                });
            });
        }

        /// <summary>
        /// Calls OnRemoved on the current page, then clears the collection. If the first item is
        /// not a BaseViewModel, the collection is left as it is.
        /// </summary>
        private void UnloadPage()
        {
            if (ViewModels.Count == 0) return;

            var viewModel = ViewModels[0] as BaseViewModel;
            if (viewModel == null) return;

            viewModel.OnRemoved();

            lock (_viewModelsCollection)
            {
                // Pages whose type is in the cache are kept alive for reuse. Only pages whose type
                // is not cached are disposed here.
                if (!_viewModelsCollection.ContainsKey(viewModel.GetType()))
                {
                    viewModel.Dispose();
                    viewModel = null;
                }
            }

            ViewModels.Clear();
        }

        #endregion
    }
}
