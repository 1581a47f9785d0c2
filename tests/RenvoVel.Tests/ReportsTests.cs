using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.Server;
using Xunit;

namespace RenvoVel.Tests
{
    // J9 reports and the top page (issue 12): through KioskModel the way ReportGeneratorViewModel
    // and TopPageMainViewModel call it, against the in-process gateway. A table moved on the layout
    // is saved by TablesLayoutViewModel.SaveTablesCommand, whose move-and-put path
    // SettingsTests.J4c covers.
    public class ReportsTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public ReportsTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void J10_Report_CountsThePartiesOfThePeriod()
        {
            // MainViewModel opens the venue's local data first; the synced metadata holds its time zone.
            var model = fixture.OpenVenue("Reports");
            // Two parties in the period and one after it, posted as PartyDetailsViewModel posts a new one.
            foreach (var day in new[] { 10, 11, 12 })
            {
                var party = new PartyDTO { Title = "Party " + day, Size = 4, ExpectedDateTime = model.ToVenueOffset(new DateTime(2030, 5, day, 22, 0, 0)) };
                var content = party.ToServerModel();
                content.Add("IsReservation", true);
                content.Add("InviteTypeId", 1);
                model.PostParty(content);
            }

            // ReportGeneratorViewModel: the picked days go in the venue's offset, then GenerateReport.
            var report = new ReportInfoDTO { ReportType = ReportTypes.AccountInvites.ToString() };
            report.From = model.ToVenueOffset(new DateTime(2030, 5, 10));
            report.Until = model.ToVenueOffset(new DateTime(2030, 5, 11));
            var result = model.PostReports(JObject.FromObject(new { report.ReportType, report.From, report.Until, PatronId = (Guid?)null }, report.jsonSerializer)) as JObject;

            Assert.Equal("ok", (string)result["Status"]);
            Assert.Equal(2, (int?)result["Count"]);
            // What GenerateReport reads into the ReportInfoDTO it shows.
            Assert.NotNull((Guid?)result["ReportId"]);
            Assert.NotNull((DateTime?)result["TimeStamp"]);
            Assert.NotNull((TimeSpan?)result["Duration"]);
            // OpenReportCommand downloads the stored report by its name.
            var stored = (byte[])model.GetFileFromStorage(StorageContainers.Reports, (string)result["ReportName"]);
            Assert.NotEmpty(stored);
        }

        [Fact]
        public void J11_TopPage_WrittenReadBackWithItsImage()
        {
            var model = fixture.NewVenue("TopPage");
            Assert.Null(model.TopPageFile("create", JObject.FromObject(new { Name = "Welcome" })));
            model.TopPageFile("write", new JArray(new[] { "Hello", "World" }));
            // AddImageCommand: stored first, then added to the page under its own file name.
            var image = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 255 };
            var storageFileName = Guid.NewGuid() + ".png";
            model.PostFileToStorage(StorageContainers.FileSystem, storageFileName, image);
            model.TopPageImage("add", "logo.png", storageFileName);

            var page = (JObject)model.TopPageFile("read");
            var files = page["Images"].Select(x => (string)x).ToList();

            Assert.Equal("Welcome", (string)page["Name"]);
            Assert.Equal(new[] { "Hello", "World" }, page["Content"].Select(x => (string)x));
            Assert.Equal(new[] { "logo.png" }, files);
            Assert.Equal(image, model.TopPageBlobs((string)page["Url"], files).Single());
        }

        [Fact]
        public void J11_TopPage_RefusedCreate_ReturnsTheServersMessage()
        {
            var model = fixture.NewVenue("TopPage");
            model.TopPageFile("create", JObject.FromObject(new { Name = "Welcome" }));

            var error = model.TopPageFile("create", JObject.FromObject(new { Name = "Other" }));

            Assert.Equal("The file 'Welcome' already exists.", error);

            // A create answered with no reply at all is an error too.
            KioskServer.RedirectServer(GatewayFixture.AnswerOnce("200 OK"));
            Assert.Equal(ResourcesHelper.Get("Dict_Err_Error"), model.TopPageFile("create", JObject.FromObject(new { Name = "Other" })));
        }
    }
}
