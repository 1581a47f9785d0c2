/*
 * Represents a system notification for binding, with most members as plain auto-properties.
 * CheckedById, CheckedByName and IsDeleted notify on every assignment using string names, even
 * when the value is unchanged. IsHandled compares first and notifies only on a real change.
 */
using System;

namespace RenvoVel.Model
{
    public class SystemNotificationDTO : BaseDTO
    {
        private bool? _isDeleted;
        #region Properties

        private Guid? _checkedById;
        private string _checkedByName;
        private bool _isHandled;

        public Guid Id { get; set; }

        public string ModifiedByName { get; set; }

        public string CreatedByName { get; set; }

        public string CheckedByName
        {
            get { return _checkedByName; }
            set
            {
                _checkedByName = value;
                // This string must stay identical to the property name, because the compiler does
                // not check it the way it checks the lambda form.
                RaisePropertyChanged("CheckedByName");
            }
        }

        public DateTimeOffset? ModifiedDateTime { get; set; }

        public int? TypeId { get; set; }

        public int? StatusId { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public DateTimeOffset? CheckedDateTime { get; set; }

        public DateTimeOffset? NotifyDateTime { get; set; }

        public DateTimeOffset? SnoozeDateTime { get; set; }

        public Guid? PatronId { get; set; }

        public Guid? PartyId { get; set; }

        public Guid? CheckedById
        {
            get { return _checkedById; }
            set
            {
                _checkedById = value;
                RaisePropertyChanged("CheckedById");
                // IsChecked has no setter and is computed from CheckedById, so this second
                // notification is the only place here that announces it may have changed. Setting
                // null turns IsChecked false.
                RaisePropertyChanged("IsChecked");
            }
        }

        public Guid? CreatedById { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }

        public string ExtraInfo { get; set; }

        public bool? IsDeleted {
            get { return _isDeleted; }
            set { _isDeleted = value;
            RaisePropertyChanged("IsDeleted");
            }
        }

        public bool IsChecked { get { return CheckedById.HasValue; } }

        public bool IsHandled
        {
            get
            {
                return _isHandled;
            }
            set
            {
                // Unlike the string-named setters above, this one skips notification when the bool
                // is unchanged.
                if (_isHandled == value)
                    return;
                _isHandled = value;
                RaisePropertyChanged(() => IsHandled);
            }
        }

        #endregion
    }
}
