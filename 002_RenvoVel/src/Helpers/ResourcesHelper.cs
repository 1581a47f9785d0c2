using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Xml.Linq;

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
                // application to ask: the same dictionary is read from its copy embedded in the
                // assembly, for the thread's UI culture (set from the system's CultureInfo).
                return FromEmbeddedDictionary(key);
            }
        }

        static readonly Dictionary<string, Dictionary<string, string>> Dictionaries = new Dictionary<string, Dictionary<string, string>>();

        private static string FromEmbeddedDictionary(string key)
        {
            var culture = Thread.CurrentThread.CurrentUICulture.Name.ToLowerInvariant();
            Dictionary<string, string> dictionary;
            lock (Dictionaries)
            {
                if (!Dictionaries.TryGetValue(culture, out dictionary))
                {
                    Dictionaries[culture] = dictionary = new Dictionary<string, string>();
                    using (var stream = typeof(ResourcesHelper).Assembly.GetManifestResourceStream("RenvoVel.Localization." + culture + ".xaml"))
                    {
                        if (stream != null)
                            foreach (var entry in XDocument.Load(stream).Root.Elements())
                                dictionary[(string)entry.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml"))] = entry.Value;
                    }
                }
            }
            dictionary.TryGetValue(key, out var value);
            return value;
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
