/*
 * Progress entry for one sync step, with a title, progress, count and done flag. Every property
 * except IsDone notifies on change.
 */
namespace RenvoVel.Model
{
    public class SyncDTO : BaseDTO
    {
        public SyncDTO(string title = null)
        {
            Title = title;
            Progress = 0;
            // A new entry starts with Count 1 and Progress 0.
            Count = 1;
        }

        private string _title;
        private double _progress;
        private double _count;
      
        public bool? IsDone { get; set; }
 
        public string Title { get { return _title; } set { _title = value; RaisePropertyChanged("Title"); } }

        public double Progress { get { return _progress; } set { _progress = value; RaisePropertyChanged("Progress"); } }

        public double Count { get { return _count; } set { _count = value; RaisePropertyChanged("Count"); } }

    }
}
