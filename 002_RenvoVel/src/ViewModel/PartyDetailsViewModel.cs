/*
 * Backs the slider that creates a new party or edits an existing one. Init loads or prepares a
 * PartyDTO and keeps a separate copy, orgParty, as the baseline for change detection. Monetary
 * fields stay as text until validation passes, and the hour pickers rewrite the party's start and
 * end times. Other sliders are opened through App.Messenger, and table and employee updates come
 * back through it. Saving posts or puts the server model, then closes the slider and resets Party,
 * so Init must run again before the view model is reused.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    class PartyDetailsViewModel : ValidatableViewModelBase
    {
        /// <summary>
        /// Baseline filled in Init. OnClosing and SavePartyCommand compare Party against it to tell
        /// whether anything was edited, and ToServerModel receives it when building the payload.
        /// </summary>
        private PartyDTO orgParty;
        /// <summary>
        /// Event the new party belongs to. It is set only when Init receives a VenueEvent, and
        /// SaveParty reads its Id for new parties.
        /// </summary>
        private EventDTO _event;
        private PartyDTO _party;
        /// <summary>
        /// Text typed for Spending. It is kept as a string so invalid input can be shown and
        /// validated, and it is written to Party.Spending only after IsValid succeeds.
        /// </summary>
        private string _spending;
        private string _minimumSpending;
        private string _header;
        public int _searchCount = 0;
        public int _searchTotal = 0;

        private List<PartyStatusDTO> _partyStatuses;
        private List<MetadataBaseDTO> _flags;
        private List<EmployeeDTO> _referrers;
        private List<EmployeeDTO> _tableServers;
        public string _filterPatron = string.Empty;
        private List<PatronDTO> _patronsList;

        /// <summary>
        /// The model's own HoursList, shared and not copied. Each entry is read by its "Id" and
        /// "Hour" keys.
        /// </summary>
        private JArray _startHours;
        /// <summary>
        /// A separate list that UpdateEndHours clears and refills. It must not be the same instance
        /// as _startHours, or clearing it would empty the start list too.
        /// </summary>
        private JArray _endHours;
        private int _selectedStartHour;
        private int _selectedEndHour;

        /// <summary>
        /// Starts as null so the view can tell "never searched" apart from a finished search
        /// (false).
        /// </summary>
        private bool? _isSearchBusy = null;

        private RelayCommand _savePartyCommand;
        private RelayCommand<object> _patronDetailsCommand;
        private RelayCommand<object> _openPatronDetailsSliderCommand;
        private RelayCommand<PatronDTO> _addPartyPatronCommand;
        private RelayCommand _searchPatronsCommand;
        private RelayCommand _addNewPatronCommand;
        private RelayCommand<PartyPatronDTO> _deletePartyPatronCommand;
        private RelayCommand _openSelectionTablesCommand;
        private RelayCommand<string> _employeeSliderCommand;
        private RelayCommand _auditSliderCommand;
        private RelayCommand _activitiesSliderCommand;
        private RelayCommand _recurringSliderCommand;

        /// <summary>
        /// Wires metadata lists, hour lists, validation rules and messenger handlers. No party is
        /// loaded here; Init does that each time the slider opens.
        /// </summary>
        public PartyDetailsViewModel(KioskModel model)
        {
            _model = model;

            PartyStatuses = _model.Data.Metadata.PartyStatuses;
            Flags = _model.Data.Metadata.Flags;

            StartHours = _model.HoursList;
            // Copied into a new JArray because UpdateEndHours clears and refills EndHours while
            // still reading StartHours.
            EndHours = new JArray(_model.HoursList);

            ConfigureValidationRules();

            // Gives computed properties such as TablesStr and NoMinimum a non-null party before
            // the first Init.
            Party = new PartyDTO();

            // Table changes made in another slider arrive here and replace Party.Tables wholesale.
            App.Messenger.Register<List<PartyTableDTO>>("Update Party Tables", x => UpdateTables(x));
            // Reloads both employee lists and then re-points the party's selections at entries of
            // the new lists, matched by Id. The Ids are read before the lists are replaced. A
            // referrer or server whose Id is no longer in its list is left unchanged for the
            // referrer and set to null for the table server.
            App.Messenger.Register("Notify Employees", () =>
            {
                if (Party != null)
                {
                    Guid? rId = Party.ReferredById;
                    Guid? sId = Party.TableServerId;
                    Referrers = _model.GetEmployees(EmployeeGroups.Promoter);
                    TableServers = _model.GetEmployees(EmployeeGroups.TableServer);
                    if (rId.HasValue)
                    {
                        var employee = Referrers.FirstOrDefault(x => x.Id == rId);
                        if (employee != null)
                        {
                            Party.ReferredBy = new EmployeeDTO { Id = employee.Id, Name = employee.Name };
                        }
                    }
                    if (sId.HasValue)
                    {
                        Party.TableServer = TableServers.FirstOrDefault(x => x.Id == sId);
                    }
                }
            });
        }

        #region Init

        /// <summary>
        /// Prepares the slider for a new party when partyId is null, or for editing when it is set.
        /// sliderParams is dynamic and is read only for VenueEvent. Both branches end by refreshing
        /// computed properties and resetting validation, so errors raised by setters during loading
        /// are not shown.
        /// </summary>
        public void Init(Guid? partyId = null, dynamic sliderParams = null)
        {
            Referrers = _model.GetEmployees(EmployeeGroups.Promoter);
            TableServers = _model.GetEmployees(EmployeeGroups.TableServer);

            // A fresh Party and a fresh orgParty are created every time. For a new party the two
            // start out as separate, equally empty objects, so any field the user fills in marks
            // the form as changed.
            Party = new PartyDTO();
            orgParty = new PartyDTO();

            // new party
            if (!partyId.HasValue)
            {
                Party.IsNew = true;

                if (sliderParams != null && sliderParams.VenueEvent != null)
                {
                    // The event JSON is converted with the party's own serializer settings, and
                    // its timeline supplies the default start and end times.
                    _event = ((JObject)sliderParams.VenueEvent).ToObject<EventDTO>(Party.jsonSerializer);
                    dynamic times = _event.GetTimeLine();

                    Party.ExpectedDateTime = times.ExpectedDateTime;
                    Party.ExpectedDurationDateTime = times.ExpectedDurationDateTime;

                    // The backing field is set directly, without the setter, so the later
                    // SelectedStartHour assignment can find this Id again in UpdateEndHours and
                    // apply it through SelectedEndHour. FirstOrDefault gives 0 if no entry matches
                    // the event's end hour.
                    _selectedEndHour = EndHours
                        .Where(x => x["Hour"] == times.EndHour)
                        .Select(x => (int)x["Id"])
                        .FirstOrDefault();

                    // Runs after ExpectedDateTime is set, because the setter calls
                    // ExpectedDateTime.Value and moves it to the chosen hour.
                    SelectedStartHour = StartHours
                        .Where(x => x["Hour"] == times.StartHour)
                        .Select(x => (int)x["Id"])
                        .FirstOrDefault();

                    Party.PartyStatus = PartyStatuses.FirstOrDefault(x => x.Id == Helpers.PartyStatuses.Invited);
                }
                else
                {
                    // With no event there is nothing to attach a new party to. The slider is
                    // closed asynchronously at Normal priority, so the rest of Init still finishes
                    // first.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => CloseSlider()));
                }

                Header = ResourcesHelper.Get("Dict_NewParty");

                Party.ModifiedBy = _model.Data.LoggedEmployee;
                Party.ModifiedDateTime = DateTimeOffset.Now;
                if (_model.Data.LoggedEmployee != null)
                {
                    Party.BookedByName = _model.Data.LoggedEmployee.Name;
                }

                // The setters raise validation as they run. Validator.Reset at the end of Init
                // clears those results.
                Spending = null;
                MinimumSpending = null;
                NoMinimum = null;
                RaisePropertyChanged(() => Party);
            }
            else if (partyId.HasValue)
            {
                Header = ResourcesHelper.Get("Dict_EditDetails");

                Party = _model.GetParty(partyId.Value);
               
                // Marks every loaded table as original so they can be told apart from tables added
                // later in this session.
                foreach (var item in Party.Tables)
                {
                    item.IsOriginal = true;
                }

                Spending = ConverterHelper.ToString(Party.Spending);
                // NoMinimum reads Party.NoMinimum, which was just loaded. When it is true,
                // MinimumSpending keeps whatever text it had before.
                if (NoMinimum == null || NoMinimum == false)
                {
                    MinimumSpending = ConverterHelper.ToString(Party.MinimumSpending);
                }
                // The end Id is set before the start so the same hand-off as in the new-party
                // branch happens: the SelectedStartHour setter rebuilds EndHours and reselects
                // this Id.
                _selectedEndHour = EndHours
                    .Where(x => (string)x["Hour"] == _party.ExpectedDurationDateTime.Value.ToString(ResourcesHelper.Get("Dict_Date_Hour2")))
                    .Select(x => (int)x["Id"])
                    .FirstOrDefault();

                SelectedStartHour = StartHours
                    .Where(x => (string)x["Hour"] == _party.ExpectedDateTime.Value.ToString(ResourcesHelper.Get("Dict_Date_Hour2")))
                    .Select(x => (int)x["Id"])
                    .FirstOrDefault();

                // Runs last, after the hour setters have adjusted Party's times, so the baseline
                // matches the form as the user first sees it.
                SerializerHelper.Map(_party, orgParty);
            }

            RaisePropertyChanged(() => Title);
            RaisePropertyChanged(() => PatronsCount);
            RaisePropertyChanged(() => TablesStr);
            RaisePropertyChanged(() => NoMinimum);

            // Going through the setter clears any earlier search results and counts.
            FilterPatron = string.Empty;

            Validator.Reset();
            IsBusy = false;
        }

        /// <summary>
        /// Asks before closing when the form is invalid or differs from orgParty. IsValid is given
        /// false so no toast is shown. IsValid runs first and, when it passes, copies the spending
        /// text into Party before the comparison, so edited amounts count as changes.
        /// </summary>
        public override void OnClosing()
        {
            if (!IsValid(false) || !EqualityHelper.PartyEqualityComparer.Instance.Equals(Party, orgParty))
            {
                DialogService.ShowMessageYesNo(
                    ResourcesHelper.Get("Dict_MSG_DiscardChanges"),
                    DiscardChanges);
                }
            else
            {
                CloseSlider();
            }
        }

        #endregion

        #region Functions

            /// <summary>
            /// Callback for the yes/no dialog. The slider closes only when a result is given and it
            /// is true.
            /// </summary>
            private void DiscardChanges(DialogDTO obj)
            {
                if (obj != null && obj.Result)
                {
                    CloseSlider();
                }
            }

        /// <summary>
        /// Handler for "Update Party Tables". It replaces the table list and refreshes the joined
        /// names shown in TablesStr.
        /// </summary>
        private void UpdateTables(List<PartyTableDTO> tables)
        {
            Party.Tables = tables;

            RaisePropertyChanged(() => TablesStr);
        }

        /// <summary>
        /// Builds the server payload against the orgParty baseline. New parties get three extra
        /// fields and are posted; existing ones are put under their Id. Either way the slider then
        /// closes and sends "Update Event Parties" through the model so other views can refresh.
        /// </summary>
        private void SaveParty()
        {
            JObject partyJObject = Party.ToServerModel(orgParty);
            if (Party.IsNew.GetValueOrDefault())
            {
                // _event is set only when Init received a VenueEvent. Without one, Init closes the
                // slider before a new party can be saved.
                partyJObject.Add("EventId", _event.Id);
                partyJObject.Add("IsReservation", true);
                partyJObject.Add("InviteTypeId", 1);

                _model.PostParty(partyJObject);
            }
            else
            {
                _model.PutParty(_party.Id, partyJObject);
            }

            CloseSlider("Update Event Parties");
        }

        /// <summary>
        /// After the model closes the slider, Party becomes a fresh empty object, so leftover data
        /// cannot show when the slider opens again.
        /// </summary>
        private void CloseSlider(string notifyColleaguesMsg = null)
        {
            _model.CloseSlider(notifyColleaguesMsg);
            Party = new PartyDTO();
        }

        // building string like: "contains(Name, 'a') and contains(Name, 'b')" etc.
        private string GetFilters()
        {
            List<string> filters = new List<string>();
            if (!string.IsNullOrEmpty(_filterPatron))
            {
                filters.Add(string.Format("contains(Name, '{0}')", _filterPatron.Replace("'", "''")));
            }

            return filters.Count > 0 ? string.Join(" and ", filters) : null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Raises a change only when the text differs.
        /// </summary>
        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                if (_header == value)
                {
                    return;
                }

                _header = value;
                RaisePropertyChanged(() => Header);
            }
        }

        /// <summary>
        /// Raises a change on every assignment, even the same instance, so bindings to the party's
        /// fields refresh after a reload.
        /// </summary>
        public PartyDTO Party
        {
            get
            {
                return _party;
            }
            set
            {
                _party = value;
                RaisePropertyChanged(() => Party);
            }
        }
        /// <summary>
        /// Reads and writes the current party's Title directly and validates on each write, so the
        /// required-title error follows each edit.
        /// </summary>
        public string Title
        {
            get
            {
                return _party.Title;
            }
            set
            {
                _party.Title = value;
                RaisePropertyChanged(() => Title);
                Validator.Validate(() => Title);
            }
        }
        public string Spending
        {
            get
            {
                return _spending;
            }
            set
            {
                _spending = value;
                RaisePropertyChanged(() => Spending);
                Validator.Validate(() => Spending);
            }
        }
        /// <summary>
        /// Text for MinimumSpending, converted into Party only by IsValid and only while NoMinimum
        /// is not true.
        /// </summary>
        public string MinimumSpending
        {
            get
            {
                return _minimumSpending;
            }
            set
            {
                _minimumSpending = value;
                RaisePropertyChanged(() => MinimumSpending);
                Validator.Validate(() => MinimumSpending);
            }
        }

        /// <summary>
        /// Stored on Party itself. Setting it to true also clears the minimum text, so a leftover
        /// invalid value cannot block validation.
        /// </summary>
        public bool? NoMinimum
        {
            get { return Party.NoMinimum; }
            set
            {
                Party.NoMinimum = value;
                RaisePropertyChanged(() => NoMinimum);

                if (value == true)
                {
                    MinimumSpending = null;
                }
            }
        }

        /// <summary>
        /// Counts only patrons not flagged as deleted, since deleted existing patrons stay in the
        /// list. A null party or list gives 0.
        /// </summary>
        public int? PatronsCount
        {
            get
            {
                if (Party == null || Party.Patrons == null)
                {
                    return 0;
                }
                else 
                {
                    return Party.Patrons.Count(x => x.IsDeleted != true);
                }
            }
        }

        public int SearchCount
        {
            get { return _searchCount; }
            set
            {
                if (_searchCount == value)
                {
                    return;
                }

                _searchCount = value;
                RaisePropertyChanged(() => SearchCount);
            }
        }
        public int SearchTotal
        {
            get { return _searchTotal; }
            set
            {
                if (_searchTotal == value)
                {
                    return;
                }

                _searchTotal = value;
                RaisePropertyChanged(() => SearchTotal);
            }
        }

        /// <summary>
        /// Names of tables not flagged as deleted, sorted and joined with ", ", e.g. tables B2 and
        /// A1 give "A1, B2". A null table list gives null, which differs from an empty list, which
        /// gives "".
        /// </summary>
        public string TablesStr
        {
            get
            {
                if (Party.Tables == null)
                {
                    return null;
                }
                return string.Join(", ", Party.Tables.Where(x => x.IsDeleted != true).Select(x => x.Name).OrderBy(x => x));
            }
        }

        public List<PartyStatusDTO> PartyStatuses
        {
            get
            {
                return _partyStatuses;
            }
            set
            {
                _partyStatuses = value;
                RaisePropertyChanged(() => PartyStatuses);
            }
        }
        public List<MetadataBaseDTO> Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
                RaisePropertyChanged(() => Flags);
            }
        }
        public List<EmployeeDTO> Referrers
        {
            get
            {
                return _referrers;
            }
            set
            {
                _referrers = value;
                RaisePropertyChanged(() => Referrers);
            }
        }
        public List<EmployeeDTO> TableServers
        {
            get
            {
                return _tableServers;
            }
            set
            {
                _tableServers = value;
                RaisePropertyChanged(() => TableServers);
            }
        }
        public List<PatronDTO> PatronsList
        {
            get
            {
                return _patronsList;
            }
            set
            {
                _patronsList = value;
                RaisePropertyChanged(() => PatronsList);
            }
        }

        /// <summary>
        /// Setting an empty filter clears the results list and both counters, but only when there
        /// are results to clear. Any other value leaves the current results until
        /// SearchPatronsCommand runs.
        /// </summary>
        public string FilterPatron
        {
            get { return _filterPatron; }
            set
            {
                _filterPatron = value;
                RaisePropertyChanged(() => FilterPatron);

                if (_filterPatron == string.Empty)
                {
                    if (PatronsList != null && PatronsList.Count > 0)
                    {
                        PatronsList = new List<PatronDTO>();

                        SearchCount = 0;
                        SearchTotal = 0;
                    }
                }
            }
        }

        public JArray StartHours
        {
            get { return _startHours; }
            set
            {
                _startHours = value;
                RaisePropertyChanged(() => StartHours);
            }
        }
        public JArray EndHours
        {
            get { return _endHours; }
            set
            {
                _endHours = value;
                RaisePropertyChanged(() => EndHours);
            }
        }

        /// <summary>
        /// Moves Party.ExpectedDateTime to the chosen hour on the same day, then rebuilds the
        /// end-hour list and the duration text. Example: if ExpectedDateTime is at 14:30 and the
        /// chosen entry's Hour is "22:00", the time becomes 22:00 on that day. ExpectedDateTime
        /// must already have a value, and the Id must be in StartHours so TimeSpan.Parse gets text.
        /// </summary>
        public int SelectedStartHour
        {
            get { return _selectedStartHour; }
            set
            {
                _selectedStartHour = value;
                RaisePropertyChanged(() => SelectedStartHour);

                string startHour = StartHours.Where(x => (int)x["Id"] == _selectedStartHour)
                    .Select(x => (string)x["Hour"])
                    .FirstOrDefault();

                Party.ExpectedDateTime = Party.ExpectedDateTime.Value.Subtract(Party.ExpectedDateTime.Value.TimeOfDay).Add(TimeSpan.Parse(startHour));
                
                UpdateEndHours();

                RaisePropertyChanged(() => PartyHours);
            }
        }

        /// <summary>
        /// Rebuilds EndHours as StartHours rotated so it begins just after the selected start. The
        /// selected Id is used as the count of entries to skip. Example: with 24 entries and
        /// SelectedStartHour 20, EndHours becomes entries 21 to 23 and then 0 to 20. Afterwards the
        /// end Id picked before the rebuild is assigned through SelectedEndHour again, so the end
        /// time is recalculated against the new start.
        /// </summary>
        private void UpdateEndHours()
        {
            int? oldId = null;
            oldId = _selectedEndHour;

            // The list is refilled in place, so the same JArray instance stays bound to the view.
            EndHours.Clear();
            foreach (JToken item in StartHours.Skip(SelectedStartHour + 1).Union(StartHours.Take(SelectedStartHour + 1)))
            {
                EndHours.Add(item);
            }

            RaisePropertyChanged(() => EndHours);

            if (oldId.HasValue)
            {
                SelectedEndHour = _endHours
                    .Where(x => (int)x["Id"] == oldId)
                    .Select(x => (int)x["Id"])
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Puts the chosen end hour on the start's date. If the result is not after the start, one
        /// day is added, so the party crosses midnight. Example: start 22:00, end "02:00" gives
        /// 02:00 on the same day, which is not after 22:00, so it becomes 02:00 the next day, a
        /// 4-hour party.
        /// </summary>
        public int SelectedEndHour
        {
            get { return _selectedEndHour; }
            set
            {
                _selectedEndHour = value;
                RaisePropertyChanged(() => SelectedEndHour);

                string endHour = EndHours.Where(x => (int)x["Id"] == _selectedEndHour)
                    .Select(x => (string)x["Hour"])
                    .FirstOrDefault();

                Party.ExpectedDurationDateTime = _party.ExpectedDateTime.Value.Subtract(_party.ExpectedDateTime.Value.TimeOfDay).Add(TimeSpan.Parse(endHour));

                if (Party.ExpectedDurationDateTime <= Party.ExpectedDateTime)
                {
                    Party.ExpectedDurationDateTime = Party.ExpectedDurationDateTime.Value.AddDays(1);
                }

                RaisePropertyChanged(() => PartyHours);
            }
        }

        /// <summary>
        /// Formats the duration with Dict_Date_Hour3, passing whole hours and the leftover minutes.
        /// Example: 22:00 to 01:30 the next day gives 3 and 30. It returns null when either time is
        /// missing, when the end is not after the start, or when formatting throws.
        /// </summary>
        public string PartyHours
        {
            get
            {
                try
                {
                    if (Party.ExpectedDateTime != null && Party.ExpectedDurationDateTime != null && Party.ExpectedDurationDateTime > Party.ExpectedDateTime)
                    {
                        TimeSpan time = Party.ExpectedDurationDateTime.Value.Subtract(Party.ExpectedDateTime.Value);

                        return string.Format(
                            ResourcesHelper.Get("Dict_Date_Hour3"),
                            (int)time.TotalHours,
                            time.Minutes);
                    }
                }
                catch
                {
                }
                return null;
            }
        }

        public bool? IsSearchBusy
        {
            get { return _isSearchBusy; }
            set
            {
                if (_isSearchBusy == value)
                {
                    return;
                }

                _isSearchBusy = value;
                RaisePropertyChanged(() => IsSearchBusy);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Validates first, with a toast on failure. It then saves only when Party differs from
        /// orgParty and otherwise shows a "no changes" toast, so the server is not called for an
        /// unchanged form.
        /// </summary>
        public ICommand SavePartyCommand
        {
            get
            {
                return _savePartyCommand ?? (_savePartyCommand = new RelayCommand(() =>
                {
                    if (!IsValid())
                    {
                        return;
                    }

                    if (!EqualityHelper.PartyEqualityComparer.Instance.Equals(Party, orgParty))
                    {
                        SaveParty();
                    }
                    else
                    {
                        _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                    }
                }));
            }
        }

        public ICommand PatronDetailsCommand
        {
            get
            {
                return _patronDetailsCommand ?? (_patronDetailsCommand = new RelayCommand<object>((patron) =>
                {
                }));
            }
        }

        /// <summary>
        /// Accepts either a party patron, using its PatronId, or a search result, using its Id. Any
        /// other argument or a missing Id opens nothing.
        /// </summary>
        public ICommand OpenPatronDetailsSliderCommand
        {
            get
            {
                return _openPatronDetailsSliderCommand ?? (_openPatronDetailsSliderCommand = new RelayCommand<object>((patron) =>
                {
                    Guid? patronId = null;

                    if (patron is PartyPatronDTO)
                    {
                        patronId = ((PartyPatronDTO)patron).PatronId;
                    }
                    else if (patron is PatronDTO)
                    {
                        patronId = ((PatronDTO)patron).Id;
                    }
                    

                    if (!patronId.HasValue)
                    {
                        return;
                    }

                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.PatronDetails,
                        EntityId = patronId
                    });
                }));
            }
        }

        /// <summary>
        /// Adds a search result to the party unless a patron with the same PatronId is already
        /// there. That check includes patrons flagged as deleted, so a removed existing patron
        /// cannot be added again this way. Party.Patrons must not be null.
        /// </summary>
        public ICommand AddPartyPatronCommand
        {
            get
            {
                return _addPartyPatronCommand ?? (_addPartyPatronCommand = new RelayCommand<PatronDTO>((patron) =>
                {
                    if (Party.Patrons.Any(x => x.PatronId != null && x.PatronId == patron.Id))
                    {
                        return;
                    }

                    PartyPatronDTO partyPatron = new PartyPatronDTO();
                    // Copies the patron's fields onto the new party patron. The lines that follow
                    // set the link Id, the new flag and status 1.
                    SerializerHelper.Map(patron, partyPatron);

                    partyPatron.PatronId = patron.Id;
                    partyPatron.IsNew = true;
                    partyPatron.PartyPatronStatusId = 1;

                    Party.Patrons.Add(partyPatron);

                    // reset
                    FilterPatron = string.Empty;

                    // Gives the row an image when it has none: a 30x30 image fetched from Picture
                    // when there is one, otherwise a built-in value for Female and a different one
                    // for every other gender.
                    if (partyPatron.PictureImage == null)
                    {
                        if (partyPatron.Picture != null)
                        {
                            partyPatron.PictureImage = _model.GetPatronImage(partyPatron.Picture, ImageSize.Size30x30);
                        }
                        else
                        {
                            switch (partyPatron.Gender)
                            {
                                case GenderTypes.Female:
                                    partyPatron.PictureImage =
                                    "iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6N0E1REM2OEU3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6N0E1REM2OEY3RUU5MTFFNDk4QzZGMDdCOEEzN0QyNjIiPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo3QTVEQzY4QzdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo3QTVEQzY4RDdFRTkxMUU0OThDNkYwN0I4QTM3RDI2MiIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PhuLh7QAAAl8SUR..."
                                    ;
                                    break;
                                default:
                                    partyPatron.PictureImage =
                                    "iVBORw0KGgoAAAANSUhEUgAAAEwAAABMCAYAAADHl1ErAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAyJpVFh0WE1MOmNvbS5hZG9iZS54bXAAAAAAADw/eHBhY2tldCBiZWdpbj0i77u/IiBpZD0iVzVNME1wQ2VoaUh6cmVTek5UY3prYzlkIj8+IDx4OnhtcG1ldGEgeG1sbnM6eD0iYWRvYmU6bnM6bWV0YS8iIHg6eG1wdGs9IkFkb2JlIFhNUCBDb3JlIDUuMy1jMDExIDY2LjE0NTY2MSwgMjAxMi8wMi8wNi0xNDo1NjoyNyAgICAgICAgIj4gPHJkZjpSREYgeG1sbnM6cmRmPSJodHRwOi8vd3d3LnczLm9yZy8xOTk5LzAyLzIyLXJkZi1zeW50YXgtbnMjIj4gPHJkZjpEZXNjcmlwdGlvbiByZGY6YWJvdXQ9IiIgeG1sbnM6eG1wPSJodHRwOi8vbnMuYWRvYmUuY29tL3hhcC8xLjAvIiB4bWxuczp4bXBNTT0iaHR0cDovL25zLmFkb2JlLmNvbS94YXAvMS4wL21tLyIgeG1sbnM6c3RSZWY9Imh0dHA6Ly9ucy5hZG9iZS5jb20veGFwLzEuMC9zVHlwZS9SZXNvdXJjZVJlZiMiIHhtcDpDcmVhdG9yVG9vbD0iQWRvYmUgUGhvdG9zaG9wIENTNiAoV2luZG93cykiIHhtcE1NOkluc3RhbmNlSUQ9InhtcC5paWQ6OUEyMTU4MUY3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciIHhtcE1NOkRvY3VtZW50SUQ9InhtcC5kaWQ6OUEyMTU4MjA3RUU5MTFFNEJBN0ZDNEVEQUZBNTk1MTciPiA8eG1wTU06RGVyaXZlZEZyb20gc3RSZWY6aW5zdGFuY2VJRD0ieG1wLmlpZDo5QTIxNTgxRDdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIgc3RSZWY6ZG9jdW1lbnRJRD0ieG1wLmRpZDo5QTIxNTgxRTdFRTkxMUU0QkE3RkM0RURBRkE1OTUxNyIvPiA8L3JkZjpEZXNjcmlwdGlvbj4gPC9yZGY6UkRGPiA8L3g6eG1wbWV0YT4gPD94cGFja2V0IGVuZD0iciI/PvwRb1UAAAgCSURBVHja3FxZbJRVFD7TTqftdNpOd0hpoRgINZFF2YwkBtxBNCpqglsC+AThyQejL4oJiQ8+IAlPqDGKD7gFRQ2LEEWQFlkLVCp0b4GZlu7Tfer5Zm7LMJZ2Zv5z//nrSb5Mmpmee+/333vuOee/59pe291CcRAnYzGjlDGXMY8xg+FiuNUnpJvRrj4bGX8zqtTnKYbP7I7bTWxrKeMpxkrGckZyBP+TrQCZz1gd8l0/4yTjKOMXRrkZg7BpnmHFjDcY69Us0imYdV8xPmfU62okQZPehYy9jBrGNhPIItXGNtUm2l40FQgDUfsZZxgvanwgk40JbZ9WfVlkRcJgqHcoQ7wGS53iLzbVl3LVN7dVCFvHuMzYKrGJ9Pe0U/vNGhro7ZLc2LaqPq6LJ2GpjN2MrxnTpUaXnOamzLxiam2opOYr5TTiH5ZSPV319RPVd1MJm8U4wdgoNZrhwX7qammkwb5usiUk0vS5Sykh0U41Zw4xaX7JpbpB9b3ELD8M/tQ+xrRo/sk/PEQdvNR62j002M/+5sgIJSYlUwKTEyBsaICGmLS+zlZKzcwlmy0hAF+Hl7x1Fym/ZL705vQn45lo/bdoCYPT+UOIJx6R9DIJdReO8uzpiej3PW037/i7tf4ypWbkUHpOoSRpBYxfFWlHdSzJVWqbdkUzq25eO0fVZw5ETNZ4gplXe/awIr1bkjSXGtNK6Rm2TC1DZ8Q2iZdYLdsfX6dcJNHpqafu1mbKn72A3AWzKCnFJaHWqVbNo4wyidCoRCnKi6YX9RW/sc2q1epoOVJd5J5WwvZtQWCjMCheFeNWG1mSYP+7aMmCzdJNFmSgt5s8NRUB90NAMMZvJ1tFkxG2Q+0oUYkZZIXKraYq3ihuSO2eH8dK2AuMTbEY6HaTCYPcuHpaStVGNfaoCEMOalcsrbXUXZLeySISX0dLwGcTkl10Ow8XEWEfMvJjack/PBi3aLul/rKUqnzFQUSE3a/Ch9hircSkuBEG29npFcsdgoMHIiFsu5GgHPFfPKXx0nHq93VKZXLen4ywFYwnDCWhbPFNhcFhvl51Skrd6nAvIZywt4wbXy/FW7pam6RsKZ7+u3cjbDZjraHQhe1Hp7ch7oTZAjNdLDv+fGgqKFTrJiO2C3aj4eIxsoIgTBIIlUI5ejOcMDyU9Ua0IkOK7IQVBP1AqltQXlEcjRGGbMRMo46jlaT9Ro2kumIVmI8Rtsbw7jTYZynC2pqvSqtcE0rYE0a1Id1sJUEaHNkMQXl8lDCX8u4NSVKyk6wmwmEaOHKBsCWYIIa3kjiGRBPtloICZUtAmMjrGKvZsMAI7Q5plfNBWKlI55JSLEWWnW2q3SHep1IQNktCU4rLbSnCsou0HBgqSVA+hmFxZuZbirDcont1qC0CYdkSmpJS0ixFWIenTsvEBWEi/oC3tsJafpiBF8cTLSQQli6haWRkxFouhZ68XDoIG/g/Gv1Eh55dG4SJnFzLyCuyFGGp6Tk61HaBMJGAy5GazrMsyxJkoR/OzFwdqn0grFPsqWbkWoKwwnnLdam+BcKapbQ5LOBa4K2V063NJ2wEYbVywW5C/AmTDbjDpRojrBTbmSyQE3M4M3WqrwRhF6S0ZeQWMWmOuBKWU6y16OQCCMNbT5Gz3fbkVLpn8eqAi2HmC12EZdmFc6n4vofJXVCiqxlwdMqu3AqUuiyR0JqclkkzF6wi/9AgNVeV68itj+tGFJY+qLuZs+Bq1EofFDe+9iTdBvj2zDbHdh4c9fQhP2kK6MwJg8whbH8oYSjUFK8xtDvMycKa8AKmXnE0RhhSDXvEbUuaOQG5w5mhu4k9iqM7zlKg0Eq0qCcta5opyxJVIhrFr7ihcMJwPv1HaduS5i7Qu0PyLNa8JL+nkLP74bHMR9Kt5RbprV7OKpyjUz2W4fY7dv+wHxyTdjF0ZjBQW5kzQ+sD+Vn5qHclDPKOtC3T9vhHhnUG/ODgvf/4l+P8EBUCn04FwgZ8XcHaSz0CDv6KhDDI2wzPVCBN0xFRj+KAIiWslbFZomXJ8r/x5FbjlUB1r7BsVhxETBjkGwoWlBuStqYqrYT1dbdR7fkjNDQgdhjmMzV2ipYwCK4vOBez1RwepO6wcmQdguL6f07uk6iiw1i3TJhUmGxFUbCyyxurfRG8RmFCwQxDUWvb9WuxqvCqsfqMEDYaAeD8ftTv3jviUAbYVHkiUNgQpfSoMVZP9sNInRiUMKP6vjfSHvT3dASWium+md8fKKivPn0gUHiKfkxy74VPja0sEv3RVFIdYTxNwWL5CavTkW1tuPRHXM9boEJ3tEoX6XIU1CMbjEDdmZkXQKLdgWzzs2psJE3YKGmPULAKf9yoGrVGWBZ93e1kFcGDw10+wNist9k8Ka6stXOWrdV60QcEDSCBjuL5haHbO6pxDRhdM+U8s/gcBe8aI92EkWroIX5yOzs8tRvgPPaY4D4I+llbKMb7E41ErmhwY0PF7y8xWdenAFEwaC9TsNI25gBUItTHFVM4ULoT7pAFiRpSfcNp8b1GlUnlRtpVVICbnw5ZiKzDqk9bVR/JKoSNCl52oiZnhdpJ45FX86u20YfHVJ/ERFdF+3Hl36Ck8HXGqxS84FanIMr/kvEFCZ5IMouwUcHZ7w8UUJP5JAWv1cKJN6OnVnA2N/Ti2zIzpq+ZdyaUKeBqA6eyLfPo9tXKmI14X5auvkcpGjzxNhXrhV+tXE5xuFr5XwEGANJrbOT2eaUKAAAAAElFTkSuQmCC";
                                    break;
                            }
                        }
                    }
                    
                    // Refreshes the count shown next to the list.
                    RaisePropertyChanged(() => PatronsCount);
                }));
            }
        }

        /// <summary>
        /// Does nothing for an empty filter. Otherwise it sets the busy flag, then queues a
        /// background task through the dispatcher that fetches at most 100 patrons matching
        /// GetFilters. The model fills total through ref with the full match count, so SearchTotal
        /// shows all matches and SearchCount shows how many were returned, e.g. 250 matches give
        /// 100 of 250 and 40 matches give 40 of 40.
        /// </summary>
        public ICommand SearchPatronsCommand
        {
            get
            {
                return _searchPatronsCommand ?? (_searchPatronsCommand = new RelayCommand(() =>
                {
                    if (string.IsNullOrEmpty(_filterPatron))
                    {
                        return;
                    }

                    IsSearchBusy = true;
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        System.Threading.Tasks.Task.Factory.StartNew((Action)(() =>
                        {
                            int limit = 100;
                            int? total = 0;
                            PatronsList = _model.GetPatronsList(ref total, GetFilters(), limit);

                            SearchTotal = total.Value;
                            SearchCount = total < limit ? total.Value : limit;

                            IsSearchBusy = false;
                        }));
                    }));
                }));
            }
        }

        public ICommand AddNewPatronCommand
        {
            get
            {
                return _addNewPatronCommand ?? (_addNewPatronCommand = new RelayCommand(() =>
                {
                    // Opens the same slider type as the patron details command, with no EntityId
                    // and the current search text as the name.
                    JObject sliderParams = JObject.FromObject(new
                    {
                        Name = _filterPatron,
                    });

                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.PatronDetails,
                        EntityId = null,
                        SliderParams = sliderParams
                    });
                }));
            }
        }

        /// <summary>
        /// Patrons added in this session are removed from the list outright. Every patron passed in
        /// is also flagged as deleted, so patrons already on the party stay in the list and are
        /// only left out of PatronsCount and the view.
        /// </summary>
        public ICommand DeletePartyPatronCommand
        {
            get
            {
                return _deletePartyPatronCommand ?? (_deletePartyPatronCommand = new RelayCommand<PartyPatronDTO>((partyPatron) =>
                {
                    if (partyPatron.IsNew == true)
                    {
                        Party.Patrons.Remove(partyPatron);
                    }
                    partyPatron.IsDeleted = true;
                    RaisePropertyChanged(() => PatronsCount);
                }));
            }
        }

        /// <summary>
        /// Passes the party's current tables, serialized into JSON, to the table selection slider.
        /// </summary>
        public ICommand OpenSelectionTablesCommand
        {
            get
            {
                return _openSelectionTablesCommand ?? (_openSelectionTablesCommand = new RelayCommand(() =>
                {
                    JObject sliderParams = JObject.FromObject(new
                    {
                        Tables = Party.Tables,
                    });

                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.PartyTables,
                        SliderParams = sliderParams
                    });
                }));
            }
        }

        /// <summary>
        /// The string argument picks the employee: "1" is the referrer and "2" is the table server.
        /// Either returns early when nothing is selected. Any other value opens the employee slider
        /// with a null EntityId.
        /// </summary>
        public ICommand EmployeeSliderCommand
        {
            get
            {
                return _employeeSliderCommand ?? (_employeeSliderCommand = new RelayCommand<string>((type) =>
                {
                    Guid? employeeId = null;
                    JObject sliderParams = null;
                    if (type == "1")
                    {
                        if (Party.ReferredBy == null)
                        {
                            return;
                        }
                        employeeId = Party.ReferredBy.Id;
                    }
                    else if (type == "2")
                    {
                        if (Party.TableServer == null)
                        {
                            return;
                        }
                        employeeId = Party.TableServer.Id;
                    }

                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.EmployeeDetails,
                        EntityId = employeeId,
                        SliderParams = sliderParams
                    });
                }));
            }
        }

        /// <summary>
        /// Only for parties already saved. From tells the audit slider which slider opened it.
        /// </summary>
        public ICommand AuditSliderCommand
        {
            get
            {
                return _auditSliderCommand ?? (_auditSliderCommand = new RelayCommand(() =>
                {
                    if (Party.IsNew == true)
                    {
                        return;
                    }

                    JObject sliderParams = JObject.FromObject(new
                    {
                        From = SliderTypes.PartyDetails,
                    });

                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.AuditTrail,
                        EntityId = Party.Id,
                        SliderParams = sliderParams
                    });
                }));
            }
        }

        /// <summary>
        /// Opens the activities slider for the current party. New parties are skipped because they
        /// have no server record yet.
        /// </summary>
        public ICommand ActivitiesSliderCommand
        {
            get
            {
                return _activitiesSliderCommand ?? (_activitiesSliderCommand = new RelayCommand(() =>
                {
                    if (Party.IsNew == true)
                    {
                        return;
                    }

                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.PartyActivities,
                        EntityId = Party.Id,
                    });
                }));
            }
        }

        /// <summary>
        /// Skipped for new parties. The whole current Party object is passed, not just its Id.
        /// </summary>
        public ICommand RecurringSliderCommand
        {
            get
            {
                return _recurringSliderCommand ?? (_recurringSliderCommand = new RelayCommand(() =>
                {
                    if (Party.IsNew == true)
                    {
                        return;
                    }

                    // RecurringPartyViewModel.Init casts sliderParams.Party to PartyDTO.
                    App.Messenger.NotifyColleagues("Open Slider", new SliderDTO
                    {
                        Type = SliderTypes.RecurringParty,
                        SliderParams = new { Party }
                    });
                }));
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Runs every rule. On failure it shows a toast only when showMsg is true and returns
        /// false. On success it also writes the converted spending amounts into Party, so callers
        /// that compare or save afterwards see the typed values. While NoMinimum is true,
        /// Party.MinimumSpending is left as it was.
        /// </summary>
        private bool IsValid(bool showMsg = true)
        {
            ValidationResult result = Validator.ValidateAll();
            if (!result.IsValid)
            {
                if (showMsg)
                {
                    _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                }
                return false;
            }

            // if pass validation, set the actual values.
            Party.Spending = ConverterHelper.ToDouble(Spending);
            if (NoMinimum == null || NoMinimum == false)
            {
                Party.MinimumSpending = ConverterHelper.ToDouble(MinimumSpending);
            }

            return true;
        }

        private void ConfigureValidationRules()
        {
            Validator.AddRequiredRule(() => Title, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Title")));
            Validator.AddRule(() => Spending, () =>
            {
                if (!string.IsNullOrEmpty(Spending))
                {
                    string message = string.Format(ResourcesHelper.Get("Dict_Valid_InvalidInput"));
                    return RuleResult.Assert(ConverterHelper.ToDouble(Spending).HasValue, message);
                }
                return RuleResult.Valid();
            });
            Validator.AddRule(() => MinimumSpending, () =>
            {
                if (!string.IsNullOrEmpty(MinimumSpending))
                {
                    string message = string.Format(ResourcesHelper.Get("Dict_Valid_InvalidInput"));
                    return RuleResult.Assert(ConverterHelper.ToDouble(MinimumSpending).HasValue, message);
                }
                return RuleResult.Valid();
            });
        }

        #endregion
    }
}
