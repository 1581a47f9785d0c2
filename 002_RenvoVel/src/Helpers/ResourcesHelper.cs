using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RenvoVel.Helpers
{
    /// <summary>
    /// Localized strings by key, read from the application's resources, where
    /// MainWindowViewModel.SetCultureInfo merges the Resources\Localization\&lt;culture&gt;.xaml
    /// dictionary. An unknown key gives null.
    /// </summary>
    internal static class ResourcesHelper
    {
        internal static string Get(string key)
        {
            try
            {
                return FromApplication(key);
            }
            catch (FileNotFoundException)
            {
                // The WPF assemblies are absent (the model run under Mono), so there is no
                // application to ask.
                return null;
            }
        }

        /// <summary>
        /// Kept apart from Get, so WPF is loaded only when this method is compiled and a missing
        /// WPF surfaces as an exception that Get catches. With no running application it gives
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FromApplication(string key)
        {
            return Application.Current?.TryFindResource(key) as string;
        }
    }
}
