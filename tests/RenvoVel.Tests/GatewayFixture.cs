using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.Server;
using RenvoVelGateway;
using Xunit;

// KioskServer keeps its address and token in static fields: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenvoVel.Tests
{
    /// <summary>
    /// Starts the gateway stand-in in-process on a free loopback port, points the kiosk's server
    /// settings at it and keeps the local store in a temporary XDG_DATA_HOME.
    /// </summary>
    public sealed class GatewayFixture : IDisposable
    {
        public readonly Gateway Gateway = new Gateway();
        public readonly string DataHome = Path.Combine(Path.GetTempPath(), "renvovel-" + Guid.NewGuid().ToString("N"));
        int _phones;

        public GatewayFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            // The culture MainWindowViewModel.SetCultureInfo sets, which ResourcesHelper reads.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-us");
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us");
            Gateway.Log = _ => { };
            var baseUrl = Gateway.Start();
            KioskServer.SERVERURL = baseUrl;
            KioskServer.VenueGatewayUrl = baseUrl;
        }

        /// <summary>
        /// A kiosk model with the globals MainWindowViewModel.InitDataGlobals sets at start (that
        /// view model needs a WPF application).
        /// </summary>
        internal static KioskModel NewKiosk()
        {
            var model = new KioskModel();
            var globals = (IDictionary<string, object>)model.Data.Globals;
            foreach (var name in new[] { "AppVersion", "IsFullScreen", "LoadingLive", "IsLive", "Clock", "IsBroadcastSync", "IsSync", "IsOfflineMode",
                "LastKeepAlive", "SyncRequestDateTime", "SyncLogDateTime", "SyncDoneDateTime", "SyncBroadcastDateTime", "DeviceId",
                "SyncDataTimerStatus", "SyncDataTimerDateTime", "HubStatus" })
                globals[name] = null;
            globals["OpenWindows"] = 0;
            globals["AppVersion"] = "1.0.0";
            return model;
        }

        /// <summary>A device registered and logged in the way LoginViewModel does it.</summary>
        internal KioskModel NewDevice()
        {
            var phone = "0501" + (++_phones).ToString("000000");
            var model = NewKiosk();
            model.RegisterDevice(phone);
            dynamic verified = model.VerifyDevice(phone, Gateway.PendingCode(phone));
            model.Data.System.TokenJWT = (string)verified.Token;
            model.Data.System.PhoneNumber = phone;
            model.Login();
            return model;
        }

        /// <summary>A device switched to a new venue, the way VenuesViewModel does it.</summary>
        internal KioskModel NewVenue(string name = "Venue")
        {
            var model = NewDevice();
            dynamic venue = new ExpandoObject();
            venue.NewVenueName = name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);
            venue.NewVenueDataCenter = "Dev000";
            venue.NewVenueCulture = "en-us";
            // A time zone id this machine knows (Mono on Linux reads IANA ids).
            venue.NewVenueTimeZone = "Asia/Jerusalem";
            venue.NewVenueOwnerName = "Owner";
            model.CreateNewVenue(venue);
            model.Data.System.SelectedVenue = model.Venues().Single(v => v.VenueName == (string)venue.NewVenueName);
            Assert.True(model.SwitchVenue(model.Data.System.SelectedVenue, false));
            return model;
        }

        /// <summary>
        /// A new venue opened the way MainViewModel opens it (local data first), with the venue's
        /// data (metadata, workplans ...) synced.
        /// </summary>
        internal KioskModel OpenVenue(string name)
        {
            var model = NewVenue(name);
            model.InitSwitchVenue();
            model.SyncVenueData(true);
            return model;
        }

        /// <summary>
        /// EventDetailsViewModel for a new event of a calendar day: the weekday's workplan gives the
        /// times and shifts, the title and the shifts (when given) are edited, then SaveEvent posts
        /// ToServerModel against a blank event. Returns the posted event's id.
        /// </summary>
        internal static Guid PostWorkplanEvent(KioskModel model, DateTime day, string title, params EventShiftDTO[] shifts)
        {
            var ev = new EventDTO();
            model.CreateEventFromWorkplan(ev, model.Data.Workplans.Single(x => x.DaysOfWeek == (int)Math.Pow(2, (int)day.DayOfWeek)), day);
            ev.Title = title;
            if (shifts.Length > 0)
                ev.EventShifts = shifts.ToList();
            dynamic posted = model.PostEvent(ev.ToServerModel(new EventDTO()));
            return (Guid)posted.Id;
        }

        /// <summary>
        /// A server on a free loopback port that answers one request with this status and body and
        /// no Content-Type, as a server other than the gateway may answer.
        /// </summary>
        internal static string AnswerOnce(string status, string body = "")
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                {
                    int length = 0;
                    for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            length = int.Parse(line.Substring(15).Trim());
                    reader.Read(new char[length], 0, length);
                    var reply = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                    client.GetStream().Write(reply, 0, reply.Length);
                }
                listener.Stop();
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        }

        public void Dispose()
        {
            Gateway.Stop();
            if (Directory.Exists(DataHome))
                Directory.Delete(DataHome, true);
        }
    }
}
