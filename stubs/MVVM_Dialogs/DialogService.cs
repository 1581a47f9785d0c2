// Stand-in for the MVVM_Dialogs library (DialogService), which no package registry serves.
// The dialog view models close their window by setting their DialogResult property, which raises
// PropertyChanged("DialogResult"), some from a timer thread and possibly before the window is up.
// The value is handed to the window's DialogResult on the window's own thread once it is showing,
// which closes it.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace MVVM_Dialogs.Service
{
    public class DialogService : IDialogService
    {
        public bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window, new()
        {
            var dialog = new T
            {
                Owner = Application.Current.Windows.Cast<Window>()
                    .FirstOrDefault(w => ReferenceEquals(w.DataContext, ownerViewModel)),
                DataContext = viewModel
            };

            Action applyResult = () =>
            {
                var result = (bool?)viewModel.GetType().GetProperty("DialogResult").GetValue(viewModel);
                if (!result.HasValue)
                    return;
                // Queued work runs only once ShowDialog has shown the window and pumps messages.
                dialog.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (dialog.IsVisible)
                        dialog.DialogResult = result;
                }));
            };
            PropertyChangedEventHandler onChanged = (sender, e) =>
            {
                if (e.PropertyName == "DialogResult")
                    applyResult();
            };

            var notifier = viewModel as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += onChanged;
            try
            {
                applyResult();
                return dialog.ShowDialog();
            }
            finally
            {
                if (notifier != null)
                    notifier.PropertyChanged -= onChanged;
            }
        }
    }
}
