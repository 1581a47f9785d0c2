/*
 * Attached properties that let view models trigger one-off list, tree, scroll and focus actions by
 * binding or setting a value. The boolean triggers act on a change to true. They defer the work to
 * the dispatcher so that layout and item containers exist first. Each then resets itself to false,
 * or to null for the tree view, so that the next set to true counts as a change again. The offset
 * properties instead move a ScrollViewer to the given position whenever the value changes to
 * something non-negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RenvoVel.Model;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace RenvoVel.Helpers
{
    public sealed class TopBehaviors
    {
        public static readonly DependencyProperty IsScrollIntoViewProperty = DependencyProperty.RegisterAttached(
          "IsScrollIntoView", typeof(Boolean), typeof(TopBehaviors), new UIPropertyMetadata(false, OnIsScrollIntoViewChanged));

        public static bool GetIsScrollIntoView(ListBox lb)
        {
            return (bool)lb.GetValue(IsScrollIntoViewProperty);
        }

        public static void SetIsScrollIntoView(ListBox lb, bool value)
        {
            lb.SetValue(IsScrollIntoViewProperty, value);
        }

        private static void OnIsScrollIntoViewChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var lb = depObj as ListBox;
            if (lb == null)
                return;
            if (!(e.NewValue is Boolean))
                return;

            // Only a change to true does any work; the reset below re-enters this callback with
            // false, which falls through.
            if ((Boolean)e.NewValue)
            {
                var selected = lb.SelectedItem;
                // When nothing is selected, a list of EventHourDTO falls back to the first item
                // whose IsSelected is true; a null IsSelected counts as false.
                if (selected == null && lb.ItemsSource is List<EventHourDTO>)
                {
                    selected = lb.ItemsSource.Cast<EventHourDTO>().FirstOrDefault(x => x.IsSelected ?? false);
                }
                if (selected != null)
                {
                    lb.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lb.UpdateLayout();
                        if (selected != null)
                        {
                            if (lb.Items.Count > 0)
                            {
                                // Scrolling to the last item first makes the next ScrollIntoView
                                // bring the selected item in from below. This tends to leave it at
                                // the top of the viewport rather than the bottom.
                                lb.ScrollIntoView(lb.Items[lb.Items.Count - 1]);
                                lb.UpdateLayout();
                            }
                            lb.ScrollIntoView(selected);
                        }
                    }), DispatcherPriority.Normal);
                }

                // The reset runs synchronously, before the queued scroll executes; the queued
                // lambda keeps its own captured selection.
                SetIsScrollIntoView(lb, false);
            }
        }

        public static readonly DependencyProperty IsScrollToTopProperty = DependencyProperty.RegisterAttached(
          "IsScrollToTop", typeof(Boolean), typeof(TopBehaviors), new UIPropertyMetadata(false, OnIsScrollToTopChanged));

        public static bool GetIsScrollToTop(ListBox lb)
        {
            return (bool)lb.GetValue(IsScrollToTopProperty);
        }

        public static void SetIsScrollToTop(ListBox lb, bool value)
        {
            lb.SetValue(IsScrollToTopProperty, value);
        }

        private static void OnIsScrollToTopChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var lb = depObj as ListBox;
            if (lb == null)
                return;
            if (!(e.NewValue is Boolean))
                return;

            if ((Boolean)e.NewValue)
            {
                // Nothing happens when the list has no selection; the scroll target is always
                // Items[0], not the selected item.
                if (lb.SelectedItem != null)
                {
                    lb.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        lb.UpdateLayout();
                        if(lb.SelectedItem != null)
                        {
                            if (lb.Items.Count > 0)
                            {
                                lb.ScrollIntoView(lb.Items[0]);
                            }
                            lb.UpdateLayout();
                        }
                    }));
                }

                SetIsScrollToTop(lb, false);
            }
        }

        public static readonly DependencyProperty IsExpandAllTreeViewProperty = DependencyProperty.RegisterAttached(
          "IsExpandAllTreeView", typeof(bool?), typeof(TopBehaviors), new UIPropertyMetadata(null, OnIsExpandAllTreeViewChanged));

        public static bool? GetIsExpandAllTreeView(TreeView tv)
        {
            return (bool?)tv.GetValue(IsExpandAllTreeViewProperty);
        }

        public static void SetIsExpandAllTreeView(TreeView tv, bool? value)
        {
            tv.SetValue(IsExpandAllTreeViewProperty, value);
        }

        private static void OnIsExpandAllTreeViewChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var tv = depObj as TreeView;
            if (tv == null)
                return;
            // The null written by the reset below also raises this callback and stops here, so
            // only true or false does any work.
            if (!(e.NewValue is Boolean))
                return;

            tv.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                tv.UpdateLayout();

                // A Tag of 'first' limits the change to the first top-level item; otherwise every
                // top-level item is changed. Both true (expand) and false (collapse) take effect.
                bool isFirst = (string)tv.Tag == "first";
                bool expanded = (e.NewValue as bool?) == true;

                if (isFirst)
                {
                    if (tv.Items.Count > 0)
                    {
                        // Containers that have not been generated yet, for example under
                        // virtualization, come back null and are skipped; the UpdateLayout call
                        // above gives generation a chance to run.
                        var tvItem = tv.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                        if (tvItem != null)
                        {
                            tvItem.IsExpanded = expanded;
                        }
                    }
                }
                else
                {
                    foreach (var item in tv.Items)
                    {
                        var tvItem = tv.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                        if (tvItem != null)
                        {
                            tvItem.IsExpanded = expanded;
                        }
                    }
                }

                // Resetting to null inside the queued action, after the work is done, lets the
                // same true or false value trigger again next time.
                SetIsExpandAllTreeView(tv, null);
            }));
        }

        #region Horizontal Scroll

        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached("HorizontalOffset", typeof(double), typeof(TopBehaviors),
                                                                     new FrameworkPropertyMetadata(default(double), OnHorizontalOffsetChanged));

        public static double GetHorizontalOffset(DependencyObject d)
        {
            return (double)d.GetValue(HorizontalOffsetProperty);
        }

        public static void SetHorizontalOffset(DependencyObject d, double value)
        {
            d.SetValue(HorizontalOffsetProperty, value);
        }

        private static void OnHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Negative values are ignored. Because the callback runs only when the value changes,
            // setting the same offset again does not scroll again; the default value is 0.
            if ((double)e.NewValue >= 0)
            {
                // The cast throws if the property is attached to anything other than a
                // ScrollViewer.
                var scrollViewer = (ScrollViewer)d;
                // The jump to the right end comes before the requested offset, so the last
                // position requested is the given value.
                scrollViewer.ScrollToRightEnd();
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
            }
        }

        #endregion

        #region Vertical Scroll

        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached("VerticalOffset", typeof(double), typeof(TopBehaviors),
                                                                     new FrameworkPropertyMetadata(default(double), OnVerticalOffsetChanged));

        public static double GetVerticalOffset(DependencyObject d)
        {
            return (double)d.GetValue(VerticalOffsetProperty);
        }

        public static void SetVerticalOffset(DependencyObject d, double value)
        {
            d.SetValue(VerticalOffsetProperty, value);
        }

        private static void OnVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((double)e.NewValue >= 0)
            {
                var scrollViewer = (ScrollViewer)d;
                // This mirrors the horizontal case: it jumps to the bottom first, then to the
                // requested vertical offset, and negative values leave the position alone.
                scrollViewer.ScrollToBottom();
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
            }
        }

        #endregion

        public static readonly DependencyProperty IsSetFocusProperty = DependencyProperty.RegisterAttached(
          "IsSetFocus", typeof(Boolean), typeof(TopBehaviors), new UIPropertyMetadata(false, OnIsSetFocusChanged));

        public static bool GetIsSetFocus(UIElement element)
        {
            return (bool)element.GetValue(IsSetFocusProperty);
        }

        public static void SetIsSetFocus(UIElement element, bool value)
        {
            element.SetValue(IsSetFocusProperty, value);
        }

        private static void OnIsSetFocusChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = depObj as UIElement;

            if ((bool)e.NewValue)
            {
                element.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    // Enabling comes first because a disabled element cannot receive focus.
                    element.IsEnabled = true;
                    element.Focus();
                    Keyboard.Focus(element);
                }));
            }

            // The reset runs for both true and false; on false the value is already false, so no
            // further change callback follows.
            SetIsSetFocus(element, false);
        }
    }
}
