using System.Linq;
using System.Windows;
using System.Windows.Interactivity;

namespace RenvoVel.Helpers
{
    /// <summary>
    /// A behavior that a style can switch on through the attached IsEnabledForStyle property
    /// (styles cannot fill Interaction.GetBehaviors themselves): true adds a new TBehavior to the
    /// element, false removes it again.
    /// </summary>
    internal abstract class AttachableForStyleBehavior<TComponent, TBehavior> : Behavior<TComponent>
        where TComponent : DependencyObject
        where TBehavior : AttachableForStyleBehavior<TComponent, TBehavior>, new()
    {
        public static readonly DependencyProperty IsEnabledForStyleProperty = DependencyProperty.RegisterAttached(
            "IsEnabledForStyle", typeof(bool), typeof(AttachableForStyleBehavior<TComponent, TBehavior>),
            new FrameworkPropertyMetadata(false, OnIsEnabledForStyleChanged));

        public static bool GetIsEnabledForStyle(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEnabledForStyleProperty);
        }

        public static void SetIsEnabledForStyle(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEnabledForStyleProperty, value);
        }

        private static void OnIsEnabledForStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behaviors = Interaction.GetBehaviors(d);
            if ((bool)e.NewValue)
            {
                behaviors.Add(new TBehavior());
            }
            else
            {
                foreach (var behavior in behaviors.OfType<TBehavior>().ToList())
                    behaviors.Remove(behavior);
            }
        }
    }
}
