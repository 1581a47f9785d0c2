/*
 * Hosts the kiosk's main window content, holding one page view model at a time in ViewModels and
 * opening modal dialogs on request. The constructor creates the shared model and subscribes to two
 * messenger channels: page-change messages are passed to the UI dispatcher and run through
 * ActivePage, and dialog requests open the matching dialog there. Page view models are built on
 * pool threads and cached by type, so a page that is returned to reuses its earlier instance.
 * DataGlobals is shared static state: InitDataGlobals resets it, and the dialog handlers set a bit
 * in OpenWindows while each dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using MVVM_Dialogs.Service;
using RenvoVel.Helpers;
using RenvoVel.Helpers.Controls;
using RenvoVel.Model;

namespace RenvoVel.ViewModel {
    internal class MainWindowViewModel : BaseViewModel {

        #region Integration //////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Applies the culture name stored in the model to WPF element language, to the current
        /// thread's formatting and UI cultures, and to the localization resources. An unknown
        /// culture name makes the CultureInfo constructor throw.
        /// </summary>
        internal void SetCultureInfo() {
            string culture = _model.Data.System.CultureInfo;

            // Overrides the default Language for all FrameworkElements, so bindings without their
            // own Language format values with this culture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof (FrameworkElement),
            new FrameworkPropertyMetadata(
                XmlLanguage.GetLanguage(culture)));

            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(
                culture);
            Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(
                culture);

            // The current localization dictionary is picked out only by having more than 200 keys,
            // and the file for the new culture is added in its place. For example, "de-DE" loads
            // Resources\Localization\de-DE.xaml, relative to the application.
            ResourceDictionary resources = Application.Current.Resources;

            //remove Localization
            resources.MergedDictionaries.Remove(resources.MergedDictionaries.FirstOrDefault(x => x.Keys.Count > 200));
            //add Localization
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri(string.Format("Resources\\Localization\\{0}.xaml", culture),
                UriKind.Relative);
            resources.MergedDictionaries.Add(dict);
        }

        internal void SetAppVersion(string appVersion) {
            DataGlobals.AppVersion = appVersion;
        }

        /// <summary>
        /// Clears the shared globals to null, and OpenWindows to 0, meaning no dialog bit is set.
        /// </summary>
        internal void InitDataGlobals() {
            DataGlobals.AppVersion = null;
            DataGlobals.IsFullScreen = null;
            DataGlobals.LoadingLive = null;
            DataGlobals.IsLive = null;
            DataGlobals.Clock = null;
            DataGlobals.IsBroadcastSync = null;
            DataGlobals.IsSync = null;
            DataGlobals.IsOfflineMode = null;

            DataGlobals.OpenWindows = 0;

            DataGlobals.LastKeepAlive = null;

            DataGlobals.SyncRequestDateTime = null;
            DataGlobals.SyncLogDateTime = null;
            DataGlobals.SyncDoneDateTime = null;
            DataGlobals.SyncBroadcastDateTime = null;

            DataGlobals.DeviceId = null;
            DataGlobals.SyncDataTimerStatus = null;
            DataGlobals.SyncDataTimerDateTime = null;
            DataGlobals.HubStatus = null;
        }
        #endregion

        #region Build Application ////////////////////////////////////////////////////////////////
        private ObservableCollection<ObservableObject> _viewModels;

        /// <summary>
        /// Created on first read. The rest of this class treats index 0 as the current page.
        /// </summary>
        public ObservableCollection<ObservableObject> ViewModels {
            get {
                if (this._viewModels == null)
                    this._viewModels = new ObservableCollection<ObservableObject>();
                return this._viewModels;
            }
        }

        /// <summary>
        /// One instance per page type, built with _model on first request and kept for reuse.
        /// </summary>
        private Dictionary<Type, ObservableObject> _viewModelsCollection = new Dictionary<Type, ObservableObject>();

        // Counts the page loads started; only the last one's page is added (UI thread only).
        private int _pageRequest;

        public MainWindowViewModel() {
            _model = new KioskModel();

            dialogService = ServiceLocator.Resolve<IDialogService>();

            // The handler can be called from any thread, so the page change is queued to the UI
            // dispatcher.
            App.Messenger.Register<App.ApplicationPageEnum>(
                "Goto Application Page", (page) => {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(() => { this.ActivePage = page; }));
                });

            // Each branch below follows the same pattern on the UI thread: build the dialog's view
            // model, set its OpenWindows bit, show it modally, clear the bit, reactivate the main
            // window, then report back. Requests for any other view model type are ignored.
            App.Messenger.Register<DialogServiceRequest>("Show dialog", (x) => {
                if (x.ViewModel == typeof (MessageBoxKioskViewModel)) {
                    // The message box is queued at Normal priority, which runs before the Loaded
                    // priority used by the other dialogs.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                        MessageBoxKioskViewModel messageBoxKioskViewModel = new MessageBoxKioskViewModel((DialogDTO) x.RequestParam);
                        // ShowDialog blocks until the dialog closes, so the bit stays set for
                        // exactly that time. If the login dialog (2) is opened while a message box
                        // (1) is open, OpenWindows reads 3.
                        DataGlobals.OpenWindows |= 1;
                        dialogService.ShowDialog<MessageBoxKiosk>(this, messageBoxKioskViewModel);
                        DataGlobals.OpenWindows &= ~1;
                        Application.Current.MainWindow.Activate();

                        // The message box callback receives the dialog's DTO, not the request.
                        if(x.DialogCallback != null)
                            x.DialogCallback(messageBoxKioskViewModel.Dto);
                    }));
                }
                else if (x.ViewModel == typeof (EmployeeLoginViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            EmployeeLoginViewModel employeeLoginViewModel = new EmployeeLoginViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 2;
                            dialogService.ShowDialog<EmployeeLogin>(this, employeeLoginViewModel);
                            DataGlobals.OpenWindows &= ~2;
                            Application.Current.MainWindow.Activate();

                            // Result is written before Callback runs, so the callback receives the
                            // same request object with the outcome filled in.
                            x.Result = employeeLoginViewModel.EmployeeLoginResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
                else if (x.ViewModel == typeof (SendMessageViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            SendMessageViewModel sendMessageViewModel = new SendMessageViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 4;
                            dialogService.ShowDialog<SendMessage>(this, sendMessageViewModel);
                            DataGlobals.OpenWindows &= ~4;
                            Application.Current.MainWindow.Activate();

                            x.Result = sendMessageViewModel.SendMessageResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
                else if (x.ViewModel == typeof (PartiesManagerViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            PartiesManagerViewModel partiesManagerViewModel = new PartiesManagerViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 8;
                            dialogService.ShowDialog<PartiesManager>(this, partiesManagerViewModel);
                            DataGlobals.OpenWindows &= ~8;
                            Application.Current.MainWindow.Activate();

                            x.Result = partiesManagerViewModel.PartiesManagerResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
                else if (x.ViewModel == typeof (EventManagerViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            EventManagerViewModel eventManagerViewModel = new EventManagerViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 16;
                            dialogService.ShowDialog<Helpers.Controls.EventManager>(this, eventManagerViewModel);
                            DataGlobals.OpenWindows &= ~16;
                            Application.Current.MainWindow.Activate();

                            x.Result = eventManagerViewModel.EventManagerResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
                else if (x.ViewModel == typeof (SyncLoadingViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            // This dialog sets no Result and calls no callback.
                            SyncLoadingViewModel syncLoadingViewModel = new SyncLoadingViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 32;
                            dialogService.ShowDialog<SyncLoading>(this, syncLoadingViewModel);
                            DataGlobals.OpenWindows &= ~32;
                            Application.Current.MainWindow.Activate();
                        }));
                }
                else if (x.ViewModel == typeof (SystemNotificationsViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            SystemNotificationsViewModel systemNotificationsViewModel = new SystemNotificationsViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 64;
                            dialogService.ShowDialog<SystemNotifications>(this, systemNotificationsViewModel);
                            DataGlobals.OpenWindows &= ~64;
                            Application.Current.MainWindow.Activate();

                            x.Result = systemNotificationsViewModel.SystemNotificationsResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
                else if (x.ViewModel == typeof (NetworkStatusViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            NetworkStatusViewModel networkStatusViewModel = new NetworkStatusViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 128;
                            dialogService.ShowDialog<NetworkStatus>(this, networkStatusViewModel);
                            DataGlobals.OpenWindows &= ~128;
                            Application.Current.MainWindow.Activate();

                            x.Result = networkStatusViewModel.NetworkStatusResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
                else if (x.ViewModel == typeof (InvitationSummaryViewModel)) {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                        new Action(() => {
                            InvitationSummaryViewModel invitationSummaryViewModel = new InvitationSummaryViewModel(x.Model, x.RequestParam);
                            DataGlobals.OpenWindows |= 256;
                            dialogService.ShowDialog<InvitationSummary>(this, invitationSummaryViewModel);
                            DataGlobals.OpenWindows &= ~256;
                            Application.Current.MainWindow.Activate();

                            x.Result = invitationSummaryViewModel.InvitationSummaryResult;
                            if (x.Callback != null)
                                x.Callback(x);
                        }));
                }
            });
        }

        /// <summary>
        /// Write-only. If the current page has AllowViewModelChange false, a message is shown and
        /// the page stays. Otherwise, or when no page is shown, the old page is unloaded before the
        /// new one loads.
        /// </summary>
        private App.ApplicationPageEnum ActivePage {
            set {
                if (ViewModels.Count > 0) {
                    var viewModelBase = (ViewModels[0] as BaseViewModel);
                    if (viewModelBase.AllowViewModelChange) {
                        UnloadPage();
                        LoadPage(value);
                    } else
                        Helpers.DialogService.ShowMessage("You cannot change views!!!");
                }
                else {
                    UnloadPage();
                    LoadPage(value);
                }
            }
        }

        /// <summary>
        /// Returns the cached instance for the type, creating it through the constructor that takes
        /// the model on first use.
        /// </summary>
        private ObservableObject ViewModelBuilder(Type type) {
            // Builds run on pool threads and UnloadPage reads on the UI thread, so the cache is
            // used under its lock.
            lock (this._viewModelsCollection) {
                if (!this._viewModelsCollection.ContainsKey(type))
                    this._viewModelsCollection[type] = (ObservableObject) Activator.CreateInstance(type,
                        this._model);
                return this._viewModelsCollection[type];
            }
        }

        /// <summary>
        /// Builds or fetches the page view model off the UI thread, then adds it on the UI thread.
        /// A page value outside the three cases builds nothing, so ViewModels stays empty.
        /// </summary>
        private void LoadPage(App.ApplicationPageEnum page) {
            // Trace: LoadPage(Venues) takes request 1, then LoadPage(Main) takes 2 before the
            // first add runs. When the first add runs, 1 differs from 2, so only Main is added.
            var request = ++this._pageRequest;
            var newPageTask = Task.Run(() => {
                switch (page) {
                case App.ApplicationPageEnum.Login:
                    return ViewModelBuilder(typeof (LoginViewModel));
                case App.ApplicationPageEnum.Venues:
                    return ViewModelBuilder(typeof (VenuesViewModel));
                case App.ApplicationPageEnum.Main:
                    return ViewModelBuilder(typeof (MainViewModel));
                default:
                    return null;
                }
            });

            newPageTask.ContinueWith((task) => {
                // A null result, from the default case, ends the load here without adding any
                // page.
                if (task.Result == null)
                    return;
                
                // OnAdded and the collection change run on the UI thread, because the bound
                // collection has to change there. Until this runs, ViewModels stays empty. A page
                // asked for later replaces this one, so this one is then not added.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,
                    new Action(() => {
                        if (request != this._pageRequest)
                            return;
                        ((BaseViewModel) task.Result).OnAdded();
                        this.ViewModels.Add(task.Result);
                    }));
            });
        }

        /// <summary>
        /// Calls OnRemoved on the current page and then empties ViewModels. A page found in the
        /// cache keeps its instance for later reuse. Only one not in the cache is disposed.
        /// </summary>
        private void UnloadPage() {
            // With no page shown there is nothing to remove, such as on the first load.
            if (ViewModels.Count == 0)
                return;
            var viewModel = (ViewModels[0] as BaseViewModel);
            // An entry that is not a BaseViewModel is left in ViewModels, because this return
            // comes before Clear.
            if (viewModel == null)
                return;
            viewModel.OnRemoved();
            lock (this._viewModelsCollection) {
                if (!this._viewModelsCollection.ContainsKey(viewModel.GetType())) {
                    viewModel.Dispose();
                    viewModel = null;
                }
            }
            ViewModels.Clear();
        }

        /// <summary>
        /// Resolved once in the constructor and used for every modal dialog, with this view model
        /// as owner.
        /// </summary>
        private readonly IDialogService dialogService;
        #endregion
    }
}
