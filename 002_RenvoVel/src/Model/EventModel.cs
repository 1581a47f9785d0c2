using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    /// <summary>
    /// Event record as the server sends it and the local event file holds it. ModifiedBy is the
    /// employee's id; the DTO gets the employee from the loaded list.
    /// </summary>
    public class EventModel
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Three separate optional timestamps, all nullable; no code here keeps them in order.
        /// </summary>
        public DateTimeOffset? EventDateTime { get; set; }
        public DateTimeOffset? EventStartDateTime { get; set; }
        public DateTimeOffset? EventEndDateTime { get; set; }
        public int? StateId { get; set; }
        public string Description { get; set; }
        public string DJ { get; set; }
        public string Music { get; set; }
        public string Phone { get; set; }
        public string TableServicePhone { get; set; }
        /// <summary>
        /// Admission prices are numbers, while MinimumTableSpending, DoorsOpen and Ages stay text
        /// as sent.
        /// </summary>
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
        public Guid? ModifiedBy { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public int? GuestListCount { get; set; }
        public int? TablesCount { get; set; }
        public int? TicketCount { get; set; }
        /// <summary>
        /// No initializer, so this stays null unless the record sets it.
        /// </summary>
        public List<EventShiftDTO> EventShifts { get; set; }
    }
}
