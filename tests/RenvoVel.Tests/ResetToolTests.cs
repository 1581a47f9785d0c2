using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RenvoVel.Tests
{
    // J0: the reset tool, run as a user runs it (mono RenvoVelReset.exe), against a local data
    // folder under a temporary XDG_DATA_HOME.
    public class ResetToolTests
    {
        static int RunReset(string dataHome)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RenvoVelReset.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false };
            info.EnvironmentVariables["XDG_DATA_HOME"] = dataHome;
            using (var process = Process.Start(info))
            {
                process.WaitForExit(60000);
                return process.ExitCode;
            }
        }

        [Fact]
        public void Reset_DeletesSystemFilesAndKeepsCompanyFolder()
        {
            var home = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var venue = Path.Combine(home, "jalrira", "System Files", "1a2b3c4d");
            Directory.CreateDirectory(venue);
            File.WriteAllText(Path.Combine(venue, "a.top"), "x");

            Assert.Equal(0, RunReset(home));
            Assert.False(Directory.Exists(Path.Combine(home, "jalrira", "System Files")));
            Assert.True(Directory.Exists(Path.Combine(home, "jalrira")));

            // Nothing left to delete: it ends quietly.
            Assert.Equal(0, RunReset(home));
            Directory.Delete(home, true);
        }
    }
}
