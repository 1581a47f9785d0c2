/*
 * A checkable text item in which only IsChecked notifies, so bound checkboxes update.
 */
namespace RenvoVel.Model
{
    public class CheckListDTO :BaseDTO
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; RaisePropertyChanged(() => IsChecked); }
        }

        public string Text { get; set; }
    }
}
