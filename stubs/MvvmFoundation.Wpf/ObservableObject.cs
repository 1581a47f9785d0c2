// Stand-in for the MvvmFoundation.Wpf library (ObservableObject), which no package registry serves.
// Only the members the kiosk's sources call.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MvvmFoundation.Wpf
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var body = propertyExpression.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException("The expression must name a property or field.", nameof(propertyExpression));
            RaisePropertyChanged(body.Member.Name);
        }
    }
}
