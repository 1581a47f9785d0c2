using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.Server;
using RenvoVel.ViewModel;
using Xunit;

namespace RenvoVel.Tests
{
    // J1 device registration and login, J2 venues, and the gateway's query paths, through
    // KioskModel against the in-process gateway.
    public class LoginAndVenuesTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public LoginAndVenuesTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void J1_RegisterVerifyLogin_KeepsTokenInSystemAndLocalStore()
        {
            var model = fixture.NewDevice();
            Assert.False(string.IsNullOrEmpty(model.Data.System.Token));
            // The token kept on the device is the one the in-process gateway issued.
            Assert.Equal(KioskServer.Token, model.Data.System.Token);

            model.SyncAndSaveData<SystemModel>(false);
            // A new kiosk reads the token only from the saved local store, so a match proves it
            // was saved.
            var again = GatewayFixture.NewKiosk();
            Assert.Equal(model.Data.System.Token, again.Data.System.Token);
            Assert.Equal(model.Data.System.TokenJWT, again.Data.System.TokenJWT);
        }

        [Fact]
        public void J1_AnswersWithoutJsonOrModelState_LoginAndRegisterGiveAnError()
        {
            var model = GatewayFixture.NewKiosk();
            var gateway = KioskServer.SERVERURL;
            try
            {
                // An answer with no JSON body must still give Status "Error" and leave no token.
                KioskServer.SERVERURL = GatewayFixture.AnswerOnce("401 Unauthorized");
                Assert.Equal("Error", (string)((dynamic)model.Login()).Status);
                Assert.Null(model.Data.System.Token);

                // The body has a message but no model state; the error returned to the caller must
                // still carry that message.
                KioskServer.SERVERURL = GatewayFixture.AnswerOnce("500 Internal Server Error", "{\"message\":\"An error has occurred.\"}");
                Assert.Contains("An error has occurred.", (string)((dynamic)model.Register("dana@example.com", "secret1")).Error);
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave later tests pointed at
                // the canned answer.
                KioskServer.SERVERURL = gateway;
            }
        }

        [Fact]
        public void J1_WrongCode_GetsGatewayErrorAndNoToken()
        {
            var model = GatewayFixture.NewKiosk();
            model.RegisterDevice("0549999999");
            // Picks whichever of the two codes is not the pending one, so verification fails
            // whatever code was generated.
            var wrongCode = fixture.Gateway.PendingCode("0549999999") == "000000" ? "111111" : "000000";
            dynamic result = model.VerifyDevice("0549999999", wrongCode);
            Assert.Equal("Error", (string)result.Status);
            Assert.Contains("Invalid code", (string)result.Message);
            Assert.Null(model.Data.System.TokenJWT);
            Assert.Null(model.Data.System.Token);
        }

        [Fact]
        public void J2_CreateListSwitchVenue()
        {
            var model = fixture.NewVenue("Harbour");
            var venue = model.Data.System.SelectedVenue;
            Assert.Equal(venue.VenueId, model.Data.VenueGuid);
            Assert.Contains(model.Venues(), v => v.VenueId == venue.VenueId);

            dynamic unknown = new ExpandoObject();
            unknown.VenueId = Guid.NewGuid();
            unknown.DataCenterName = "Dev000";
            unknown.VenueOpenApiUrl = venue.VenueOpenApiUrl;
            bool? switched = model.SwitchVenue(unknown, false);
            // Accepts either false or null: the unknown venue must not count as a successful
            // switch.
            Assert.NotEqual(true, switched);
        }

        [Fact]
        public void J2_CreateVenue_ServerUnreachable_FormFreedForRetry()
        {
            var model = fixture.NewDevice();
            var vm = new VenuesViewModel(model)
            {
                ShowCreateVenue = true,
                NewVenueName = "Retry " + Guid.NewGuid().ToString("N").Substring(0, 6),
                NewVenueOwnerName = "Owner",
                NewVenueDataCenter = "Dev000",
                NewVenueCulture = "en-us",
                NewVenueTimeZone = "Asia/Jerusalem"
            };

            var gateway = KioskServer.VenueGatewayUrl;
            // Port 1 has no listener, so the create request fails.
            KioskServer.VenueGatewayUrl = "http://127.0.0.1:1/";
            try
            {
                vm.CreateNewVenueCommand.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => vm.IsBusyCreate == false, 10000));
            }
            finally
            {
                KioskServer.VenueGatewayUrl = gateway;
            }
            // After the failure the form stays open with its fields, so the same command can be
            // run again.
            Assert.True(vm.ShowCreateVenue);

            vm.CreateNewVenueCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => vm.IsBusyCreate == false, 10000));
            Assert.False(vm.ShowCreateVenue);
            Assert.Contains(vm.Venues, v => v.VenueName == vm.NewVenueName);
        }

        [Fact]
        public void J2_NewVenue_SyncedHasSystemStatusesAndAnEventForEachDay()
        {
            var model = fixture.NewVenue("Seeded");
            model.InitSwitchVenue();
            model.SyncSwitchVenue();
            model.Dispose();

            // Every constant of PartyStatuses, in declaration order, must match the synced
            // statuses in the same order.
            var statuses = typeof(PartyStatuses).GetFields().Select(f => (int?)(int)f.GetValue(null));
            Assert.Equal(statuses, model.Data.Metadata.PartyStatuses.Select(x => x.Id));
            // Seven single-bit values, one workplan for each day flag.
            Assert.Equal(new int?[] { 1, 2, 4, 8, 16, 32, 64 }, model.Data.Workplans.Select(x => x.DaysOfWeek).OrderBy(x => x));
            // Today is taken in the venue's offset, not the machine's.
            var today = model.ToVenueOffset(model.Now()).Value.Date;
            for (int day = 0; day < 7; day++)
            {
                var ev = model.GetEvent(today.AddDays(day));
                Assert.Equal(today.AddDays(day), ev.EventDateTime.Value.Date);
                Assert.Equal(20, ev.EventStartDateTime.Value.Hour);
                Assert.Single(ev.EventShifts);
            }
        }

        [Fact]
        public void GridQuery_FiltersSortsAndPagesPatrons()
        {
            var model = fixture.NewVenue("Grid");
            foreach (var name in new[] { "Noa Cohen", "Avi Cohen", "Dan Levi", "Tal Cohen" })
                model.PostPatron(JObject.FromObject(new { Name = name, PhoneNumber = "050" + name.Length }));

            int? count = null;
            // count comes back as the total number of matches, 3. The fourth argument skips one
            // row and the fifth takes two, so the page holds the second and third matches in
            // descending name order.
            var page = model.GetPatronsForGrid(ref count, "contains(Name,'Cohen')", "Name desc", 1, 2);
            Assert.Equal(3, count);
            Assert.Equal(new[] { "Noa Cohen", "Avi Cohen" }, page.Select(p => p.Name));
        }
    }
}
