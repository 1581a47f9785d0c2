/*
 * Holds one shift of an event as a bindable model: the setters that notify call
 * RaisePropertyChanged from BaseDTO so bound views refresh. SeatDuration stores a JSON array of
 * seat-duration rules, and SeatDurationFormat turns it into display text. Because that text is
 * derived, the SeatDuration setter notifies both names. New builds a default shift with a fresh
 * id, and Equals and GetHashCode depend only on EventShiftId.
 */
namespace RenvoVel.Model
{
    using System;
    using System.Linq;
    using Newtonsoft.Json.Linq;
    using RenvoVel.Helpers;

    public class EventShiftDTO : BaseDTO
    {
        public Guid? EventShiftId { get; set; }

        private int? _order;
        /// <summary>
        /// Event shift order
        /// </summary>
        public int? Order
        {
            get { return _order; }
            set { _order = value; RaisePropertyChanged("Order"); }
        }

        private int? _kitchenCapacity;
        /// <summary>
        /// Kitchen capacity
        /// </summary>
        public int? KitchenCapacity
        {
            get { return _kitchenCapacity; }
            set { _kitchenCapacity = value; RaisePropertyChanged("KitchenCapacity"); }
        }

        private string _name;
        /// <summary>
        /// event shiht name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; RaisePropertyChanged("Name"); }
        }

        private string _startTime;
        /// <summary>
        /// Start time in hh:mm format
        /// </summary>
        public string StartTime
        {
            get { return _startTime; }
            set { _startTime = value; RaisePropertyChanged("StartTime"); }
        }

        private string _endTime;
        /// <summary>
        /// End Time in hh:mm format
        /// </summary>
        public string EndTime
        {
            get { return _endTime; }
            set { _endTime = value; RaisePropertyChanged("EndTime"); }
        }

        private string _seatDuration;
        public string SeatDuration
        {
            get { return _seatDuration; }
            set
            {
                _seatDuration = value;
                RaisePropertyChanged("SeatDuration");
                RaisePropertyChanged("SeatDurationFormat");
            }
        }

        /// <summary>
        /// Each array element needs a numeric "Value" in hours plus "From" and "To". For the
        /// default rule, Value 2.0 becomes a two-hour span, so the resource template receives whole
        /// hours 2 and minutes "00". After three spaces come From and To padded to two digits,
        /// giving "01-99". Any exception while parsing or formatting returns null instead of text.
        /// </summary>
        public string SeatDurationFormat
        {
            get
            {
                try
                {
                    var rows = JArray.Parse(SeatDuration);
                    // Select is lazy, so the element casts and formatting run inside string.Join
                    // below. That keeps their exceptions within this try block.
                    var lines = rows.Select(x =>
                         {
                             var span = TimeSpan.FromHours((double)x["Value"]);
                             return string.Format(ResourcesHelper.Get("Dict_Date_Hour3"), (int)span.TotalHours, span.Minutes.ToString().PadLeft(2, '0')) + "   " + x["From"].ToString().PadLeft(2, '0') + "-" + x["To"].ToString().PadLeft(2, '0');
                         });

                    // Each rule becomes its own line.
                    return string.Join(Environment.NewLine, lines);
                }
                catch
                {
                    return null;
                }
            }
        }

        private int? _shiftCapacity;
        /// <summary>
        /// The number of seats in shift after splitting shifts
        /// </summary>
        public int? ShiftCapacity
        {
            get { return _shiftCapacity; }
            set
            {
                _shiftCapacity = value;
                RaisePropertyChanged("ShiftCapacity");
            }
        }

        /// <summary>
        /// Ignores the current instance and returns a separate object: a shift from 07:00 to 23:00
        /// with kitchen capacity 99. It has one seat-duration rule of 2.0 hours covering 1 to 99.
        /// </summary>
        public EventShiftDTO New()
        {
            return new EventShiftDTO
            {
                EventShiftId = Guid.NewGuid(),
                StartTime = "07:00",
                EndTime = "23:00",
                KitchenCapacity = 99,
                SeatDuration = "[{\"From\":1,\"To\":99,\"Value\":2.0}]"
            };
        }

        /// <summary>
        /// Two shifts are equal when their EventShiftId values match, including when both are null.
        /// Changing EventShiftId while the object sits in a hash-based collection changes its hash
        /// and breaks lookup.
        /// </summary>
        public override bool Equals(object obj)
        {
            EventShiftDTO other = obj as EventShiftDTO;
            if ((object)other == null)
            {
                return false;
            }
            return EventShiftId == other.EventShiftId;
        }

        public override int GetHashCode()
        {
            return EventShiftId.GetHashCode();
        }

        public WorkplanDTO Workplan { get; set; }

        private bool? _isSelected;
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }
    }
}
