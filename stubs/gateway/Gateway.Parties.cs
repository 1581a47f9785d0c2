// Stand-in for the kiosk's back-end server: EventParties. A write brings only the changed Patrons and
// Tables rows (PartyPatronStatusId / PartyTableStatusId -1 removes one); they are merged into the
// stored rows. Reads fill in the names the kiosk shows (ReferredByName, BookedByName, TableServerName,
// each patron row's Name/Gender/Picture/PhoneNumber, each table row's Name/TableAreaId/AreaName) from
// the stored employees, patrons, tables and areas. Every write adds PartyActivities rows and, for a
// PUT, AuditLog rows; Service.Recurring copies a party onto the chosen weekdays of a date range.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const string PartiesSet = "EventParties";

        // Party status ids (metadata section 7; the kiosk's Helpers/PartyStatuses).
        const int StatusReserved = 2, StatusArrived = 3, StatusSeated = 4, StatusDone = 5, StatusNoShow = 6, StatusCanceled = 7, StatusPos = 9, StatusEntered = 10, StatusDeleted = 99;

        /// <summary>The statuses of a party that came: each counts as a visit of its patrons.</summary>
        static readonly int[] VisitStatuses = { StatusArrived, StatusSeated, StatusDone, StatusPos, StatusEntered };

        /// <summary>The statuses of a party that holds no table (any more).</summary>
        static readonly int[] ClosedStatuses = { StatusDone, StatusNoShow, StatusCanceled, StatusDeleted };

        // PartyActivities.ActivityId: the ItemIds under which metadata section 11 names the activities.
        const int ActivityCreated = 1, ActivityStatus = 2, ActivityPatron = 3, ActivityTable = 4;

        [Area]
        void PartiesArea()
        {
            AfterWrite(PartiesSet, change =>
            {
                if (change.Method == "DELETE")
                {
                    return;
                }
                var after = change.After;
                foreach (var rows in new[] { new[] { "Patrons", "PatronId", "PartyPatronStatusId" }, new[] { "Tables", "TableId", "PartyTableStatusId" } })
                {
                    var merged = MergeRows(change.Before?[rows[0]] as JArray, change.Diff[rows[0]] as JArray, rows[1], rows[2]);
                    foreach (var row in merged.OfType<JObject>())
                    {
                        row["PartyId"] = Id(after);
                    }
                    after[rows[0]] = merged;
                }
                if (!(after["VenueAttributes"] is JArray))
                {
                    after["VenueAttributes"] = new JArray();
                }
                StampModifiedBy(change, "ModifiedBy", "ModifiedById");
                AddActivities(change);
                // The patrons' visits, history and summary come from their parties: bump them so a sync pulls them again.
                foreach (var patronId in PartyPatronIds(after).Union(change.Before == null ? new string[0] : PartyPatronIds(change.Before), StringComparer.OrdinalIgnoreCase).ToList())
                {
                    var patron = Find(change.Venue, "Patrons", patronId);
                    if (patron != null)
                    {
                        Update(change.Venue, "Patrons", patron, new JObject(), change.Call);
                    }
                }
            });
            AuditTrail(PartiesSet);

            OnRead(PartiesSet, (venue, row) =>
            {
                FillEmployeeName(venue, row, "ReferredById", "ReferredByName");
                FillEmployeeName(venue, row, "BookedById", "BookedByName");
                FillEmployeeName(venue, row, "TableServerId", "TableServerName");
                foreach (var patronRow in (row["Patrons"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var patron = Find(venue, "Patrons", (string)patronRow["PatronId"]);
                    if (patron != null)
                    {
                        foreach (var field in new[] { "Name", "Gender", "Picture", "PhoneNumber" })
                        {
                            patronRow[field] = patron[field]?.DeepClone();
                        }
                    }
                }
                foreach (var tableRow in (row["Tables"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var table = Find(venue, "VenueTables", (string)tableRow["TableId"]);
                    if (table != null)
                    {
                        tableRow["Name"] = table["Name"]?.DeepClone();
                        tableRow["TableAreaId"] = table["TableAreaId"]?.DeepClone();
                        tableRow["AreaName"] = Find(venue, "TableAreas", (string)table["TableAreaId"])?["Name"]?.DeepClone();
                    }
                }
                // Visits (a grid filter): those of the contact patron, else of the first patron of the party.
                string contact = (string)row["ContactPatronId"] ?? PartyPatronIds(row).FirstOrDefault();
                row["Visits"] = contact == null ? null : (int?)PartiesOfPatron(venue, contact).Count(IsVisit);
            });

            Nav(PartiesSet, "PartyActivities", (venue, row) =>
                new JArray(venue.Rows("PartyActivities").Where(a => SameKey(a["PartyId"], Id(row))).Select(a => a.DeepClone())));

            Map("POST", @"EventParties/Service\.Recurring", Scope.Venue, c =>
            {
                var venue = c.Venue;
                var request = c.Json["RecurringParty"] as JObject ?? throw Error(400, "RecurringParty is missing.");
                var party = Find(venue, PartiesSet, (string)request["PartyId"]) ?? throw Error(404, "EventParties(" + request["PartyId"] + ") not found.");
                DateTimeOffset? from = DateOf(request["ExpectedFromDate"]), until = DateOf(request["ExpectedUntilDate"]), start = DateOf(party["ExpectedDateTime"]);
                if (from == null || until == null || start == null)
                {
                    throw Error(400, "ExpectedFromDate, ExpectedUntilDate and the party's ExpectedDateTime are needed.");
                }
                int weekDays = (int?)request["WeekDays"] ?? 0;
                var zone = VenueZone(venue);
                var offset = from.Value.Offset;
                var local = ZoneTime(zone, start.Value, offset);
                var length = DateOf(party["ExpectedDurationDateTime"]) - start;
                string ticket = Guid.NewGuid().ToString();
                for (var day = ZoneTime(zone, from.Value, offset).Date; day <= ZoneTime(zone, until.Value, offset).Date; day = day.AddDays(1))
                {
                    if ((weekDays & (1 << (int)day.DayOfWeek)) == 0 || day == local.Date)
                    {
                        continue;
                    }
                    var expected = ZoneWallClock(zone, day + local.TimeOfDay, offset);
                    var copy = (JObject)party.DeepClone();
                    foreach (var name in new[] { "Id", "CreatedDateTime", "ModifiedDateTime", "ArrivedDateTime", "SeatDateTime", "LeaveDateTime", "Spending", "OrderId" })
                    {
                        copy.Remove(name);
                    }
                    copy["EventId"] = Id(DayEvent(c, day, party, zone, offset));
                    copy["ExpectedDateTime"] = IsoDate(expected);
                    copy["ExpectedDurationDateTime"] = length == null ? JValue.CreateNull() : new JValue(IsoDate(expected + length.Value));
                    copy["Ticket"] = ticket;
                    Insert(venue, PartiesSet, copy, c);
                }
                Update(venue, PartiesSet, party, new JObject(new JProperty("Ticket", ticket)), c);
                return new JObject(new JProperty("value", ticket));
            });
        }

        /// <summary>The stored rows with the changed rows applied: a new key is added, a known one merged, status -1 removes it.</summary>
        static JArray MergeRows(JArray stored, JArray changed, string key, string status)
        {
            var rows = (stored ?? new JArray()).OfType<JObject>().Select(r => (JObject)r.DeepClone()).ToList();
            foreach (var change in (changed ?? new JArray()).OfType<JObject>())
            {
                var row = rows.FirstOrDefault(r => SameKey(r[key], (string)change[key]));
                if ((int?)change[status] == -1)
                {
                    rows.Remove(row);
                }
                else if (row == null)
                {
                    rows.Add((JObject)change.DeepClone());
                }
                else
                {
                    foreach (var p in change.Properties())
                    {
                        row[p.Name] = p.Value.DeepClone();
                    }
                }
            }
            return new JArray(rows);
        }

        /// <summary>PartyActivities rows for what a write did: created, status changed, each patron row and table row it brought.</summary>
        void AddActivities(Change change)
        {
            var venue = change.Venue;
            var after = change.After;
            var rows = new List<JObject>();
            if (change.Method == "POST")
            {
                rows.Add(new JObject(new JProperty("ActivityId", ActivityCreated), new JProperty("PartyStatusId", after["PartyStatusId"]), new JProperty("ActivityValue", after["Title"])));
            }
            if (after["PartyStatusId"]?.Type == JTokenType.Integer && change.Before != null && !JToken.DeepEquals(change.Before["PartyStatusId"], after["PartyStatusId"]))
            {
                rows.Add(new JObject(new JProperty("ActivityId", ActivityStatus), new JProperty("PartyStatusId", after["PartyStatusId"]),
                    new JProperty("ActivityValue", MetadataItemName(venue, "7", after["PartyStatusId"]))));
            }
            foreach (var row in (change.Diff["Patrons"] as JArray ?? new JArray()).OfType<JObject>())
            {
                rows.Add(new JObject(new JProperty("ActivityId", ActivityPatron), new JProperty("PatronId", row["PatronId"]), new JProperty("PartyPatronStatusId", row["PartyPatronStatusId"]),
                    new JProperty("PatronName", (string)Find(venue, "Patrons", (string)row["PatronId"])?["Name"] ?? (string)row["Name"]),
                    new JProperty("ActivityValue", MetadataItemName(venue, "8", row["PartyPatronStatusId"]))));
            }
            foreach (var row in (change.Diff["Tables"] as JArray ?? new JArray()).OfType<JObject>())
            {
                rows.Add(new JObject(new JProperty("ActivityId", ActivityTable), new JProperty("TableId", row["TableId"]), new JProperty("PartyTableStatusId", row["PartyTableStatusId"]),
                    new JProperty("TableName", Find(venue, "VenueTables", (string)row["TableId"])?["Name"]),
                    new JProperty("ActivityValue", MetadataItemName(venue, "9", row["PartyTableStatusId"]))));
            }
            var employee = CallerEmployee(change);
            foreach (var row in rows)
            {
                row["Id"] = Guid.NewGuid().ToString();
                row["PartyId"] = Id(after);
                row["EmployeeId"] = employee == null ? null : Id(employee);
                row["EmployeeName"] = employee?["Name"];
                row["ActivityDateTime"] = after["ModifiedDateTime"];
                venue.Rows("PartyActivities").Add(row);
            }
        }

        /// <summary>The event held on a venue day; with none, one made from the workplan of that weekday, else like the party's own event.</summary>
        JObject DayEvent(Call c, DateTime day, JObject party, TimeZoneInfo zone, TimeSpan offset)
        {
            var venue = c.Venue;
            var found = venue.Rows("VenueEvents").FirstOrDefault(e => DateOf(e["EventDateTime"]) is DateTimeOffset at && ZoneTime(zone, at, offset).Date == day);
            if (found != null)
            {
                return found;
            }
            var template = venue.Rows("EventWorkplans").FirstOrDefault(w => (((int?)w["DaysOfWeek"] ?? 0) & (1 << (int)day.DayOfWeek)) != 0)
                ?? Find(venue, "VenueEvents", (string)party["EventId"]);
            var midnight = ZoneWallClock(zone, day, offset);
            DateTimeOffset? start = DateOf(template?["EventStartDateTime"]), end = DateOf(template?["EventEndDateTime"]);
            var begins = start == null ? midnight : ZoneWallClock(zone, day + ZoneTime(zone, start.Value, offset).TimeOfDay, offset);
            var ends = end == null ? ZoneWallClock(zone, day.AddDays(1), offset) : ZoneWallClock(zone, day + ZoneTime(zone, end.Value, offset).TimeOfDay, offset);
            if (ends <= begins)
            {
                ends = ZoneWallClock(zone, day.AddDays(1) + ZoneTime(zone, ends, offset).TimeOfDay, offset);
            }
            var shifts = new JArray((template?["WorkplanShifts"] ?? template?["EventShifts"] ?? new JArray()).OfType<JObject>().Select(s =>
            {
                var shift = (JObject)s.DeepClone();
                shift.Remove("EventShiftId");
                return shift;
            }));
            return Insert(venue, "VenueEvents", new JObject(
                new JProperty("Title", template?["Title"]),
                new JProperty("EventDateTime", IsoDate(midnight)),
                new JProperty("EventStartDateTime", IsoDate(begins)),
                new JProperty("EventEndDateTime", IsoDate(ends)),
                new JProperty("EventShifts", shifts)), c);
        }

        #region Shared by the areas

        static IEnumerable<string> PartyPatronIds(JObject party) =>
            (party["Patrons"] as JArray ?? new JArray()).OfType<JObject>().Select(r => (string)r["PatronId"])
            .Concat(new[] { (string)party["ContactPatronId"] }).Where(id => id != null).Distinct(StringComparer.OrdinalIgnoreCase);

        static IEnumerable<string> PartyTableIds(JObject party) =>
            (party["Tables"] as JArray ?? new JArray()).OfType<JObject>().Select(r => (string)r["TableId"]).Where(id => id != null);

        static bool IsVisit(JObject party) => VisitStatuses.Contains((int?)party["PartyStatusId"] ?? 0);

        static bool IsClosed(JObject party) => ClosedStatuses.Contains((int?)party["PartyStatusId"] ?? 0);

        static DateTimeOffset? DateOf(JToken value) =>
            value != null && value.Type != JTokenType.Null && DateTimeOffset.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date : (DateTimeOffset?)null;

        static string IsoDate(DateTimeOffset date) => date.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture);

        /// <summary>The venue's time zone (metadata section 0, item 2), or null when this machine does not know it.</summary>
        TimeZoneInfo VenueZone(VenueData venue)
        {
            string id = (string)MetadataItem(venue, "0", 2)?["ItemValue"];
            try
            {
                return id == null ? null : TimeZoneInfo.FindSystemTimeZoneById(id);
            }
            catch (Exception e) when (e is TimeZoneNotFoundException || e is InvalidTimeZoneException)
            {
                return null;
            }
        }

        /// <summary>An instant as venue time; without a known zone, at the offset the caller sent.</summary>
        static DateTimeOffset ZoneTime(TimeZoneInfo zone, DateTimeOffset at, TimeSpan offset) => zone != null ? TimeZoneInfo.ConvertTime(at, zone) : at.ToOffset(offset);

        static DateTimeOffset ZoneWallClock(TimeZoneInfo zone, DateTime wallClock, TimeSpan offset) =>
            new DateTimeOffset(DateTime.SpecifyKind(wallClock, DateTimeKind.Unspecified), zone != null ? zone.GetUtcOffset(wallClock) : offset);

        /// <summary>The venue employee signed in on the device that made the call (by the account's phone number).</summary>
        JObject CallerEmployee(Change change) =>
            change.Call?.Phone == null ? null : change.Venue.Rows("VenueEmployees").FirstOrDefault(e => (string)e["PhoneNumber"] == change.Call.Phone);

        void StampModifiedBy(Change change, params string[] fields)
        {
            var employee = CallerEmployee(change);
            if (employee != null && change.Method != "DELETE" && change.Diff.HasValues)
            {
                foreach (var field in fields)
                {
                    change.After[field] = Id(employee);
                }
            }
        }

        void FillEmployeeName(VenueData venue, JObject row, string idField, string nameField)
        {
            if ((string)row[idField] != null)
            {
                row[nameField] = Find(venue, "VenueEmployees", (string)row[idField])?["Name"]?.DeepClone();
            }
        }

        /// <summary>The name a metadata section gives an id, else the id itself.</summary>
        static string MetadataItemName(VenueData venue, string section, JToken id) =>
            id == null || id.Type == JTokenType.Null ? null
            : (string)venue.Rows(MetadataSet).FirstOrDefault(r => (string)r["MetadataId"] == section && r["ItemId"]?.ToString() == id.ToString())?["ItemName"] ?? id.ToString();

        #endregion
    }
}
