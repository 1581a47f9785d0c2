/*
 * Code-behind for a WPF view that lays out tables on a zoomable, scrollable canvas and handles
 * three mouse gestures through mouse capture. Right-dragging a checked table button moves the
 * selection in 10-unit steps through the view model, and left-dragging on the canvas draws a
 * selection border whose area, rescaled by the zoom slider, goes to the view model. Right-dragging
 * the scroll viewer pans it, but only when nothing else already holds capture. The laid-out tables
 * can also be saved as a PNG picked in a save dialog.
 */
using System.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RenvoVel.ViewModel;
using RenvoVel.Model;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Media.Effects;
namespace RenvoVel.View
{
    public partial class SettingsTablesView : UserControl
    {
        #region Fields

        /// <summary>
        /// Holds the pressed button's CommandParameter, with its members resolved at runtime; null
        /// means no table drag is in progress.
        /// </summary>
        private dynamic table = null;
        /// <summary>
        /// Grab point inside the button, so drag offsets are measured from where the pointer
        /// pressed rather than from the button's corner.
        /// </summary>
        private Point SelectedTablePosition = new Point();
        private ItemsControl tablesControl = null;
        private Canvas canvas = null;
        /// <summary>
        /// (-1, -1) means no selection rectangle is in progress; only X is tested against -1.
        /// </summary>
        private Point rectangleStartPoint = new Point(-1, -1);
        private Point scrollStartPoint = new Point(-1, -1);
        /// <summary>
        /// Lets the first move after a pan starts be skipped.
        /// </summary>
        bool scrollMove = false;
        /// <summary>
        /// Scroll offsets taken when a pan starts; each pan move is computed from these, not added
        /// to the current offsets.
        /// </summary>
        private double hOff = 1;
        private double vOff = 1;
        #endregion

        #region Constructor

        public SettingsTablesView()
        {
            InitializeComponent();
            this.tablesControl = this.FindName("icTables") as ItemsControl;
        }

        #endregion

        #region Single_Table

        private void btn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // IsRightClick is true only while the command runs, so the command can tell a right
            // press from a normal click.
            table = ((Button)sender).CommandParameter;
            SelectedTablePosition = Mouse.GetPosition(sender as Button);
            // Capture keeps moves and the release coming to this button after the pointer leaves
            // it.
            Mouse.Capture((Button)sender);
            table.Extended.IsRightClick = true;
            ((Button)sender).Command.Execute(table);
            table.Extended.IsRightClick = false;
        }

