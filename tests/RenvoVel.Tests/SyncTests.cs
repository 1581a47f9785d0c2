using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RenvoVel.Model;
using RenvoVel.Server;
using Xunit;

namespace RenvoVel.Tests
{
    // J11 sync: the venue switch's pull, the sync timer's upload of the offline queue and pull,
    // and the live hub, through KioskModel against the in-process gateway.
    public class SyncTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public SyncTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>The venue's main page is entered the way MainViewModel's constructor does it.</summary>
        static void EnterVenue(KioskModel model)
        {
            model.InitSwitchVenue();
            // A fresh SyncLoading, whose IsDone the patrons test reads once the pull returns.
            model.Data.SyncLoading = new SyncDTO();
            model.SyncSwitchVenue();
        }

        /// <summary>
        /// Polls every 100 ms and returns false once more than the given seconds pass without done
        /// returning true.
        /// </summary>
        static bool Within(int seconds, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        [Fact]
        public void TimerRun_UploadsQueuedParty_DeletesItsFile_AndPullsItBack()
        {
            using (var model = fixture.NewVenue("Queue"))
            {
                model.PostParty(JObject.FromObject(new { Size = 2, ExpectedDateTime = model.Now().AddHours(1) }));
                EnterVenue(model);
                // Saved while the server was out of reach, the way the live page does it: kept
                // locally (no ModifiedDateTime yet, beside the pulled party) and queued.
                var party = new PartyDTO { Id = Guid.NewGuid(), IsLocalParty = true, Size = 6 };
                model.Data.LiveParties.Add(party);
                model.SyncParty(party.Id, JObject.FromObject(new { Size = 6, PartyStatusId = 2, ExpectedDateTime = model.Now().AddHours(3) }), "POST");
                Assert.Equal(1, model.GetSyncFilesCount());

                model.SyncDataTimerTick();

                Assert.Equal(0, model.GetSyncFilesCount());
                Assert.Equal(6, (int)KioskServer.Get("EventParties(" + party.Id + ")").Size);
                Assert.Equal("Done", (string)model.Data.Globals.SyncDataTimerStatus);
                // This was null when the party was queued; the pull after the upload fills it.
                Assert.NotNull(party.ModifiedDateTime);
                Assert.False((bool)model.Data.Globals.IsSync);
            }
        }

        [Fact]
        public async Task TimerRun_SessionTheServerRejects_EndsTheRun_NextRunUploadsAfresh()
        {
            using (var model = fixture.NewVenue("Rejected"))
            {
                EnterVenue(model);
                model.SyncParty(Guid.NewGuid(), JObject.FromObject(new { Size = 2, ExpectedDateTime = model.Now().AddHours(1) }), "POST");
                // An import session left open by an earlier run that the server no longer knows.
                typeof(KioskModel).GetField("syncDataImportId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "lost-session");

                var tick = Task.Run(() => model.SyncDataTimerTick());
                // Task.WhenAny returns the tick only if it ends within 20 seconds, so a run that
                // waits on the rejected session fails here instead of hanging.
                Assert.Same(tick, await Task.WhenAny(tick, Task.Delay(TimeSpan.FromSeconds(20))));
                Assert.False((bool)model.Data.Globals.IsSync);
                model.SyncDataTimerTick();

                Assert.Equal(0, model.GetSyncFilesCount());
            }
        }

        [Fact]
        public void VenueSwitchSync_PagesThroughMoreThan200Patrons_IntoDataAndLocalFile()
        {
            using (var model = fixture.NewVenue("Patrons"))
            {
                // 205 is past 200, so the pull needs more than one page. The phone numbers are
                // distinct; for example, i = 7 gives 0521000007.
                for (int i = 0; i < 205; i++)
                    model.PostPatron(JObject.FromObject(new { Name = "Patron " + i, PhoneNumber = "0521" + i.ToString("000000") }));

                EnterVenue(model);

                Assert.Equal(205, model.Data.Patrons.Count);
                Assert.True(model.Data.SyncLoading.IsDone);
                var again = GatewayFixture.NewKiosk();
                again.Data.System.SelectedVenue = model.Data.System.SelectedVenue;
                // A second kiosk on the same venue reads only the local file. It is reloaded until
                // it holds all 205 patrons or 10 seconds pass.
                Assert.True(Within(10, () => { again.LoadLocalData(true); return again.Data.Patrons.Count == 205; }));
            }
        }

        [Fact]
        public void SwitchVenue_ConnectsTheHub()
        {
            var model = fixture.NewVenue("Hub");
            Assert.True(Within(20, () => (string)((dynamic)model.Data.Globals.HubStatus).Status == "Connected"));
        }

        [Fact]
        public void Offline_UnreachableServer_LeavesTheQueue()
        {
            using (var model = fixture.NewVenue("Offline"))
            {
                EnterVenue(model);
                model.Data.Globals.IsOfflineMode = true;
                model.SyncParty(Guid.NewGuid(), JObject.FromObject(new { Size = 2, ExpectedDateTime = model.Now().AddHours(1) }), "POST");
                // Port 0 lets the system pick a free port, and stopping the listener leaves
                // nothing on it, so calls to that address are refused.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                KioskServer.RedirectServer("http://127.0.0.1:" + port + "/");

                model.SyncDataTimerTick();

                Assert.Equal(1, model.GetSyncFilesCount());
                Assert.False((bool)model.Data.Globals.IsSync);
            }
        }
    }
}
