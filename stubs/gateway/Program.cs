// Stand-in for the kiosk's back-end server, run as a console program:
//   mono gateway.exe [prefix] [--client-version x.y.z]
// prefix defaults to http://127.0.0.1:5080/; --client-version is what OfficeVenues reports as
// HybridClientVersion (the kiosk's AssemblyVersion.ToString(3), 1.0.0 by default).
// The codes a real server sends by SMS are printed here. Ctrl+C stops it.
using System;
using System.Threading;

namespace RenvoVelGateway
{
    static class Program
    {
        static int Main(string[] args)
        {
            var gateway = new Gateway();
            string prefix = "http://127.0.0.1:5080/";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--client-version" && i + 1 < args.Length)
                {
                    gateway.ClientVersion = args[++i];
                }
                else if (args[i].StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    prefix = args[i];
                }
                else
                {
                    Console.Error.WriteLine("Usage: gateway.exe [http://host:port/] [--client-version x.y.z]");
                    return 2;
                }
            }

            gateway.Start(prefix);
            Console.WriteLine("Gateway listening on " + gateway.BaseUrl + " (client version " + gateway.ClientVersion + "). Ctrl+C stops it.");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            gateway.Stop();
            return 0;
        }
    }
}
