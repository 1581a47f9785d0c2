/*
 * Edits one event in a slider panel. Init loads one of three things: a blank event, a new event
 * prefilled from the workplan that matches a given date, or an existing event from the model with
 * a mapped copy kept in orgEvent for change detection. Shifts are edited through EventShifts.
 * Selecting a shift maps its StartTime and EndTime to entries of the shared hours list and parses
 * its SeatDuration JSON into SeatRangeDTO rows, whose edits are written back as JSON. Saving
 * validates, copies the shifts back into Event, compares against orgEvent, then posts or puts
 * through the model. Closing asks before discarding invalid or changed edits.
 */
using MvvmFoundation.Wpf;
using MvvmValidation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RenvoVel.Helpers;
using static RenvoVel.Helpers.EqualityHelper;
using RenvoVel.Model;



namespace RenvoVel.ViewModel {
    class EventDetailsViewModel : ValidatableViewModelBase{

        #region Properties

        /// <summary>
        /// Baseline for EventEqualityComparer in save and close. For new events it stays a fresh
        /// empty EventDTO; on edit it is filled by mapping the loaded event.
        /// </summary>
        private EventDTO orgEvent;

        public string Header { get; set; }

        private EventDTO _event;
        public EventDTO Event {
            get {
                return _event;
            }
            set {
                _event = value;
                RaisePropertyChanged(() => Event);
            }
        }

        private ObservableCollection<EventShiftDTO> _eventShifts;
        public ObservableCollection<EventShiftDTO> EventShifts {
            get {
                return _eventShifts;
            }
            set {
                _eventShifts = value;
                RaisePropertyChanged(() => EventShifts);
            }
        }

        /// <summary>
        /// Reads and writes through the current _event, so whenever Event is replaced, Title must
        /// be raised again, as Init does.
        /// </summary>
        public string Title {
            get {
                return _event.Title;
            }
            set {
                _event.Title = value;
                RaisePropertyChanged(() => Title);
                Validator.Validate(() => Title);
            }
        }

        private EventShiftDTO _selectedShift;
        /// <summary>
        /// The early return means reselecting the same shift clears nothing. Clearing to null also
        /// clears both hour selections and the seat rows before notifying.
        /// </summary>
        public EventShiftDTO SelectedShift {
            get {
                return _selectedShift;
            }
            set {
                if (_selectedShift == value) return;
                _selectedShift = value;
                if (_selectedShift == null) {
                    SelectedStartHour = null;
                    SelectedEndHour = null;
                    SeatDuration = null;
                }
                RaisePropertyChanged(() => SelectedShift);
            }
        }

        private JObject _selectedStartHour;
        /// <summary>
        /// A non-null entry writes its "Hour" string into SelectedShift.StartTime, so a shift must
        /// be selected first. Null only clears the selection and leaves the shift's time as it was.
        /// </summary>
        public JObject SelectedStartHour {
            get {
                return _selectedStartHour;
            }
            set {
                _selectedStartHour = value;
                if (_selectedStartHour != null) SelectedShift.StartTime = (string)_selectedStartHour["Hour"];
                RaisePropertyChanged(() => SelectedStartHour);
            }
        }

        private JObject _selectedEndHour;
        public JObject SelectedEndHour {
            get {
                return _selectedEndHour;
            }
            set {
                _selectedEndHour = value;
                if (_selectedEndHour != null) SelectedShift.EndTime = (string)_selectedEndHour["Hour"];
                RaisePropertyChanged(() => SelectedEndHour);
            }
        }

        /// <summary>
        /// Rows for the selected shift. Each one is built by CreateSeatRange, so an edit to any row
        /// re-serializes the whole list into the shift.
        /// </summary>
        private ObservableCollection<SeatRangeDTO> _seatDuration;
        public ObservableCollection<SeatRangeDTO> SeatDuration {
            get {
                return _seatDuration;
            }
            set {
                _seatDuration = value;
                RaisePropertyChanged(() => SeatDuration);
            }
        }

