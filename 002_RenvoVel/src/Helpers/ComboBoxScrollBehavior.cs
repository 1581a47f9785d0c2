/*
 * Two style-attachable behaviors that filter input by handling preview events before the control
 * acts on them. ComboBoxScrollBehavior lets wheel and key input change a ComboBox only while its
 * dropdown is open. InputBehavior limits a TextBox to digits by checking typed text and pasted
 * text, and it blocks the space key separately.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenvoVel.Helpers
{
    internal class ComboBoxScrollBehavior : AttachableForStyleBehavior<ComboBox, ComboBoxScrollBehavior>
    {
        /// <summary>
        /// Event setter
        /// </summary>
        protected override void OnAttached()
        {
            // Both handlers subscribe to preview events, so they run before the ComboBox's own
            // wheel and key handling.
            AssociatedObject.PreviewMouseWheel += AssociatedObjectMouseScroll;
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            base.OnAttached();
        }

        /// <summary>
        /// Event unsetter
        /// </summary>
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObjectMouseScroll;
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            base.OnDetaching();
        }

        /// <summary>
        /// Mouse scroll gets activated only if the AssociatedObject's dropdown box has been opened
        /// </summary>
        private void AssociatedObjectMouseScroll(object sender, RoutedEventArgs routedEventArgs)
        {
            // While the box is closed, handling the event means a wheel turn over it leaves
            // SelectedItem unchanged; once the box is open, the event passes through to the list.
            if (!AssociatedObject.IsDropDownOpen)
                routedEventArgs.Handled = true;
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are blocked in the same way while the box is closed, so the selection can only
            // be changed from the open dropdown.
            if (!AssociatedObject.IsDropDownOpen)
                e.Handled = true;
        }
    }

    internal class InputBehavior : AttachableForStyleBehavior<TextBox, InputBehavior>
    {
        ///
        ///		Action setter
        ///
        protected override void OnAttached()
        {
            // catch the preview of text
            AssociatedObject.PreviewTextInput += OnTextInput;

            // register with pasting event
            DataObject.AddPastingHandler(AssociatedObject, OnPaste);

            // handle system and other special keys
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;

            base.OnAttached();
        }

        ///
        ///		Action unsetter
        ///
        protected override void OnDetaching()
        {
            AssociatedObject.PreviewTextInput -= OnTextInput;
            DataObject.RemovePastingHandler(AssociatedObject, OnPaste);

            base.OnDetaching();
        }

        private static void OnTextInput(object sender, TextCompositionEventArgs e)
        {
            // The whole composition is rejected if any character is not a decimal digit: '12'
            // passes and '1a' is dropped entirely.
            if (e.Text.Any(c => !Char.IsDigit(c)))
                e.Handled = true;
        }

        private static void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // A paste that has no text format, such as an image, is cancelled outright.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Whitespace is trimmed only for the check, so ' 42 ' is accepted and pasted as
                // given, while '4 2' is cancelled.
                string text = Convert.ToString(e.DataObject.GetData(DataFormats.Text)).Trim();

                if (text.Any(c => !Char.IsDigit(c)))
                {
                    e.CancelCommand();
                }
            }
            else
                e.CancelCommand();
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        }
    }
}
