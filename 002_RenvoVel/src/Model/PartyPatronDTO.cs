/*
 * Holds one patron's entry within a party as plain settable properties: ids, name, status codes,
 * contact fields, male and female headcounts, and arrival, entry and modification times. Only
 * IsDeleted raises a change notification through the base class, so bound views refresh when an
 * entry is marked deleted while every other property changes silently.
 */
namespace RenvoVel.Model {
    using System;

    public class PartyPatronDTO : BaseDTO {
        
        private Nullable<bool> _isDeleted;
        
        public Nullable<System.Guid> PatronId { get; set; }
        
        public Nullable<System.Guid> PartyId { get; set; }
        
        public string Name { get; set; }
        
        public Nullable<int> PartyPatronStatusId { get; set; }
        
        public Nullable<int> Gender { get; set; }

        public string Picture { get; set; }

        public string Comments { get; set; }
        
        public Nullable<int> PatronStatusId { get; set; }
        
        public Nullable<int> MemberStatusId { get; set; }
        
        public string PhoneNumber { get; set; }
        
        public Nullable<System.Guid> RepresentativeId { get; set; }
        
        public string RepresentativeName { get; set; }
        
        public Nullable<int> MaleCount { get; set; }

        public Nullable<int> FemaleCount { get; set; }

        public Nullable<System.DateTimeOffset> ArrivedDateTime { get; set; }
        
        public Nullable<System.DateTimeOffset> EnteredDateTime { get; set; }

        public Nullable<System.DateTimeOffset> ModifiedDateTime { get; set; }
        
        public string PictureImage { get; set; }
        
        public Nullable<bool> IsNew { get; set; }

        /// <summary>
        /// The setter raises the notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public Nullable<bool> IsDeleted {
            get => _isDeleted;
            set {
                _isDeleted = value;
                RaisePropertyChanged("IsDeleted");
            }
        }
    }
}
