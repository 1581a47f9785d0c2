/*
 * Backs an event management dialog. It loads one event of a kiosk model by date and offers its
 * shifts, table areas and two patron types as toggleable filters. From these it builds party
 * totals per shift and a bar series in 15-minute slots. Init picks the event and its parties, and
 * SetStatistics rebuilds Statistics and StatisticsBar from scratch; every toggle command,
 * HoursInterval change and date step runs it again. Save validates EventName; Save and Cancel both
 * pack name, note and interval into EventManagerResult before setting DialogResult.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using RenvoVel.Model;
using RenvoVel.ViewModel;

namespace RenvoVel.Helpers.Controls
{
    /// <summary>
    /// Built from a KioskModel plus a dynamic object whose EventStartDateTime must convert to a
    /// DateTimeOffset; validation runs through the Validator of ValidatableViewModelBase.
    /// </summary>
    internal class EventManagerViewModel : ValidatableViewModelBase
    {
        #region view model properties

        /// <summary>
        /// Filled only by SetDialogServiceRequest, so it stays null until Cancel or a valid Save
        /// runs; its keys are "_dialogResult", EventName, EventNote and HoursInterval.
        /// </summary>
        public JObject EventManagerResult;

        /// <summary>
        /// Set by Init from the found event; SetStatistics walks slots from _eventStart, stops at
        /// _eventEnd and uses _eventStart's time of day to move after-midnight times a day forward.
        /// </summary>
        private DateTimeOffset _eventStart;
        private DateTimeOffset _eventEnd;
        /// <summary>
        /// Null until a command runs; true after a valid Save, false after Cancel.
        /// </summary>
        public bool? DialogResult
        {
            get => _dialogResult;
            set
            {
                if (value == _dialogResult) return;
                _dialogResult = value;
                RaisePropertyChanged(nameof(DialogResult));
            }
        }

        private bool? _dialogResult = null;

        /// <summary>
        /// The day shown; ChangeDateCommand steps from it, and Init sets it even when no event
        /// exists for that date.
        /// </summary>
        public DateTimeOffset EventDate
        {
            get => _eventDate;
            set
            {
                if (value == _eventDate) return;
                _eventDate = value;
                RaisePropertyChanged(nameof(EventDate));
            }
        }

        public string EventName
        {
            get => _eventName;
            set
            {
                if (value == _eventName) return;
                _eventName = value;
                RaisePropertyChanged(nameof(EventName));
                // Each change re-checks EventName against the rule that ConfigureValidationRules
                // adds.
                Validator.Validate(() => EventName);
            }
        }

        public string EventNote
        {
            get => _eventNote;
            set
            {
                if (value == _eventNote) return;
                _eventNote = value;
                RaisePropertyChanged(nameof(EventNote));
            }
        }

        private DateTimeOffset _eventDate;
        private string _eventName;
        private string _eventNote;

        /// <summary>
        /// Init replaces Shifts on every date change, while Areas and PatronTypes keep their
        /// objects, so area and patron selections survive a day step but every shift is reselected.
        /// </summary>
        public List<EventShiftDTO> Shifts { get; set; }
        public List<TableAreaDTO> Areas { get; set; }
        public List<PatronTypeDTO> PatronTypes { get; set; }
        public List<StatisticRowDTO> Statistics { get; set; }
        public List<StatisticBarDTO> StatisticsBar { get; set; }
        /// <summary>
        /// For a found event this is a deferred Where over LiveParties, bounded inclusively by the
        /// event start and end, so it is re-read each time SetStatistics enumerates it.
        /// </summary>
        public IEnumerable<PartyDTO> Parties { get; set; }

        /// <summary>
        /// Sets how many 15-minute slots merge into one visible bar, as 2 to this power; see the
        /// grouping at the end of SetStatistics.
        /// </summary>
        public double HoursInterval
        {
            get => _hoursInterval;
            set
            {
                if (value == _hoursInterval) return;
                _hoursInterval = value;
                RaisePropertyChanged(nameof(HoursInterval));
                // The constructor writes _hoursInterval directly, so no rebuild runs there before
                // the queued one.
                SetStatistics();
            }
        }
        private double _hoursInterval;

        public bool IsFilterShown
        {
            get => _isFilterShown;
            set
            {
                if (value == _isFilterShown) return;
                _isFilterShown = value;
                RaisePropertyChanged(() => IsFilterShown);
            }
        }
        private bool _isFilterShown = true;
        #endregion

        #region constructor
        public EventManagerViewModel(KioskModel model, dynamic obj)
        {
            _model = model;
            Init(obj.EventStartDateTime);
            Areas = _model.Data.TableAreas;
            PatronTypes = new List<PatronTypeDTO>
            {
                new PatronTypeDTO {Name = ResourcesHelper.Get("Dict_Invitee"), IsReservation = true},
                new PatronTypeDTO {Name = ResourcesHelper.Get("Dict_Walkin"), IsReservation = false},
            };
            _hoursInterval = _model.Data.SystemSettings.StatisticsHoursInterval;

            foreach (var a in Areas)
            {
                a.IsSelected = true;
            }

            foreach (var a in PatronTypes)
            {
                a.IsSelected = true;
            }

            ConfigureValidationRules();
            // BeginInvoke returns at once; SetStatistics runs later on the UI dispatcher at Render
            // priority, after Areas, PatronTypes, the interval and the validation rule are in
            // place.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                SetStatistics();
            }));
        }

        #endregion

        /// <summary>
        /// Resets both statistic lists, then loads the event for the given date; with no event the
        /// name becomes empty, the note null, and shifts and parties empty lists.
        /// </summary>
        private void Init(DateTimeOffset eventStartDateTime)
        {
            EventDate = eventStartDateTime;
            // Until SetStatistics runs, Statistics holds just a Total row with zero counts.
            Statistics = new List<StatisticRowDTO>{new StatisticRowDTO{ C0 = ResourcesHelper.Get("Dict_Total"), IsTotal = true}};
            StatisticsBar = new List<StatisticBarDTO>();

            // Only the DateTime part is passed, so the offset of eventStartDateTime plays no part
            // in the lookup.
            var ev = _model.GetEvent(eventStartDateTime.DateTime);
            if (ev != null)
            {
                _eventStart = ev.EventStartDateTime.Value;
                _eventEnd = ev.EventEndDateTime.Value;
                EventName = ev.Title;
                EventNote = ev.Description;
                Shifts = ev.EventShifts;
                Parties = _model.Data.LiveParties.Where(x =>
                    ev.EventStartDateTime <= x.ExpectedDateTime &&
                    x.ExpectedDateTime <= ev.EventEndDateTime);
            }
            else
            {
                EventName = string.Empty;
                EventNote = null;
                Shifts = new List<EventShiftDTO>();
                Parties = new List<PartyDTO>();
            }
            // Every shift starts selected on each load, whether the date came from the constructor
            // or from ChangeDateCommand.
            foreach (var a in Shifts)
            {
                a.IsSelected = true;
            }

            // Shifts has no notifying setter, so its change is raised by hand after it is
            // replaced.
            RaisePropertyChanged(() => Shifts);
        }

        /// <summary>
        /// Selected shifts become rows in Order, and each 15-minute slot of the event becomes a
        /// bar. Parties whose expected time equals a slot are counted into that bar and into the
        /// shift row the slot falls in. A Total row is then appended and the bars are merged by
        /// HoursInterval.
        /// </summary>
        private void SetStatistics()
        {
            // The model's current time in the venue offset; slots before it count as past.
            var now = _model.ToVenueOffset(_model.Now(), false).Value;
            Statistics = new List<StatisticRowDTO>();
            StatisticsBar = new List<StatisticBarDTO>();

            // A toggle leaves a deselected entry null, not false, so the checks compare with true
            // rather than testing for false.
            IEnumerable<Guid?> areaIds = null;
            if (Areas.Any(x => x.IsSelected != true))
            {
                areaIds = Areas.Where(x => x.IsSelected == true).Select(x => (Guid?)x.Id);
            }
            IEnumerable<bool> reservationFlags = null;
            if (PatronTypes.Any(x => x.IsSelected != true))
            {
                // With two patron types, one deselected leaves the other's flag. If both are
                // deselected, no flag is left, so no party is shown.
                reservationFlags = PatronTypes.Where(x => x.IsSelected == true).Select(x => x.IsReservation);
            }
            // A null areaIds or reservationFlags means every option is selected, so nothing is
            // filtered. A party passes the area filter if any of its tables is in a selected area.
            // Parties with no tables pass only when no area filter is set.
            var source = Parties.Where(x => (areaIds == null || x.Tables.Select(pt => pt.TableAreaId).Any(t => areaIds.Contains(t))) && 
                                            (reservationFlags == null || reservationFlags.Contains(x.IsReservation == true)))
                .GroupBy(x => x.ExpectedDateTime).Select(x => new { Date = x.Key, Parties = x.Select(p => new { Status = p.PartyStatusId, Size = p.Size ?? 0 })});

            // Rows follow ascending Order, which the slot walk below relies on as it advances to
            // the next row when each shift ends.
            var shifts = Shifts.Where(x => x.IsSelected == true)
                .OrderBy(x => x.Order);
            foreach (var a in shifts)
            {
                // TimeSpan.Parse throws on a string it can't read. A shift whose end is not after
                // its start wraps past midnight: 22:00 to 02:00 becomes 22:00 to 26:00.
                var start = TimeSpan.Parse(a.StartTime);
                var end = TimeSpan.Parse(a.EndTime);
                if (end <= start)
                {
                    end = end.Add(TimeSpan.FromDays(1));
                }
                // As the slots below, a shift starting before the event's start time of day runs
                // after midnight, so it moves a day with them. For example, a 00:00–04:00 shift of
                // an event from 20:00 becomes 24:00 to 28:00.
                if (_eventStart.TimeOfDay > start)
                {
                    start = start.Add(TimeSpan.FromDays(1));
                    end = end.Add(TimeSpan.FromDays(1));
                }
                // A shift with no KitchenCapacity gets a capacity of 99.
                var row = new StatisticRowDTO(a.Name)
                {
                    Start = start,
                    End = end,
                    Capacity = a.KitchenCapacity ?? 99
                };
                Statistics.Add(row);
            }

            // With no selected shift, no bars are built and Statistics ends with only the Total
            // row.
            if (Statistics.Any())
            {
                var s = 0;
                var shiftRow = Statistics.ElementAt(s);
                var timeMask = ResourcesHelper.Get("Dict_Date_TimeSpan");

                // At most 96 slots of 15 minutes cover 24 hours from the event start; the loop
                // stops earlier at the first slot that reaches _eventEnd.
                for (double a = 0; a < 24; a += 0.25)
                {
                    var time = _eventStart.Add(TimeSpan.FromHours(a));
                    var timeOfDay = time.TimeOfDay;
                    // Slots get the same after-midnight shift as shifts, so both compare on one
                    // scale: with an event from 20:00, the 01:00 slot becomes 25:00.
                    if (_eventStart.TimeOfDay > timeOfDay)
                    {
                        timeOfDay = timeOfDay.Add(TimeSpan.FromDays(1));
                    }

                    if (time >= _eventEnd)
                    {
                        break;
                    }

                    // Every slot before the event end gets a bar with the localized time label;
                    // the red background remains on slots outside all selected shifts.
                    var bar = new StatisticBarDTO
                    {
                        Time = time.ToString(timeMask),
                        TimeBackground = "#D92322"
                    };

                    StatisticsBar.Add(bar);

                    // A slot before the current shift's start stays red and counts no parties.
                    if (timeOfDay < shiftRow.Start)
                    {
                        continue;
                    }

                    // Once a slot reaches the current shift's end, the walk moves at most one row
                    // forward. If that next shift hasn't started, or no row is left, the slot is
                    // skipped like one outside all shifts.
                    if (timeOfDay >= shiftRow.End)
                    {
                        if (Statistics.Count > s+1)
                        {
                            s++;
                            shiftRow = Statistics.ElementAt(s);

                            if (timeOfDay < shiftRow.Start)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Even and odd row indexes get different greys.
                    bar.TimeBackground = s % 2 == 0 ? "#D6D6D6" : "#C6C6C6";
                    // source is deferred, so its filters and grouping re-run over Parties for each
                    // slot. Only an exact ExpectedDateTime match counts, so a party at 20:10 in an
                    // event from 20:00 lands in no slot.
                    var parties = source.FirstOrDefault(x => x.Date == time);
                    if (parties != null)
                    {
                        // grouped holds one size per Invited or Reserved party, grouped2 one per
                        // Seated or Done party; their sums and counts feed the bar.
                        var grouped = parties.Parties.GroupBy(x => x.Status).Where(x => x.Key == PartyStatuses.Invited || x.Key == PartyStatuses.Reserved).SelectMany(x => x.Select(p => p.Size));

                        var occupied = grouped.Sum();

                        var grouped2 = parties.Parties.GroupBy(x => x.Status).Where(x => x.Key == PartyStatuses.Seated || x.Key == PartyStatuses.Done).SelectMany(x => x.Select(p => p.Size));

                        var notOccupied = grouped2.Sum();


                        // Per shift, summed over its slots: C1 Invited plus Reserved, C2 Seated,
                        // C3 Done, C5 Canceled, C6 NoShow; a party without Size adds 0.
                        shiftRow.C1 += occupied;
                        shiftRow.C2 += parties.Parties.GroupBy(x => x.Status).Where(x => x.Key == PartyStatuses.Seated).SelectMany(x => x.Select(p => p.Size)).Sum();
                        shiftRow.C3 += parties.Parties.GroupBy(x => x.Status).Where(x => x.Key == PartyStatuses.Done).SelectMany(x => x.Select(p => p.Size)).Sum();
                        // C4 and C7 are reassigned, not added to, so C4 always equals C1+C2+C3 and
                        // C7 equals C5+C6; for example, 4 invited plus 2 seated gives C4 = 6.
                        shiftRow.C4 = shiftRow.C1 + shiftRow.C2 + shiftRow.C3;
                        shiftRow.C5 += parties.Parties.GroupBy(x => x.Status).Where(x => x.Key == PartyStatuses.Canceled).SelectMany(x => x.Select(p => p.Size)).Sum();
                        shiftRow.C6 += parties.Parties.GroupBy(x => x.Status).Where(x => x.Key == PartyStatuses.NoShow).SelectMany(x => x.Select(p => p.Size)).Sum();
                        shiftRow.C7 = shiftRow.C5 + shiftRow.C6;

                        // A past slot shows the Seated and Done total, a current or future slot
                        // the Invited and Reserved total; three seated parties of 2 give Size 6,
                        // Count 3.
                        if (time < now)
                        {
                            bar.Size = notOccupied;
                            bar.Count = grouped2.Count();
                        }
                        else
                        {
                            bar.Size = occupied;
                            bar.Count = grouped.Count();
                        }
                        // Only slots with parties get the shift capacity; empty slots keep
                        // Capacity 0, which then adds nothing when bars merge.
                        bar.Capacity = shiftRow.Capacity;
                    }
                    // The colour depends only on the slot time against now, parties or not, but is
                    // set only for slots inside a shift.
                    if (time < now)
                        bar.BarBackground = "#DBBE70";
                    else
                        bar.BarBackground = "Green";
                }
            }
            // The Total row sums each column over the shift rows and goes last, so C4 and C7 stay
            // sums of their parts here as well.
            var total = new StatisticRowDTO(ResourcesHelper.Get("Dict_Total"), true);
            foreach (var a in Statistics)
            {
                total.C1 += a.C1;
                total.C2 += a.C2;
                total.C3 += a.C3;
                total.C4 += a.C4;
                total.C5 += a.C5;
                total.C6 += a.C6;
                total.C7 += a.C7;
            }
            Statistics.Add(total);

            if (StatisticsBar.Any())
            {
                var index = 0;
                var group = 0;
                // Each visible bar covers 2^HoursInterval slots: 0 keeps 15-minute bars, 1 merges
                // pairs into 30 minutes, 2 merges four into an hour.
                var groupBy = Math.Pow(2, HoursInterval);
                for (var i = 0; i < StatisticsBar.Count; i++)
                {
                    var e = StatisticsBar.ElementAt(i);
                    // The first bar of each group stays visible and collects the group's sums; the
                    // others are hidden but keep their own values. With groupBy 4, bars 1 to 3 add
                    // their Count, Size and Capacity into bar 0, and bar 4 starts the next group.
                    if (i % groupBy == 0)
                    {
                        group = i;
                    }
                    else
                    {
                        e.Hide = true;
                        var group1 = StatisticsBar.ElementAt(group);
                        group1.Count += e.Count;
                        group1.Size += e.Size;
                        group1.Capacity += e.Capacity;
                    }
                    index++;
                }

                // The maximum is taken over all bars, hidden ones included, and copied to each bar
                // so every bar holds the same value.
                var maxSize = StatisticsBar.Max(x => x.Size);

                foreach (var e in StatisticsBar)
                {
                    e.MaxSize = maxSize;
                }
            }
            // Both lists were replaced rather than changed, so the changes are raised by hand.
            RaisePropertyChanged(() => Statistics);
            RaisePropertyChanged(() => StatisticsBar);
        }

        /// <summary>
        /// EventManagerResult is filled before DialogResult changes, so a handler of that change
        /// can already read it.
        /// </summary>
        private void SetDialogServiceRequest(bool dialogResult)
        {
            EventManagerResult = JObject.FromObject(new { _dialogResult = dialogResult, EventName, EventNote, HoursInterval });
            DialogResult = dialogResult;
        }

        /// <summary>
        /// Toggles a shift: false or null becomes true and true becomes null, which SetStatistics
        /// treats as deselected; statistics are rebuilt afterwards.
        /// </summary>
        private void SelectShift(EventShiftDTO shift)
        {
            if (shift.IsSelected != true)
            {
                shift.IsSelected = true;
            }
            else
            {
                shift.IsSelected = null;
            }
            SetStatistics();
        }

        /// <summary>
        /// The same toggle as SelectShift, applied to a table area; once any area is cleared,
        /// parties must have a table in one of the still-selected areas.
        /// </summary>
        private void SelectArea(TableAreaDTO area)
        {
            if (area.IsSelected != true)
            {
                area.IsSelected = true;
            }
            else
            {
                area.IsSelected = null;
            }
            SetStatistics();
        }

        /// <summary>
        /// The same toggle for a patron type; clearing one limits the parties to the other type's
        /// reservation flag.
        /// </summary>
        private void SelectPatronType(PatronTypeDTO patron)
        {
            if (patron.IsSelected != true)
            {
                patron.IsSelected = true;
            }
            else
            {
                patron.IsSelected = null;
            }
            SetStatistics();
        }

        /// <summary>
        /// One table row. C0 holds the shift name or the Total label, C1 to C7 the party sizes by
        /// status as SetStatistics fills them. Start and End are the shift's times of day after the
        /// midnight moves, so they can exceed 24 hours.
        /// </summary>
        public class StatisticRowDTO
        {
            public StatisticRowDTO()
            {
            }

            public StatisticRowDTO(string c0, bool? isTotal = null)
            {
                C0 = c0;
                IsTotal = isTotal;
            }

            public string C0 { get; set; }
            public int C1 { get; set; }
            public int C2 { get; set; }
            public int C3 { get; set; }
            public int C4 { get; set; }
            public int C5 { get; set; }
            public int C6 { get; set; }
            public int C7 { get; set; }
            public bool? IsTotal { get; set; }
            public TimeSpan Start { get; set; }
            public TimeSpan End { get; set; }
            public int Capacity { get; set; }
        }
        /// <summary>
        /// Maps a label to the IsReservation value a party must have; unlike the view model's own
        /// properties, IsSelected raises a change on every set, even of an equal value.
        /// </summary>
        public class PatronTypeDTO : BaseDTO
        {
            private bool? _isSelected;
            public string Name { get; set; }
            public bool IsReservation { get; set; }
            public bool? IsSelected
            {
                get => _isSelected;
                set
                {
                    _isSelected = value;
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }
        #region commands
        private RelayCommand _clickedCancelCommand;
        private RelayCommand _clickedSaveCommand;
        private RelayCommand<EventShiftDTO> _selectShiftCommand;
        private RelayCommand<TableAreaDTO> _selectAreaCommand;
        private RelayCommand<PatronTypeDTO> _selectPatronTypeCommand;
        private RelayCommand<string> _changeDateCommand;

        /// <summary>
        /// Each command is created on its first read and kept in its field; Cancel skips validation
        /// and returns false.
        /// </summary>
        public ICommand ClickedCancelCommand => _clickedCancelCommand ?? (_clickedCancelCommand = new RelayCommand(() =>
                                                                                                                        {
                                                                                                                            SetDialogServiceRequest(false);
                                                                                                                        }));

        /// <summary>
        /// With an invalid form, EventManagerResult and DialogResult are left untouched.
        /// </summary>
        public ICommand ClickedSaveCommand => _clickedSaveCommand ?? (_clickedSaveCommand = new RelayCommand(() =>
                                                                     {
                                                                         if (!IsValid())
                                                                             return;

                                                                         SetDialogServiceRequest(true);
                                                                     }));

        public ICommand SelectShiftCommand => _selectShiftCommand ?? (_selectShiftCommand =
                                                  new RelayCommand<EventShiftDTO>(shift =>
                                                                                  {
                                                                                      SelectShift(shift);
                                                                                  }));
        
        public ICommand SelectAreaCommand => _selectAreaCommand ?? (_selectAreaCommand =
                                                  new RelayCommand<TableAreaDTO>(area =>
                                                                                  {
                                                                                      SelectArea(area);
                                                                                  }));

        public ICommand SelectPatronTypeCommand => _selectPatronTypeCommand ?? (_selectPatronTypeCommand =
                                                  new RelayCommand<PatronTypeDTO>(type =>
                                                  {
                                                      SelectPatronType(type);
                                                  }));

        /// <summary>
        /// The parameter "-" steps back one day; any other value, null included, steps forward.
        /// Init reloads the event for the new date, and the rebuild is then queued as in the
        /// constructor.
        /// </summary>
        public ICommand ChangeDateCommand => _changeDateCommand ?? (_changeDateCommand =
                                                 new RelayCommand<string>(sign =>
                                                 {
                                                     var dayStep = 1;
                                                     if (sign == "-")
                                                     {
                                                         dayStep = -1;
                                                     }
                                                     Init(EventDate.AddDays(dayStep));
                                                     Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                                                     {
                                                         SetStatistics();
                                                     }));
                                                 }));
        #endregion

        /// <summary>
        /// Runs every rule in Validator; the only rule added here is the one on EventName.
        /// </summary>
        private bool IsValid(bool showMsg = true)
        {
            return Validator.ValidateAll().IsValid;
        }

        private void ConfigureValidationRules()
        {
            // The message is the localized required-field text with the localized field name
            // filled in.
            Validator.AddRequiredRule(() => EventName, string.Format(ResourcesHelper.Get("Dict_Valid_IsRequired"), ResourcesHelper.Get("Dict_EventName")));
        }
    }
}
