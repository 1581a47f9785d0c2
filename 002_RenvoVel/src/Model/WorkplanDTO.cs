using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    /// <summary>
    /// Weekly template for the events of the days in DaysOfWeek (a day mask, Sunday 1 to Saturday
    /// 64): title, start and end times and shifts are copied into a new event for such a day.
    /// </summary>
    public class WorkplanDTO : BaseDTO
    {
        public Guid Id { get; set; }
        public Guid? EventId { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public int? DaysOfWeek { get; set; }
        public DateTimeOffset? EventStartDateTime { get; set; }
        public DateTimeOffset? EventEndDateTime { get; set; }
        public ObservableCollection<EventShiftDTO> WorkplanShifts { get; set; }

        /// <summary>
        /// A copy with its own shifts, each pointing back to the copy, so edits to it leave this
        /// workplan unchanged.
        /// </summary>
        internal WorkplanDTO DeepCopy()
        {
            var copy = new WorkplanDTO();
            SerializerHelper.Map(this, copy);
            if (copy.WorkplanShifts != null)
            {
                foreach (var shift in copy.WorkplanShifts)
                {
                    shift.Workplan = copy;
                }
            }
            return copy;
        }

        /// <summary>
        /// Returns only the fields whose values differ from orgWorkplan; with no original, every
        /// field that differs from a new WorkplanDTO is sent. WorkplanShifts must not be null.
        /// </summary>
        internal JObject ToServerModel(WorkplanDTO orgWorkplan = null)
        {
            var workplanToUpdate = JObject.FromObject(new
            {
                EventId,
                Name,
                Title,
                DaysOfWeek,
                EventStartDateTime,
                EventEndDateTime,
                WorkplanShifts = JArray.FromObject(WorkplanShifts.Select(x => new { x.Name, x.EndTime, x.StartTime, x.SeatDuration, x.KitchenCapacity, x.ShiftCapacity }))
            });

            // The original's shifts are cut down to the same fields, so the arrays compare like
            // for like.
            var original = JObject.FromObject(orgWorkplan ?? new WorkplanDTO(), jsonSerializer);
            if (original["WorkplanShifts"].HasValues)
                original["WorkplanShifts"] =
                   JArray.FromObject(((JArray)original["WorkplanShifts"]).Select(x => new { Name = x["Name"], EndTime = x["EndTime"], StartTime = x["StartTime"], SeatDuration = x["SeatDuration"], KitchenCapacity = x["KitchenCapacity"], ShiftCapacity = x["ShiftCapacity"] }));

            var res = new JObject();
            foreach (var item in workplanToUpdate.Except(original, EqualityHelper.JObjectComparer.Instance))
            {
                res.Add(item.Key, item.Value);
            }
            return res;
        }
    }
}
