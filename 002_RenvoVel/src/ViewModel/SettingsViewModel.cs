using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using System.Threading.Tasks;
using RenvoVel.Helpers;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// View model for settings pages bindings
    /// </summary>
    internal class SettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds one page model per type so that each settings tab is built once and reused when it
        /// is opened again.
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
        public SettingsViewModel(RenvoVel.Model.KioskModel model)
        {
            this._model = model;
            _viewModelsCollection = new Dictionary<Type, ObservableObject>();
        }

        /// <summary>
        /// Runs when the settings section is shown. It sets the section header and then opens the
        /// venue tab, "1".
        /// </summary>
        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_Settings");
            SetActivePage();
        }
        #endregion

        #region Public Properties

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
        /// Any value outside "1" to "4" only shows a system notice with that value, and the tab
        /// number is not changed.
        /// </summary>
        private void SetActivePage(string page = "1")
        {
            if (_model.IsSliderOpen)
            {
                return;
            }

            var request = _pageRequest;
            if (page == "1") ActivePage = App.ApplicationPageEnum.Settings_Venue;
            else if (page == "2") ActivePage = App.ApplicationPageEnum.Settings_SmsApproval;
            else if (page == "3") ActivePage = App.ApplicationPageEnum.Settings_Tables;
            else if (page == "4") ActivePage = App.ApplicationPageEnum.Settings_Workplans;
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
        /// it stays in place. With no page loaded, the new page loads at once.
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
        /// The type needs a constructor that takes the KioskModel. The instance is created on the
        /// first request and returned from the cache after that.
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
        /// The page model is built on a worker thread. It is then added through the dispatcher at
        /// Loaded priority because ViewModels is bound to the UI. OnAdded runs before the page is
        /// added to the list. Only the page asked for last is added; an earlier one still loading
        /// is then not added.
        /// </summary>
        private void LoadPage(App.ApplicationPageEnum page)
        {
            var request = ++_pageRequest;
            var task = Task.Run(() =>
            {
                switch (page)
                {
                    case App.ApplicationPageEnum.Settings_Venue:
                        return ViewModelBuilder(typeof(SettingsVenueViewModel));
                    case App.ApplicationPageEnum.Settings_SmsApproval:
                        return ViewModelBuilder(typeof(SettingsSmsApprovalViewModel));
                    case App.ApplicationPageEnum.Settings_Tables:
                        return ViewModelBuilder(typeof(SettingsTablesViewModel));
                    case App.ApplicationPageEnum.Settings_Workplans:
                        return ViewModelBuilder(typeof(SettingsWorkplansViewModel));
                    default:
                        return null;
                }
            });

            task.ContinueWith(task1 =>
            {
                // A null result comes from an unmapped page, and in that case nothing is shown.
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
        /// Calls OnRemoved on the current page and empties the list. Cached page models are not
        /// disposed, so they keep their state for the next visit.
        /// </summary>
        private void UnloadPage()
        {
            if (ViewModels.Count == 0) return;

            var viewModel = ViewModels[0] as BaseViewModel;
            if (viewModel == null) return;

            viewModel.OnRemoved();
            // Disposal applies only to a page model that did not come from the cache.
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
            // Created lazily on first access, so callers never see null.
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
