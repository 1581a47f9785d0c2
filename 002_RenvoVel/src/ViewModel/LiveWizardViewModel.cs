/*
 * Drives a slide-in wizard that edits one party on a live screen. A "Live Slider" message passes a
 * LiveWizardDTO to LiveSlider. Init resolves a wizard type from that DTO. When no type is found,
 * it leaves array mode and hides the wizard. Otherwise it stores the party and fills the buttons,
 * title, subtitle, items, text box and patron search, then shows the wizard and sets focus, in
 * that order. Choice lists are built on their first read and kept in fields until a field is set
 * back to null, which PreloadData and the "Notify Employees" message both do.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    partial class LiveWizardViewModel : ValidatableViewModelBase
    {

        #region Members

        /// <summary>
        /// Party being edited. DurationList and RemovedPatrons read it on their first build, so
        /// SetParty must have run before either is read.
        /// </summary>
        private PartyDTO _party;
        /// <summary>
        /// Event whose start and end bound TimeList and DurationList. Both call .Value on those
        /// times, so they must be set before either list is first read.
        /// </summary>
        private EventDTO _vEvent;
        private string _wizardType;
        private bool _isVisible;
        private string _rightBtnText;
        private string _leftBtnText;
        private string _title;
        private string _subtitle;
        private string _tbxText;
        private string _tbxPatronName = string.Empty;
        private string _tbxPatronPhone = string.Empty;
        private bool _isSearchBusy;
        private int _searchCount;
        private int _searchTotal;
        private bool _isRecommendations;

        /// <summary>
        /// State for array mode. Setting IsWizardArrMode to false nulls both _wizardArr and
        /// _wizardArrIndex, so they are only meaningful while the mode is on.
        /// </summary>
        private JArray _wizardArr;
        private int? _wizardArrIndex;
        private bool _isWizardArrMode;

        private bool _scrollToSelection;
        private bool _scrollToTop;
        private bool _setFocusPhone;

        private object _wizardItems;
        /// <summary>
        /// Declared dynamic, but it is only exposed through the object-typed WizardSelectedItem.
        /// </summary>
        private dynamic _wizardSelectedItem;

        /// <summary>
        /// Cache fields for the choice lists. Null means "not built yet", and the matching private
        /// getter rebuilds the list on its next read.
        /// </summary>
        private List<WizardSize> _sizeList;
        private List<WizardDate> _dateList;
        private List<WizardStatus> _statusList;
        private List<WizardStatus> _statusFilterList;
        private List<WizardTime> _timeList;
        private List<WizardDuration> _durationList;
        private List<WizardLockedTables> _lockedTablesList;
        private List<WizardFlag> _flagList;
        private List<WizardReferrer> _referrerList;
        private List<WizardOccasion> _occasionList;
        private List<WizardStage> _stageList;
        private List<WizardNoteTemplate> _noteTemplateList;
        private List<WizardRemovePatron> _removedPatrons;
        private List<WizardAttribute> _attributeList;
        private List<WizardBookedBy> _bookedByList;

        private RelayCommand _leftBtnCommand;
        private RelayCommand _rightBtnCommand;
        private RelayCommand _noMinimumCommand;
        private RelayCommand<object> _openPatronDetailsSliderCommand;
        private RelayCommand _searchPatronsCommand;
        private RelayCommand _clearTablesCommand;
        private RelayCommand _setStandbyCommand;
        private RelayCommand<string> _wizardNavigationCommand;
        private RelayCommand<object> _wizardSelectedCommand;
        private RelayCommand<IpPhoneDTO> _ipPhoneSelectedCommand;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LiveWizardViewModel class.
        /// </summary>
        public LiveWizardViewModel(KioskModel model)
        {
            _model = model;

            // Each "Live Slider" message carrying a LiveWizardDTO is routed to LiveSlider for as
            // long as this instance stays registered.
            App.Messenger.Register<LiveWizardDTO>("Live Slider", x => LiveSlider(x));
            // An employee added from the booked-by step's New shows once these lists are rebuilt.
            App.Messenger.Register("Notify Employees", () => { _referrerList = null; _bookedByList = null; });

            // Starts empty rather than null, so code that adds to it needs no null check.
            UpdatePatrons = new List<PatronDTO>();

            // Rules are configured here, before any TbxPatronName or TbxPatronPhone change can
            // call Validator.Validate.
            ConfigureValidationRules();
        }

        #endregion


        #region Properties

        public ObservableCollection<IpPhoneDTO> IncomingCalls { get; set; }
        /// <summary>
        /// Most properties notify only when the value really changes, so assigning the same value
        /// raises no PropertyChanged.
        /// </summary>
        public bool IsVisible { get { return _isVisible; } set { if (_isVisible != value) { _isVisible = value; RaisePropertyChanged(() => this.IsVisible); } } }
        public string WizardType { get { return _wizardType; } set { if (_wizardType != value) { _wizardType = value; RaisePropertyChanged(() => this.WizardType); } } }
        public string RightBtnText { get { return _rightBtnText; } set { if (_rightBtnText != value) { _rightBtnText = value; RaisePropertyChanged(() => this.RightBtnText); } } }
        public string LeftBtnText { get { return _leftBtnText; } set { if (_leftBtnText != value) { _leftBtnText = value; RaisePropertyChanged(() => this.LeftBtnText); } } }
        public string Title { get { return _title; } set { if (_title != value) { _title = value; RaisePropertyChanged(() => this.Title); } } }
        public string SubTitle { get { return _subtitle; } set { if (_subtitle != value) { _subtitle = value; RaisePropertyChanged(() => this.SubTitle); } } }
        public string TbxText { get { return _tbxText; } set { if (_tbxText != value) { _tbxText = value; RaisePropertyChanged(() => this.TbxText); } } }
        /// <summary>
        /// Every changed value is validated and then passed to SearchPatron, so each edit of the
        /// name or phone box starts a search. The field starts as an empty string, not null.
        /// </summary>
        public string TbxPatronName { get { return _tbxPatronName; } set { if (_tbxPatronName != value) { _tbxPatronName = value; RaisePropertyChanged(() => this.TbxPatronName); Validator.Validate(() => this.TbxPatronName); SearchPatron(); } } }
        public string TbxPatronPhone { get { return _tbxPatronPhone; } set { if (_tbxPatronPhone != value) { _tbxPatronPhone = value; RaisePropertyChanged(() => this.TbxPatronPhone); Validator.Validate(() => this.TbxPatronPhone); SearchPatron(); } } }
        public bool IsSearchBusy { get { return _isSearchBusy; } set { if (_isSearchBusy != value) { _isSearchBusy = value; RaisePropertyChanged(() => this.IsSearchBusy); } } }
        /// <summary>
        /// A real change also calls ChangeMainView after notifying, so the main view follows the
        /// recommendations toggle.
        /// </summary>
        public bool IsRecommendations { get { return _isRecommendations; } set { if (_isRecommendations != value) { _isRecommendations = value; RaisePropertyChanged(() => this.IsRecommendations); ChangeMainView(); } } }
        /// <summary>
        /// Turning the mode off discards the array and its index. Turning it on restores neither,
        /// so they must be set again afterwards.
        /// </summary>
        public bool IsWizardArrMode { get { return _isWizardArrMode; } set { if (_isWizardArrMode != value) { _isWizardArrMode = value; if (!_isWizardArrMode) { _wizardArr = null; _wizardArrIndex = null; } RaisePropertyChanged(() => this.IsWizardArrMode); } } }
        public bool HandledWizardSelection { get; set; }
        internal List<PatronDTO> UpdatePatrons { get; set; }
        /// <summary>
        /// These three setters notify on every assignment, even of the same value. Setting true
        /// again re-triggers the view's scroll or focus.
        /// </summary>
        public bool ScrollToSelection { get { return _scrollToSelection; } set { _scrollToSelection = value; RaisePropertyChanged(() => this.ScrollToSelection); } }
        public bool ScrollToTop { get { return _scrollToTop; } set { _scrollToTop = value; RaisePropertyChanged(() => this.ScrollToTop); } }
        public bool SetFocusPhone { get { return _setFocusPhone; } set { _setFocusPhone = value; RaisePropertyChanged(() => this.SetFocusPhone); } }

        /// <summary>
        /// Every assignment, including the same object, notifies and then calls ClearIsSelected.
        /// </summary>
        public object WizardItems { get { return _wizardItems; } set { _wizardItems = value; RaisePropertyChanged(() => WizardItems); ClearIsSelected(); } }
        public object WizardSelectedItem { get { return _wizardSelectedItem; } set { _wizardSelectedItem = value; RaisePropertyChanged(() => WizardSelectedItem); } }

        /// <summary>
        /// Only CurrentSizeList is read in this part. With the default 40, SizeList holds sizes 1
        /// through 40.
        /// </summary>
        private int MinSizeList = 40;
        private int CurrentSizeList = 40;
        private int MaxSizeList = 200;
        private List<WizardSize> SizeList
        {
            get
            {
                if (_sizeList == null)
                {
                    _sizeList = new List<WizardSize>();

                    for (int i = 1; i <= CurrentSizeList; i++) // do not count from 0
                    {
                        _sizeList.Add(new WizardSize { Size = i });
                    }
                }

                return _sizeList;
            }
        }

        private List<WizardDate> DateList
        {
            get
            {
                if (_dateList == null)
                {
                    _dateList = new List<WizardDate>();

                    // Days start at today's date in the venue's offset. ToVenueOffset returns a
                    // nullable, and .Value requires it to have a value.
                    DateTime start = _model.ToVenueOffset(_model.Now()).Value.Date;

                    // The inclusive bound gives 181 days, from today to 180 days ahead.
                    for (int i = 0; i <= 180; i++)
                    {
                        _dateList.Add(new WizardDate { Date = start.AddDays(i) });

                        if (i == 0)
                        {
                            // Only the first entry, today's date, gets IsToday.
                            _dateList.First().IsToday = true;
                        }
                    }
                }

                return _dateList;
            }
        }

        private List<WizardStatus> StatusList
        {
            get
            {
                if (_statusList == null)
                {
                    _statusList = new List<WizardStatus>();

                    // One wrapper per party status, kept in metadata order.
                    foreach (PartyStatusDTO status in _model.Data.Metadata.PartyStatuses)
                    {
                        _statusList.Add(new WizardStatus { Status = status });
                    }
                }

                return _statusList;
            }
        }

        private List<WizardStatus> StatusFilterList
        {
            get
            {
                if (_statusFilterList == null)
                {
                    _statusFilterList = new List<WizardStatus>();

                    foreach (PartyStatusDTO status in _model.Data.Metadata.PartyStatuses)
                    {
                        _statusFilterList.Add(new WizardStatus { Status = status });
                    }

                    // The filter list is the status list plus one trailing "All" entry with Id -1
                    // and a localized name. StatusList itself has no such entry.
                    _statusFilterList.Add(new WizardStatus { Status = new PartyStatusDTO { Id = -1, Name = ResourcesHelper.Get("Dict_All"), Background = "Black", Border = "Transparent" } });
                }

                return _statusFilterList;
            }
        }

        private List<WizardTime> TimeList
        {
            get
            {
                if (_timeList == null)
                {
                    _timeList = new List<WizardTime>();

                    // Builds 15-minute slots from the event start, at most 96 of them (24 hours).
                    // For example, start 18:00 and end 20:00 give 18:00, 18:15 … 19:45, which is 8
                    // slots; the end time is excluded because the check runs before the add.
                    DateTimeOffset start = _vEvent.EventStartDateTime.Value;
                    DateTimeOffset end = _vEvent.EventEndDateTime.Value;

                    string comparison = ResourcesHelper.Get("Dict_Date_Hour2");

                    for (double i = 0; i < 24; i += 0.25) // 15 minutes steps
                    {
                        DateTimeOffset time = start.Add(TimeSpan.FromHours(i));

                        if (time >= end)
                        {
                            break;
                        }

                        WizardTime wizardTime = new WizardTime { Time = time };

                        // A slot is blocked when its time, formatted with the "Dict_Date_Hour2"
                        // resource, appears anywhere in the DoorsOpen text. This is a substring
                        // match, not an exact one.
                        if (!string.IsNullOrEmpty(_vEvent.DoorsOpen) && _vEvent.DoorsOpen.Contains(time.ToString(comparison)))
                        {
                            wizardTime.IsBlocked = true;
                        }

                        _timeList.Add(wizardTime);
                    }
                }

                return _timeList;
            }
        }

        private List<WizardDuration> DurationList
        {
            get
            {
                if (_durationList == null)
                {
                    _durationList = new List<WizardDuration>();

                    // Durations end 15 minutes after the party's expected time at the earliest and
                    // grow in 15-minute steps. Each entry keeps the expected time as its Start.
                    DateTimeOffset start = _party.ExpectedDateTime.Value.AddMinutes(15);
                    DateTimeOffset end = _vEvent.EventEndDateTime.Value;

                    for (double i = 0; i < 24; i += 0.25) // 15 minutes steps
                    {
                        DateTimeOffset duration = start.Add(TimeSpan.FromHours(i));

                        _durationList.Add(new WizardDuration { Start = _party.ExpectedDateTime.Value, Duration = duration });

                        // The check runs after the add, so the first end at or past the event end
                        // is still offered. For example, expected 19:00 with event end 19:40 gives
                        // 19:15, 19:30 and 19:45.
                        if (duration >= end)
                        {
                            break;
                        }
                    }
                }

                return _durationList;
            }
        }

        private List<WizardLockedTables> LockedTablesList
        {
            get
            {
                if (_lockedTablesList == null)
                {
                    // Two fixed options: null (no choice) and true.
                    _lockedTablesList = new List<WizardLockedTables>
                    {
                        new WizardLockedTables { Option = null },
                        new WizardLockedTables { Option = true },
                    };
                }

                return _lockedTablesList;
            }
        }

        private List<WizardFlag> FlagList
        {
            get
            {
                if (_flagList == null)
                {
                    _flagList = new List<WizardFlag>();

                    foreach (MetadataBaseDTO flag in _model.Data.Metadata.Flags)
                    {
                        _flagList.Add(new WizardFlag { Flag = flag });
                    }
                }

                return _flagList;
            }
        }

        private List<WizardReferrer> ReferrerList
        {
            get
            {
                if (_referrerList == null)
                {
                    _referrerList = new List<WizardReferrer>();

                    // Employees valid for the Referrer field. "Notify Employees" nulls this cache
                    // so a newly added employee appears on the next read.
                    foreach (EmployeeDTO referrer in _model.GetEmployees(PartyField.Referrer))
                    {
                        _referrerList.Add(new WizardReferrer { Referrer = referrer });
                    }
                }

                return _referrerList;
            }
        }

        private List<WizardOccasion> OccasionList
        {
            get
            {
                if (_occasionList == null)
                {
                    _occasionList = new List<WizardOccasion>();

                    foreach (MetadataBaseDTO occasion in _model.Data.Metadata.Occasions)
                    {
                        _occasionList.Add(new WizardOccasion { Occasion = occasion });
                    }
                }

                return _occasionList;
            }
        }

        private List<WizardStage> StageList
        {
            get
            {
                if (_stageList == null)
                {
                    _stageList = new List<WizardStage>();

                    foreach (MetadataBaseDTO stage in _model.Data.Metadata.PartyStages)
                    {
                        _stageList.Add(new WizardStage { Stage = stage });
                    }
                }

                return _stageList;
            }
        }

        private List<WizardNoteTemplate> NoteTemplateList
        {
            get
            {
                if (_noteTemplateList == null)
                {
                    _noteTemplateList = new List<WizardNoteTemplate>();

                    foreach (MetadataBaseDTO noteTemplate in _model.Data.Metadata.NotesTemplates)
                    {
                        _noteTemplateList.Add(new WizardNoteTemplate { NoteTemplate = noteTemplate });
                    }
                }

                return _noteTemplateList;
            }
        }

        private List<WizardRemovePatron> RemovedPatrons
        {
            get
            {
                if (this._removedPatrons == null)
                {
                    _removedPatrons = new List<WizardRemovePatron>();

                    // One entry per patron of the party that is current on the first read. Later
                    // SetParty calls do not rebuild it while it is cached.
                    foreach (PartyPatronDTO patron in _party.Patrons)
                    {
                        _removedPatrons.Add(new WizardRemovePatron { Patron = patron });
                    }
                }

                return _removedPatrons;
            }
        }

        private List<WizardAttribute> AttributeList
        {
            get
            {
                if (_attributeList == null)
                {
                    _attributeList = new List<WizardAttribute>();

                    // Attributes are sorted by Area. Each is mapped into a new VenueAttributeDTO,
                    // so the wrapper holds a different instance from the one in
                    // _model.Data.VenueAttributes.
                    foreach (VenueAttributeDTO attr in _model.Data.VenueAttributes.OrderBy(x => x.Area))
                    {
                        var newAttr = new VenueAttributeDTO();
                        SerializerHelper.Map(attr, newAttr);

                        _attributeList.Add(new WizardAttribute { Attribute = newAttr });
                    }
                }

                return _attributeList;
            }
        }

        private List<WizardBookedBy> BookedByList
        {
            get
            {
                if (_bookedByList == null)
                {
                    _bookedByList = new List<WizardBookedBy>();

                    // Employees valid for the CreatedBy field. Like ReferrerList, this cache is
                    // cleared by "Notify Employees".
                    foreach (EmployeeDTO bookedBy in _model.GetEmployees(PartyField.CreatedBy))
                    {
                        _bookedByList.Add(new WizardBookedBy { BookedBy = bookedBy });
                    }
                }

                return _bookedByList;
            }
        }

        public int SearchCount { get { return _searchCount; } set { if (_searchCount != value) { _searchCount = value; RaisePropertyChanged(() => this.SearchCount); } } }
        public int SearchTotal { get { return _searchTotal; } set { if (_searchTotal != value) { _searchTotal = value; RaisePropertyChanged(() => this.SearchTotal); } } }
        #endregion
        #region Initialization

        internal void Init(PartyDTO party, LiveWizardDTO lwDto)
        {
            // WizardType is assigned, and notifies, before the null check, so the view sees null
            // when no wizard applies.
            WizardType = GetWizardType(lwDto);

            if (WizardType == null)
            {
                // With no wizard type, array mode is switched off, which drops the array and
                // index, and the wizard is hidden. No other setup runs.
                IsWizardArrMode = false;
                SetIsVisible(false);
                return;
            }

            // The party is stored before the text and item setters run. SetWizardItems receives
            // lwDto.Value, and SetIsVisible(true) comes only after all content is set.
            SetParty(party);
            SetRightBtnText();
            SetLeftBtnText();
            SetTitle();
            SetSubTitle();
            SetWizardItems(lwDto.Value);
            SetTbxText();
            SetSearchPatrons();
            SetIsVisible(true);

            // Focus is requested last, once the wizard is visible.
            SetFocus();
        }

        /// <summary>
        /// Resets and rebuilds the nine lists that depend only on metadata, the clock or fixed
        /// values. The time, duration, referrer, removed-patron, attribute and booked-by caches are
        /// left as they are.
        /// </summary>
        internal void PreloadData()
        {
            _sizeList = null;
            _dateList = null;
            _statusList = null;
            _statusFilterList = null;
            _lockedTablesList = null;
            _flagList = null;
            _occasionList = null;
            _stageList = null;
            _noteTemplateList = null;

            // Each discard read runs a getter, which rebuilds its list because the field was just
            // nulled.
            _ = SizeList;
            _ = DateList;
            _ = StatusList;
            _ = StatusFilterList;
            _ = LockedTablesList;
            _ = FlagList;
            _ = OccasionList;
            _ = StageList;
            _ = NoteTemplateList;
        }

        private void SetFocus()
        {
            // Only the add-patron and add-contact wizards move focus to the phone box. Because the
            // SetFocusPhone setter always notifies, setting true again still reaches the view.
            if (WizardType == WizardTypes.AddPatron || WizardType == WizardTypes.AddContact)
            {
                SetFocusPhone = true;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Only stores the party. Caches built from an earlier party, such as _durationList and
        /// _removedPatrons, are left untouched.
        /// </summary>
        internal void SetParty(PartyDTO party)
        {
            _party = party;
        }

        #endregion

    }
}
