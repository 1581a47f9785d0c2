/*
 * Handles mouse work on a table layout and exports it as an image. A left press on a table button
 * either selects the table or, when its Extended flag is checked, starts a drag that sends
 * position changes, snapped to 10 units, to the view model. A right drag pans the scroll viewer,
 * and the wheel scrolls it horizontally or vertically. A left drag on the canvas draws a
 * rubber-band rectangle whose area, in canvas units, selects tables. The handlers share the fields
 * below, with (-1, -1) meaning no drag, and the canvas reference exists only after cnvMap has
 * loaded.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using RenvoVel.ViewModel;
using System.Windows.Media.Imaging;
using System.IO;

namespace RenvoVel.View
{
	public partial class TablesLayoutView : UserControl
	{
		/// <summary>
		/// Holds the pressed button's CommandParameter while a move is in progress and is null
		/// otherwise; Extended, Top and Left are resolved at run time.
		/// </summary>
		dynamic table;
		ItemsControl tablesControl;
		Canvas canvas;
		/// <summary>
		/// Set by the first mouse move after a right press, so that move only arms panning and
		/// doesn't scroll.
		/// </summary>
		bool scrollMove;
		Point SelectedTablePosition = new Point();
		Point scrollStartPoint = new Point(-1, -1);
		/// <summary>
		/// Scroll offsets taken at the right press; each pan step is measured from them, not from
		/// the previous step.
		/// </summary>
		double hOff = 1;
		double vOff = 1;
		Point rectangleStartPoint = new Point(-1, -1);
		public TablesLayoutView()
		{
			InitializeComponent();
			tablesControl = this.FindName("icTables") as ItemsControl;
		}

        private void btn_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			table = ((Button)sender).CommandParameter;
			if (table.Extended.IsChecked != true) // just select the table
            {
				TablesLayoutViewModel vm = (TablesLayoutViewModel)DataContext;
				vm.SelectTable(table);
				table = null;
			}
			else // begin moving
            {
				// The grab point inside the button is kept so the table stays under the same spot
				// of the cursor while it moves.
				SelectedTablePosition = Mouse.GetPosition(sender as Button);
				Mouse.Capture(sender as Button);
            }
		}

        private void btn_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || table == null)
            {
                return;
            }
			Point currentPosition = Mouse.GetPosition(canvas);
            if (table.Extended.IsChecked == false)
            {
                return;
            }
			// Example: cursor Y 237 with grab Y 15 gives 222, and integer division snaps it to
			// 220; negative values snap toward zero, so -7 becomes 0.
			int tableTop = (int)(currentPosition.Y - SelectedTablePosition.Y)/10*10;
			int tableLeft = (int)(currentPosition.X - SelectedTablePosition.X) / 10 * 10;
			// The view model gets offsets from the dragged table's current Top and Left, along
			// with the canvas size, rather than absolute positions.
			int topOffset = tableTop - (int)table.Top;
			int leftOffset = tableLeft - (int)table.Left;
			TablesLayoutViewModel vm = (TablesLayoutViewModel)DataContext;
			vm.MultipleTablesTopLeftChanged(topOffset , leftOffset, canvas.ActualHeight, canvas.ActualWidth);
		}

        private void btn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Released || table == null)
            {
                return;
            }
			Point releasePosition = Mouse.GetPosition(sender as Button);
			// A release at exactly the grab point counts as a click and selects the table; any
			// movement means it was a move.
			if (releasePosition.X == SelectedTablePosition.X && releasePosition.Y == SelectedTablePosition.Y)
            {
				TablesLayoutViewModel vm = (TablesLayoutViewModel)DataContext;
				vm.SelectTable(table);
			}

			table = null;
			SelectedTablePosition = new Point();
			Mouse.Capture(null);
		}


        private void scrollViewer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Panning starts only if nothing holds capture, so it can't begin during a table move
            // or a rectangle drag.
            if (Mouse.Captured == null)
            {
                scrollViewer.CaptureMouse();
                scrollStartPoint = e.GetPosition(scrollViewer);
                hOff = scrollViewer.HorizontalOffset;
                vOff = scrollViewer.VerticalOffset;
            }
        }

        private void scrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            if (scrollViewer.IsMouseCaptured)
            {
                if (!scrollMove)
                {
                    scrollMove = true;
                    return;
                }
                // The content follows the cursor: with hOff 200, dragging 50 to the right scrolls
                // to 150.
                scrollViewer.ScrollToHorizontalOffset(hOff + (scrollStartPoint.X - e.GetPosition(scrollViewer).X));
                scrollViewer.ScrollToVerticalOffset(vOff + (scrollStartPoint.Y - e.GetPosition(scrollViewer).Y));
            }
        }

        private void scrollViewer_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (scrollViewer.IsMouseCaptured)
            {
                scrollViewer.ReleaseMouseCapture();
                hOff = 1;
                vOff = 1;
                scrollMove = false;
            }
        }

        private void scrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A Tag of true makes the wheel scroll horizontally; one notch of Delta 120 moves 180
            // units.
            bool? scrollHorizontal = sldZoom.Tag as bool?;
            if (scrollHorizontal == true)
            {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta * 1.5);
            }
            else
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta * 1.5);
            }
            // Marked handled so the viewer's own wheel scrolling doesn't also run.
            e.Handled = true;
        }

        private void cnvMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement cnvMap = (UIElement)sender;
            Mouse.Capture(cnvMap);
            var point = e.GetPosition(scrollViewer);
            // Adding the scroll offsets turns the viewport point into a content point, so the
            // rectangle keeps its anchor when the view scrolls.
            rectangleStartPoint = new Point(point.X + scrollViewer.HorizontalOffset, point.Y + scrollViewer.VerticalOffset);
            brdSelect.Margin = new Thickness(rectangleStartPoint.X, rectangleStartPoint.Y, 0, 0);
        }

        private void cnvMap_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Released || rectangleStartPoint.X == -1)
            {
                return;
            }

            var point = e.GetPosition(scrollViewer);
            Point pos = new Point(point.X + scrollViewer.HorizontalOffset, point.Y + scrollViewer.VerticalOffset);
            var x = Math.Min(pos.X, rectangleStartPoint.X);
            var y = Math.Min(pos.Y, rectangleStartPoint.Y);

            var w = Math.Max(pos.X, rectangleStartPoint.X) - x;
            var h = Math.Max(pos.Y, rectangleStartPoint.Y) - y;

            // Clamped at 0 because WPF rejects a negative Width or Height.
            brdSelect.Width = Math.Max(0, w - 1);
            brdSelect.Height = Math.Max(0, h - 1);
            // The margin is put at the min corner, so the box grows left or up when dragged that
            // way and comes back to the start point when dragged back.
            brdSelect.Margin = new Thickness(x, y, 0, 0);
        }

        private void cnvMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (rectangleStartPoint.X == -1)
            {
                return;
            }

            var vm = (TablesLayoutViewModel)DataContext;
            // The rectangle's corner is mapped into canvas coordinates, and its size is divided by
            // both zoom factors; for example, width 200 at slider 2 and ScaleX 1 covers 100 canvas
            // units.
            var topLeft = brdSelect.TransformToVisual(canvas).Transform(new Point(0, 0));
            var scaleX = sldZoom.Value * scaleTransform.ScaleX;
            var scaleY = sldZoom.Value * scaleTransform.ScaleY;
            var area = new Rect(topLeft.X, topLeft.Y,
                                                brdSelect.Width / scaleX, brdSelect.Height / scaleY);
            // With Ctrl held, the tables in the area are added to the current selection instead of
            // replacing it.
            bool ctrlDown = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (!ctrlDown)
            {
                vm.ClearSelectedTables();
			}
			vm.SelectTablesInArea(area.Top, area.Left, area.Height, area.Width);
            // Collapses the box and puts back the sentinel, so later moves are ignored until the
            // next press.
            brdSelect.Width = 0;
            brdSelect.Height = 0;
            brdSelect.Margin = new Thickness(0);
            Mouse.Capture(null);
            rectangleStartPoint = new Point(-1, -1);
        }

        public void ExportToPNG(string imgpath, FrameworkElement surface)
		{
			Uri fileName = new Uri(imgpath);
			if (fileName == null)
				return;
			// The layout transform is removed so the image is drawn at unscaled size, and it is
			// put back at the end.
			Transform transform = surface.LayoutTransform;
			surface.LayoutTransform = null;
			Size size = new Size(surface.ActualWidth, surface.ActualHeight);
			// Measure and arrange the surface
			// VERY IMPORTANT
			surface.Measure(size);
			surface.Arrange(new Rect(size));

			// Create a render bitmap and push the surface to it
			RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96d, 96d, PixelFormats.Pbgra32);
			renderBitmap.Render(surface);
			// FileMode.Create overwrites an existing file.
			using (FileStream outStream = new FileStream(fileName.LocalPath, FileMode.Create))
			{
				PngBitmapEncoder encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
				encoder.Save(outStream);
			}
			surface.LayoutTransform = transform;
		}

        private void PrintLayout(object sender, RoutedEventArgs e)
        {
			Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
			saveFileDialog.Filter = "Image files (*.png) | *.png";

			if (saveFileDialog.ShowDialog() == true)
			{
				// Only the items control that holds the tables is exported.
				ExportToPNG(saveFileDialog.FileName, icTables);
			}
		}

        private void cnvMap_Loaded(object sender, RoutedEventArgs e)
        {
            // Table moves and rectangle selection read this canvas, so it must have loaded before
            // they run.
            canvas = (Canvas)sender;
        }
    }
}
