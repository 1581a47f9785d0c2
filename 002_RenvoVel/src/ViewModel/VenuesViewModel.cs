using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class VenuesViewModel : BaseViewModel
    {
        private string _newVenueName;
        private string _newVenueOwnerName;
        private string _newVenueDataCenter;
        private string _newVenueCulture;
        private string _newVenueTimeZone;
        private bool? _showCreateVenue = false;

        private List<VenueModel> _venues;
        private bool? _isBusyCreate;
        private string _venueFilter;



        public VenuesViewModel(KioskModel model)
        {
            _model = model;
        }

        public override void OnAdded()
        {
            IsBusy = true;
            Venues = null;
            Logger.Venue = null;
            _model.Data.Clear();
            // Marshals onto the UI dispatcher and then immediately onto a pool thread, so the
            // venue request never blocks the UI; IsBusy is cleared on that pool thread after
            // either the success or the failure path.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
                Task.Run(() => {
                       try {
                            // Assigning Venues also resets VenueFilter to null, so a reload always
                            // shows the full list.
                            Venues = _model.Venues();
                            if (_model.Data.System.SelectedVenue != null) {
                                // Re-resolves the remembered venue by Id against the fresh list;
                                // if it no longer exists, this yields null and SwitchVenue returns
                                // without doing anything.
                                _model.Data.System.SelectedVenue = _venues.FirstOrDefault(x => x.Id == _model.Data.System.SelectedVenue.Id);
                                SwitchVenue();
                            }
                        }
                        catch {
                            // With no remembered venue the failure is swallowed and the user stays
                            // on the venue list; with one, the user is offered offline mode or
                            // logged out.
                            if (_model.Data.System.SelectedVenue != null) {
                                // Offline mode is offered only if no offline period has started or
                                // it began less than four days ago; for example, a timestamp two
                                // days old prompts the user, one five days old logs out.
                                if (_model.Data.System.OfflineTimeStamp == null || _model.Data.System.OfflineTimeStamp > DateTimeOffset.Now.AddDays(-4)) //Offline for 4 days
                                    DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_SetOfflineMode"), WorkOffline);
                                else
                                    Logout();
                            }
                        }
                        IsBusy = false;
                    }
                );
            }));
        }

        #region Properties

        /// <summary>
        /// Reads and writes straight through to the shared system data, so the selection survives
        /// this view model and drives SwitchVenue.
        /// </summary>
        public VenueModel SelectedVenue
        {
            get { return _model.Data.System.SelectedVenue; }
            set
            {
                _model.Data.System.SelectedVenue = value;
            }
        }

        public string NewVenueName
        {
            get { return _newVenueName; }
            set {
                _newVenueName = value;
                RaisePropertyChanged(() => NewVenueName);
            }
        }

        public string NewVenueOwnerName
        {
            get { return _newVenueOwnerName; }
            set
            {
                _newVenueOwnerName = value;
                RaisePropertyChanged(() => NewVenueOwnerName);
            }
        }

        public string NewVenueDataCenter
        {
            get { return _newVenueDataCenter; }
            set
            {
                _newVenueDataCenter = value;
                RaisePropertyChanged(() => NewVenueDataCenter);
            }
        }

        public string NewVenueCulture
        {
            get { return _newVenueCulture; }
            set
            {
                _newVenueCulture = value;
                RaisePropertyChanged(() => NewVenueCulture);
            }
        }

        public string NewVenueTimeZone
        {
            get { return _newVenueTimeZone; }
            set
            {
                _newVenueTimeZone = value;
                RaisePropertyChanged(()=> NewVenueTimeZone);
            }
        }


        public bool? ShowCreateVenue
        {
            get { return _showCreateVenue; }
            set {
                _showCreateVenue = value;
                RaisePropertyChanged(()=> ShowCreateVenue);
            }
        }

        public JArray DataCenters => _model.DataCenters;

        public JArray Cultures => _model.Cultures;

        public JArray TimeZones => _model.TimeZones;

        

        /// <summary>
        /// The getter builds a new case-insensitive substring match on each read, e.g. filter
        /// "cafe" keeps "Main Cafe"; with no filter it returns the backing list itself.
        /// </summary>
        public List<VenueModel> Venues
        {
            get
            {
                if (VenueFilter != null && _venues != null)
                    return _venues.Where(x => x.VenueName.ToLower().Contains(VenueFilter.ToLower())).ToList();
                return _venues;
            }
            set {
                _venues = value;
                RaisePropertyChanged(()=> Venues);
                // Clearing the filter raises Venues a second time through the VenueFilter setter.
                VenueFilter = null;
            }
        }

        public bool? IsBusyCreate
        {
            get { return _isBusyCreate; }
            set {
                // Skips the change notification when the value is unchanged.
                if(_isBusyCreate == value) return;
                _isBusyCreate = value;
                RaisePropertyChanged(()=> IsBusyCreate);
            }
        }

        public string VenueFilter
        {
            get { return _venueFilter; }
            set
            {
                _venueFilter = value;
                RaisePropertyChanged(() => VenueFilter);
                // Venues is computed from the filter, so bindings must be told to re-read it
                // whenever the filter changes.
                RaisePropertyChanged(()=> Venues);
            }
        }

        #endregion

        #region Private

        private void SwitchVenue()
        {
            if (_model.Data.System.SelectedVenue == null) return;

            // The switch result has three states: true means switched, null is reported as access
            // denied, and false as a server access failure.
            var switchResult = _model.SwitchVenue(_model.Data.System.SelectedVenue, false);
            if (switchResult == true) {
                var appVersion = Version.Parse(DataGlobals.AppVersion);
                // Version.Parse throws on a malformed version string; when called from OnAdded
                // that exception lands in its catch block.
                Version venueVersion = Version.Parse(_model.Data.System.SelectedVenue.HybridClientVersion);
                if (appVersion != venueVersion) {
                    // Only a lower major, or an equal major with a lower minor, forces an update;
                    // e.g. app 1.2.0 against venue 1.3.0 must update, while 1.2.0 against 1.2.1 or
                    // 1.3.0 against 1.2.0 only gets the optional prompt.
                    if (appVersion.Major < venueVersion.Major || appVersion.Major == venueVersion.Major && appVersion.Minor < venueVersion.Minor)
                        DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_MustUpdateClient"), MustUpdateClient);
                    else
                        DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_UpdateClient"), UpdateClient);
                }
                else
                    StartMain();
            }
            else {
                if (switchResult == null)
                    DialogService.ShowMessage(ResourcesHelper.Get("Dict_AccessDenied"));
                else
                    DialogService.ShowMessage(ResourcesHelper.Get("Dict_MSG_UnableToAccessServerTryAgain"));
            }
        }

        private void CreateNewVenue()
        {
            // Both the name and the owner are required; other fields default from VenueForm.
            if (string.IsNullOrWhiteSpace(NewVenueName) || string.IsNullOrWhiteSpace(NewVenueOwnerName)) return;
            IsBusyCreate = true;
            // The anonymous object's property names come from the view model properties, so
            // renaming them changes what CreateNewVenue receives.
            var task = Task<object>.Factory.StartNew(() => _model.CreateNewVenue(new {
                NewVenueName,
                NewVenueDataCenter,
                NewVenueCulture,
                NewVenueTimeZone,
                NewVenueOwnerName
            }));
            // Runs after the task whether it succeeded or faulted; a faulted task rethrows from
            // Result into the catch block below.
            task.ContinueWith(task1 => {
                try {
                    dynamic iVenueResult = task1.Result;
                    // A missing PrivateCode falls back to "GeneralError", which gives the message
                    // key "Dict_Err_GeneralError".
                    string venueResult = (string) iVenueResult.PrivateCode ?? "GeneralError";

                    if (venueResult == "VenueCreated") {
                        Venues = _model.Venues();
                        // Toggling closes the form that VenueForm opened.
                        ShowCreateVenue = !ShowCreateVenue;
                    }
                    else {
                        DialogService.ShowMessage(ResourcesHelper.Get("Dict_Err_" + venueResult));
                    }
                }
                catch (Exception e) {
                    Logger.WriteMessage("VenuesViewModel.CreateNewVenue()", e);
                    DialogService.ShowMessage(ResourcesHelper.Get("Dict_MSG_UnableToAccessServerTryAgain"));
                }
                finally {
                    // Always cleared, so the Logout and form commands are re-enabled even after an
                    // error.
                    IsBusyCreate = false;
                }
            });
        }

        private void VenueForm()
        {
            NewVenueName = null;
            NewVenueOwnerName = null;
            // Each picker defaults to its first entry; indexing an empty array here throws.
            NewVenueDataCenter = DataCenters[0].ToString();
            NewVenueCulture = Cultures[0].ToString();
            NewVenueTimeZone = TimeZones[0].ToString();
            // Negating a null bool? yields null, so the toggle relies on the field starting as
            // false.
            ShowCreateVenue = !ShowCreateVenue;
        }

        private void StartMain()
        {
            // Keeps the earliest offline timestamp while offline and clears it once online;
            // OnAdded uses this timestamp for its four-day limit.
            if (DataGlobals.IsOfflineMode == true && _model.Data.System.OfflineTimeStamp == null)
                _model.Data.System.OfflineTimeStamp = _model.Now();
            else if (DataGlobals.IsOfflineMode != true)
                _model.Data.System.OfflineTimeStamp = null;

            // Persists the system data before navigating, so the selected venue and timestamp are
            // stored when the main page loads.
            _model.SyncAndSaveData<SystemModel>(false);
            App.Messenger.NotifyColleagues("Goto Application Page", App.ApplicationPageEnum.Main);
            Logger.Venue = _model.Data.System.SelectedVenue.VenueName;
        }

        private void Logout()
        {
            // Replaces the system data with a new SystemModel built from the current one, then
            // saves it.
            _model.Data.System = new SystemModel(_model.Data.System);
            _model.SyncAndSaveData<SystemModel>(false);
            App.Messenger.NotifyColleagues("Goto Application Page", App.ApplicationPageEnum.Login);
            Logger.Venue = null;
            Logger.User = null;
        }

        private void UpdateClient(DialogDTO obj)
        {
            // A declined or dismissed optional update continues into the main page with the older
            // client.
            if (obj != null && obj.Result)
                UpdateApplication();
            else
                StartMain();
        }

        private void MustUpdateClient(DialogDTO obj)
        {
            // Declining a mandatory update does nothing, so the user stays on the venue page.
            if (obj != null && obj.Result) {
                // The local folder is deleted before the updater starts.
                _model.DeleteLocalFolder(true);
                UpdateApplication();
            }
        }

        static void UpdateApplication()
        {
            // Start Update
            string path = System.IO.Path.Combine(Environment.CurrentDirectory, "VersionUpdater\\VersionUpdater.exe");
            // If the updater is absent or fails to start, the process still exits below.
            if (System.IO.File.Exists(path)) {
                try {
                    // The "runas" verb asks the shell to start the updater elevated.
                    var prc = new Process {
                        StartInfo = { Verb = "runas", FileName = path, Arguments = "065740 334" }
                    };

                    prc.Start();
                    // Gives the started updater a brief moment before this process terminates.
                    Thread.Sleep(100);
                }
                catch { }
            }

            // Exit
            Environment.Exit(1);
        }

        void WorkOffline(DialogDTO obj)
        {
            // Accepting sets the global offline flag before switching, so StartMain records the
            // offline timestamp.
            if (obj != null && obj.Result) {
                DataGlobals.IsOfflineMode = true;
                SwitchVenue();
            }
            else {
                //Close App
                Environment.Exit(1);
            }
        }

        #endregion

        #region ICommand

        /// <summary>
        /// SelectVenueCommand is used to switch to the selected Venue and is run as a background task
        /// </summary>
        public ICommand SelectVenueCommand
        {
            get
            {
                return _selectVenueCommand ?? (_selectVenueCommand = new RelayCommand(() =>
                {
                    // Prevents a second switch from starting while one is running or while OnAdded
                    // is still loading.
                    if (IsBusy) return;
                    IsBusy = true;
                    Task.Factory.StartNew(() =>
                    {
                        // Runs on a pool thread and uses whichever venue the view has bound into
                        // SelectedVenue.
                        SwitchVenue();
                        IsBusy = false;
                    });
                }));
            }
        }

        /// <summary>
        /// LogoutCommand is used to notify the Login class to load the LoginView and exit its own view (in this case, VenueView)
        /// </summary>
        public ICommand LogoutCommand
        {
            get { return _logoutCommand ?? (_logoutCommand = new RelayCommand(() => {
                // Logout is blocked while a load, switch or venue creation is in progress.
                if (IsBusy || IsBusyCreate == true) return;
                Logout();
            })); }
        }

        public ICommand CreateNewVenueCommand
        {
            get { return _createNewVenueCommand ?? (_createNewVenueCommand =new RelayCommand(CreateNewVenue)); }
        }

        public ICommand VenueFormCommand
        {
            get { return _venueFormCommand ??(_venueFormCommand = new RelayCommand(() =>
            {
                // Blocked while busy, so the form cannot be reset during a pending creation.
                if (IsBusy || IsBusyCreate == true) return;
                VenueForm();
            })); }
        }

        /// <summary>
        /// Each command is created on first access and then reused, so bindings always see the same
        /// instance.
        /// </summary>
        private RelayCommand _selectVenueCommand;
        private RelayCommand _logoutCommand;
        private RelayCommand _createNewVenueCommand;
        private RelayCommand _venueFormCommand;

        #endregion
    }
}
