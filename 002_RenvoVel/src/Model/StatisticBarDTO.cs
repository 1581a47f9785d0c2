/*
 * One bar of a statistics chart. Its height scales Size against MaxSize between a fixed minimum
 * and MaxHeight, and a second height is scaled from Capacity.
 */
namespace RenvoVel.Model
{
    public class StatisticBarDTO : BaseDTO
    {
        private bool _isCurrent;
        /// <summary>
        /// Smallest drawn height for a nonempty bar, so heights run from here up to MaxHeight.
        /// </summary>
        private readonly int _minHeight = 35;

        public StatisticBarDTO()
        {
            // Defaults that callers may overwrite after construction.
            MaxHeight = 135;
            TimeBackground = "Transparent";
            BarBackground = "Transparent";
   
        }
        public string Time { get; set; }
        public string TimeBackground { get; set; }
        public string BarBackground { get; set; }
        public int Count { get; set; }
        public int Size { get; set; }
        public int MaxSize { get; set; }
        public int MaxHeight { get; set; }
        public int Capacity { get; set; }
        public bool? Hide { get; set; }
        public bool IsExceeded
        {
            get
            {
                return Size > Capacity;
            }
        }
        public int Height
        {
            get
            {
                if (Size == 0 || MaxSize == 0) return 0;
                // Uses truncating integer math. Size 5, MaxSize 10 and MaxHeight 135 give
                // 5*100/10+35 = 85. A Size or MaxSize of 0 returns 0, which also avoids division
                // by zero.
                return (((Size*(MaxHeight - _minHeight))/MaxSize)) + _minHeight;
            }
        }
        public int CapacityHeight
        {
            get
            {
                if (Size == 0 || MaxSize == 0) return 0;
                // Scaled like Height but from Capacity. It is 0 whenever Size is 0, even when a
                // capacity is set, and a Capacity above MaxSize exceeds MaxHeight.
                return (((Capacity * (MaxHeight - _minHeight)) / MaxSize)) + _minHeight;
            }
        }
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set { _isCurrent = value; RaisePropertyChanged(() => IsCurrent); }
        }
    }
}
