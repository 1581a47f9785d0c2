/*
 * Lets a view model drive WPF visual states through an attached string property: setting
 * VisualStateProperty on an element moves it to the visual state of that name. The change callback
 * chooses how to switch from the element's type, so a bound string property is enough to change
 * states.
 */
using System;
using System.Windows;
using RenvoVel.Helpers.Controls;

namespace RenvoVel.Helpers
{
    public class StateManager : DependencyObject
    {
        /// <summary>
        /// Standard attached-property accessors that XAML uses for
        /// StateManager.VisualStateProperty.
        /// </summary>
        public static string GetVisualStateProperty(DependencyObject obj)
        {
            return (string)obj.GetValue(VisualStatePropertyProperty);
        }

        public static void SetVisualStateProperty(DependencyObject obj, string value)
        {
            obj.SetValue(VisualStatePropertyProperty, value);
        }

        // Using a DependencyProperty as the underlying storage for the VisualStateProperty property. 
        // This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VisualStatePropertyProperty =
        DependencyProperty.RegisterAttached("VisualStateProperty", typeof(string), typeof(StateManager),
            new PropertyMetadata(
                delegate(DependencyObject s, DependencyPropertyChangedEventArgs e)
                {
                    var p = (string)e.NewValue;
                    var control = s as FrameworkElement;
                    // Anything that is not a FrameworkElement makes the callback throw.
                    if (control == null)
                        throw new InvalidOperationException("This attached property only supports types derived from Control.");

                    // MessageBoxKiosk switches its LayoutRoot. This check is separate from the
                    // Window and UserControl branches below, so for one element both can run.
                    if (s is MessageBoxKiosk)
                    {
                        VisualStateManager.GoToElementState((s as MessageBoxKiosk).LayoutRoot,
                            e.NewValue as string, true);
                    }
                    // GoToElementState works on state groups attached to the element itself rather
                    // than to a control template.
                    if (s is Window)
                    {
                        VisualStateManager.GoToElementState(control, e.NewValue as string, true);
                    }
                    else if (s is System.Windows.Controls.UserControl)
                    {
                        // UserControls use GoToState; any other FrameworkElement gets no state
                        // change.
                        VisualStateManager.GoToState(control, e.NewValue as string, true);
                    }
                }));


    }
}
