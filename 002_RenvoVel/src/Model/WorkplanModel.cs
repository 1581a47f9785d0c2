using System;
using System.Collections.ObjectModel;

namespace RenvoVel.Model
{
    /// <summary>
    /// Workplan record as the server sends it and the local workplans file holds it. DaysOfWeek is
    /// a day mask: Sunday 1 to Saturday 64.
    /// </summary>
    public class WorkplanModel
    {
        public Guid Id { get; set; }
        public Guid? EventId { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public int? DaysOfWeek { get; set; }
        public DateTimeOffset? EventStartDateTime { get; set; }
        public DateTimeOffset? EventEndDateTime { get; set; }
        public ObservableCollection<EventShiftDTO> WorkplanShifts { get; set; }
    }
}
