using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenvoVel.Model
{
    /// <summary>
    /// Party record as the server sends it and the local party file holds it. Staff are ids with
    /// their names, statuses are metadata ids, and VenueAttributes lists attribute ids.
    /// </summary>
    public class PartyModel
    {
        public Guid Id { get; set; }
        public Guid? VenueId { get; set; }
        public Guid? EventId { get; set; }
        public DateTimeOffset? ArrivedDateTime { get; set; }
        public DateTimeOffset? SeatDateTime { get; set; }
        public DateTimeOffset? LeaveDateTime { get; set; }
        /// <summary>
        /// ModifiedById and ModifiedBy are both Guids; neither carries a name.
        /// </summary>
        public Guid? ModifiedById { get; set; }
        public Guid? ModifiedBy { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public DateTimeOffset? StageModifiedDateTime { get; set; }
        public DateTimeOffset? InvitedDateTime { get; set; }
        public int? InviteTypeId { get; set; }
        public int? ApprovedStatusId { get; set; }
        public string Ticket { get; set; }
        public string Title { get; set; }
        public int? InvitationStatusId { get; set; }
        public int? PartyStatusId { get; set; }
        public int? PartyStageId { get; set; }
        public int? OccasionId { get; set; }
        public int? Size { get; set; }
        /// <summary>
        /// Amounts are doubles, so sums can carry binary rounding: 0.1 + 0.2 gives
        /// 0.30000000000000004.
        /// </summary>
        public double? MinimumSpending { get; set; }
        public double? MinimumPatronSpending { get; set; }
        public int? MinimumBottles { get; set; }
        public string Notes { get; set; }
        public DateTimeOffset? ExpectedDateTime { get; set; }
        /// <summary>
        /// A DateTimeOffset rather than a TimeSpan, the same shape WizardDuration.Duration uses.
        /// </summary>
        public DateTimeOffset? ExpectedDurationDateTime { get; set; }
        public Guid? ReferredById { get; set; }
        public string ReferredByName { get; set; }
        public Guid? BookedById { get; set; }
        public string BookedByName { get; set; }
        public bool? IsPromoterParty { get; set; }
        public bool? IsComplimentary { get; set; }
        public bool? IsLockedTables { get; set; }
        public int? Flag { get; set; }
        public int? Count { get; set; }
        public int? MaleCount { get; set; }
        public int? FemaleCount { get; set; }
        public string PartyGrade { get; set; }
        public bool? IsReservation { get; set; }
        public bool? IsGuest { get; set; }
        public Guid? TableServerId { get; set; }
        public string TableServerName { get; set; }
        public double? Spending { get; set; }
        public Guid? OrderId { get; set; }
        public Guid? ContactPatronId { get; set; }
        public List<PartyTableDTO> Tables { get; set; }
        /// <summary>
        /// An ObservableCollection, so views bound to it see patrons added or removed.
        /// </summary>
        public ObservableCollection<PartyPatronDTO> Patrons { get; set; }
        /// <summary>
        /// Typed as IEnumerable, so it may be a lazy sequence; copy it before enumerating it more
        /// than once.
        /// </summary>
        public IEnumerable<Guid> VenueAttributes { get; set; }
    }
}
