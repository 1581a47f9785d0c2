using System;
using System.IO;

namespace RenvoVelReset
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                // Folder lives under the current user's local application data, so only that
                // user's copy is reset.
                string pathString = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "jalrira", "System Files");
                // Recursive delete removes all contents; throws if the folder is missing or a file
                // is locked.
                Directory.Delete(pathString, true);
            }
            catch (Exception e)
            {
                // A missing folder leaves nothing to reset; a locked file or a denied access stops
                // the delete part way, which is reported.
                if (!(e is DirectoryNotFoundException))
                {
                    Console.Error.WriteLine(e.Message);
                    Environment.ExitCode = 1;
                }
            }
            
        }
    }
}
