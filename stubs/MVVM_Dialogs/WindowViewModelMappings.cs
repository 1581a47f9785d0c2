// Stand-in for the MVVM_Dialogs library (IWindowViewModelMappings, WindowViewModelMappings), which
// no package registry serves. The kiosk only registers it with the ServiceLocator; it names each
// dialog window type with DialogService.ShowDialog<T> itself, so no mapping is kept here.
namespace MVVM_Dialogs.WindowViewModelMapping
{
    public interface IWindowViewModelMappings
    {
    }

    public class WindowViewModelMappings : IWindowViewModelMappings
    {
    }
}
