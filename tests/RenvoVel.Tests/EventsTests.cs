using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers;
using RenvoVel.Model;
using RenvoVel.Server;
using RenvoVel.ViewModel;
using Xunit;

namespace RenvoVel.Tests
{
    // J6 events and parties (issue 9): the calendar, the event's parties grid, event details,
    // party details with its tables, party activities and recurring parties, through KioskModel
    // the way the events and party view models call it, against the in-process gateway.
    public class EventsTests : IClassFixture<GatewayFixture>
    {
        readonly GatewayFixture fixture;

        public EventsTests(GatewayFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A venue with its data synced, as MainViewModel has it before the Events tab opens.</summary>
        KioskModel Venue(string name) => fixture.OpenVenue(name);

        /// <summary>A day of next month (venue-local calendar day, as the calendar's DayDTO holds it).</summary>
        static DateTime Day(int day)
        {
            var next = DateTime.Today.AddMonths(1);
            return new DateTime(next.Year, next.Month, day);
        }

        /// <summary>A new event of a calendar day, saved by EventDetailsViewModel and read back.</summary>
        static EventDTO NewEvent(KioskModel model, DateTime day, string title, params EventShiftDTO[] shifts) =>
            model.GetEvent(GatewayFixture.PostWorkplanEvent(model, day, title, shifts));

        /// <summary>
        /// PartyDetailsViewModel for a new party of an event: the event's time line, the status and
        /// title picked, the patron added (AddPartyPatronCommand) and the tables the tables slider
        /// handed back; SaveParty posts ToServerModel against a blank party plus the event fields.
        /// </summary>
        static Guid NewParty(KioskModel model, EventDTO ev, string title, int status, int? size = null, PatronDTO patron = null, Guid? tableId = null)
        {
            var party = new PartyDTO { IsNew = true };
            party.ExpectedDateTime = ev.EventStartDateTime;
            party.ExpectedDurationDateTime = ev.EventEndDateTime;
            party.PartyStatus = model.Data.Metadata.PartyStatuses.Single(x => x.Id == status);
            party.Title = title;
            party.Size = size;
            if (patron != null)
            {
                var partyPatron = new PartyPatronDTO();
                SerializerHelper.Map(patron, partyPatron);
                partyPatron.PatronId = patron.Id;
                partyPatron.IsNew = true;
                partyPatron.PartyPatronStatusId = 1;
                party.Patrons.Add(partyPatron);
            }
            if (tableId != null)
            {
                party.Tables = new List<PartyTableDTO> { new PartyTableDTO { TableId = tableId, Name = "T1", IsSelected = true } };
            }
            var content = party.ToServerModel(new PartyDTO());
            content.Add("EventId", ev.Id);
            content.Add("IsReservation", true);
            content.Add("InviteTypeId", 1);
            dynamic posted = model.PostParty(content);
            return (Guid)posted.Id;
        }

        /// <summary>PartyDetailsViewModel.Init for an existing party: the loaded tables marked original, the baseline copied.</summary>
        static PartyDTO EditParty(KioskModel model, Guid id, out PartyDTO orgParty)
        {
            var party = model.GetParty(id);
            foreach (var table in party.Tables)
                table.IsOriginal = true;
            orgParty = new PartyDTO();
            SerializerHelper.Map(party, orgParty);
            return party;
        }

        /// <summary>A patron and a table, each saved the way their own editors save them.</summary>
        static void PatronAndTable(KioskModel model, out PatronDTO patron, out Guid tableId)
        {
            dynamic p = model.PostPatron(new PatronDTO { Name = "Noa", PhoneNumber = "0523334444" }.ToServerModel(new PatronDTO()));
            patron = model.GetPatron((Guid)p.Id);
            dynamic t = model.PostTable(JObject.FromObject(new { Name = "T1" }));
            tableId = (Guid)t.Id;
        }

        [Fact]
        public void J6a_Calendar_CountsPartiesPerStatusGroup()
        {
            var model = Venue("Calendar");
            var first = NewEvent(model, Day(10), "Friday");
            var second = NewEvent(model, Day(20), "Sunday");
            NewEvent(model, Day(1).AddMonths(1), "Next month");
            NewParty(model, first, "A", PartyStatuses.Reserved);
            NewParty(model, first, "B", PartyStatuses.Reserved);
            NewParty(model, first, "C", PartyStatuses.Invited);
            NewParty(model, first, "D", PartyStatuses.Canceled);
            NewParty(model, second, "E", PartyStatuses.Done);

            // EventsCalendarViewModel.SetMonthInfo for next month.
            var month = CalendarDTO.GetDates(Day(1).Year, Day(1).Month);
            var info = (List<CalendarEventDTO>)model.GetCalendarInfo(month.DateObj);
            CalendarDTO.SetInfo(month.Year, month.Month, info);

            Assert.Equal(new[] { "Friday", "Sunday" }, info.OrderBy(x => x.EventDateTime).Select(x => x.Title));
            // The groups: standby; reserved with invited and without table; done; canceled with no-show.
            Assert.Equal(new int?[] { 0, 3, 0, 1 }, info.Single(x => x.Id == first.Id).CalendarStatuses.Select(x => x.Sum));
            Assert.Equal(new int?[] { 0, 0, 1, 0 }, info.Single(x => x.Id == second.Id).CalendarStatuses.Select(x => x.Sum));
            Assert.Equal("Reserved", info.Single(x => x.Id == first.Id).CalendarStatuses.ElementAt(1).DisplayStatus.Name);
            Assert.Equal(first.Id, month.Days.Single(x => x.IsInSelectedMonth && x.Date == Day(10)).Info.Id);
            Assert.Null(month.Days.Single(x => x.IsInSelectedMonth && x.Date == Day(11)).Info);
        }

        [Fact]
        public void J6b_PartiesGrid_FiltersAndPagesTheChosenDaysEvent()
        {
            var model = Venue("Grid");
            var ev = NewEvent(model, Day(12), "Main");
            var other = NewEvent(model, Day(13), "Other");
            NewParty(model, ev, "Alpha one", PartyStatuses.Reserved, 4);
            NewParty(model, ev, "Alpha two", PartyStatuses.Reserved, 6);
            NewParty(model, ev, "Alpha small", PartyStatuses.Reserved, 1);
            NewParty(model, ev, "Beta", PartyStatuses.Reserved, 8);
            NewParty(model, other, "Alpha elsewhere", PartyStatuses.Reserved, 9);

            // EventPartiesViewModel.GetParties for the day picked in the calendar, with a title and
            // a size filter (GetFilters), the title column sorted descending (GetSort), one row a page.
            Guid? eventId = null;
            int? count = 0;
            var filter = "contains(Title, 'Alpha') and Size ge 2";
            var page1 = model.GetPartiesForGrid(ref eventId, ref count, Day(12), filter, "Title desc", 0, 1);
            var page2 = model.GetPartiesForGrid(ref eventId, ref count, Day(12), filter, "Title desc", 1, 1);

            Assert.Equal(ev.Id, eventId);
            Assert.Equal(2, count);
            Assert.Equal("Alpha two", page1.Single().Title);
            Assert.Equal("Alpha one", page2.Single().Title);
            Assert.Equal(PartyStatuses.Reserved, page1.Single().PartyStatus.Id);

            // FuturePartiesCommand: every upcoming party of the venue, by expected time.
            int? futureCount = 0;
            var future = model.GetFuturePartiesForGrid(ref futureCount, filter, null, 0, 12);
            Assert.Equal(3, futureCount);
            Assert.Equal("Alpha elsewhere", future.Last().Title);
        }

        [Fact]
        public void J6c_EventWithShifts_PostedAndChanged()
        {
            var model = Venue("EventDetails");
            var early = new EventShiftDTO().New();
            early.Name = "Early";
            var ev = NewEvent(model, Day(14), "Jazz night", early);
            Assert.Equal("Jazz night", ev.Title);
            Assert.Equal(20, ev.EventStartDateTime.Value.Hour);
            Assert.Equal(ev.EventStartDateTime.Value.Date.AddDays(1), ev.EventEndDateTime.Value.Date);
            Assert.Equal("Early", ev.EventShifts.Single().Name);

            // EventDetailsViewModel on the saved event: the baseline copied, the shift edited, a
            // second shift added (AddShiftCommand), the title changed, then SaveEvent's PutEvent.
            var orgEvent = new EventDTO();
            SerializerHelper.Map(ev, orgEvent);
            ev.Title = "Jazz & blues";
            ev.EventShifts.Single().EndTime = "21:30";
            var late = new EventShiftDTO().New();
            late.Name = "Late";
            late.StartTime = "21:30";
            ev.EventShifts.Add(late);
            model.PutEvent(ev.Id, ev.ToServerModel(orgEvent));

            var read = model.GetEvent(ev.Id);
            Assert.Equal("Jazz & blues", read.Title);
            Assert.Equal(new[] { "Early", "Late" }, read.EventShifts.OrderBy(x => x.Order).Select(x => x.Name));
            Assert.Equal(new[] { "21:30", "23:00" }, read.EventShifts.OrderBy(x => x.Order).Select(x => x.EndTime));
            Assert.Equal(ev.EventStartDateTime, read.EventStartDateTime);
        }

        [Fact]
        public void J6c_ShiftAfterOneThatRunsPastMidnight_GivesItsTimesShiftAndSeatDuration()
        {
            var ev = new EventDTO
            {
                EventShifts = new List<EventShiftDTO>
                {
                    new EventShiftDTO { Order = 1, Name = "Night", StartTime = "22:00", EndTime = "04:00", SeatDuration = "[{\"From\":1,\"To\":20,\"Value\":3}]" },
                    new EventShiftDTO { Order = 2, Name = "Dawn", StartTime = "04:00", EndTime = "08:00", SeatDuration = "[{\"From\":1,\"To\":20,\"Value\":1.5}]" }
                }
            };

            // The live page's shift and the party's seat time for a guest arriving at 05:00.
            Assert.Equal("Dawn", ev.GetShift(TimeSpan.FromHours(5)).Name);
            Assert.Equal(TimeSpan.FromHours(1.5), ev.GetDuration(new DateTimeOffset(2024, 3, 2, 5, 0, 0, TimeSpan.Zero), 4));
            Assert.Equal("Night", ev.GetShift(TimeSpan.FromHours(1)).Name);
        }

        [Fact]
        public void J6c_NewEventOfADay_TakesTheWorkplanWhoseDaysHoldIt()
        {
            var model = Venue("RangeWorkplan");
            // The Tuesday plan made to cover Tuesday and Wednesday, as the workplans settings save
            // it; no plan's days are Tuesday alone now.
            var tuesday = model.Data.Workplans.Single(x => x.DaysOfWeek == 4);
            model.PutWorkplan(tuesday.Id, JObject.FromObject(new { DaysOfWeek = 4 | 8, Title = "Midweek" }));
            model.SyncAndSaveData<WorkplanDTO>(true);

            // EventDetailsViewModel for a new event, as the calendar opens it on an empty Tuesday.
            var day = Enumerable.Range(1, 7).Select(Day).Single(x => x.DayOfWeek == DayOfWeek.Tuesday);
            var details = new EventDetailsViewModel(model);
            details.Init(null, JObject.FromObject(new { Date = day }));

            Assert.Equal("Midweek", details.Event.Title);
            Assert.Equal(20, details.Event.EventStartDateTime.Value.Hour);
            Assert.Equal("Evening", details.EventShifts.Single().Name);
            // The live page's event of that day comes from the same plan.
            Assert.Equal("Evening", model.GetEvent(day).EventShifts.Single().Name);
        }

        [Fact]
        public void J6d_PartyWithPatronAndTable_TableRemovedByPut()
        {
            var model = Venue("PartyDetails");
            var ev = NewEvent(model, Day(15), "Party night");
            PatronDTO patron;
            Guid tableId;
            PatronAndTable(model, out patron, out tableId);
            var id = NewParty(model, ev, "Noa's birthday", PartyStatuses.Reserved, 5, patron, tableId);

            PartyDTO orgParty;
            var party = EditParty(model, id, out orgParty);
            Assert.Equal("Noa", party.Patrons.Single().Name);
            Assert.Equal("0523334444", party.Patrons.Single().PhoneNumber);
            Assert.Equal("T1", party.TablesStr);

            // PartyTablesViewModel: the original table unselected (IsDeleted) and handed back with
            // "Update Party Tables"; PartyDetailsViewModel.SaveParty then puts the change set.
            party.Tables = party.Tables.Select(x => new PartyTableDTO { TableId = x.TableId, Name = x.Name, IsOriginal = true, IsDeleted = true }).ToList();
            party.Size = 6;
            var content = party.ToServerModel(orgParty);
            Assert.Equal(new JArray(new JObject(new JProperty("TableId", tableId), new JProperty("PartyTableStatusId", -1))).ToString(), content["Tables"].ToString());
            Assert.Null(content["Patrons"]);
            model.PutParty(party.Id, content);

            var read = model.GetParty(id);
            Assert.Empty(read.Tables);
            Assert.Equal(6, read.Size);
            Assert.Equal(patron.Id, read.Patrons.Single().PatronId);
            Assert.Equal(ev.Id, read.EventId);
            Assert.Equal(ev.EventStartDateTime, read.ExpectedDateTime);

            // AuditTrailViewModel opened from the party (From = 1).
            int? count;
            var logs = model.GetAuditLogs(id, 1, out count, 0, 12);
            Assert.Equal(2, count);
            Assert.Equal("T1", logs.Single(x => x.ColumnName == "Tables").OriginalValue);
            Assert.Equal("6", logs.Single(x => x.ColumnName == "Size").NewValue);
        }

        [Fact]
        public void J6f_PartyActivities_Page()
        {
            var model = Venue("Activities");
            var ev = NewEvent(model, Day(16), "Activities night");
            PatronDTO patron;
            Guid tableId;
            PatronAndTable(model, out patron, out tableId);
            var id = NewParty(model, ev, "Busy party", PartyStatuses.Reserved, 2, patron, tableId);
            PartyDTO orgParty;
            var party = EditParty(model, id, out orgParty);
            party.PartyStatus = model.Data.Metadata.PartyStatuses.Single(x => x.Id == PartyStatuses.Canceled);
            model.PutParty(id, party.ToServerModel(orgParty));

            // PartyActivitiesViewModel.GetActivities, three a page: created, patron and table on
            // the post, then the status change.
            int? count;
            var page1 = model.GetPartyActivities(id, out count, 0, 3);
            Assert.Equal(4, count);
            Assert.Equal(new int?[] { 1, 3, 4 }, page1.Select(x => x.ActivityId));
            Assert.Equal("Noa", page1[1].PatronName);
            Assert.Equal("T1", page1[2].TableName);
            var page2 = model.GetPartyActivities(id, out count, 3, 3);
            Assert.Equal(PartyStatuses.Canceled, page2.Single().PartyStatusId);
            Assert.Equal(2, page2.Single().ActivityId);
        }

        [Fact]
        public void J6g_WeeklyRecurrence_CopiesPartyOntoTheChosenWeekdays()
        {
            var model = Venue("Recurring");
            var start = DateTime.Today.AddDays(3);
            var ev = NewEvent(model, start, "Weekly");
            var id = NewParty(model, ev, "Regulars", PartyStatuses.Reserved, 4);

            // RecurringPartyViewModel.CreateRecurringCommand: two weeks from the party's day, on its
            // own weekday and the weekday two days later.
            var weekDays = new[] { start, start.AddDays(2) }.Sum(x => (int)Math.Pow(2, (int)x.DayOfWeek));
            dynamic obj = JObject.FromObject(new
            {
                RecurringParty = new
                {
                    PartyId = id,
                    ExpectedFromDate = model.ToVenueOffset(start),
                    ExpectedUntilDate = model.ToVenueOffset(start.AddDays(13)),
                    WeekDays = weekDays
                }
            });
            string ticket = model.PostRecurringParty(obj);

            Assert.False(string.IsNullOrEmpty(ticket));
            Assert.Equal(ticket, model.GetParty(id).Ticket);
            foreach (var offset in new[] { 1, 2, 7, 9, 14 })
            {
                Guid? eventId = null;
                int? count = 0;
                var parties = model.GetPartiesForGrid(ref eventId, ref count, start.AddDays(offset), null, null, 0, 12);
                var copies = parties.Select(p => model.GetParty(p.Id)).Where(p => p.Ticket == ticket).ToList();
                Assert.Equal(offset == 2 || offset == 7 || offset == 9 ? 1 : 0, copies.Count);
                foreach (var copy in copies)
                {
                    Assert.Equal("Regulars", copy.Title);
                    Assert.Equal(ev.EventStartDateTime.Value.TimeOfDay, copy.ExpectedDateTime.Value.TimeOfDay);
                    Assert.Equal(start.AddDays(offset), copy.ExpectedDateTime.Value.Date);
                }
            }
        }

        [Fact]
        public void J6g_RecurrenceOfUnknownParty_ReturnsNull()
        {
            var model = Venue("RecurringError");
            dynamic obj = JObject.FromObject(new
            {
                RecurringParty = new
                {
                    PartyId = Guid.NewGuid(),
                    ExpectedFromDate = model.ToVenueOffset(DateTime.Today),
                    ExpectedUntilDate = model.ToVenueOffset(DateTime.Today.AddDays(7)),
                    WeekDays = 127
                }
            });

            // The model shows the error toast and hands back no ticket, as it does when the
            // server answers with no reply at all.
            Assert.Null(model.PostRecurringParty(obj));
            KioskServer.RedirectServer(GatewayFixture.AnswerOnce("200 OK"));
            Assert.Null(model.PostRecurringParty(obj));
        }
    }
}
