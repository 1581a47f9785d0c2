/*
 * Runs a two-sided patron merge screen. The user searches for and picks a "from" record and an
 * "into" record, and a combined proposal is built from the two. The proposal is edited through
 * validated properties, and MergeCommand then hands it to the model. Searches, record loads and
 * the merge each run on their own lazily created BackgroundWorker, so model calls stay off the UI
 * thread and a second request of the same kind is dropped while one is still running. The string
 * keys "from" and "into" choose which side's list, selection and counters a call touches.
 * MergePatron exists only once both sides are loaded, and Name, Email and DateOfBirth write
 * straight into it.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class PatronsMergeViewModel : ValidatableViewModelBase
    {
        #region Background workers
        /// <summary>
        /// Each worker is created on first use and reused after that. Its DoWork handler only
        /// forwards the argument, so the called method runs on a worker thread and sets bound
        /// properties from there.
        /// </summary>
        private BackgroundWorker _workerGetPatrons;
        private BackgroundWorker _workerGetPatron;
        private BackgroundWorker _workerMergePatrons;
        /// <summary>
        /// The argument is the side key string that SearchPatronCommand passes in, cast back to
        /// string for GetPatrons.
        /// </summary>
        private BackgroundWorker WorkerGetPatrons
        {
            get
            {
                if (_workerGetPatrons == null)
                {
                    _workerGetPatrons = new BackgroundWorker();
                    _workerGetPatrons.DoWork += delegate(object sender, DoWorkEventArgs args)
                    {
                        GetPatrons((string)args.Argument);
                    };
                }

                return _workerGetPatrons;
            }
        }

        /// <summary>
        /// The argument is whatever AddMergeCommand receives, passed on untyped so that GetPatron
        /// can read it as a dynamic pair of side key and picked item.
        /// </summary>
        private BackgroundWorker WorkerGetPatron
        {
            get
            {
                if (_workerGetPatron == null)
                {
                    _workerGetPatron = new BackgroundWorker();
                    _workerGetPatron.DoWork += delegate(object sender, DoWorkEventArgs args)
                    {
                        GetPatron(args.Argument);
                    };
                }

                return _workerGetPatron;
            }
        }

        /// <summary>
        /// The argument is the JObject built by MergeCommand, which MergePatrons reads back field
        /// by field.
        /// </summary>
        private BackgroundWorker WorkerMergePatrons
        {
            get
            {
                if (_workerMergePatrons == null)
                {
                    _workerMergePatrons = new BackgroundWorker();
                    _workerMergePatrons.DoWork += delegate(object sender, DoWorkEventArgs args)
                    {
                        MergePatrons(args.Argument);
                    };
                }

                return _workerMergePatrons;
            }
        }
        #endregion

        #region Ctor

        /// <summary>
        /// Validation rules are registered before any property is set. Status, gender and promoter
        /// lists are read from the model once, here, and the promoter list is filtered to the
        /// Promoter employee group.
        /// </summary>
        public PatronsMergeViewModel(KioskModel model)
        {
            _model = model;
            ConfigureValidationRules();

            MemberStatuses = _model.Data.Metadata.MemberStatuses;
            Genders = _model.Data.Metadata.Genders;
            Promoters = _model.GetEmployees(EmployeeGroups.Promoter); // Promoters
        }

        public override void OnAdded()
        {
        }

        #endregion

        #region Properties

        #region Lists
        /// <summary>
        /// Search results for the "from" side. The list is always replaced as a whole rather than
        /// changed in place, so the setter's change notification is what refreshes the view.
        /// </summary>
        private List<PatronDTO> _fromPatrons;
        public List<PatronDTO> FromPatrons
        {
            get
            {
                return _fromPatrons;
            }
            set
            {
                _fromPatrons = value;
                RaisePropertyChanged(() => FromPatrons);
            }
        }

        private List<PatronDTO> _intoPatrons;
        public List<PatronDTO> IntoPatrons
        {
            get
            {
                return _intoPatrons;
            }
            set
            {
                _intoPatrons = value;
                RaisePropertyChanged(() => IntoPatrons);
            }
        }
        public List<MetadataBaseDTO> PatronStatuses { get; set; }
        public List<MetadataBaseDTO> MemberStatuses { get; set; }
        public List<MetadataBaseDTO> Genders { get; set; }
        public List<EmployeeDTO> Promoters { get; set; }
        #endregion

        #region Patrons
        /// <summary>
        /// The source side of the merge. Its Id is sent as FromId, and its fields only fill the
        /// gaps that IntoPatron leaves null in the proposal.
        /// </summary>
        private PatronDTO _fromPatron;
        public PatronDTO FromPatron
        {
            get
            {
                return _fromPatron;
            }
            set
            {
                _fromPatron = value;
                RaisePropertyChanged(() => FromPatron);
            }
        }
        #endregion

        #region Search For Patron
        /// <summary>
        /// Search text for the "from" side. GetFilters reads the backing field directly, and
        /// ClearPatronSearch empties it after a pick, a merge or a clear.
        /// </summary>
        private string _searchFromPatron = string.Empty;
        public string SearchFromPatron
        {
            get
            {
                return _searchFromPatron;
            }
            set
            {
                _searchFromPatron = value;
                RaisePropertyChanged(() => SearchFromPatron);
            }
        }

        /// <summary>
        /// Number of results actually returned, which is the total capped at the page size of 100
        /// used by GetPatrons. The equality check skips notifications when the value is unchanged.
        /// </summary>
        private int _searchFromCount;
        public int SearchFromCount
        {
            get
            {
                return _searchFromCount;
            }

            set
            {
                if (_searchFromCount == value)
                {
                    return;
                }

                _searchFromCount = value;
                RaisePropertyChanged(() => SearchFromCount);
            }
        }

        /// <summary>
        /// Total number of matches that the model reports through the ref count, which can be
        /// larger than the returned page.
        /// </summary>
        private int _searchFromTotal;
        public int SearchFromTotal
        {
            get
            {
                return _searchFromTotal;
            }

            set
            {
                if (_searchFromTotal == value)
                {
                    return;
                }

                _searchFromTotal = value;
                RaisePropertyChanged(() => SearchFromTotal);
            }
        }

        /// <summary>
        /// GetPatrons lowers this to false once a "from" search has finished.
        /// </summary>
        private bool? _isSearchFromBusy;
        public bool? IsSearchFromBusy
        {
            get
            {
                return _isSearchFromBusy;
            }

            set
            {
                if (_isSearchFromBusy == value)
                {
                    return;
                }

                _isSearchFromBusy = value;
                RaisePropertyChanged(() => IsSearchFromBusy);
            }
        }
        #endregion

        #region Patrons
        /// <summary>
        /// The surviving side of the merge. Its Id is sent as IntoId, it is the base passed to
        /// ToServerModel, and its non-null fields win over FromPatron's in the proposal.
        /// </summary>
        private PatronDTO _intoPatron;
        public PatronDTO IntoPatron
        {
            get
            {
                return _intoPatron;
            }
            set
            {
                _intoPatron = value;
                RaisePropertyChanged(() => IntoPatron);
            }
        }
        #endregion

        #region Search For Patron
        /// <summary>
        /// Search text for the "into" side, handled exactly like SearchFromPatron.
        /// </summary>
        private string _searchIntoPatron = string.Empty;
        public string SearchIntoPatron
        {
            get
            {
                return _searchIntoPatron;
            }
            set
            {
                _searchIntoPatron = value;
                RaisePropertyChanged(() => SearchIntoPatron);
            }
        }

        /// <summary>
        /// Counterparts of the "from" counters and busy flag, set by GetPatrons when the key is
        /// "into".
        /// </summary>
        private int _searchIntoCount;
        public int SearchIntoCount
        {
            get
            {
                return _searchIntoCount;
            }

            set
            {
                if (_searchIntoCount == value)
                {
                    return;
                }

                _searchIntoCount = value;
                RaisePropertyChanged(() => SearchIntoCount);
            }
        }

        private int _searchIntoTotal;
        public int SearchIntoTotal
        {
            get
            {
                return _searchIntoTotal;
            }

            set
            {
                if (_searchIntoTotal == value)
                {
                    return;
                }

                _searchIntoTotal = value;
                RaisePropertyChanged(() => SearchIntoTotal);
            }
        }

        private bool? _isSearchIntoBusy;
        public bool? IsSearchIntoBusy
        {
            get
            {
                return _isSearchIntoBusy;
            }

            set
            {
                if (_isSearchIntoBusy == value)
                {
                    return;
                }

                _isSearchIntoBusy = value;
                RaisePropertyChanged(() => IsSearchIntoBusy);
            }
        }
        #endregion

        #region New Patron With Merge data
        /// <summary>
        /// Name, DateOfBirth and Email read from _mergePatron, so their notifications are raised
        /// here too. Validator.Reset drops errors from an earlier proposal, so a new or null
        /// proposal starts with no errors shown.
        /// </summary>
        private PatronDTO _mergePatron;
        public PatronDTO MergePatron
        {
            get
            {
                return _mergePatron;
            }
            set
            {
                _mergePatron = value;
                RaisePropertyChanged(() => MergePatron);
                RaisePropertyChanged(() => DateOfBirth);
                RaisePropertyChanged(() => Name);
                RaisePropertyChanged(() => Email);
                Validator.Reset();
            }
        }

        /// <summary>
        /// The stored value is a DateTimeOffset, but the view sees only its date part. The setter
        /// writes straight into the proposal, so it only makes sense while one exists.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get
            {
                if (_mergePatron != null && _mergePatron.DateOfBirth != null)
                {
                    return _mergePatron.DateOfBirth.Value.Date;
                }

                return null;
            }
            set
            {
                if (value == null)
                {
                    _mergePatron.DateOfBirth = null;
                }
                else
                {
                    // The picked date is stored with a zero offset. For example, 1990-05-17
                    // becomes 1990-05-17 00:00 +00:00.
                    _mergePatron.DateOfBirth = new DateTimeOffset(value.Value, TimeSpan.Zero);
                }

                RaisePropertyChanged(() => DateOfBirth);
                Validator.Validate(() => DateOfBirth);
            }
        }

        /// <summary>
        /// Bound to the required-name rule. The setter validates right away so the error shows as
        /// the user types.
        /// </summary>
        public string Name
        {
            get
            {
                if (_mergePatron != null)
                {
                    return _mergePatron.Name;
                }

                return null;
            }
            set
            {
                _mergePatron.Name = value;
                RaisePropertyChanged(() => Name);
                Validator.Validate(() => Name);
            }
        }

        /// <summary>
        /// Checked against the email pattern in ConfigureValidationRules each time it is set. An
        /// empty value counts as valid.
        /// </summary>
        public string Email
        {
            get
            {
                if (_mergePatron != null)
                {
                    return _mergePatron.Email;
                }

                return null;
            }
            set
            {
                _mergePatron.Email = value;
                RaisePropertyChanged(() => Email);
                Validator.Validate(() => Email);
            }
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches one page of up to 100 patrons for the given side. The ref count starts at 0 and
        /// is filled by the model with the total number of matches. For example, a total of 250
        /// sets Total to 250 and Count to 100, while a total of 37 sets both to 37. Any key other
        /// than "from" or "into" does nothing.
        /// </summary>
        private void GetPatrons(string str)
        {
            int pageSize = 100;
            int? count = 0;
            if (str == "from")
            {
                FromPatrons = _model.GetPatronsList(ref count, GetFilters(str), pageSize);
                SearchFromTotal = count.Value;
                SearchFromCount = count < pageSize && count.HasValue ? count.Value : pageSize;
                IsSearchFromBusy = false;
            }
            else if (str == "into")
            {
                IntoPatrons = _model.GetPatronsList(ref count, GetFilters(str), pageSize);
                SearchIntoTotal = count.Value;
                SearchIntoCount = count < pageSize && count.HasValue ? count.Value : pageSize;
                IsSearchIntoBusy = false;
            }
        }

        /// <summary>
        /// obj is a pair: obj[0] is the side key and obj[1] is the picked list item, whose Id is
        /// used to load the full record. That side's search is then cleared. Once both sides are
        /// loaded, a fresh proposal replaces MergePatron, which discards any edits made to the
        /// previous proposal.
        /// </summary>
        private void GetPatron(dynamic obj)
        {
            if (obj[0] == "from")
            {
                FromPatron = _model.GetPatron((Guid)obj[1].Id);
            }
            else if (obj[0] == "into")
            {
                IntoPatron = _model.GetPatron((Guid)obj[1].Id);
            }

            ClearPatronSearch(obj[0]);

            if (FromPatron != null && IntoPatron != null)
            {
                // Comments are concatenated instead of chosen, with the into text first. For
                // example, "VIP" and "Likes jazz" become "VIP", a newline, then "Likes jazz". If
                // into has no comments, only "Likes jazz" is kept.
                string comments = IntoPatron.Comments;
                if (!string.IsNullOrEmpty(FromPatron.Comments))
                {
                    if (string.IsNullOrEmpty(comments))
                    {
                        comments = FromPatron.Comments;
                    }
                    else
                    {
                        comments += Environment.NewLine + FromPatron.Comments;
                    }
                }

                // Every other field takes the into value unless it is null, and only then falls
                // back to the from value. An empty string is not null, so an empty into Name still
                // beats a filled from Name.
                MergePatron = new PatronDTO()
                {
                    Name = IntoPatron.Name ?? FromPatron.Name,
                    PhoneNumber = IntoPatron.PhoneNumber ?? FromPatron.PhoneNumber,
                    GenderDTO = IntoPatron.GenderDTO ?? FromPatron.GenderDTO,
                    Email = IntoPatron.Email ?? FromPatron.Email,
                    Promoter = IntoPatron.Promoter ?? FromPatron.Promoter,
                    PatronStatus = IntoPatron.PatronStatus ?? FromPatron.PatronStatus,
                    MemberStatus = IntoPatron.MemberStatus ?? FromPatron.MemberStatus,
                    DateOfBirth = IntoPatron.DateOfBirth != null ? IntoPatron.DateOfBirth : FromPatron.DateOfBirth,
                    Comments = comments,
                    Rank = IntoPatron.Rank != null ? IntoPatron.Rank : FromPatron.Rank,
                    Facebook = IntoPatron.Facebook ?? FromPatron.Facebook,
                    GooglePlus = IntoPatron.GooglePlus ?? FromPatron.GooglePlus,
                    Twitter = IntoPatron.Twitter ?? FromPatron.Twitter,
                    Instagram = IntoPatron.Instagram ?? FromPatron.Instagram,
                    Address = IntoPatron.Address ?? FromPatron.Address,
                    City = IntoPatron.City ?? FromPatron.City,
                    State = IntoPatron.State ?? FromPatron.State,
                    ZipCode = IntoPatron.ZipCode ?? FromPatron.ZipCode
                };
            }
        }

        /// <summary>
        /// Reads back the fields by the names MergeCommand gave them in its JObject, then asks the
        /// model to perform the merge.
        /// </summary>
        private void MergePatrons(dynamic obj)
        {
            Guid fromId = obj.FromId;
            Guid intoId = obj.IntoId;
            JObject entity = obj.Entity;
            bool edit = obj.IsEdit;

            try
            {
                // The edit tab number is passed to the model as an int along with both ids and the
                // server-side entity.
                _model.Merge(fromId, intoId, entity, (int)PatronTabs.Edit);

                // Both sides and the proposal are cleared only after the server call returns, so
                // a failed merge keeps them for another try; IsBusy is lowered last.
                FromPatron = null;
                IntoPatron = null;
                MergePatron = null;
                ClearPatronSearch("from,into");
            }
            catch (Exception e)
            {
                // On failure the error is logged and a toast is shown. The early return also skips
                // opening the slider, while finally still lowers IsBusy.
                Logger.WriteMessage("PatronsMergeViewModel.MergePatrons()", e);
                _model.AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);
                return;
            }
            finally
            {
                // This runs on success and on failure alike, so the busy state raised by
                // MergeCommand is always released.
                IsBusy = false;
            }

            // Only after a successful merge, and only when the "edit" variant was chosen, the
            // surviving record opens in the details slider.
            if (edit)
            {
                App.Messenger.NotifyColleagues("Open Slider", new SliderDTO() { Type = SliderTypes.PatronDetails, EntityId = intoId });
            }
        }

        /// <summary>
        /// Builds a name filter for the given side. Single quotes are doubled so the text stays
        /// inside the quoted literal. For example, O'Brien becomes contains(Name, 'O''Brien').
        /// </summary>
        private string GetFilters(string str)
        {
            var filter = new List<string>();

            if (str == "from")
            {
                if (!string.IsNullOrEmpty(_searchFromPatron))
                {
                    filter.Add(string.Format("contains(Name, '{0}')", _searchFromPatron.Replace("'", "''")));
                }
            }
            else if (str == "into")
            {
                if (!string.IsNullOrEmpty(_searchIntoPatron))
                {
                    filter.Add(string.Format("contains(Name, '{0}')", _searchIntoPatron.Replace("'", "''")));
                }
            }

            // With no search text there are no clauses, and the model receives null instead of an
            // empty filter.
            if (filter.Count == 0)
            {
                return null;
            }

            return string.Join(" and ", filter);
        }
        #endregion

        #region ICommand
        private RelayCommand<PatronDTO> _showDetailsCommand;
        public ICommand ShowDetailsCommand
        {
            get
            {
                return _showDetailsCommand
                    ?? (_showDetailsCommand = new RelayCommand<PatronDTO>(
                        delegate (PatronDTO Patron)
                        {
                            // Opens a chosen record in the patron details slider; a side with no
                            // record chosen yet opens nothing.
                            if (Patron == null)
                            {
                                return;
                            }

                            App.Messenger.NotifyColleagues("Open Slider", new SliderDTO() { Type = SliderTypes.PatronDetails, EntityId = Patron.Id });
                        }
                    ));
            }
        }

        /// <summary>
        /// A search starts only when that side's text is not empty. One worker serves both sides,
        /// so a search on one side blocks a search on the other until it ends.
        /// </summary>
        private RelayCommand<string> _searchPatronCommand;
        public ICommand SearchPatronCommand
        {
            get
            {
                return _searchPatronCommand
                    ?? (_searchPatronCommand = new RelayCommand<string>(
                    delegate (string str)
                    {
                        if ((str == "from" && SearchFromPatron != string.Empty || str == "into" && SearchIntoPatron != string.Empty) && !WorkerGetPatrons.IsBusy)
                        {
                            WorkerGetPatrons.RunWorkerAsync(str);
                        }
                    }
                    ));
            }
        }

        /// <summary>
        /// Forwards the picked side and item unchanged to GetPatron. A pick made while an earlier
        /// load is still running is ignored.
        /// </summary>
        private RelayCommand<object> _addMergeCommand;
        public ICommand AddMergeCommand
        {
            get
            {
                return _addMergeCommand
                    ?? (_addMergeCommand = new RelayCommand<object>(
                        delegate (object obj)
                        {
                            if (!WorkerGetPatron.IsBusy)
                            {
                                WorkerGetPatron.RunWorkerAsync(obj);
                            }
                        }
                    ));
            }
        }

        /// <summary>
        /// Resets both selections, the proposal and both searches. MergePatron = null also resets
        /// the validator.
        /// </summary>
        private RelayCommand _clearCommand;
        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand
                    ?? (_clearCommand = new RelayCommand(
                    delegate ()
                    {
                        IntoPatron = null;
                        FromPatron = null;
                        MergePatron = null;
                        ClearPatronSearch("from,into");
                    }
                    ));
            }
        }

        /// <summary>
        /// The checks run in order: both sides picked, ids distinct, then every validation rule,
        /// which shows a toast if any fails. Only after that is the entity built. A parameter of
        /// "edit" asks for the details slider after success.
        /// </summary>
        private RelayCommand<string> _mergeCommand;
        public ICommand MergeCommand
        {
            get
            {
                return _mergeCommand
                    ?? (_mergeCommand = new RelayCommand<string>(
                    delegate (string obj)
                    {
                        if (IntoPatron == null || FromPatron == null)
                        {
                            return;
                        }

                        if (IntoPatron.Id == FromPatron.Id)
                        {
                            _model.AddToast(ResourcesHelper.Get("Dict_CannotMergeSameObject"), ToastsTypes.FailToast);
                            return;
                        }

                        if (!IsValid(true))
                        {
                            return;
                        }

                        // Converts the edited proposal to the server model, with IntoPatron passed
                        // as the base.
                        var entity = MergePatron.ToServerModel(IntoPatron);

                        // All values are packed into one JObject because RunWorkerAsync takes a
                        // single argument. The property names must match those read in
                        // MergePatrons.
                        var args = JObject.FromObject(new
                        {
                            IntoId = IntoPatron.Id,
                            FromId = FromPatron.Id,
                            Entity = entity,
                            IsEdit = obj == "edit"
                        });

                        // IsBusy is raised before the worker starts and lowered in MergePatrons'
                        // finally block. If a merge is already running, the click is dropped
                        // without raising it.
                        if (!WorkerMergePatrons.IsBusy)
                        {
                            IsBusy = true;
                            WorkerMergePatrons.RunWorkerAsync(args);
                        }
                    }
                    ));
            }
        }
        #endregion

        #region Helpers 

        /// <summary>
        /// The key is matched by substring, so "from,into" clears both sides while "from" or "into"
        /// clears only one. Fresh empty lists replace the old results.
        /// </summary>
        private void ClearPatronSearch(string str)
        {
            if (str.Contains("from"))
            {
                SearchFromPatron = string.Empty;
                FromPatrons = new List<PatronDTO>();
                SearchFromCount = 0;
                SearchFromTotal = 0;
            }

            if (str.Contains("into"))
            {
                SearchIntoPatron = string.Empty;
                IntoPatrons = new List<PatronDTO>();
                SearchIntoCount = 0;
                SearchIntoTotal = 0;
            }

        }

        /// <summary>
        /// Runs every registered rule, not only the ones for fields already touched. The toast is
        /// shown unless showMsg is false.
        /// </summary>
        private bool IsValid(bool showMsg = true)
        {
            var validationResult = Validator.ValidateAll();
            if (!validationResult.IsValid)
            {
                if (showMsg)
                {
                    _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                }
                return false;
            }
            return true;
        }

        private void ConfigureValidationRules()
        {
            // The rules refer to the wrapper properties, so they always check the current
            // MergePatron. Name must be filled in.
            Validator.AddRequiredRule(() => Name, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Name")));

            Validator.AddRule(() => Email, () =>
            {
                return !string.IsNullOrEmpty(Email) ? RuleResult.Assert(Regex.IsMatch(Email, @"^[_a-zA-Z0-9-]+(\.[_a-zA-Z0-9-]+)*@[a-zA-Z0-9-]+(\.[a-zA-Z0-9-]+)*(\.[a-zA-Z]{2,})$"), ResourcesHelper.Get("Dict_Valid_Email")) : RuleResult.Valid();
            });

            // An empty date passes. Any other date must be strictly before today, so today's date
            // fails, and the message shows today's date in the resource format.
            Validator.AddRule(() => DateOfBirth, () =>
            {
                if (DateOfBirth == null)
                {
                    return RuleResult.Valid();
                }

                var message = string.Format(ResourcesHelper.Get("Dict_Valid_DateMustBeEarlierThen"), DateTime.Today.ToString(ResourcesHelper.Get("Dict_Date_DateTime6")));
                return RuleResult.Assert(DateOfBirth != null && DateOfBirth < DateTime.Today, message);
            });
        }
        #endregion
    }
}
