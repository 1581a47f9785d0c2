// Stand-in for the MVVM_Dialogs library (IDialogService), which no package registry serves.
using System.Windows;

namespace MVVM_Dialogs.Service
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows a new T modally over the window of ownerViewModel, with viewModel as its
        /// DataContext, and returns its DialogResult.
        /// </summary>
        bool? ShowDialog<T>(object ownerViewModel, object viewModel) where T : Window, new();
    }
}
