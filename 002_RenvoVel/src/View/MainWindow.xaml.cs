/*
 * Maximizes the window once it has loaded, stamps the model's idle time on every mouse move, and
 * holds off closing while a sync is in progress. If a close is requested while the IsSync flag is
 * true, the close is cancelled. A background task then polls the flag every three seconds and ends
 * the process when the flag clears. A toast telling the user the app will close is queued at the
 * same time. Both handlers reach the model through the DataContext cast to MainWindowViewModel,
 * and they swallow any exception.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using RenvoVel.Helpers;
using System.Windows.Threading;
using RenvoVel.ViewModel;
using RenvoVel.Model;
using System.Threading.Tasks;

namespace RenvoVel.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            Loaded += MainWindow_Loaded;
            Closing += Window_Closing;
            PreviewMouseMove += MainWindow_PreviewMouseMove;
            InitializeComponent();
            Style = (Style)FindResource(typeof(Window));
        }
        private void MainWindow_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Any mouse movement over the window, including over child elements, refreshes the
                // idle timestamp.
                KioskModel model = ((MainWindowViewModel)this.DataContext)._model;
                model.Data.Globals.IdleDateTime = DateTime.Now;
            }
            catch { }
        }
        /// <summary>
        /// Once set, this flag stays true, so any later close request during the wait is only
        /// cancelled and starts no second task.
        /// </summary>
        bool windowClosing = false;
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                KioskModel model = ((MainWindowViewModel)this.DataContext)._model;
                if (model.Data.Globals.IsSync==true)
                {
                    e.Cancel = true;
                    if (windowClosing)
                        return;

                    windowClosing = true;

                    Task.Run(() =>
                    {
                        int count = 0;
                        while (model.Data.Globals.IsSync==true)
                        {
                            count++;

                            System.Threading.Thread.Sleep(3000);
                            // After 100 polls of 3000 ms, about 300 seconds, the flag is cleared
                            // so the loop ends.
                            if (count == 100)
                            {
                                model.Data.Globals.IsSync = false;
                            }
                        }
                        // Ends the process with exit code 1 instead of closing the window a second
                        // time.
                        Environment.Exit(1);
                    });

                    // Queued on the application dispatcher, so the toast runs after this handler
                    // returns.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => 
                    {
                        model.AddToast(ResourcesHelper.Get("Dict_AppWillClose"), ToastsTypes.SystemToast);
                    }));
                }
            }
            catch { }
        }
    }
}
