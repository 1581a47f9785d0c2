/*
 * Holds one table of a live floor plan, with settable properties that raise change notifications
 * for binding. SetSeats turns the table's Parties into a timeline of SeatDTO entries: free gaps,
 * reservations and a trailing free span up to the shift or event end. CalcAvailability then scores
 * those seats and unhides the best one, and DrawDisplaySeats copies the first visible seats into
 * three fixed display slots. TableCapacity, TableNote, TableFlag and TableStage read the first
 * display slot, so they only refresh when RaiseSeatsPropertyChanged runs. ClearOrders, AddOrder
 * and SetShowOrders decide whether TableOrder exposes the latest order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace RenvoVel.Model
{
    /// <summary>
    /// Setters that call RaisePropertyChanged notify bindings; auto-properties such as Seats,
    /// Parties, Score, Orders and ComposedTables do not, so code that replaces or changes them
    /// raises notifications itself.
    /// </summary>
    public class LiveTableDTO : BaseDTO
    {
        public Guid Id { get; set; }
        string _name;
        public string Name 
        { 
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        int? _left;
        public int? Left 
        {
            get
            {
                return _left;
            }
            set
            {
                _left = value;
                RaisePropertyChanged("Left");
            }
        }
        int? _top;
        public int? Top 
        {
            get
            {
                return _top;
            }
            set
            {
                _top = value;
                RaisePropertyChanged("Top");
            }
        }
        int? _width;
        public int? Width 
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
                RaisePropertyChanged("Width");
            }
        }
        int? _height;
        public int? Height 
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
                RaisePropertyChanged("Height");
            }
        }

        int? _tableStyleId;
        public int? TableStyleId
        {
            get
            {
                return _tableStyleId;
            }
            set
            {
                _tableStyleId = value;
                RaisePropertyChanged("TableStyleId");
            }
        }
        int? _minimumSeats;
        public int? MinimumSeats 
        {
            get
            {
                return _minimumSeats;
            }
            set
            {
                _minimumSeats = value;
                RaisePropertyChanged("MinimumSeats");
            }
        }
        int? _maximumSeats;
        public int? MaximumSeats         
        {
            get
            {
                return _maximumSeats;
            }
            set
            {
                _maximumSeats = value;
                RaisePropertyChanged("MaximumSeats");
            }
        }
        int? _seatingPattern;
        public int? SeatingPattern 
        {
            get
            {
                return _seatingPattern;
            }
            set
            {
                _seatingPattern = value;
                RaisePropertyChanged("SeatingPattern");
            }
        }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Nicknames { get; set; }
        TableAreaDTO _tableArea;
        public TableAreaDTO TableArea { 
            get
            {
                return _tableArea;
            }
            set
            {
                _tableArea = value;
                RaisePropertyChanged("TableArea");
            }
        }

        public List<VenueAttributeDTO> Attributes { get; set; }
        /// <summary>
        /// Ids of the tables this entry stands for; IsBasicTable and the selection check in
        /// SetSeats both compare against it.
        /// </summary>
        public List<Guid?> ComposedTables { get; set; }
        public List<PartyDTO> Parties { get; set; }
        /// <summary>
        /// Set by CalcAvailability: lower is better, and it stays int.MaxValue when no seat
        /// qualifies.
        /// </summary>
        public int? Score { get; set; }
        public List<SeatDTO> Seats { get; set; }

        /// <summary>
        /// Matches the three preallocated DisplaySeats slots; DrawDisplaySeats shows at most this
        /// many visible seats.
        /// </summary>
        int _displaySeatsCount = 3;
        public int DisplaySeatsCount 
        { get
            {
                return _displaySeatsCount;
            }
            set
            {
                _displaySeatsCount = value;
                RaisePropertyChanged("DisplaySeatsCount");

            }
        }
        /// <summary>
        /// Three fixed slot objects; DrawDisplaySeats passes them to SerializerHelper.Map and hides
        /// unused ones instead of replacing the list.
        /// </summary>
        List<SeatDTO> _displaySeats = new List<SeatDTO> { new SeatDTO(), new SeatDTO(), new SeatDTO() };
        public List<SeatDTO> DisplaySeats 
        {
            get
            {
                return _displaySeats;
            }
            set
            {
                _displaySeats = value;
                RaisePropertyChanged(() => DisplaySeats);
            }
        }

        /// <summary>
        /// Progress of the first timeline seat, or 0 when Seats is null or empty.
        /// </summary>
        public double SeatProgress { 
            get
            {
                double progress = 0;
                if(Seats != null && Seats.Count > 0)
                {
                    progress = Seats.Select(x => x.Progress).FirstOrDefault();
                }
                return progress;
            }
        }
        /// <summary>
        /// Maps progress to a status code: 0 gives null, 1 or more gives 2, 0.85 up to below 1
        /// gives 1, anything else gives null. For example 0.9 gives 1, 1.2 gives 2 and 0.5 gives
        /// null.
        /// </summary>
        public int? SeatProgressStatus 
        { 
            get
            {
                double progress = 0;
                if(Seats != null && Seats.Count > 0)
                {
                    progress = Seats.Select(x => x.Progress).FirstOrDefault();
                }

                if (progress == 0)
                {
                    return null;
                }
                else if (progress >= 1)
                {
                    return 2;
                }
                else if (progress >= 0.85)
                {
                    return 1;
                }

                return null;
            }
        }

        /// <summary>
        /// Party size of the first display slot when it holds a party, otherwise MaximumSeats.
        /// </summary>
        public int? TableCapacity
        {
            get
            {
                SeatDTO seat = DisplaySeats.FirstOrDefault();
                if(seat != null && seat.Party != null)
                {
                    return seat.Party.Size;
                }
                return MaximumSeats;
            }
        }
        public string TableNote
        {
            get
            {
                SeatDTO seat = DisplaySeats.FirstOrDefault();
                if (seat != null && seat.Party != null && !string.IsNullOrWhiteSpace(seat.Party.Notes))
                {
                    return seat.Party.Notes;
                }
                return null;
            }
        }

        string _notes;
        public string Notes 
        {
            get
            {
                return _notes;
            }
            set
            {
                _notes = value;
                RaisePropertyChanged("Notes");
            }
        }
        public MetadataBaseDTO TableFlag { 
            get
            {
                SeatDTO seat = DisplaySeats.FirstOrDefault();
                if(seat != null && seat.Party != null && seat.Party.PartyFlag != null)
                {
                    return seat.Party.PartyFlag;
                }
                return null;
            }
        }
        public MetadataBaseDTO TableStage { 
            get
            {
                SeatDTO seat = DisplaySeats.FirstOrDefault();
                if(seat != null && seat.Party != null && seat.Party.PartyStage != null)
                {
                    return seat.Party.PartyStage;
                }
                return null;
            }
        }
        /// <summary>
        /// True only when ComposedTables holds exactly one id and it equals Id. [Id] gives true;
        /// [Id, other] gives false.
        /// </summary>
        public bool IsBasicTable 
        { 
            get
            {
                return (ComposedTables != null
                    && ComposedTables.Count() == 1
                    && ComposedTables.First() == Id);
            }
        }

        public int? Priority { get; set; }
        public int? BestSeatIndex { get; set; }

        bool? _isSelected;
        public bool? IsSelected { 
            get
            {
                return _isSelected;
            }
            set
            {
                // Returning early on an equal value avoids repeated notifications when SetSeats
                // assigns the same selection again.
                if (_isSelected == value) return;
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        int? _tableModeId;
        public int? TableModeId 
        { 
            get
            {
                return _tableModeId;
            }
            set
            {
                _tableModeId = value;
                RaisePropertyChanged("TableModeId");
            }
        }

        public List<OrderDTO> Orders { get; set; }
        bool _showOrders;
        public bool ShowOrders 
        { 
            get
            {
                return _showOrders;
            }
            set
            {
                if (_showOrders == value) return;

                _showOrders = value;
                RaisePropertyChanged(() => ShowOrders);

                // TableOrder depends on ShowOrders, so bindings are refreshed when orders are shown
                // or hidden.
                RaisePropertyChanged(() => TableOrder);

            }
        }
        public OrderDTO TableOrder
        {
            get
            {
                return ShowOrders && Orders != null ? Orders.LastOrDefault() : null;
            }
        }

        /// <summary>
        /// These properties are computed and have no setters, so this is the only way their
        /// bindings see new Seats or display slot contents.
        /// </summary>
        public void RaiseSeatsPropertyChanged()
        {
            RaisePropertyChanged(() => SeatProgress);
            RaisePropertyChanged(() => SeatProgressStatus);
            RaisePropertyChanged(() => TableCapacity);
            RaisePropertyChanged(() => TableFlag);
            RaisePropertyChanged(() => TableNote);
            RaisePropertyChanged(() => TableStage);
        }
        /// <summary>
        /// With Parties null this returns without touching Seats. Otherwise Seats becomes a new
        /// empty list, and DisplaySeats is not redrawn here.
        /// </summary>
        public void ClearParties()
        {
            if (Parties == null) return;

            Parties.Clear();
            Seats = new List<SeatDTO>();

            RaisePropertyChanged(() => Parties);
            RaiseSeatsPropertyChanged();
        }
        /// <summary>
        /// Rebuilds Seats from scratch. time and vEvent.EventEndDateTime must have values, because
        /// both are read through .Value. orgTime keeps the requested start while time moves forward
        /// to the end of each reservation.
        /// </summary>
        public void SetSeats(PartyDTO party, DateTime? time, EventDTO vEvent, bool isScheduler, bool isNow,
            TimeSpan? duration, int minAvailability, bool shiftTimeLine)
        {
            Seats = new List<SeatDTO>();

            DateTime? orgTime = time;
            // Stays false until the first reservation is added, so every gap before it is hidden
            // unless CalcAvailability picks it as best.
            bool first = false;
            DateTimeOffset? end = vEvent.EventEndDateTime;

            // The end comes from the shift that contains time's time of day. Shift 18:00 to 02:00:
            // stop is earlier than start, so it becomes 1.02:00, and end is EventDateTime plus 26
            // hours.
            if (shiftTimeLine)
            {
                // The colon is escaped because TimeSpan custom formats treat it as a literal only
                // when escaped; "19:30" parses to 19h30m.
                string format = "hh\\:mm";
                var shift = vEvent.GetShift(time.Value.TimeOfDay);
                if (shift != null)
                {
                    TimeSpan start = TimeSpan.ParseExact(shift.StartTime, format, System.Globalization.CultureInfo.InvariantCulture);
                    TimeSpan stop = TimeSpan.ParseExact(shift.EndTime, format, System.Globalization.CultureInfo.InvariantCulture);
                    if (stop < start)
                    {
                        stop = stop.Add(TimeSpan.FromDays(1));
                    }
                    end = vEvent.EventDateTime.Value.Add(stop);
                }
            }

            if (Parties != null)
            {
                // Scheduler mode takes every party. Otherwise a party is kept when it ends after
                // orgTime and, on a shift timeline, starts before the shift end. In isNow mode
                // seated parties are kept too. Parties are walked in list order.
                foreach (PartyDTO pr in Parties.Where(x =>
                    {
                        if (isScheduler)
                        {
                            return true;
                        }
                        if (x.ExpectedDurationDateTime > orgTime &&
                            (!shiftTimeLine || x.ExpectedDateTime < end))
                        {
                            return true;
                        }
                        if (isNow)
                        {
                            return (x.PartyStatusId == Helpers.PartyStatuses.Seated);
                        }
                        return false;
                    }
                   ))
                {
                    // Skips the party being placed, so its own reservation never blocks the slots
                    // it is tested against.
                    if (party == null || (pr.Id != party.Id))
                    {
                        //Insert availability first
                        if (pr.ExpectedDateTime > time)
                        {
                            // The gap runs from time to the party's start. Availability counts
                            // whole 15-minute slots: the cast comes before the integer division,
                            // so 70 minutes gives 4.
                            SeatDTO gap = new SeatDTO();
                            gap.TableId = Id;
                            gap.Expected = time;
                            gap.Duration = pr.ExpectedDateTime.Value.DateTime;
                            TimeSpan gapSpan = gap.Duration.Value - time.Value;
                            gap.Availability = (int)gapSpan.TotalMinutes / 15;
                            gap.Title = "(" + gapSpan.ToString(Helpers.ResourcesHelper.Get("Dict_Date_TimeSpan3")) + ")";
                            // With a duration, the gap is narrowed to start no earlier than
                            // orgTime and end no later than start plus duration. Availability and
                            // Title keep the full gap's values.
                            if (duration.HasValue)
                            {
                                if (gap.Expected < orgTime)
                                    gap.Expected = orgTime;
                                DateTime gapEnd = gap.Expected.Value.Add(duration.Value);
                                if (gapEnd < gap.Duration)
                                    gap.Duration = gapEnd;
                            }
                            if (!first)
                                gap.Hide = true;
                            // Gaps of minAvailability slots or fewer are dropped.
                            if (gap.Availability > minAvailability)
                            {
                                Seats.Add(gap);
                            }
                        }

                        //Reservation
                        DateTime expected;
                        // Seated parties use their actual seat and leave times; others use planned
                        // times, which must then have values.
                        if (pr.SeatDateTime != null && pr.PartyStatusId >= Helpers.PartyStatuses.Seated)
                        {
                            expected = pr.SeatDateTime.Value.DateTime;
                        }
                        else
                        {
                            expected = pr.ExpectedDateTime.Value.DateTime;
                        }

                        DateTime leave;
                        if (pr.LeaveDateTime != null && pr.PartyStatusId >= Helpers.PartyStatuses.Seated)
                        {
                            leave = pr.LeaveDateTime.Value.DateTime;
                        }
                        else
                        {
                            leave = pr.ExpectedDurationDateTime.Value.DateTime;
                        }

                        // Title is the first word of the party title, and SchedulerTitle looks
                        // like "Smith (4)". Availability -1 marks an occupied seat, which never
                        // qualifies in CalcAvailability when minAvailability is -1 or more.
                        SeatDTO sd = new SeatDTO
                        {
                            TableId = Id,
                            Party = pr,
                            Title = (pr.Title ?? string.Empty).Split(new char[1] { ' ' }).FirstOrDefault(),
                            SchedulerTitle = pr.Title + " (" + pr.Size + ")",
                            Availability = -1,
                            Expected = expected,
                            Duration = leave,
                        };

                        if (sd.Party != null)
                        {
                            sd.ShowContextMenu = true;
                            // Label for the next status: Invited or Reserved leads to the seated
                            // label, Seated to the done label, and any other status to null.
                            sd.PartyNextStatus = (pr.PartyStatusId == Helpers.PartyStatuses.Invited
                                || pr.PartyStatusId == Helpers.PartyStatuses.Reserved) 
                                    ? Helpers.ResourcesHelper.Get("Dict_PartyStatusSeated") 
                                        : pr.PartyStatusId == Helpers.PartyStatuses.Seated ? Helpers.ResourcesHelper.Get("Dict_PartyStatusDone") : null;
                        }

                        if (pr.PartyStatusId == Helpers.PartyStatuses.Seated)
                        {
                            if(pr.SeatDateTime != null)
                            {
                                // Fraction of the stay already elapsed. Seated 19:00, leaving
                                // 21:00, now 20:30 gives 90 / 120 = 0.75, rounded to 3 decimals.
                                sd.Progress = Math.Round((DateTimeOffset.Now - expected).TotalMinutes / (leave - expected).TotalMinutes, 3);
                            }
                        }

                        Seats.Add(sd);

                        // The next gap starts where this reservation ends.
                        time = leave;
                        first = true;
                    }            
                }
            }

            //Empty seats until event end time
            var s = new SeatDTO();
            // Starts at time, clamped to no earlier than orgTime, and runs to the shift end or
            // event end. Availability and Title use that full span: 3 hours gives 180 / 15 = 12
            // slots.
            s.TableId = Id;
            s.Expected = time;
            s.Duration = shiftTimeLine ? end.Value.DateTime : vEvent.EventEndDateTime.Value.DateTime;
            s.Hide = true;
            if (s.Expected < orgTime)
                s.Expected = orgTime;
            TimeSpan remaining = s.Duration.Value - s.Expected.Value;
            s.Availability = (int)remaining.TotalMinutes / 15;
            s.Title = "(" + remaining.ToString(Helpers.ResourcesHelper.Get("Dict_Date_TimeSpan3")) + ")";
            // With a duration, the end becomes start plus duration. It is then capped at the event
            // end even on a shift timeline.
            if (duration.HasValue)
            {
                s.Duration = s.Expected.Value.Add(duration.Value);
            }
            DateTime eventEnd = vEvent.EventEndDateTime.Value.DateTime;
            if (s.Duration > eventEnd)
            {
                s.Duration = vEvent.EventEndDateTime.Value.DateTime;
            }
            // Flags the case where the trailing free span is the table's only seat.
            if (!Seats.Any())
                s.IsOnlySeat = true;
            Seats.Add(s);

            //Show best availability seats
            int? nextDefaultParty = null;
            if (party != null)
            {
                //Is this the party
                IsSelected = party.Tables.Where(x => x.IsDeleted != true).Select(x => x.TableId).Intersect(ComposedTables).Count() == ComposedTables.Count();
                if (IsSelected == true)
                {
                    foreach (var seat in Seats)
                    {
                        // Marks the seats whose span contains the party's expected start.
                        if (seat.Expected != null && seat.Expected <= party.ExpectedDateTime && seat.Duration != null && party.ExpectedDateTime < seat.Duration)
                        {
                            seat.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                IsSelected = null;
            }

            // CalcAvailability runs first because it unhides the best seat, which DrawDisplaySeats
            // can then show.
            CalcAvailability(orgTime, duration, minAvailability, nextDefaultParty);
            DrawDisplaySeats();
        }

        /// <summary>
        /// Fills slots in order with the first DisplaySeatsCount seats that are not hidden, then
        /// marks the remaining slots, up to three, as hidden.
        /// </summary>
        private void DrawDisplaySeats()
        {
            int j = 0;
            foreach (SeatDTO seat in Seats.Where(x => x.Hide != true).Take(DisplaySeatsCount).ToList())
            {
                SeatDTO ds = DisplaySeats.ElementAt(j);
                Helpers.SerializerHelper.Map(seat, ds);
                j++;
            }
            for (; j < 3; j++)
            {
                SeatDTO ds = DisplaySeats.ElementAt(j);
                ds.Hide = true;
            }

            RaiseSeatsPropertyChanged();
        }

        /// <summary>
        /// Lower score is better. A qualifying seat starts from its Availability, minus the
        /// duration in slots when one is given. Surplus is multiplied by 1000, and a shortfall by
        /// -100000 so it becomes a heavier positive penalty. Each 15-minute slot between the seat
        /// start and time adds 10,000,000. Example: 8 slots with a 90-minute duration leaves 2, so
        /// 2000; starting 30 minutes late adds 20,000,000.
        /// </summary>
        private void CalcAvailability(DateTime? time, TimeSpan? duration, int minAvailability, int? nextDefaultParty)
        {
            int i = 0;
            Score = int.MaxValue;
            BestSeatIndex = null;

            foreach (SeatDTO s in Seats)
            {
                int? seatScore = null;
                if (s.Availability > minAvailability)
                {
                    seatScore = s.Availability;
                    if (duration.HasValue)
                    {
                        seatScore = s.Availability - (int)duration.Value.TotalMinutes / 15;
                    }
                    if (seatScore != 0)
                    {
                        if (seatScore > 0)
                        {
                            seatScore = seatScore * 1000;
                        }
                        else
                        {
                            seatScore = seatScore * -100000;
                        }
                    }
                    // time must have a value. The division happens before Math.Abs, so both -20
                    // and +20 minutes count as 1 slot.
                    TimeSpan offset = s.Expected.Value - time.Value;
                    seatScore = seatScore + 10000000 * Math.Abs((int)offset.TotalMinutes / 15);
                }

                // Non-qualifying seats have a null score; comparing with null is false, so they
                // never win. The stored Score includes Priority, and later seats are compared
                // against that value.
                if (Score > seatScore)
                {
                    Score = seatScore + Priority.GetValueOrDefault();
                    BestSeatIndex = i;
                }
                i++;
            }

            if (i > 0) 
            { 
                if (BestSeatIndex != null)
                {
                    // Clearing Hide lets a hidden leading gap or trailing span that scored best
                    // appear in the display slots.
                    Seats[BestSeatIndex.Value].Hide = null;
                }
            }
        }
        /// <summary>
        /// Returns the first seat whose span contains expected; the start is inclusive and the end
        /// exclusive. Unless withDuration is false or null, the seat must also hold duration, with
        /// an exclusive start and an inclusive end. A null expected fails every comparison, so the
        /// result is null.
        /// </summary>
        internal SeatDTO CheckAvailability(DateTimeOffset? expected, DateTimeOffset? duration, bool? withDuration = true) 
        {
            foreach (SeatDTO s in this.Seats)
            {
                if (s.Expected <= expected && expected < s.Duration)
                {
                    if (withDuration != true)
                        return s;
                    if (s.Expected < duration && duration <= s.Duration)
                        return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Redraws straight away so the slots follow the new count.
        /// </summary>
        internal void ChangeDisplaySeatsCount(int count)
        {
            DisplaySeatsCount = count;
            DrawDisplaySeats();
        }

        /// <summary>
        /// A null list becomes an empty one, so AddOrder can be called afterwards. An empty list
        /// returns without any notification.
        /// </summary>
        internal void ClearOrders()
        {
            if (Orders == null || !Orders.Any())
            {
                if (Orders == null)
                {
                    Orders = new List<OrderDTO>();
                }
                return;
            }

            Orders.Clear();
            SetShowOrders(false);
        }

        /// <summary>
        /// Orders must not be null, for example after ClearOrders. TableOrder is raised here
        /// because adding to the list notifies nothing.
        /// </summary>
        internal void AddOrder(OrderDTO order, bool showOrders)
        {
            Orders.Add(order);
            RaisePropertyChanged(() => TableOrder);
            SetShowOrders(showOrders);
        }

        /// <summary>
        /// Shows orders only when asked to and at least one order has IsHandled not equal to true.
        /// </summary>
        internal void SetShowOrders(bool show)
        {
            this.ShowOrders = (show && this.Orders != null && this.Orders.Any(x => x.IsHandled != true));
        }
    }
}
