/*
 * Empty base class that gives models property-change notification through ObservableObject.
 */
using MvvmFoundation.Wpf;

namespace RenvoVel.Model
{
    public class BaseEntityModel : ObservableObject
    {
    }
}
