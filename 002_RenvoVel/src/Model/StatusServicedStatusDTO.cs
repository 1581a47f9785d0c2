/*
 * Describes calendar data shapes. An event carries raw per-status counts and grouped
 * CalendarStatuses, each pairing a display status with its detail counts and a sum. PartyStatusDTO
 * holds a status's name, ordering and display styling as plain strings. Unlike the other types
 * here, it doesn't derive from BaseDTO.
 */
using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class CalendarEventDTO : BaseDTO
    {
        public System.Guid Id { get; set; }
        public string Title { get; set; }
        public bool? IsOneSeat { get; set; }
        public System.DateTimeOffset? EventDateTime { get; set; }
        public System.DateTimeOffset? EventStartDateTime { get; set; }
        public System.DateTimeOffset? EventEndDateTime { get; set; }
        public IEnumerable<StatusCountDTO> Statuses { get; set; }
        public IEnumerable<CalendarStatusesDTO> CalendarStatuses { get; set; }
    }

    public class StatusCountDTO : BaseDTO
    {
        public int? StatusId { get; set; }
        public int? Count { get; set; }
        public PartyStatusDTO Status { get; set; }
    }

    public class CalendarStatusesDTO : BaseDTO
    {
        public PartyStatusDTO DisplayStatus { get; set; }
        public IEnumerable<StatusCountDTO> Details { get; set; }
        /// <summary>
        /// Stored as given; nothing in this type computes it from Details.
        /// </summary>
        public int? Sum { get; set; }
    }

    public class PartyStatusDTO
    {
        public int? Id { get; set; }
        public string Name { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        public string Border { get; set; }
        public string Icon { get; set; }
        public string FontSize { get; set; }
        public int? Order { get; set; }
    }
}
