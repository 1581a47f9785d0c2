/*
 * Hosts the patron tabs and shows one child view model at a time in ViewModels: tab "1" is the
 * main grid and tab "2" the merge view. A tab change goes through the ActivePage setter, which
 * asks the current child whether it may leave. If it may, UnloadPage removes the child, and
 * LoadPage builds or reuses the new one on a pool thread and adds it on the UI thread. Children
 * are cached by type, so each is created once with the model and reused. _pageRequest numbers the
 * loads, so only the newest is added and SetActivePage can tell when a switch was refused.
 */
using MvvmFoundation.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class PatronsViewModel : BaseViewModel
    {
        #region Declarations
        /// <summary>
        /// Cache of child view models by type; nothing here removes entries, so a child keeps its
        /// state between tab switches.
        /// </summary>
        private Dictionary<Type, ObservableObject> _viewModelsCollection;
        private string _tabNumber;
        // Counts the page loads started; only the last one's page is added (UI thread only).
        private int _pageRequest;
        #endregion Declarations

        #region Constructor
        public PatronsViewModel(KioskModel model)
        {
            _model = model;
            _viewModelsCollection = new Dictionary<Type, ObservableObject>();
        }

        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_Patrons");
            SetActivePage("1");
        }
        #endregion Constructor

        #region Model Variables
        public string TabNumber
        {
            get { return _tabNumber; }
            set
            {
                _tabNumber = value;
                RaisePropertyChanged(() => TabNumber);
            }
        }
        #endregion Model Variables

        #region View Commands
        private void SetActivePage(string page = "1")
        {
            // While a slider is open no tab change happens and TabNumber stays as it is.
            if (_model.IsSliderOpen)
                return;

            // LoadPage increments _pageRequest synchronously, so comparing against this copy
            // afterwards shows whether a load was started.
            var request = _pageRequest;
            if (page == "1")
            {
                ActivePage = App.ApplicationPageEnum.Patrons_Main;
            }
            else if (page == "2")
            {
                ActivePage = App.ApplicationPageEnum.Patrons_Merge;
            }
            else
            {
                // An unknown tab number is shown as a system toast, and nothing else changes.
                _model.AddToast(page, ToastsTypes.SystemToast);
                return;
            }

            // The child shown refused the switch, so the tab stays on it.
            if (request == _pageRequest)
                return;

            TabNumber = page;
        }

        private RelayCommand<string> _setActivePageCommand;
        public ICommand SetActivePageCommand
        {
            get
            {
                if (_setActivePageCommand == null)
                    _setActivePageCommand = new RelayCommand<string>((tabNumber) =>
                    {
                        SetActivePage(tabNumber);
                    });
                return _setActivePageCommand;
            }
        }

        private ObservableCollection<ObservableObject> _viewModels;

        private App.ApplicationPageEnum ActivePage
        {
            set
            {
                // When no child is shown, at the start or between an unload and the deferred add,
                // the switch goes ahead without asking for consent.
                if (ViewModels.Count > 0)
                {
                    var vm = ViewModels[0] as BaseViewModel;
                    if (vm.AllowViewModelChange)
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

        private ObservableObject ViewModelBuilder(Type type)
        {
            // Builds run on pool threads and UnloadPage reads on the UI thread, so the cache is
            // used under its lock.
            lock (_viewModelsCollection)
            {
                if (!_viewModelsCollection.ContainsKey(type))
                    _viewModelsCollection[type] = (ObservableObject)Activator.CreateInstance(type, _model);
                return _viewModelsCollection[type];
            }
        }

        private void LoadPage(App.ApplicationPageEnum page)
        {
            var request = ++_pageRequest;
            Task<ObservableObject> task = Task.Run(() =>
            {
                switch (page)
                {
                    case App.ApplicationPageEnum.Patrons_Main:
                        return ViewModelBuilder(typeof(PatronsMainViewModel));
                    case App.ApplicationPageEnum.Patrons_Merge:
                        return ViewModelBuilder(typeof(PatronsMergeViewModel));
                }
                // Any other page gives null, and the continuation then adds nothing.
                return null;
            });
            task.ContinueWith((t) =>
            {
                if (task.Result == null)
                    return;

                // ObservableCollection raises its change events on the thread that changes it, so
                // the add is sent through the dispatcher.
                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded
                    , (Action)(() =>
                {
                    // A child asked for later replaces this one, so this one is then not added.
                    if (request != _pageRequest)
                        return;
                    ((BaseViewModel)task.Result).OnAdded();
                    // OnAdded runs before the child is added, so a cached PatronsMainViewModel is
                    // reset to page 1 and starts reloading before it is shown again.
                    ViewModels.Add(task.Result);
                }));
            });
        }

        private void UnloadPage()
        {
            if (ViewModels.Count == 0)
                return;

            var vm = ViewModels[0] as BaseViewModel;

            if (vm == null)
                return;

            // The child hears it is leaving before it is taken out of the collection.
            vm.OnRemoved();
            lock (_viewModelsCollection)
            {
                // Cached children are kept for reuse instead of being disposed; only a child
                // missing from the cache is disposed.
                if (!_viewModelsCollection.ContainsKey(vm.GetType()))
                {
                    vm.Dispose();
                    vm = null;
                }
            }
            // Emptied so the next loaded child is at index 0. The collection stays empty until
            // the dispatcher callback of the last LoadPage runs.
            ViewModels.Clear();
        }

        public ObservableCollection<ObservableObject> ViewModels
        {
            get
            {
                // Created on first read.
                if (_viewModels == null)
                {
                    _viewModels = new ObservableCollection<ObservableObject>();
                }
                return _viewModels;
            }
        }
        #endregion View Commands
    }
}
