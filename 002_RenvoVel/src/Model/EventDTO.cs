/*
 * Holds an event and its shifts, builds the changed-fields JSON for saving, and answers booking
 * questions from the shift data. ToServerModel diffs a projection of the event against the
 * original, in the same way as the employee model does. GetDuration and GetShift walk EventShifts
 * by Order, and the first shift that covers the given time of day wins. Shifts that wrap past
 * midnight are handled by adding a day. GetAvailableHours lists 15-minute slots between the
 * event's start and end. GetTimeLine, GetDuration and GetAvailableHours rely on the start time,
 * and where used the end time, having values. The shift methods rely on EventShifts being
 * non-null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    public class EventDTO : BaseDTO
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public DateTimeOffset? EventDateTime { get; set; }
        public DateTimeOffset? EventStartDateTime { get; set; }
        public DateTimeOffset? EventEndDateTime { get; set; }
        public int? StateId { get; set; }
        public string Description { get; set; }
        public string DJ { get; set; }
        public string Music { get; set; }
        public string Phone { get; set; }
        public string TableServicePhone { get; set; }
        public double? AdmissionMale { get; set; }
        public double? AdmissionFemale { get; set; }
        public string MinimumTableSpending { get; set; }
        public string DoorsOpen { get; set; }
        public string Ages { get; set; }
        public Guid? GeneralAdmissionManagerId { get; set; }
        public Guid? TableServiceManagerId { get; set; }
        public int? BlockedShifts { get; set; }
        public bool? IsOneSeat { get; set; }
        public Guid? VenueId { get; set; }
        public string Picture { get; set; }
        public bool? IsDeleted { get; set; }
        public EmployeeDTO ModifiedBy { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public int? GuestListCount { get; set; }
        public int? TablesCount { get; set; }
        public int? TicketCount { get; set; }
        public List<EventShiftDTO> EventShifts { get; set; }

           
        internal JObject ToServerModel(EventDTO orgEvent = null)
        {
            // Only these six shift fields are projected, so a change to another shift field such
            // as Order does not count as a change.
            var eventToUpdate = JObject.FromObject(new
            {
                Title,
                Description,
                EventDateTime,
                EventStartDateTime,
                EventEndDateTime,
                EventShifts = JArray.FromObject(EventShifts.Select(x => new { x.Name, x.EndTime, x.StartTime, x.SeatDuration, x.KitchenCapacity, x.ShiftCapacity }))
            });

            // The original is cut down to the same shift fields as the update so that the shift
            // arrays compare like for like.
            var original = JObject.FromObject(orgEvent ?? new EventDTO(), jsonSerializer);
            // A non-empty original shift array is rebuilt, in the same order, with only the
            // projected fields.
            if (original["EventShifts"].HasValues)
                original["EventShifts"] =
                   JArray.FromObject(((JArray)original["EventShifts"]).Select(x => new { Name = x["Name"], EndTime = x["EndTime"], StartTime = x["StartTime"], SeatDuration = x["SeatDuration"], KitchenCapacity = x["KitchenCapacity"], ShiftCapacity = x["ShiftCapacity"] }));

            // get list of items that updated from orignal 
            var res = new JObject();
            // A difference anywhere in EventShifts adds the whole array to the result, because
            // each property is kept or dropped as a single value.
            foreach (var item in eventToUpdate.Except(original, Helpers.EqualityHelper.JObjectComparer.Instance))
            {
                res.Add(item.Key, item.Value);
            }
            return res;
        }

        public bool? IsNew { get; set; }


        internal JObject GetTimeLine(string start = null, int? size = null)
        {
            // The hour strings use the resource-supplied pattern, which GetAvailableHours also
            // uses to match blocked times.
            dynamic timeLine = new JObject();
            timeLine.ExpectedDateTime = EventStartDateTime;
            timeLine.ExpectedDurationDateTime = EventEndDateTime;
            timeLine.StartHour = EventStartDateTime.Value.ToString(ResourcesHelper.Get("Dict_Date_Hour2"));
            timeLine.EndHour = EventEndDateTime.Value.ToString(ResourcesHelper.Get("Dict_Date_Hour2"));
            return timeLine;
        }

        internal TimeSpan GetDuration(DateTimeOffset? dateTime, int? size)
        {
            // Two hours is returned when size, dateTime or the shifts are missing, or when nothing
            // below matches.
            TimeSpan res = TimeSpan.FromHours(2);
            if (size != null && EventShifts.Any() && dateTime != null)
            {
                var curTime = dateTime.Value.TimeOfDay;
                JArray curValue = null;
                foreach (var shift in EventShifts.OrderBy(x => x.Order))
                {
                    var curStartTime = TimeSpan.Parse(shift.StartTime);
                    var curEndTime = TimeSpan.Parse(shift.EndTime);
                    // An end at or before the start means the shift crosses midnight, so
                    // 22:00–02:00 becomes 22:00–26:00.
                    if (curEndTime <= curStartTime)
                        curEndTime = curEndTime.Add(TimeSpan.FromDays(1));
                    // A time before the shift start is moved to the next day for this shift, so
                    // 01:00 tests as 25:00 against 22:00-26:00; later shifts see the time as given.
                    var shiftTime = curTime < curStartTime ? curTime.Add(TimeSpan.FromDays(1)) : curTime;
                    // Both ends are inclusive here, whereas GetShift excludes the end, so a time
                    // exactly at a shift's end matches here but not there.
                    if (curStartTime <= shiftTime && shiftTime <= curEndTime)
                    {
                        // SeatDuration holds a JSON array of objects with From, To and Value,
                        // where Value is a number of hours.
                        curValue = JArray.Parse(shift.SeatDuration);
                        break;
                    }
                }
                double duration = 2;
                if (curValue != null)
                    foreach (dynamic item in curValue)
                    {
                        // The party-size ranges are inclusive and the first hit wins. For example,
                        // size 5 against [{From:1,To:4,Value:1.5},{From:5,To:8,Value:2.5}] gives
                        // 2.5 hours.
                        if (size >= (int)item.From && size <= (int)item.To)
                        {
                            duration = item.Value;
                            break;
                        }
                    }
                res = TimeSpan.FromHours(duration);
            }
            return res;
        }

        internal List<DateTimeOffset?> GetAvailableHours(BlockCriteria bc)
        {
            List<DateTimeOffset?> res = new List<DateTimeOffset?>();

            var curDate = EventStartDateTime.Value;
            var endDate = EventEndDateTime.Value;
            var timeFormat = ResourcesHelper.Get("Dict_Date_Hour2");
            // The step is a quarter hour, which a double holds exactly, so slot times do not
            // drift. The loop yields at most 96 slots, even for a longer event.
            for (double i = 0; i < 24; i += 0.25)
            {
                var t = curDate.Add(TimeSpan.FromHours(i));
                // For example, a start of 20:00 and an end of 21:00 yield 20:00, 20:15, 20:30 and
                // 20:45; the end itself is excluded.
                if (t >= endDate) break;
                // A slot is dropped when its formatted time appears in DoorsOpen, or in the
                // criteria's Block when criteria are given.
                if (string.IsNullOrEmpty(DoorsOpen) || !DoorsOpen.Contains(t.ToString(timeFormat)))
                    if (bc == null || !bc.Block.Contains(t.ToString(timeFormat)))
                        res.Add(t);
            }

            return res;
        }
        /// <summary>
        /// A method that returns according to the hour of the reservation- what is the shift we are in 
        /// </summary>
        internal EventShiftDTO GetShift(TimeSpan time)
        {
            // Shifts are checked in Order, and null is returned when no shift covers the time.
            foreach (var shift in EventShifts.OrderBy(x => x.Order))
            {
                var start = TimeSpan.Parse(shift.StartTime);
                var end = TimeSpan.Parse(shift.EndTime);
                // As in GetDuration, a time before the shift start counts as the next day for
                // this shift only.
                var shiftTime = start > time ? time.Add(TimeSpan.FromDays(1)) : time;
                if (end <= start) end = end.Add(TimeSpan.FromDays(1));
                // The window is half-open, so a time equal to one shift's end falls to a later
                // shift that starts then.
                if (start <= shiftTime && shiftTime < end) return shift;
            }
            return null;
        }
    }
}
