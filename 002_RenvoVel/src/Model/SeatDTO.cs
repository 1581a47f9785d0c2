/*
 * Holds the display state of one seat or table slot: its party, expected times, titles, progress,
 * flags, and position and size. Every property except TableId has a backing field and a setter
 * that returns early when the new value equals the current one. Change notifications therefore
 * fire only on real changes, and reassigning the same value does no work. Width is clamped when
 * read.
 */
using System;

namespace RenvoVel.Model
{
    public class SeatDTO :BaseDTO
    {
        /// <summary>
        /// Backing fields start at their type defaults, so a new seat has zero geometry and null
        /// flags until its setters run.
        /// </summary>
        private string _title;
        private PartyDTO _party;
        private bool? _hide;
        private double _left;
        private int _top;
        private double _width;
        private int _height;
        private DateTime? _expected;
        private DateTime? _duration;
        private string _schedulerTitle;
        private double _progress;
        private int? _progressStatus;
        private int? _availability;
        private bool? _isSelected;
        private bool? _isBestSeat;
        private bool? _isOnlySeat;
        private bool? _showContextMenu;
        private string _partyNextStatus;
        /// <summary>
        /// A plain property that raises no notification.
        /// </summary>
        public Guid? TableId { get; set; }
        public DateTime? Expected
        {
            get { return _expected; }
            // Nullable == is true when both are null or both hold the same value, so setting null
            // over null is a no-op.
            set { if (_expected == value) return; _expected = value; RaisePropertyChanged("Expected"); }
        }

        public DateTime? Duration
        {
            get { return _duration; }
            set { if (_duration == value) return; _duration = value; RaisePropertyChanged("Duration"); }
        }
        
        public string Title
        {
            get { return _title; }
            // String == compares contents, so assigning an equal string is ignored.
            set { if (_title == value) return; _title = value; RaisePropertyChanged("Title"); }
        }

        public string SchedulerTitle
        {
            get { return _schedulerTitle; }
            set { if (_schedulerTitle == value) return;_schedulerTitle = value; RaisePropertyChanged("SchedulerTitle"); }
        }

        public PartyDTO Party
        {
            get { return _party; }
            set { if (_party == value) return; _party = value; RaisePropertyChanged("Party"); }
        }

        public double Progress
        {
            get { return _progress; }
            // Exact double equality applies here, so even a tiny floating difference raises a
            // notification.
            set { if (_progress == value) return; _progress = value; RaisePropertyChanged("Progress"); }
        }

        public int? ProgressStatus
        {
            get { return _progressStatus; }
            set { if (_progressStatus == value) return; _progressStatus = value; RaisePropertyChanged("ProgressStatus"); }
        }
        
        public int? Availability
        {
            get { return _availability; }
            set { if (_availability == value) return; _availability = value; RaisePropertyChanged("Availability"); }
        }

        public bool? Hide
        {
            get { return _hide; }
            set { if (_hide == value) return; _hide = value; RaisePropertyChanged("Hide"); }
        }
        
        public bool? IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected == value) return; _isSelected = value; RaisePropertyChanged("IsSelected"); }
        }
        
        public bool? IsBestSeat
        {
            get { return _isBestSeat; }
            set { if (_isBestSeat == value) return; _isBestSeat = value; RaisePropertyChanged("IsBestSeat"); }
        }
        public bool? IsOnlySeat
        {
            get { return _isOnlySeat; }
            set { if (_isOnlySeat == value) return; _isOnlySeat = value; RaisePropertyChanged("IsOnlySeat"); }
        }

        /// <summary>
        /// Left and Width are doubles while Top and Height are ints, so vertical positions and
        /// sizes are whole units.
        /// </summary>
        public double Left
        {
            get { return _left; }
            set { if (_left == value) return; _left = value; RaisePropertyChanged("Left"); }
        }
        public int Top
        {
            get { return _top; }
            set { if (_top == value) return; _top = value; RaisePropertyChanged("Top"); }
        }
        public double Width
        {
            // A negative width reads as 0, but the field keeps the negative value. Setting -5 and
            // then 0 still notifies, because the stored -5 differs from 0, yet readers see 0 both
            // times.
            get { return _width < 0 ? 0 : _width ; }
            set { if (_width == value) return; _width = value; RaisePropertyChanged("Width"); }
        }
        public int Height
        {
            get { return _height; }
            set { if (_height == value) return; _height = value; RaisePropertyChanged("Height"); }
        }

        public bool? ShowContextMenu
        {
            get { return _showContextMenu; }
            set { if (_showContextMenu == value) return; _showContextMenu = value; RaisePropertyChanged("ShowContextMenu"); }
        }
        public string PartyNextStatus
        {
            get { return _partyNextStatus; }
            set { if (_partyNextStatus == value) return; _partyNextStatus = value; RaisePropertyChanged("PartyNextStatus"); }
        }
    }
}
