/*
 * Starts the WPF application and wires its shared plumbing. A second instance is refused through a
 * named mutex. A first instance hooks global exception logging, registers the dialog services, and
 * copies any staged files from TempVersionUpdater into the working folder. It then builds and
 * shows the main window and sends a navigation message to the login page. Screens talk through the
 * single static Messenger using the MSG_ string keys declared here. OnStartup's order matters:
 * staged files are copied before any view model exists, and the Login message is sent only after
 * the window is shown.
 */
using System.Windows;
using System.IO;
using System.Threading;
using System;
using System.Windows.Threading;
using MvvmFoundation.Wpf;
using System.Reflection;
using MVVM_Dialogs.Service;
using MVVM_Dialogs.Service.FrameworkDialogs.OpenFile;
using MVVM_Dialogs.WindowViewModelMapping;
using RenvoVel.Helpers;
using RenvoVel.Helpers.Controls;
using RenvoVel.ViewModel;

namespace RenvoVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary> 
    public partial class App 
    {
        /// <summary>
        /// Kept in a static field for the whole process. The mutex is created already owned, so a
        /// later process opening the same name gets createdNew false.
        /// </summary>
        private static Mutex _mutex = null;
        private static readonly Messenger _messenger = new Messenger();
        /// <summary>
        /// Message keys for Messenger.NotifyColleagues. DialogService sends MSG_Show_Dialog with a
        /// DialogServiceRequest, and OnStartup sends MSG_Goto_Application_Page with
        /// ApplicationPageEnum.Login.
        /// </summary>
        internal const string MSG_Goto_Application_Page = "Goto Application Page";
        internal const string MSG_Show_Dialog = "Show dialog";
        internal const string MSG_Goto_Tab_Number = "Goto Tab Number";
        internal const string MSG_OpenSlider = "Open Slider";
        internal const string MSG_UpdateEventParties = "Update Event Parties";
        internal const string MSG_UpdatePatrons = "Update Patrons";
        internal const string MSG_UpdateEvents = "Update Events";
        internal const string MSG_UpdatePartyTables = "Update Party Tables";
        internal const string MSG_UpdateEmployeePermissions = "Update Employee Permissions";
        internal const string MSG_UpdateEmployees = "Update Employees";
        internal const string MSG_BroadcastHub = "Broadcast Hub";
        internal const string MSG_HubSync = "Hub Sync";
        internal const string MSG_HubNotification = "Hub Notification";
        internal const string MSG_HubIpPhone = "Hub IpPhone";
        internal const string MSG_HubOpenTables = "Hub Open Tables";
        internal const string MSG_NotifyLiveViewModel = "Notify Live ViewModel";
        internal const string MSG_WizardLive = "Wizard Live";
        internal const string MSG_LiveSlider = "Live Slider";
        internal const string MSG_NotifyEmployees = "Notify Employees";
        internal const string MSG_SystemEventsTimeChanged = "SystemEvents TimeChanged";

        internal static Messenger Messenger
        {
            get
            {
                return _messenger;
            }
        }
  
        protected override void OnStartup(StartupEventArgs e)
        {
            // A second instance shuts down before base.OnStartup, so no handler, service
            // registration, file copy or window is set up in it.
            if (!SingleInstance())
            {
                Current.Shutdown();
                return;
            }
            base.OnStartup(e);
            Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            ServiceLocator.RegisterSingleton<IDialogService, MVVM_Dialogs.Service.DialogService>();
            ServiceLocator.RegisterSingleton<IWindowViewModelMappings, WindowViewModelMappings>();
            ServiceLocator.Register<IOpenFileDialog, OpenFileDialogViewModel>();

            CopyNewVersionUpdater();

            var viewModel = new MainWindowViewModel();
            viewModel.InitDataGlobals();
            viewModel.SetAppVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
            viewModel.SetCultureInfo();

            // The window is created minimized, with the view model as DataContext, before Show.
            var wnd = new View.MainWindow
            {
                WindowState = WindowState.Minimized,
                DataContext = viewModel
            };

            wnd.Show();
            // Sent only after the window has its DataContext and has been shown.
            Messenger.NotifyColleagues(MSG_Goto_Application_Page, ApplicationPageEnum.Login);
        }

        bool SingleInstance()
        {
            bool createdNew;
            // The name "RenvoVel" is what links instances; builds using different names would not
            // block each other.
            _mutex = new Mutex(true, "RenvoVel", out createdNew);
            return createdNew;
        }

        /// <summary>
        /// Global exception handling
        /// </summary>
        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is not set, so after the exception is logged and shown WPF still treats it
            // as unhandled.
            Logger.WriteMessage("UnhandledException - Application error - ",e.Exception);
            MessageBox.Show(e.Exception.Message);
        }

        /// <summary>
        /// The path is relative, so it resolves against the current directory, the same folder the
        /// files are copied into.
        /// </summary>
        private static void CopyNewVersionUpdater()
        {
            // copy the update files to the app folder and delete it from the tempupdate folder
            if (Directory.Exists("TempVersionUpdater"))
            {
                var files = Directory.GetFiles("TempVersionUpdater");
                foreach (var file in files)
                {
                    var fileName = Path.GetFileName(file);
                    var destFile = Path.Combine(Environment.CurrentDirectory, fileName);
                    // Existing files with the same name are overwritten.
                    File.Copy(file, destFile, true);
                }
                // The recursive delete also removes any subfolders, whose files are never copied.
                Directory.Delete("TempVersionUpdater", true);
            }
        }

    }

}
