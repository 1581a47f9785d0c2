using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    /// <summary>
    /// Patron record as the server sends it and the local patron file holds it. The promoter comes
    /// as a small object of its own; the DTO gets an EmployeeDTO built from it.
    /// </summary>
    public class PatronModel
    {
        public Guid Id { get; set; }
        public Guid? VenueId { get; set; }
        /// <summary>
        /// Text, not a Guid like Id.
        /// </summary>
        public string JalsanorId { get; set; }
        public int? Counter { get; set; }
        public Guid? ModifiedBy { get; set; }
        public string Picture { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public DateTimeOffset? LastEnteredDateTime { get; set; }
        public int? Visits { get; set; }
        public double? Spending { get; set; }
        public string Name { get; set; }
        public string NickName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public DateTimeOffset? DateOfBirth { get; set; }
        public DateTimeOffset? ExpirationDateTime { get; set; }
        public int? Gender { get; set; }
        public int? PatronStatusId { get; set; }
        public int? MemberStatusId { get; set; }
        public int? Rank { get; set; }
        /// <summary>
        /// Credit and Spending are doubles and can carry binary rounding.
        /// </summary>
        public double? Credit { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Facebook { get; set; }
        public string GooglePlus { get; set; }
        public string LinkedIn { get; set; }
        public string Twitter { get; set; }
        public string Instagram { get; set; }
        public Guid? PromoterId { get; set; }
        /// <summary>
        /// Nothing here keeps PromoterId and Promoter.ItemId in step; either may be set without the
        /// other.
        /// </summary>
        public PromoterModel Promoter { get; set; }
        public string Comments { get; set; }
        public int? SourceId { get; set; }
        public string DriverLicense { get; set; }
        /// <summary>
        /// Height and Weight are free text; no unit is fixed here.
        /// </summary>
        public string Height { get; set; }
        public string Weight { get; set; }
        public string HairColor { get; set; }
        public string EyeColor { get; set; }
        public List<PatronNoteDTO> PatronNotes { get; set; }
        public List<PatronAccountHistoryDTO> AccountHistory { get; set; }
        public PatronSummaryDTO Summary { get; set; }

        /// <summary>
        /// Holds only the promoter's id and name; ItemId may be null.
        /// </summary>
        public class PromoterModel
        {
            public Guid? ItemId { get; set; }
            public string Name { get; set; }
        }
    }
}
