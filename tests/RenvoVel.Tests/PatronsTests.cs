using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using Xunit;

namespace RenvoVel.Tests
{
    // J5 patrons: the grid's promoter filter, merge, and patron details with notes and audit
    // trail, through KioskModel the way the patron view models call it, against the in-process
    // gateway.
    public class PatronsTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public PatronsTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>Saves a new patron the way PatronDetailsViewModel.SavePatron does.</summary>
        static Guid NewPatron(KioskModel model, PatronDTO patron)
        {
            dynamic pres = model.PostPatron(patron.ToServerModel(new PatronDTO()));
            Guid? id = pres.Id;
            return id.Value;
        }

        [Fact]
        public async Task J5a_PromoterFilter_ReturnsPatronsWithTheirPromoter()
        {
            var model = fixture.NewVenue("Promoters");
            dynamic zed = model.PostEmployee(JObject.FromObject(new { Name = "Zed" }));
            var promoter = new EmployeeDTO { Id = (Guid)zed.Id, Name = "Zed" };
            NewPatron(model, new PatronDTO { Name = "Guest B", Promoter = promoter });
            NewPatron(model, new PatronDTO { Name = "Guest A", Promoter = promoter });
            NewPatron(model, new PatronDTO { Name = "Guest C" });

            // PatronsMainViewModel.GetFilters / GetSort for a picked promoter and the name column.
            int? count = 0;
            var page = model.GetPatronsForGrid(ref count, string.Format("PromoterId eq {0}", promoter.Id), "Name", 0, 12);

            Assert.Equal(2, count);
            Assert.Equal(new[] { "Guest A", "Guest B" }, page.Select(p => p.Name));
            Assert.All(page, p => Assert.Equal(promoter.Id, p.Promoter.Id));
            Assert.All(page, p => Assert.Equal("Zed", p.Promoter.Name));
            Assert.Equal(new[] { "Guest A", "Guest B" }, (await model.GetPatrons(0, string.Format("PromoterId eq {0}", promoter.Id), 0, 12)).Select(p => p.Name).OrderBy(n => n));
        }

        [Fact]
        public void J5b_Merge_LeavesOnePatronCarryingTheOthersNotes()
        {
            var model = fixture.NewVenue("Merge");
            var fromId = NewPatron(model, new PatronDTO { Name = "Dana", Email = "dana@example.com" });
            var intoId = NewPatron(model, new PatronDTO { Name = "Dana Levi" });
            model.PostPatronNote(fromId, JObject.FromObject(new { Text = "Allergic", Order = (int?)null, IsPinned = (bool?)null }));

            // PatronsMergeViewModel: both sides read with GetPatron, the proposal sent against
            // the kept record.
            var from = model.GetPatron(fromId);
            var into = model.GetPatron(intoId);
            var merged = new PatronDTO { Name = into.Name ?? from.Name, Email = into.Email ?? from.Email };
            model.Merge(fromId, intoId, merged.ToServerModel(into), (int)PatronTabs.Edit);

            int? count = 0;
            var left = model.GetPatronsList(ref count, null);
            Assert.Equal(1, count);
            Assert.Equal(intoId, left.Single().Id);
            var kept = model.GetPatron(intoId);
            Assert.Equal("dana@example.com", kept.Email);
            Assert.Equal("Allergic", kept.PatronNotes.Single().Text);

            // The removed id is no longer held: GetPatron hands back an empty patron.
            Assert.Equal(Guid.Empty, model.GetPatron(fromId).Id);
        }

        [Fact]
        public void J5c_PatronPostedEditedAndNoted_ReadsBackWithNoteAndAudit()
        {
            // The venue as MainViewModel has it before the Patrons tab opens (local data, then the
            // metadata sync): the venue's time zone converts the times read back.
            var model = fixture.OpenVenue("Details");
            var id = NewPatron(model, new PatronDTO { Name = "Ron", PhoneNumber = "0501112233" });

            // PatronDetailsViewModel.Init for an existing patron, then SavePatron after edits.
            var patron = model.GetPatron(id);
            var orgPatron = new PatronDTO();
            SerializerHelper.Map(patron, orgPatron);
            patron.Name = "Ron Cohen";
            patron.City = "Haifa";
            model.PutPatron(patron.Id, patron.ToServerModel(orgPatron));
            var note = new PatronNoteDTO { Id = Guid.NewGuid(), Text = "Window seat", IsNew = true };
            model.PostPatronNote(id, JObject.FromObject(new { note.Text, note.Order, note.IsPinned }));

            var read = model.GetPatron(id);
            Assert.Equal("Ron Cohen", read.Name);
            Assert.Equal("Haifa", read.City);
            Assert.Equal("0501112233", read.PhoneNumber);
            Assert.Equal("Window seat", read.PatronNotes.Single().Text);
            Assert.NotNull(read.PatronNotes.Single().EmployeeName);
            Assert.NotNull(read.Summary);

            // AuditTrailViewModel for a patron (entity type 2).
            int? count;
            var logs = model.GetAuditLogs(id, 2, out count, 0, 12);
            Assert.Equal(2, count);
            var name = logs.Single(l => l.ColumnName == "Name");
            Assert.Equal("Ron", name.OriginalValue);
            Assert.Equal("Ron Cohen", name.NewValue);
            Assert.Equal("Haifa", logs.Single(l => l.ColumnName == "City").NewValue);
        }
    }
}
