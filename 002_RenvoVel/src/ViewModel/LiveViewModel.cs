using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmFoundation.Wpf;
using RenvoVel.Helpers;
using RenvoVel.Model;

namespace RenvoVel.ViewModel
{
    /// <summary>
    /// The live page: the floor plan of the venue's tables with the parties of the live event, the
    /// scheduler of their seats, the calendar that picks the live day and the event's party list.
    /// It hosts the wizard that builds a reservation or changes a party, answers "Notify Live
    /// ViewModel" and "Wizard Live", and opens the parties manager and event manager dialogs.
    /// </summary>
    internal partial class LiveViewModel : BaseViewModel
    {
        /// <summary>
        /// The scheduler cell LiveView starts with: a quarter hour is as wide as scrollViewerTOP's
        /// Tag and a table row as high as scrollViewerLEFT's Tag.
        /// </summary>
        private const int CellWidth = 50;
        private const int CellHeight = 30;

        private DateTime _liveDate;
        private EventDTO _event;
        private DateTimeOffset _liveTime;
        private bool _isNow;
        private List<LiveTableDTO> _tables = new List<LiveTableDTO>();
        private List<PartyDTO> _parties = new List<PartyDTO>();
        private List<SeatDTO> _schedulerSeats = new List<SeatDTO>();
        private List<DateTimeOffset> _hours = new List<DateTimeOffset>();
        private MonthDTO _month;
        private PartyDTO _selectedParty;
        private int _viewMode;
        private PartyStatusDTO _statusFilter;
        private MetadataBaseDTO _flagFilter;

        private RelayCommand<PartyDTO> _selectPartyCommand;
        private RelayCommand<LiveTableDTO> _selectTableCommand;
        private RelayCommand<string> _setViewModeCommand;
        private RelayCommand<string> _changeDateCommand;
        private RelayCommand<DayDTO> _selectDateCommand;

        /// <summary>
        /// Built by the main page's builder on a worker thread. The venue switch has loaded the live
        /// data (LoadLocalData with live data) and pulled it; what changed on the server since then
        /// is pulled here, and an unreachable server leaves the page on the local data.
        /// </summary>
        public LiveViewModel(KioskModel model)
        {
            _model = model;

            IncomingCalls = new ObservableCollection<IpPhoneDTO>();
            Wizard = new LiveWizardViewModel(model);
            Wizard.IncomingCalls = IncomingCalls;
            Wizard.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "IsVisible" && !Wizard.IsVisible)
                {
                    WizardClosed();
                }
            };

            RegisterMessages();

            DataGlobals.LoadingLive = true;
            if (DataGlobals.IsOfflineMode != true)
            {
                try
                {
                    _model.SyncLiveData();
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LiveViewModel() SyncLiveData", e);
                }
            }
            DataGlobals.LoadingLive = false;

            Wizard.PreloadData();

