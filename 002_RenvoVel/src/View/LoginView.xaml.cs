/*
 * Code-behind for a WPF user control whose only logic is loading its XAML markup at construction.
 */
namespace RenvoVel.View
{
    using System.Windows;
    using System.Windows.Controls;

    using Model;
    using RenvoVel.Model;
    using System.Windows.Media.Animation;
    using MvvmFoundation.Wpf;    

   
    public partial class LoginView : UserControl
    {        
        public LoginView()
        {
            // Builds the control's element tree from its markup, so named elements can only be
            // used after this call.
            this.InitializeComponent();
        }

        
    }       


}
