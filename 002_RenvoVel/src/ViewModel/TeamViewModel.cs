using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using RenvoVel.Helpers;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// View model for team pages bindings
    /// </summary>
    internal class TeamViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds one page model per type so that each tab is built once and reused on later visits.
        /// </summary>
        private Dictionary<Type, ObservableObject> _viewModelsCollection;
        private string _tabNumber;
        private RelayCommand<string> _setActivePageCommand;
        private ObservableCollection<ObservableObject> _viewModels;
        // Counts the page loads started; only the last one's page is added (UI thread only).
        private int _pageRequest;

        #region Initialize Things

        /// <summary>
        /// default contructor to establish connect with KioskModel
        /// </summary>
        /// <param name="model"></param>
        public TeamViewModel(RenvoVel.Model.KioskModel model)
        {
            this._model = model;
            _viewModelsCollection = new Dictionary<Type, ObservableObject>();
        }

        /// <summary>
        /// Runs when this section is shown. It sets the section header and then opens tab "1".
        /// </summary>
        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_Team");
            SetActivePage();
        }

        #endregion

        #region Properties

        public string TabNumber
        {
            get { return _tabNumber; }
            set
            {
                _tabNumber = value;
                RaisePropertyChanged(() => TabNumber);
            }
        }

        #region Commands binding

        /// <summary>
        /// While a side panel is open, or when the page shown refuses the change, the request is
        /// ignored and the tab number stays as it was.
        /// Any value other than "1" to "3" only shows a system notice with that value, and the tab
        /// number is not changed.
        /// </summary>
        private void SetActivePage(string page = "1")
        {
            if (_model.IsSliderOpen)
            {
                return;
            }

            var request = _pageRequest;
            if (page == "1") ActivePage = App.ApplicationPageEnum.Team_Main;
            else if (page == "2") ActivePage = App.ApplicationPageEnum.Team_Merge;
            else if (page == "3") ActivePage = App.ApplicationPageEnum.Team_Import;
            else
            {
                _model.AddToast(page, ToastsTypes.SystemToast);
                return;
            }

            // The page shown refused the change, so the tab stays on it.
            if (request == _pageRequest) return;
            TabNumber = page;
        }

        public ICommand SetActivePageCommand
        {
            get
            {
                return _setActivePageCommand ?? (_setActivePageCommand = new RelayCommand<string>(tabNumber =>
                {
                    SetActivePage(tabNumber);
                }));
            }
        }

        #endregion

        /// <summary>
        /// The page at index 0 is the current page. If it forbids leaving, a message is shown and
        /// it stays in place. An empty list always loads the page.
        /// </summary>
        private App.ApplicationPageEnum ActivePage
        {
            set
            {
                if (ViewModels.Count > 0)
                {
                    var viewModel = ViewModels[0] as BaseViewModel;
                    if (viewModel.AllowViewModelChange)
                    {
                        UnloadPage();
                        LoadPage(value);
                    }
                    else
                    {
                        DialogService.ShowMessage("You cannot change views!!!");
                    }
                }
                else
                {
                    UnloadPage();
                    LoadPage(value);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The type needs a constructor that takes the KioskModel. The first call creates the
        /// instance and later calls return that same instance.
        /// </summary>
        private ObservableObject ViewModelBuilder(Type type)
        {
            // Builds run on pool threads and UnloadPage reads on the UI thread, so the cache is
            // used under its lock.
            lock (_viewModelsCollection)
            {
                if (!_viewModelsCollection.ContainsKey(type))
                {
                    _viewModelsCollection[type] = (ObservableObject)Activator.CreateInstance(type, this._model);
                }

                return _viewModelsCollection[type];
            }
        }

        /// <summary>
        /// The page model is built on a worker thread. It is then added through the dispatcher
        /// because ViewModels is bound to the UI. OnAdded runs before the page appears in the list.
        /// Only the page asked for last is added; an earlier one still loading is then not added.
        /// </summary>
        private void LoadPage(App.ApplicationPageEnum page)
        {
            var request = ++_pageRequest;
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                switch (page)
                {
                    case App.ApplicationPageEnum.Team_Main:
                        return ViewModelBuilder(typeof(EmployeesMainViewModel));
                    case App.ApplicationPageEnum.Team_Merge:
                        return ViewModelBuilder(typeof(EmployeesMergeViewModel));
                    case App.ApplicationPageEnum.Team_Import:
                        return ViewModelBuilder(typeof(ImportEmployeesViewModel));
                    default:
                        return null;
                }
            });

            task.ContinueWith(task1 =>
            {
                // A page with no mapping yields null, and then nothing is added.
                if (task1.Result == null) return;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                    new Action(() =>
                    {
                        if (request != _pageRequest) return;
                        (task1.Result as BaseViewModel).OnAdded();
                        ViewModels.Add(task1.Result);
                    }));
            });

        }

        /// <summary>
        /// Calls OnRemoved on the current page and empties the list. Cached page models are kept,
        /// not disposed, so a return visit reuses them.
        /// </summary>
        private void UnloadPage()
        {
            if (ViewModels.Count == 0) return;

            var viewModel = ViewModels[0] as BaseViewModel;
            if (viewModel == null) return;

            viewModel.OnRemoved();
            // Only a page model that is not in the cache gets disposed.
            lock (_viewModelsCollection)
            {
                if (!_viewModelsCollection.ContainsKey(viewModel.GetType()))
                {
                    viewModel.Dispose();
                    viewModel = null;
                }
            }
            ViewModels.Clear();
        }

        #endregion

        #region ObservableCollection

        /// <summary>
        /// Gets applications view models collection
        /// </summary>
        public ObservableCollection<ObservableObject> ViewModels
        {
            // Created on first access, so it is never null.
            get
            {
                if (_viewModels == null)
                {
                    _viewModels = new ObservableCollection<ObservableObject>();
                }

                return _viewModels;
            }
        }

        #endregion
    }
}
