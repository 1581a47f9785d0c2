// Stand-in for the MVVM_Dialogs library (IOpenFileDialog, OpenFileDialogViewModel), which no
// package registry serves. The kiosk only registers it with the ServiceLocator and never resolves
// it, so it carries no members.
namespace MVVM_Dialogs.Service.FrameworkDialogs.OpenFile
{
    public interface IOpenFileDialog
    {
    }

    public class OpenFileDialogViewModel : IOpenFileDialog
    {
    }
}
