/*
 * Code-behind for the employee login window. It applies the app's Window style and, when login is
 * forced or needs a passcode, cancels every close until the view model's DialogResult is true.
 */
using System.Windows;

namespace RenvoVel.Helpers.Controls
{
    public partial class EmployeeLogin
    {
        public EmployeeLogin()
        {
            this.Closing += this.Window_Closing;

            InitializeComponent();

            this.Style = (Style)this.FindResource(typeof(Window));
        }
        
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any failure, such as a DataContext of another type, lets the window close.
            try
            {
                var vm = (EmployeeLoginViewModel)this.DataContext;
                if (!(vm.DialogResult ?? false) && ((vm.Force ?? false) || vm.WithPasscode))
                {
                    e.Cancel = true;
                }
            }
            catch { }
        }
    }
}
