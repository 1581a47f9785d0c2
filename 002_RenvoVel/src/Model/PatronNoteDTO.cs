/*
 * Holds one note on a patron with its author name, text, ordering, pin and style settings, and new
 * and deleted markers. Only IsDeleted raises a change notification; the other properties change
 * without notifying bindings.
 */
namespace RenvoVel.Model {
    using System;

    public class PatronNoteDTO : BaseDTO {
        private Nullable<bool> _isDeleted;
        public Guid Id { get; set; }

        public Nullable<System.DateTimeOffset> TimeStamp { get; set; }

        public string EmployeeName { get; set; }

        public string Text { get; set; }

        public Nullable<int> Order { get; set; }

        public Nullable<bool> IsPinned { get; set; }

        public string Style { get; set; }

        public Nullable<bool> IsLast { get; set; }

        public Nullable<bool> IsNew { get; set; }

        public Nullable<bool> IsDeleted {
            get => _isDeleted;
            set {
                _isDeleted = value;
                RaisePropertyChanged("IsDeleted");
            }
        }
    }
}