        private JArray _startHours;
        public JArray StartHours {
            get {
                return _startHours;
            }
            set {
                _startHours = value;
                RaisePropertyChanged(() => StartHours);
            }
        }

        private JArray _endHours;
        public JArray EndHours {
            get {
                return _endHours;
            }
            set {
                _endHours = value;
                RaisePropertyChanged(() => EndHours);
            }
        }

        private JArray _seatHours;
        public JArray SeatHours {
            get {
                return _seatHours;
            }
            set {
                _seatHours = value;
                RaisePropertyChanged(() => SeatHours);
            }
        }

        #endregion

        #region Constructor

        public EventDetailsViewModel(KioskModel model) {

            _model = model;

            // Start and end lists share the model's HoursList instance. The seat list is a new
            // array without its first element.
            StartHours = _model.HoursList;
            EndHours = _model.HoursList;
            SeatHours = new JArray(_model.HoursList.Skip(1));

            ConfigureValidationRules();

            // Gives Title a non-null backing event before Init runs.
            Event = new EventDTO();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must run before each use. It resets Event and orgEvent, so nothing from a previous event
        /// carries over.
        /// </summary>
        public void Init(Guid? eventId = null, dynamic sliderParams = null) {

            Event = new EventDTO();
            orgEvent = new EventDTO();

            if (eventId == null) {

                Header = ResourcesHelper.Get("Dict_NewEvent");

                _event.IsNew = true;

                if (sliderParams != null && sliderParams.Date != null) { ///NEW EVENT FROM WORPLAN

                    DateTime day = sliderParams.Date;
                    // DaysOfWeek is a bit mask with bit n set for DayOfWeek n, e.g. Sunday gives
                    // 1, Monday 2, Saturday 64. The day's own workplan, whose mask equals that
                    // single day's bit, comes first; else the first workplan whose mask holds it.
                    int dayBit = (int)Math.Pow(2, (int)day.DayOfWeek);
                    // Workplans with a null or zero mask are dropped. OrderBy on a bool puts false
                    // first, so an exact match wins. For Monday, dayBit is 2: a workplan with mask
                    // 2 beats one with mask 62 even if it comes later, and ties keep list order.
                    var workplan = _model.Data.Workplans
                        .Where(x => x.DaysOfWeek != null && x.DaysOfWeek != 0)
                        .Where(x => (x.DaysOfWeek & dayBit) == dayBit).OrderBy(x => x.DaysOfWeek != dayBit).FirstOrDefault();

                    _event.EventShifts = new List<EventShiftDTO>();
                    // The workplan's fields are mapped onto the event, then the Id is replaced
                    // with a new Guid.
                    SerializerHelper.Map(workplan, _event);
                    _event.Id = Guid.NewGuid();
                    _event.EventDateTime = _model.ToVenueOffset(day);
                    // Only the time of day of the mapped start and end is kept, added to
                    // EventDateTime. If the workplan runs 18:00 to 02:00, the end lands before the
                    // start and is moved one day later.
                    _event.EventStartDateTime = _event.EventDateTime.Value.Add(_event.EventStartDateTime.Value.DateTime.TimeOfDay);
                    _event.EventEndDateTime = _event.EventDateTime.Value.Add(_event.EventEndDateTime.Value.DateTime.TimeOfDay);

                    //Special Case where workplan transcends days 
                    if(_event.EventEndDateTime <= _event.EventStartDateTime)
                        _event.EventEndDateTime = _event.EventEndDateTime.Value.AddDays(1);

                    // Each workplan shift becomes a new EventShiftDTO without EventShiftId or
                    // Workplan, with its own new id.
                    foreach (var shift in workplan.WorkplanShifts) {

                        EventShiftDTO eventShift = new EventShiftDTO();
                        SerializerHelper.Map(shift, eventShift, ignore: new string[] { "EventShiftId", "Workplan" });

                        eventShift.EventShiftId = Guid.NewGuid();
                        _event.EventShifts.Add(eventShift);
                    }
                }
            }
            else if (eventId != null) {
                Header = ResourcesHelper.Get("Dict_EditDetails");
                Event = _model.GetEvent((Guid)eventId);
                // Maps the loaded event into orgEvent, so later edits to Event show up as
                // differences.
                SerializerHelper.Map(_event, orgEvent);
            }

            RaisePropertyChanged(() => Title);

            // Wraps a copy of the event's list, or an empty one when it is null. Changes reach
            // Event only when IsValid copies them back.
            EventShifts = new ObservableCollection<EventShiftDTO>(Event.EventShifts ?? new List<EventShiftDTO>());

            SelectedShift = null;
            // Clears old errors so the panel reopens without messages.
            Validator.Reset();
        }

        public override void OnClosing() {
            // IsValid(false) validates without a toast and, on success, copies the shifts into
            // Event, so shift edits take part in the comparison.
            if (!IsValid(false) || !EventEqualityComparer.Instance.Equals(Event, orgEvent)) {
                DialogService.ShowMessageYesNo(ResourcesHelper.Get("Dict_MSG_DiscardChanges"), DiscardChanges);
            }
            else CloseSlider();
        }

        /// <summary>
        /// Only an affirmative result closes. Null or No leaves the slider open.
        /// </summary>
        private void DiscardChanges(DialogDTO obj) {
            if (obj != null && obj.Result)
                CloseSlider();
        }

        private void SaveEvent() {

            // The baseline is passed to ToServerModel, and IsNew picks POST or PUT.
            var ev = Event.ToServerModel(orgEvent);

            if (_event.IsNew == true)
                _model.PostEvent(ev);
            else
                _model.PutEvent(_event.Id, ev);

            CloseSlider("Update Events");
        }

        private void CloseSlider(string notifyColleaguesMsg = null) {
            _model.CloseSlider(notifyColleaguesMsg);
            // Leaves an empty event behind so Title stays readable after closing.
            Event = new EventDTO();
        }

        #region Shifts
        /// <summary>
        /// Toggles selection. Clicking the selected shift deselects it. Clicking another sets the
        /// previous flag to null and selects the new one. The check != true covers both null and
        /// false.
        /// </summary>
        private void SelectShift(EventShiftDTO shift) {

            if (shift.IsSelected != true) {
                if (SelectedShift != null)
                    SelectedShift.IsSelected = null;

                shift.IsSelected = true;
                SelectedShift = shift;
            }
            else {
                shift.IsSelected = null;
                SelectedShift = null;
            }

            SetShiftProperties();
            
        }

        private void SetShiftProperties() {

            if (SelectedShift == null) {
                SelectedStartHour = null;
                SelectedEndHour = null;
                SeatDuration = null;
                return;
            }

            // A time with no matching "Hour" entry gives null, which clears the selection but not
            // the shift's time. A match writes the same string back.
            SelectedStartHour = (JObject)StartHours.FirstOrDefault(x => (string)x["Hour"] == SelectedShift.StartTime);
            SelectedEndHour = (JObject)EndHours.FirstOrDefault(x => (string)x["Hour"] == SelectedShift.EndTime);

            // JArray.Parse throws unless SeatDuration holds a JSON array.
            var durations = JArray.Parse(SelectedShift.SeatDuration);

            SeatDuration = new ObservableCollection<SeatRangeDTO>(durations.Select(x => CreateSeatRange(x)));
        }

        /// <summary>
        /// A null obj gives a blank row. The handler rewrites the shift's JSON on every property
        /// change of the row.
        /// </summary>
        private SeatRangeDTO CreateSeatRange(dynamic obj = null){

            var seat = new SeatRangeDTO(obj);

            seat.PropertyChanged += (sender, e) => {
                SetSeatDuration();
            };

            return seat;
        }

        private void SetSeatDuration() {

            // Only valid rows are written. Value is parsed as a TimeSpan and stored in hours, so
            // "01:30" becomes 1.5. The whole string is replaced each time.
            SelectedShift.SeatDuration =
                
                new JArray(
                    SeatDuration
                    .Where(s => s.IsValid)
                    .Select(s => JObject.FromObject(new { 
                        From = s.From, 
                        To = s.To, 
                        Value = s.Value == null ? null : (double?) TimeSpan.Parse(s.Value).TotalHours
                    })))
                    .ToString(Formatting.Indented);
        }
        #endregion

        #region Commands

        private RelayCommand _saveEventCommand;
        public ICommand SaveEventCommand {
            get {
                // Created once and cached. An invalid event stops with a toast; an unchanged one
                // shows an info toast instead of saving.
                return _saveEventCommand ?? (_saveEventCommand = new RelayCommand(() => {
                    if (!IsValid())
                        return;
                    else if (!EventEqualityComparer.Instance.Equals(Event, orgEvent))
                        SaveEvent();
                    else
                        _model.AddToast(ResourcesHelper.Get("Dict_NoChangesWereFound"), ToastsTypes.SystemToast);
                }));
            }
        }

        private RelayCommand _addShiftCommand;
        public ICommand AddShiftCommand {
            get {
                return _addShiftCommand ?? (_addShiftCommand = new RelayCommand(() => {
                    // At most three shifts; a fourth add is ignored. A new shift is added and
                    // selected at once.
                    if (EventShifts.Count == 3) return;

                    var newShift = new EventShiftDTO().New();

                    EventShifts.Add(newShift);
                    SelectShift(newShift);
                }));
            }
        }

        private RelayCommand _removeShiftCommand;
        public ICommand RemoveShiftCommand {
            get {
                return _removeShiftCommand ?? (_removeShiftCommand = new RelayCommand(() => {
                    // Setting SelectedShift to null clears the hour and seat editors through its
                    // setter.
                    if (SelectedShift != null) {
                        EventShifts.Remove(SelectedShift);
                        SelectedShift = null;
                    }
                }));
            }
        }

        private RelayCommand<EventShiftDTO> _selectShiftCommand;
        public ICommand SelectShiftCommand {
            get {
                return _selectShiftCommand ?? (_selectShiftCommand = new RelayCommand<EventShiftDTO>((shift) => {
                    SelectShift(shift);
                }));
            }
        }

        private RelayCommand<dynamic> _addSeatCommand;
        public ICommand AddSeatCommand {
            get {
                // The parameter is either a SeatRangeDTO row to delete or the string "add" for a
                // blank row. Adding or removing fires no row PropertyChanged, so SetSeatDuration
                // runs explicitly.
                return _addSeatCommand ?? (_addSeatCommand = new RelayCommand<dynamic>((action) => {

                    if (action is SeatRangeDTO) {
                        SeatDuration.Remove(action);
                    }
                    else {
                        if (action == "add") {
                            SeatDuration.Add(CreateSeatRange());
                        }
                    }

                    SetSeatDuration();
                }));
            }
        }

        #endregion

        #endregion

        #region Validation

        /// <summary>
        /// On failure it returns false without copying shifts. On success it copies EventShifts
        /// into Event, a step that save and close rely on.
        /// </summary>
        private bool IsValid(bool showMsg = true) {
            ValidationResult v = Validator.ValidateAll();
            if (!v.IsValid) {
                if (showMsg)
                    _model.AddToast(ResourcesHelper.Get("Dict_FixValidationErrors"), ToastsTypes.FailToast);
                return false;
            }

            Event.EventShifts = new List<EventShiftDTO>(EventShifts);

            return true;
        }

        private void ConfigureValidationRules() {

            // Title is the only rule. Its message fills the required-field template with the
            // localized field name.
            Validator.AddRequiredRule(
                () => Title, 
                String.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_Title")));
        }

        #endregion
    }
}
