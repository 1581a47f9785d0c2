using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// The tables settings page (TablesSettingsMainView): hosts its sub-pages, the venue's tables
    /// (TablesSettings_Main) and their layout (TablesSettings_Layout), like the other main pages.
    /// </summary>
    internal class TablesSettingsMainViewModel : BaseViewModel
    {
        /// <summary>
        /// One page model per type, built once and reused when its tab is opened again.
        /// </summary>
        private readonly Dictionary<Type, ObservableObject> _viewModelsCollection = new Dictionary<Type, ObservableObject>();
        private ObservableCollection<ObservableObject> _viewModels;
        private RelayCommand<string> _setActivePageCommand;
        // Counts the page loads started; only the last one's page is added (UI thread only).
        private int _pageRequest;

        public TablesSettingsMainViewModel(KioskModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Runs when this section is shown: sets the header and opens tab "1".
        /// </summary>
        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_TablesSettings");
            SetActivePage();
        }

        /// <summary>
        /// The page model shown, at index 0.
        /// </summary>
        public ObservableCollection<ObservableObject> ViewModels
        {
            get
            {
                if (_viewModels == null)
                    _viewModels = new ObservableCollection<ObservableObject>();
                return _viewModels;
            }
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

        /// <summary>
        /// Ignored while a slider is open; a value other than "1" or "2" only shows a system notice.
        /// </summary>
        private void SetActivePage(string page = "1")
        {
            if (_model.IsSliderOpen)
                return;

            if (page == "1") ActivePage = App.ApplicationPageEnum.TablesSettings_Main;
            else if (page == "2") ActivePage = App.ApplicationPageEnum.TablesSettings_Layout;
            else
                _model.AddToast(page, ToastsTypes.SystemToast);
        }

        private App.ApplicationPageEnum ActivePage
        {
            set
            {
                if (ViewModels.Count > 0 && !((BaseViewModel)ViewModels[0]).AllowViewModelChange)
                {
                    DialogService.ShowMessage("You cannot change views!!!");
                    return;
                }
                UnloadPage();
                LoadPage(value);
            }
        }

        private ObservableObject ViewModelBuilder(Type type)
        {
            // Builds run on pool threads, so the cache is used under its lock.
            lock (_viewModelsCollection)
            {
                if (!_viewModelsCollection.ContainsKey(type))
                    _viewModelsCollection[type] = (ObservableObject)Activator.CreateInstance(type, _model);
                return _viewModelsCollection[type];
            }
        }

        /// <summary>
        /// The page model is built on a worker thread and added through the dispatcher, since
        /// ViewModels is bound to the UI. Only the page asked for last is added; an earlier one still
        /// loading is then not added.
        /// </summary>
        private void LoadPage(App.ApplicationPageEnum page)
        {
            var request = ++_pageRequest;
            var task = System.Threading.Tasks.Task.Run(() =>
            {
                switch (page)
                {
                    case App.ApplicationPageEnum.TablesSettings_Main:
                        return ViewModelBuilder(typeof(SettingsTablesViewModel));
                    case App.ApplicationPageEnum.TablesSettings_Layout:
                        return ViewModelBuilder(typeof(TablesLayoutViewModel));
                    default:
                        return null;
                }
            });

            task.ContinueWith(task1 =>
            {
                if (task1.Result == null) return;
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    if (request != _pageRequest) return;
                    ((BaseViewModel)task1.Result).OnAdded();
                    ViewModels.Add(task1.Result);
                }));
            });
        }

        /// <summary>
        /// Cached page models are kept, not disposed, so a return visit reuses them.
        /// </summary>
        private void UnloadPage()
        {
            if (ViewModels.Count == 0) return;
            ((BaseViewModel)ViewModels[0]).OnRemoved();
            ViewModels.Clear();
        }
    }
}