        private void btn_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed || table == null) return;
            // Relies on canvas having been set in cnvMap_Loaded.
            Point currentPosition = Mouse.GetPosition(this.canvas);
            SettingsTablesViewModel vm = (SettingsTablesViewModel)this.DataContext;
            // Only a checked table starts a group move.
            if (table.Extended.IsChecked == false) return;
            // Truncating division snaps to 10 units: pointer Y 137 minus grab Y 12 gives 125, so
            // dy is 120, and with Top 100, topOffset is 20.
            int dy = (int)(currentPosition.Y - SelectedTablePosition.Y) / 10 * 10;
            int dx = (int)(currentPosition.X - SelectedTablePosition.X) / 10 * 10;
            int topOffset = dy - (int)table.Top;
            int leftOffset = dx - (int)table.Left;
            vm.MultipleTablesTopLeftChanged(topOffset, leftOffset, canvas.ActualHeight, canvas.ActualWidth);
        }

        private void btn_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the drag and releases capture so later clicks route normally.
            if (e.RightButton != MouseButtonState.Released || table == null) return;
            table = null;
            SelectedTablePosition = new Point();
            Mouse.Capture(null);
        }

        #endregion

        #region Multiple_Tables

        private void cnvMap_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UIElement cnvMap = (UIElement)sender;
            Mouse.Capture(cnvMap);

            Point origPt = e.GetPosition(scrollViewer);
            // Adding the scroll offsets turns a viewport position into a content position, so the
            // border's margin lines up with scrolled content.
            rectangleStartPoint = new Point(origPt.X + scrollViewer.HorizontalOffset, origPt.Y + scrollViewer.VerticalOffset);

            brdSelect.Margin = new Thickness(rectangleStartPoint.X, rectangleStartPoint.Y, 0, 0);
        }

        private void cnvMap_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || rectangleStartPoint.X == -1)
                return;

            Point origPt = e.GetPosition(scrollViewer);
            Point mousePos = new Point(origPt.X + scrollViewer.HorizontalOffset, origPt.Y + scrollViewer.VerticalOffset);

            // Normalising to min corner plus size lets the box be dragged in any direction; the
            // margin is put at that min corner on every move.
            double x = Math.Min(mousePos.X, rectangleStartPoint.X);
            double y = Math.Min(mousePos.Y, rectangleStartPoint.Y);
            double w = Math.Max(mousePos.X, rectangleStartPoint.X) - x;
            double h = Math.Max(mousePos.Y, rectangleStartPoint.Y) - y;

            // Width and height are clamped at zero after subtracting one.
            brdSelect.Width = Math.Max(0, w - 1);
            brdSelect.Height = Math.Max(0, h - 1);

            brdSelect.Margin = new Thickness(x, y, 0, 0);

        }


        private void cnvMap_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ignores a release that had no matching press on the canvas.
            if (rectangleStartPoint.X == -1) return;

            SettingsTablesViewModel vm = (SettingsTablesViewModel)this.DataContext;

            //coordinates in canvas
            Point origPt = brdSelect.TransformToVisual(canvas).Transform(new Point(0, 0));
            //scale rate
            double r = sldZoom.Value / sldZoom.Maximum;

            // Dividing by r turns on-screen size into canvas units: a slider at 50 of 100 gives r
            // 0.5, so a 40-wide box covers 80 units.
            Rect rectangle = new Rect(origPt.X, origPt.Y, brdSelect.Width / r, brdSelect.Height / r);

            // Arguments go in the order top, left, height, width.
            vm.SelectTablesInArea(rectangle.Top, rectangle.Left, rectangle.Height, rectangle.Width);

            // Clearing the border and the sentinel readies the next selection.
            brdSelect.Width = 0;
            brdSelect.Height = 0;
            brdSelect.Margin = new Thickness();
            Mouse.Capture(null);
            rectangleStartPoint = new Point(-1, -1);
        }

        #endregion

        #region UI

        private void scrollViewer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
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
                if (scrollMove == false)
                {
                    scrollMove = true;
                    // The first captured move only arms panning and does not scroll.
                    return;
                }
                else
                {
                    // Dragging the pointer 30 right lowers the horizontal offset by 30, so the
                    // content follows the pointer.
                    scrollViewer.ScrollToHorizontalOffset(hOff + (scrollStartPoint.X - e.GetPosition(scrollViewer).X));
                    scrollViewer.ScrollToVerticalOffset(vOff + (scrollStartPoint.Y - e.GetPosition(scrollViewer).Y));
                }
            }
        }

        private void scrollViewer_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            scrollViewer.ReleaseMouseCapture();
            // Also clears any selection start, so an interrupted left drag does not resume.
            rectangleStartPoint = new Point(-1, -1);
            hOff = 1;
            vOff = 1;
            scrollMove = false;
        }
        #endregion
        #region Print

        public void ExportToPNG(string imgpath, FrameworkElement surface)
        {
            // LocalPath of this Uri gives the file path written to.
            Uri uri = new Uri(imgpath);
            if (uri == null) return;

            // Save current canvas transform
            Transform transform = surface.LayoutTransform;
            // reset current transform (in case it is scaled or rotated)
            surface.LayoutTransform = null;

            // Get the size of canvas
            Size size = new Size(surface.ActualWidth, surface.ActualHeight);
            // Measure and arrange the surface
            // VERY IMPORTANT
            surface.Measure(size);
            // Layout is redone at actual size with the transform removed, so the render is
            // unscaled.
            surface.Arrange(new Rect(size));

            // Create a render bitmap and push the surface to it
            RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)size.Width, (int)size.Height,96d,96d, PixelFormats.Pbgra32);
            // At 96 DPI one pixel matches one device-independent unit.
            renderBitmap.Render(surface);

            //create a file stream for saving image  
            using (FileStream outStream = new FileStream(uri.LocalPath, FileMode.Create))
            {
                // Use png encoder for our data
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                // push the rendered bitmap to it
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                // save the data to the stream
                encoder.Save(outStream);
            }

            // Restore previously saved layout
            surface.LayoutTransform = transform;
        }

        private void PrintLayout(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Image files (*.png) | *.png";

            if (dialog.ShowDialog() == true)
            {
                // Exports icTables, not the canvas, and an existing file of that name is
                // overwritten.
                ExportToPNG(dialog.FileName, icTables);
            }
        }
        #endregion

        private void cnvMap_Loaded(object sender, RoutedEventArgs e)
        {
            // btn_MouseMove and cnvMap_MouseLeftButtonUp use this canvas for positions and sizes.
            canvas = (Canvas)sender;
        }

    }
}