            var now = VenueNow();
            var liveEvent = EventOf(now);
            SetLiveDate(liveEvent?.EventDateTime?.Date ?? now.Date, liveEvent);
        }

        public override void OnAdded()
        {
            _model.Data.Main.Header = ResourcesHelper.Get("Dict_Live");
            DataGlobals.IsLive = true;
            // A pull sync of parties, events or tables redraws the page.
            _model.OnUpdateDataEvent += UpdateData;
            Refresh();

            // Reservations made here are booked by the live logged employee.
            if (_model.Data.LiveLoggedEmployee == null)
            {
                _model.Data.Main.EmployeeLogin();
            }
        }

        public override void OnRemoved()
        {
            _model.OnUpdateDataEvent -= UpdateData;
            DataGlobals.IsLive = false;
        }

        #region Properties

        public LiveWizardViewModel Wizard { get; private set; }

        /// <summary>
        /// Calls the venue's IP phone reports through the hub, newest first; the wizard's patron
        /// search steps list them.
        /// </summary>
        public ObservableCollection<IpPhoneDTO> IncomingCalls { get; private set; }

        /// <summary>
        /// The venue day shown.
        /// </summary>
        public DateTime LiveDate { get { return _liveDate; } set { _liveDate = value; RaisePropertyChanged(() => LiveDate); } }

        /// <summary>
        /// The event of the live day; null when the day has no event and no workplan to build one.
        /// </summary>
        public EventDTO Event { get { return _event; } set { _event = value; RaisePropertyChanged(() => Event); } }

        /// <summary>
        /// The moment the floor shows: now on the current event, else the event start, or the
        /// arrival of the party selected.
        /// </summary>
        public DateTimeOffset LiveTime { get { return _liveTime; } set { _liveTime = value; RaisePropertyChanged(() => LiveTime); } }

        public List<LiveTableDTO> Tables { get { return _tables; } set { _tables = value; RaisePropertyChanged(() => Tables); } }

        /// <summary>
        /// The live event's parties that pass the status and flag filters, by arrival.
        /// </summary>
        public List<PartyDTO> Parties { get { return _parties; } set { _parties = value; RaisePropertyChanged(() => Parties); } }

        /// <summary>
        /// The scheduler's seats, placed by time (Left, Width) and table row (Top, Height).
        /// </summary>
        public List<SeatDTO> SchedulerSeats { get { return _schedulerSeats; } set { _schedulerSeats = value; RaisePropertyChanged(() => SchedulerSeats); } }

        /// <summary>
        /// The quarter hours of the live event, the scheduler's columns.
        /// </summary>
        public List<DateTimeOffset> Hours { get { return _hours; } set { _hours = value; RaisePropertyChanged(() => Hours); } }

        /// <summary>
        /// The month of the live day, shown by the live calendar.
        /// </summary>
        public MonthDTO Month { get { return _month; } set { _month = value; RaisePropertyChanged(() => Month); } }

        public PartyDTO SelectedParty { get { return _selectedParty; } set { _selectedParty = value; RaisePropertyChanged(() => SelectedParty); } }

        /// <summary>
        /// One of LiveViewModeTypes: the floor plan, the calendar, the scheduler of the current
        /// shift or of the whole event.
        /// </summary>
        public int ViewMode { get { return _viewMode; } set { _viewMode = value; RaisePropertyChanged(() => ViewMode); } }

        public PartyStatusDTO StatusFilter { get { return _statusFilter; } set { _statusFilter = value; RaisePropertyChanged(() => StatusFilter); } }

        public MetadataBaseDTO FlagFilter { get { return _flagFilter; } set { _flagFilter = value; RaisePropertyChanged(() => FlagFilter); } }

        #endregion

        #region Commands

        public ICommand SelectPartyCommand
        {
            get
            {
                return _selectPartyCommand ?? (_selectPartyCommand = new RelayCommand<PartyDTO>(party =>
                {
                    if (party == null)
                    {
                        return;
                    }

                    SelectedParty = party;
                    SetLiveTime(party.ExpectedDateTime.Value, false);
                    RefreshFloor();
                }));
            }
        }

        /// <summary>
        /// In the wizard's tables step a table is added to or taken off the party being placed;
        /// otherwise the party shown first at the table is selected.
        /// </summary>
        public ICommand SelectTableCommand
        {
            get
            {
                return _selectTableCommand ?? (_selectTableCommand = new RelayCommand<LiveTableDTO>(table =>
                {
                    if (table == null)
                    {
                        return;
                    }

                    if (Wizard.WizardType == WizardTypes.Tables && _wizardParty != null)
                    {
                        var row = _wizardParty.Tables.FirstOrDefault(x => x.TableId == table.Id);
                        if (row == null)
                        {
                            _wizardParty.Tables.Add(new PartyTableDTO
                            {
                                TableId = table.Id,
                                Name = table.Name,
                                TableAreaId = table.TableArea?.Id,
                                AreaName = table.TableArea?.Name,
                                PartyTableStatusId = 1
                            });
                        }
                        else if (row.IsOriginal == true)
                        {
                            // A table the party held when the wizard opened stays listed, so its
                            // removal reaches the server.
                            row.IsDeleted = row.IsDeleted == true ? (bool?)null : true;
                        }
                        else
                        {
                            _wizardParty.Tables.Remove(row);
                        }

                        _wizardParty.RaiseProperties();
                        RefreshFloor();
                        return;
                    }

                    var party = table.DisplaySeats.Where(x => x.Hide != true).Select(x => x.Party).FirstOrDefault(x => x != null);
                    if (party != null)
                    {
                        SelectedParty = party;
                    }
                }));
            }
        }

        /// <summary>
        /// The parameter is a LiveViewModeTypes value.
        /// </summary>
        public ICommand SetViewModeCommand
        {
            get
            {
                return _setViewModeCommand ?? (_setViewModeCommand = new RelayCommand<string>(mode =>
                {
                    ViewMode = int.Parse(mode);
                    RefreshFloor();
                }));
            }
        }

        /// <summary>
        /// "-" and "+" step the live day back and forward.
        /// </summary>
        public ICommand ChangeDateCommand
        {
            get
            {
                return _changeDateCommand ?? (_changeDateCommand = new RelayCommand<string>(sign =>
                {
                    var date = LiveDate.AddDays(sign == "-" ? -1 : 1);
                    RunBusy(() => SetLiveDate(date));
                }));
            }
        }

        /// <summary>
        /// A day picked in the live calendar becomes the live day, shown on the floor plan.
        /// </summary>
        public ICommand SelectDateCommand
        {
            get
            {
                return _selectDateCommand ?? (_selectDateCommand = new RelayCommand<DayDTO>(day =>
                {
                    if (day == null)
                    {
                        return;
                    }

                    ViewMode = LiveViewModeTypes.Main;
                    RunBusy(() => SetLiveDate(day.Date));
                }));
            }
        }

        #endregion

        #region Live data

        private void RunBusy(Action action)
        {
            IsBusy = true;
            Task.Run(action).ContinueWith(task =>
            {
                if (task.Exception != null)
                {
                    Logger.WriteMessage("LiveViewModel", task.Exception);
                }
                IsBusy = false;
            });
        }

        private DateTimeOffset VenueNow()
        {
            return _model.ToVenueOffset(_model.Now()).Value;
        }

        /// <summary>
        /// The event running at that moment (an event may run past midnight), else the event of
        /// that venue day.
        /// </summary>
        private EventDTO EventOf(DateTimeOffset time)
        {
            if (Event != null && Event.EventStartDateTime <= time && time < Event.EventEndDateTime)
            {
                return Event;
            }

            return _model.Data.LiveEvents.FirstOrDefault(x => x.EventStartDateTime <= time && time < x.EventEndDateTime) ?? EventOfDay(time.DateTime);
        }

        /// <summary>
        /// The stored event of the day, or a new one from the day's workplan. A day without a
        /// workplan has no event: building it from none leaves its start unset, which throws.
        /// </summary>
        private EventDTO EventOfDay(DateTime date)
        {
            try
            {
                return _model.GetEvent(date);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Shows a venue day: its event, the event's parties from the server (the local files keep
        /// parties from yesterday on) and the floor at the current time or the event start.
        /// </summary>
        private void SetLiveDate(DateTime date, EventDTO liveEvent = null)
        {
            LiveDate = date.Date;
            Month = CalendarDTO.GetDates(LiveDate.Year, LiveDate.Month);
            Event = liveEvent ?? EventOfDay(LiveDate);

            if (Event != null)
            {
                if (Event.IsNew != true && DataGlobals.IsOfflineMode != true)
                {
                    LoadEventParties(Event.Id);
                }

                Wizard.SetEvent(Event);

                var now = VenueNow();
                if (Event.EventStartDateTime <= now && now < Event.EventEndDateTime)
                {
                    SetLiveTime(now, true);
                }
                else
                {
                    SetLiveTime(Event.EventStartDateTime.Value, false);
                }
            }

            Refresh();
        }

        private void LoadEventParties(Guid eventId)
        {
            try
            {
                foreach (var party in (List<PartyDTO>)_model.GetPartiesForLive(eventId))
                {
                    var local = _model.Data.LiveParties.FirstOrDefault(x => x.Id == party.Id);
                    if (local == null)
                    {
                        _model.Data.LiveParties.Add(party);
                    }
                    else if (local.IsLocalParty != true)
                    {
                        // A party changed here while offline keeps its local copy until its
                        // queued change is synced.
                        SerializerHelper.Map(party, local);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WriteMessage("LiveViewModel.LoadEventParties()", e);
            }
        }

        private void SetLiveTime(DateTimeOffset time, bool isNow)
        {
            LiveTime = time;
            _isNow = isNow;
        }

        private void UpdateData(object sender, KioskModel.UpdateDataEventArgs e)
        {
            if (e.ListType == typeof(PartyDTO) || e.ListType == typeof(EventDTO) || e.ListType == typeof(VenueTableDTO))
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            RefreshParties();
            RefreshFloor();
        }

        private bool InEvent(PartyDTO party)
        {
            return party.ExpectedDateTime != null && (party.EventId == Event.Id || (Event.EventStartDateTime <= party.ExpectedDateTime && party.ExpectedDateTime < Event.EventEndDateTime));
        }

        private void RefreshParties()
        {
            if (Event == null)
            {
                Parties = new List<PartyDTO>();
                return;
            }

            Parties = _model.Data.LiveParties
                .Where(x => InEvent(x) && x.PartyStatusId != PartyStatuses.Deleted
                    && (StatusFilter == null || x.PartyStatusId == StatusFilter.Id)
                    && (FlagFilter == null || x.Flag == FlagFilter.Id))
                .OrderBy(x => x.ExpectedDateTime)
                .ThenBy(x => x.Title)
                .ToList();
        }

        /// <summary>
        /// The physical tables a party's table stands for (a composed table lists its members).
        /// </summary>
        private IEnumerable<Guid?> Members(Guid tableId)
        {
            List<Guid?> members = null;
            if (_model.Data.TableCompositions != null && _model.Data.TableCompositions.TryGetValue(tableId, out members) && members != null && members.Count > 0)
            {
                return members;
            }

            return new List<Guid?> { tableId };
        }

        private bool Holds(PartyDTO party, LiveTableDTO table)
        {
            return party.Tables.Any(x => x.IsDeleted != true && x.TableId != null && Members(x.TableId.Value).Intersect(table.ComposedTables).Any());
        }

        /// <summary>
        /// Gives every table the live event's parties that hold it and lays out its seats for the
        /// live time. While the wizard's tables step places a party, the seats are laid out for
        /// that party's arrival and stay, so the tables it fits best are marked; the scheduler of
        /// the current shift (LiveViewModeTypes.Scheduler) ends with the shift. Open orders of a
        /// table's parties are shown on the table.
        /// </summary>
        private void RefreshFloor()
        {
            var tables = _model.Data.LiveTables ?? new List<LiveTableDTO>();
            var seats = new List<SeatDTO>();
            var hours = new List<DateTimeOffset>();

            if (Event != null && Event.EventStartDateTime != null && Event.EventEndDateTime != null)
            {
                var placing = Wizard.WizardType == WizardTypes.Tables ? _wizardParty : null;
                var time = placing != null ? placing.ExpectedDateTime.Value : LiveTime;
                TimeSpan? duration = placing != null ? placing.ExpectedDurationDateTime - placing.ExpectedDateTime : null;
                bool isScheduler = ViewMode == LiveViewModeTypes.Scheduler || ViewMode == LiveViewModeTypes.FullScheduler;
                bool shiftTimeLine = ViewMode == LiveViewModeTypes.Scheduler && Event.EventDateTime != null && Event.EventShifts != null && Event.EventShifts.Any();

                var parties = _model.Data.LiveParties
                    .Where(x => InEvent(x) && x.ExpectedDurationDateTime != null
                        && x.PartyStatusId != PartyStatuses.NoShow && x.PartyStatusId != PartyStatuses.Canceled && x.PartyStatusId != PartyStatuses.Deleted)
                    .OrderBy(x => x.ExpectedDateTime)
                    .ToList();
                var orders = _model.Data.Orders ?? new List<OrderDTO>();
                var start = Event.EventStartDateTime.Value.DateTime;
                int row = 0;

                foreach (var table in tables)
                {
                    table.Parties = parties.Where(x => Holds(x, table)).ToList();
                    table.SetSeats(placing, time.DateTime, Event, isScheduler, placing == null && _isNow, duration, 0, shiftTimeLine);

                    table.ClearOrders();
                    foreach (var order in orders.Where(x => x.PartyId != null && table.Parties.Any(p => p.Id == x.PartyId)))
                    {
                        table.AddOrder(order, true);
                    }

                    foreach (var seat in table.Seats.Where(x => x.Hide != true && x.Expected != null && x.Duration != null))
                    {
                        seat.Left = (seat.Expected.Value - start).TotalMinutes / 15 * CellWidth;
                        seat.Width = (seat.Duration.Value - seat.Expected.Value).TotalMinutes / 15 * CellWidth;
                        seat.Top = row * CellHeight;
                        seat.Height = CellHeight;
                        seats.Add(seat);
                    }

                    row++;
                }

                for (var hour = Event.EventStartDateTime.Value; hour < Event.EventEndDateTime.Value; hour = hour.AddMinutes(15))
                {
                    hours.Add(hour);
                }
            }
            else
            {
                // A day without an event seats no one.
                foreach (var table in tables)
                {
                    table.ClearParties();
                }
            }

            Tables = tables.ToList();
            SchedulerSeats = seats;
            Hours = hours;
        }

        #endregion
    }
}
