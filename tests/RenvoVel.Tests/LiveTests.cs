using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.Server;
using Xunit;

namespace RenvoVel.Tests
{
    // J8 live (issue 11): the live page's data, a reservation saved the way the live wizard saves
    // it (online and queued offline) and the available tables, through KioskModel the way
    // LiveViewModel calls it, against the in-process gateway.
    public class LiveTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public LiveTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// A venue with two tables and an event tonight from its workplan (20:00 to 02:00, one
        /// shift seating for two hours), its data loaded and pulled the way the venue switch has it
        /// before the Live tab opens.
        /// </summary>
        KioskModel Venue(string name, out EventDTO ev)
        {
            var model = fixture.OpenVenue(name);
            model.PostTable(JObject.FromObject(new { Name = "T1", MaximumSeats = 4 }));
            model.PostTable(JObject.FromObject(new { Name = "T2", MaximumSeats = 6 }));

            var today = model.ToVenueOffset(model.Now()).Value.Date;
            var eventId = GatewayFixture.PostWorkplanEvent(model, today, "Tonight");

            model.LoadLocalData(true);
            model.SyncVenueData(true);
            model.SyncLiveData(true);
            ev = model.Data.LiveEvents.Single(x => x.Id == eventId);
            return model;
        }

        /// <summary>
        /// The reservation the live wizard builds (NewPartyCommand, then its contact, size, time and
        /// tables steps), sent the way LiveViewModel.SaveParty sends a new party.
        /// </summary>
        static PartyDTO WizardParty(KioskModel model, EventDTO ev, string title, string table, DateTimeOffset expected, out JObject content)
        {
            var party = new PartyDTO
            {
                Id = Guid.NewGuid(),
                IsNew = true,
                IsReservation = true,
                Title = title,
                Size = 4,
                ExpectedDateTime = expected,
                PartyStatus = model.Data.Metadata.PartyStatuses.Single(x => x.Id == PartyStatuses.Invited)
            };
            dynamic patron = model.PostPatron(new PatronDTO { Name = title, PhoneNumber = "0521234567" }.ToServerModel());
            party.ContactPatron = new PatronDTO { Id = (Guid)patron.Id, Name = title, PhoneNumber = "0521234567" };
            party.Patrons.Add(new PartyPatronDTO { PatronId = party.ContactPatronId, Name = title, IsNew = true, PartyPatronStatusId = 1 });
            party.ExpectedDurationDateTime = expected + ev.GetDuration(expected, party.Size);
            var liveTable = model.Data.LiveTables.Single(x => x.Name == table);
            party.Tables.Add(new PartyTableDTO { TableId = liveTable.Id, Name = liveTable.Name, PartyTableStatusId = 1 });
            Assert.True(party.IsValid().IsValid);

            content = party.ToServerModel(null);
            content["EventId"] = ev.Id;
            return party;
        }

        [Fact]
        public void J8_LiveData_EventTablesAndTodaysPartiesLoadOntoTheFloor()
        {
            var model = Venue("Live", out var ev);
            JObject content;
            WizardParty(model, ev, "Cohen", "T1", ev.EventStartDateTime.Value, out content);
            content["InviteTypeId"] = 1;
            model.PostParty(content);

            // LiveViewModel: the pull when the page opens, then the live event's parties.
            model.SyncLiveData();
            var eventParties = (List<PartyDTO>)model.GetPartiesForLive(ev.Id);

            Assert.Equal(new[] { "T1", "T2" }, model.Data.LiveTables.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { "Cohen" }, eventParties.Select(x => x.Title));
            var party = model.Data.LiveParties.Single(x => x.Title == "Cohen");

            // RefreshFloor in the scheduler: T1 holds the party, which fills its seat at the event
            // start. (The floor plan's time filter compares venue times with the machine's clock,
            // which a kiosk at the venue shares; the scheduler keeps every party.)
            var t1 = model.Data.LiveTables.Single(x => x.Name == "T1");
            t1.Parties = model.Data.LiveParties.Where(x => x.Tables.Any(t => t.TableId == t1.Id)).ToList();
            t1.SetSeats(null, ev.EventStartDateTime.Value.DateTime, ev, true, false, null, 0, false);
            Assert.Same(party, t1.Seats.Single(x => x.Party != null).Party);
            Assert.Equal(party.Size, t1.TableCapacity);
        }

        [Fact]
        public void J8_WizardReservation_IsOnTheGatewayAndInLiveParties()
        {
            var model = Venue("Wizard", out var ev);
            JObject content;
            var party = WizardParty(model, ev, "Levi", "T2", ev.EventStartDateTime.Value.AddHours(1), out content);
            content["InviteTypeId"] = 1;

            dynamic posted = model.PostParty(content);
            model.SyncLiveData();

            var stored = model.GetParty((Guid)posted.Id);
            Assert.Equal("Levi", stored.Title);
            Assert.Equal(ev.Id, stored.EventId);
            Assert.Equal(new[] { "T2" }, stored.Tables.Select(x => x.Name));
            var live = model.Data.LiveParties.Single(x => x.Id == stored.Id);
            Assert.Equal(party.ExpectedDurationDateTime, live.ExpectedDurationDateTime);
            Assert.Equal(PartyStatuses.Invited, live.PartyStatusId);
        }

        [Fact]
        public void J8_AvialableTables_LeaveOutTheTableAPartyHoldsThen()
        {
            var model = Venue("Available", out var ev);
            JObject content;
            var start = ev.EventStartDateTime.Value;
            WizardParty(model, ev, "Mizrahi", "T1", start, out content);
            content["InviteTypeId"] = 1;
            dynamic posted = model.PostParty(content);

            Func<DateTimeOffset, Guid?, List<AvailableTablesModel>> available = (from, partyId) =>
                (List<AvailableTablesModel>)model.GetAvailableTables(JObject.FromObject(new { ExpectedDateTime = from, ExpectedDurationDateTime = from.AddHours(1), PartyId = partyId }));

            Assert.Equal(new[] { "T2" }, available(start.AddHours(1), null).Select(x => x.TableName));
            Assert.Equal(new[] { "T1", "T2" }, available(start.AddHours(2), null).Select(x => x.TableName));
            Assert.True(available(start.AddHours(1), (Guid)posted.Id).Single(x => x.TableName == "T1").Current);
        }

        [Fact]
        public void J8_Offline_ReservationIsQueuedAndCounted()
        {
            var model = Venue("Offline", out var ev);
            JObject content;
            var party = WizardParty(model, ev, "Peretz", "T1", ev.EventStartDateTime.Value, out content);
            var queued = model.GetSyncFilesCount() ?? 0;

            var gateway = KioskServer.Client.BaseAddress.ToString();
            KioskServer.RedirectServer("http://127.0.0.1:1/");
            try
            {
                // LiveViewModel.SaveParty: the post fails, so the party is kept locally and queued.
                Assert.ThrowsAny<Exception>(() => model.PostParty(content));
                party.IsLocalParty = true;
                party.IsNew = null;
                model.Data.LiveParties.Add(party);
                model.SyncParty(party.Id, content, "POST");
            }
            finally
            {
                KioskServer.RedirectServer(gateway);
            }

            Assert.Equal(queued + 1, model.GetSyncFilesCount());
            Assert.Contains(model.Data.LiveParties, x => x.Id == party.Id && x.IsLocalParty == true);
        }
    }
}
