/*
 * Carries one report's descriptive data for binding. ReportId, ReportName, TimeStamp and
 * ReportType are auto-properties without change notification. The range, state, count and duration
 * properties keep backing fields and notify through the base class's RaisePropertyChanged only
 * when the assigned value differs from the stored one.
 */
using System;

namespace RenvoVel.Model
{
    public class ReportInfoDTO : BaseDTO
    {

        #region Fields
        private DateTimeOffset? _from;
        private DateTimeOffset? _until;
        private bool? _reportState;
        private int? _count;
        private TimeSpan? _duration;
        #endregion
        #region Properties
        public Guid? ReportId { get; set; }

        public string ReportName { get; set; }

        public DateTime? TimeStamp { get; set; }

        public string ReportType { get; set; }

        public DateTimeOffset? From
        {
            get
            {
                return _from;
            }
            set
            {
                // DateTimeOffset equality compares the UTC instant, not the offset. With _from at
                // 10:00 +02:00, assigning 08:00 +00:00 counts as equal, so the setter returns and
                // the stored offset stays +02:00.
                if (_from == value)
                    return;
                _from = value;
                RaisePropertyChanged(() => From);
            }
        }

        public DateTimeOffset? Until
        {
            get
            {
                return _until;
            }
            set
            {
                if (_until == value)
                    return;
                _until = value;
                RaisePropertyChanged(() => Until);
            }
        }

        public bool? ReportState
        {
            get
            {
                return _reportState;
            }
            set
            {
                if (_reportState == value)
                    return;
                _reportState = value;
                RaisePropertyChanged(() => ReportState);
            }
        }

        public int? Count
        {
            get
            {
                return _count;
            }
            set
            {
                if (_count == value)
                    return;
                _count = value;
                RaisePropertyChanged(() => Count);
            }
        }

        public TimeSpan? Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // TimeSpan equality compares ticks, so 90 minutes and 1.5 hours are the same value
                // and raise nothing, while null still differs from TimeSpan.Zero.
                if (_duration == value)
                    return;
                _duration = value;
                RaisePropertyChanged(() => Duration);
            }
        }
        #endregion

    }
}
