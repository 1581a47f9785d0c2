/*
 * Holds one hour slot of an event for binding. Hour and DisplayHour are plain auto-properties that
 * raise no notification. The six nullable flag and count properties keep backing fields and report
 * changes through the base class's RaisePropertyChanged, using a lambda that names the property.
 * Each of those setters returns early when the new value equals the stored one, so listeners hear
 * only real changes.
 */
using System;

namespace RenvoVel.Model
{
    public class EventHourDTO : BaseDTO
    {
        #region Fields
        /// <summary>
        /// Backing fields start as null, which is distinct from false or zero, and each setter
        /// touches only its own field.
        /// </summary>
        private bool? _isBlocked;
        private bool? _isSelected;
        private bool? _state;
        private int? _capacity;
        private bool? _isExceeded;
        private int? _sizeCount; 
        #endregion
        #region Properties
        public DateTime Hour { get; set; }
        public string DisplayHour { get; set; }
        public bool? State
        {
            get
            {
                return _state;
            }
            set
            {
                // Lifted nullable equality makes null == null true, so assigning null twice raises
                // nothing, while going from null to false counts as a change and notifies.
                if (_state == value)
                    return;
                _state = value;
                RaisePropertyChanged((() => State));
            }
        }
        public bool? IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                RaisePropertyChanged((() => IsSelected));
            }
        }
        public bool? IsBlocked
        {
            get
            {
                return _isBlocked;
            }
            set
            {
                if (_isBlocked == value)
                    return;
                _isBlocked = value;
                RaisePropertyChanged((() => IsBlocked));
            }
        }
        public int? Capacity
        {
            get
            {
                return _capacity;
            }
            set
            {
                // For example, setting Capacity from 5 to 5 returns here with no event, while 5 to
                // null or 5 to 6 stores the value and notifies.
                if (_capacity == value)
                    return;
                _capacity = value;
                RaisePropertyChanged((() => Capacity));
            }
        }

        public bool? IsExceeded
        {
            get
            {
                return _isExceeded;
            }
            set
            {
                if (_isExceeded == value)
                    return;
                _isExceeded = value;
                RaisePropertyChanged(() => IsExceeded);
            }
        }

        public int? SizeCount
        {
            get
            {
                return _sizeCount;
            }
            set
            {
                if (_sizeCount == value)
                    return;
                _sizeCount = value;
                RaisePropertyChanged(() => SizeCount);
            }
        }
        #endregion

    }
}
