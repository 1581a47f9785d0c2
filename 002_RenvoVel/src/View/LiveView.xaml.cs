namespace RenvoVel.View {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Linq;

    /// <summary>
    /// Interaction logic for LiveView.xaml
    /// </summary>
    public partial class LiveView : UserControl {

        /// <summary>
        /// The -1 and 1 values are placeholders only; button down sets the real start point and
        /// offsets before a drag can scroll anything.
        /// </summary>
        private Point scrollStartPoint = new Point(-1, -1);
        private double hOff = 1;
        private double vOff = 1;
        private bool scrollMove = false;
        private bool scrollMoveTA = false;
        private Point scrollStartPointTA = new Point(-1, -1);
        private double hOffTA = 1;
        private double vOffTA = 1;
        private Canvas cnvMap;

        #region constructor

        public LiveView() {
            this.InitializeComponent();
        }

        #endregion constructor

        #region event handling

        #region scrollviewer

        /// <summary>
        /// fires when the right mouse button is pressed
        /// starts the mapviewer moving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewer_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // A drag starts only when no other element holds the mouse, so a drag in one viewer
            // cannot start while the other has capture.
            if (Mouse.Captured == null) {
                this.scrollViewer.CaptureMouse();
                this.scrollStartPoint = e.GetPosition(this.scrollViewer);
                this.hOff = this.scrollViewer.HorizontalOffset;
                this.vOff = this.scrollViewer.VerticalOffset;
            }
        }

        /// <summary>
        /// handles the mapviewer movin 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewer_MouseMove(object sender, MouseEventArgs e) {
            if (this.scrollViewer.IsMouseCaptured) {
                // The first move after capture is skipped and scrolling starts with the next one;
                // the flag stays set until the button is released.
                if (!this.scrollMove) {
                    this.scrollMove = true;
                } else {
                    // move the map
                    this.scrollViewer.ScrollToHorizontalOffset(this.hOff + (this.scrollStartPoint.X - e.GetPosition(this.scrollViewer).X));
                    this.scrollViewer.ScrollToVerticalOffset(this.vOff + (this.scrollStartPoint.Y - e.GetPosition(this.scrollViewer).Y));
                }
            }
        }

        /// <summary>
        /// ends the mapmoving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewer_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.scrollViewer.ReleaseMouseCapture();
            // Resets the drag so the next button down takes fresh offsets and skips its first move
            // again.
            this.hOff = 1;
            this.vOff = 1;
            this.scrollMove = false;
        }

        /// <summary>
        /// handles the mousewheel for the mapviewer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {

            // A Tag of true scrolls horizontally; any other value, null included, scrolls
            // vertically. One notch of 120 moves 180 pixels.
            if ((this.sldZoom.Tag as bool?) == true) {
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta * 1.5);
            } else {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta * 1.5);
            }

            // Marked handled so the ScrollViewer does not also scroll by its own step.
            e.Handled = true;
        }

        #endregion scrollviewer

        #region scrollviewerTA

        /// <summary>
        /// fires when the right mouse button is pressed
        /// starts the mapviewer moving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerTA_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            // Same drag as the map, but on the right button.
            if (Mouse.Captured == null) {
                this.scrollViewerTA.CaptureMouse();
                this.scrollStartPointTA = e.GetPosition(this.scrollViewerTA);
                this.hOffTA = this.scrollViewerTA.HorizontalOffset;
                this.vOffTA = this.scrollViewerTA.VerticalOffset;
            }
        }

        /// <summary>
        /// handles the mapviewer movin 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerTA_MouseMove(object sender, MouseEventArgs e) {
            if (this.scrollViewerTA.IsMouseCaptured) {
                if (!this.scrollMoveTA) {
                    this.scrollMoveTA = true;
                } else {
                    // move the map
                    this.scrollViewerTA.ScrollToHorizontalOffset(this.hOffTA + (this.scrollStartPointTA.X - e.GetPosition(this.scrollViewerTA).X));
                    this.scrollViewerTA.ScrollToVerticalOffset(this.vOffTA + (this.scrollStartPointTA.Y - e.GetPosition(this.scrollViewerTA).Y));
                }
            }
        }

        /// <summary>
        /// ends the mapmoving
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerTA_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.scrollViewerTA.ReleaseMouseCapture();
            this.hOffTA = 1;
            this.vOffTA = 1;
            this.scrollMoveTA = false;
        }

        /// <summary>
        /// keeps the head and left scrollviewer in line with the scheduler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerTA_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e) {
            // The headers only follow the grid: they are scrolled from here, and their own wheel
            // input is sent to the grid.
            this.scrollViewerTOP.ScrollToHorizontalOffset(this.scrollViewerTA.HorizontalOffset);
            this.scrollViewerLEFT.ScrollToVerticalOffset(this.scrollViewerTA.VerticalOffset);
        }

        /// <summary>
        /// sync headers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerLEFT_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // One notch moves the grid by one cell height from LEFT.Tag, whatever the delta. The
            // grid's ScrollChanged then moves this header.
            int x = e.Delta > 0 ? 1 : -1;
            scrollViewerTA.ScrollToVerticalOffset(scrollViewerTA.VerticalOffset - (int)scrollViewerLEFT.Tag * x);
            e.Handled = true;
        }

        /// <summary>
        /// sync headers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerTOP_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            int x = e.Delta > 0 ? 1 : -1;
            // One notch moves the grid by one cell width from TOP.Tag.
            scrollViewerTA.ScrollToHorizontalOffset(scrollViewerTA.HorizontalOffset - (int)scrollViewerTOP.Tag * x);
            e.Handled = true;
        }

        #endregion scrollviewer

        /// <summary>
        /// handles the flip between vertical and horizontal wheel scrolling of the map
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sldZoom_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Only ctrl on its own toggles; other modifier combinations reach the slider
            // unchanged.
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                // switch between vertical and horizontal
                bool? isHorizontal = sldZoom.Tag as bool?;

                // It toggles only if Tag already holds a bool, so the mode needs a bool in Tag to
                // start with.
                if (isHorizontal.HasValue) {
                    sldZoom.Tag = !isHorizontal.Value;
                }

                // Handled so the ctrl+click does not also move the slider.
                e.Handled = true;
            }
        }

        /// <summary>
        /// on load update the zoomsize of the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cnvMap_Loaded(object sender, RoutedEventArgs e) {
            // Kept for UpdateSchedulerZoom, which redraws this canvas and so needs it loaded
            // first.
            cnvMap = sender as Canvas;
            // TOP.Tag is the cell width and LEFT.Tag the cell height. Both must hold boxed ints,
            // or the casts throw.
            cnvMap.Background = GetDrawingBrush((int)scrollViewerTOP.Tag, (int)scrollViewerLEFT.Tag);
        }

        /// <summary>
        /// Updates the meter drawing backgroundgrid
        /// </summary>
        /// <param name="width">grid width in pixles</param>
        /// <param name="height">grid height in pixles</param>
        private DrawingBrush GetDrawingBrush(int width, int height) {
            // Draws only the right and bottom edges of one cell, and tiling them builds the grid.
            // For 50 by 30, vertical lines fall every 50 pixels and horizontal ones every 30.
            GeometryGroup cellEdges = new GeometryGroup();
            cellEdges.Children.Add(new LineGeometry(new Point(width, 0), new Point(width, height)));
            cellEdges.Children.Add(new LineGeometry(new Point(0, height), new Point(width, height)));

            GeometryDrawing gd = new GeometryDrawing {
                Geometry = cellEdges,
                Pen = new Pen {
                    Thickness = 1,
                    Brush = Brushes.Gray
                }
            };

            // An absolute Viewport sizes the tiles in pixels, and Stretch None keeps the 1 pixel
            // pen unscaled.
            return new DrawingBrush {
                Drawing = gd,
                Stretch = Stretch.None,
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, width, height),
                ViewportUnits = BrushMappingMode.Absolute
            };
        }

        /// <summary>
        /// Handles the changing of the scheduler zoom by using the ctrl+wheel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void scrollViewerTA_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
            // Only ctrl on its own zooms; otherwise the wheel is left for normal scrolling.
            if (Keyboard.Modifiers == ModifierKeys.Control) {
                // One zoom step per notch, whatever the delta.
                int x = e.Delta > 0 ? 1 : -1;
                this.UpdateSchedulerZoom(x);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the change of the value of the Zoom slider
        /// </summary>
        /// <param name="sender">The slider himself</param>
        /// <param name="e">information about the event itself</param>
        private void sldZoomScheduler_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            int? zoomlevel = scrollViewerTOP.Tag as int?;
            // Distance is taken from the cell width in TOP.Tag, not the previous slider value, so
            // small drags add up until they reach 5. Exactly 20 gives four steps; any other
            // distance of 5 or more gives one.
            if (zoomlevel.HasValue && this.sldZoomScheduler.Value != zoomlevel.Value)
            {
                var sliderMovement = Math.Abs(sldZoomScheduler.Value - zoomlevel.Value);

                // Only update when you made a change from current value to another valid value
                if (sliderMovement >= 5)
                {
                    // Determine direction for zoom in
                    int x = e.NewValue > e.OldValue ? 1 : -1;

                    // If we just made a complete movement, change it
                    if (sliderMovement == 20)
                    {
                        x *= 4;
                    }

                    this.UpdateSchedulerZoom(x, false);
                }
            }
        }

        /// <summary>
        /// Changes the cell size of the scheduler grid by the given number of steps
        /// </summary>
        /// <param name="delta">number of zoom steps</param>
        private void UpdateSchedulerZoom(int delta, bool updateSlider = true) {
            // Use for the columns
            int left = (int)scrollViewerLEFT.Tag;

            // Use for the rows
            int top = (int)scrollViewerTOP.Tag;

            // Each step changes both sizes by 5 pixels. Width 50, height 40 and delta 4 give 70
            // and 60.
            top += 5 * delta;
            left += 5 * delta;

            // Ensure size is between min and max
            top = Math.Max(25, top);
            left = Math.Max(15, left);
            top = Math.Min(90, top);
            left = Math.Min(80, left);

            // Applies only when both sizes change, so once either reaches its limit, further steps
            // that way are ignored.
            if ((int)scrollViewerLEFT.Tag != left && (int)scrollViewerTOP.Tag != top) {
                cnvMap.Background = GetDrawingBrush(top, left);

                // The Tags are set before the slider value, so the ValueChanged this raises finds
                // the slider equal to TOP.Tag and does not zoom again. A step asked by the slider
                // itself leaves its value where the user drags it.
                scrollViewerLEFT.Tag = left;
                scrollViewerTOP.Tag = top;
                if (updateSlider)
                    this.sldZoomScheduler.Value = top;
            }
        }

        #endregion event handling

    }
}
