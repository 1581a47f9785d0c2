// Stand-in for the System.Windows.Interactivity library (Behavior, Behavior<T>), which no package
// registry serves. A behavior is attached to one object through Interaction.GetBehaviors(obj).Add
// and detached by removing it from that collection.
namespace System.Windows.Interactivity
{
    public abstract class Behavior
    {
        internal abstract void Attach(DependencyObject dependencyObject);

        internal abstract void Detach();
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        internal override void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        internal override void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        // Hooks for the derived behaviors, which hook and unhook their handlers on AssociatedObject
        // and call these; the base itself has nothing more to do at these points.
        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
