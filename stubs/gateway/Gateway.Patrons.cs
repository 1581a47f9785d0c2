// Stand-in for the kiosk's back-end server: Patrons. Reads add Promoter {ItemId, Name} (the kiosk
// dereferences it whenever PromoterId is set) and Visits / LastEnteredDateTime, so the grid can filter
// and sort on them; $expand=AccountHistory,Summary are computed from the venue's parties that hold the
// patron. Notes get their TimeStamp and EmployeeName; Service.Merge folds one patron into another.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        /// <summary>Per venue: patron id -> the parties (not deleted) that hold the patron. Dropped on every write.</summary>
        readonly Dictionary<VenueData, Dictionary<string, List<JObject>>> patronParties = new Dictionary<VenueData, Dictionary<string, List<JObject>>>();

        [Area]
        void PatronsArea()
        {
            AfterWrite("*", change => patronParties.Remove(change.Venue));
            AfterWrite("Patrons", change => StampModifiedBy(change, "ModifiedBy"));
            AuditTrail("Patrons");

            OnRead("Patrons", (venue, row) =>
            {
                string promoterId = (string)row["PromoterId"];
                if (promoterId == null)
                {
                    row.Remove("Promoter");
                }
                else
                {
                    row["Promoter"] = new JObject(new JProperty("ItemId", promoterId), new JProperty("Name", Find(venue, "VenueEmployees", promoterId)?["Name"]));
                }
                var visits = PartiesOfPatron(venue, Id(row)).Where(IsVisit).ToList();
                row["Visits"] = visits.Count;
                var last = visits.Select(p => DateOf(p["ArrivedDateTime"]) ?? DateOf(p["SeatDateTime"]) ?? DateOf(p["ExpectedDateTime"])).Max();
                row["LastEnteredDateTime"] = last == null ? JValue.CreateNull() : new JValue(IsoDate(last.Value));
            });

            Nav("Patrons", "AccountHistory", (venue, row) => new JArray(PartiesOfPatron(venue, Id(row))
                .Select(p => Read(venue, PartiesSet, p))
                .OrderByDescending(p => DateOf(p["ExpectedDateTime"]))
                .Select(p => new JObject(
                    new JProperty("PartyId", p["Id"]),
                    new JProperty("HistoryDateTime", p["ExpectedDateTime"]),
                    new JProperty("TablesStr", string.Join(", ", (p["Tables"] as JArray ?? new JArray()).Select(t => (string)t["Name"]).Where(n => n != null).OrderBy(n => n))),
                    new JProperty("GroupSize", p["Size"]),
                    new JProperty("Spending", p["Spending"]),
                    new JProperty("Promoter", p["ReferredByName"]),
                    new JProperty("Waitress", p["TableServerName"]),
                    new JProperty("Title", p["Title"]),
                    new JProperty("Notes", p["Notes"]),
                    new JProperty("PartyStatusId", p["PartyStatusId"])))));

            Nav("Patrons", "Summary", (venue, row) =>
            {
                var parties = PartiesOfPatron(venue, Id(row));
                var visits = parties.Where(IsVisit).Select(p => Read(venue, PartiesSet, p)).ToList();
                decimal total = visits.Sum(p => (decimal?)p["Spending"] ?? 0);
                var sizes = visits.Select(p => (decimal?)p["Size"]).Where(s => s != null).ToList();
                return new JObject(
                    new JProperty("Id", Id(row)),
                    new JProperty("Visits", visits.Count),
                    new JProperty("TotalSpending", total),
                    new JProperty("AverageSpending", visits.Count == 0 ? (decimal?)null : total / visits.Count),
                    new JProperty("AveragePartySize", sizes.Count == 0 ? null : sizes.Average()),
                    new JProperty("FavoriteTable", Favorite(visits.SelectMany(p => (p["Tables"] as JArray ?? new JArray()).Select(t => (string)t["Name"])))),
                    new JProperty("FavoriteWaitress", Favorite(visits.Select(p => (string)p["TableServerName"]))),
                    new JProperty("Cancellation", parties.Count(p => (int?)p["PartyStatusId"] == StatusCanceled)),
                    new JProperty("NoShow", parties.Count(p => (int?)p["PartyStatusId"] == StatusNoShow)),
                    new JProperty("CreatedDateTime", row["CreatedDateTime"]));
            });

            AfterWrite("PatronNotes", change =>
            {
                if (change.Method == "POST")
                {
                    change.After["TimeStamp"] = change.After["CreatedDateTime"];
                    change.After["EmployeeName"] = CallerEmployee(change)?["Name"];
                }
            });

            Map("POST", @"Patrons/Service\.Merge", Scope.Venue, c => MergeRecords(c, "Patrons", (fromId, intoId) =>
            {
                foreach (var note in c.Venue.Rows("PatronNotes").Where(n => SameKey(n["PatronId"], fromId)).ToList())
                {
                    Update(c.Venue, "PatronNotes", note, new JObject(new JProperty("PatronId", intoId)), c);
                }
                foreach (var party in c.Venue.Rows(PartiesSet).Where(p => PartyPatronIds(p).Contains(fromId, StringComparer.OrdinalIgnoreCase)).ToList())
                {
                    var diff = new JObject();
                    var row = (party["Patrons"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(r => SameKey(r["PatronId"], fromId));
                    if (row != null)
                    {
                        var rows = new JArray(new JObject(new JProperty("PatronId", fromId), new JProperty("PartyPatronStatusId", -1)));
                        if (!party["Patrons"].Any(r => SameKey(r["PatronId"], intoId)))
                        {
                            rows.Add(new JObject(new JProperty("PatronId", intoId), new JProperty("PartyPatronStatusId", row["PartyPatronStatusId"])));
                        }
                        diff["Patrons"] = rows;
                    }
                    if (SameKey(party["ContactPatronId"], fromId))
                    {
                        diff["ContactPatronId"] = intoId;
                    }
                    Update(c.Venue, PartiesSet, party, diff, c);
                }
            }));
        }

        List<JObject> PartiesOfPatron(VenueData venue, string patronId)
        {
            if (!patronParties.TryGetValue(venue, out var map))
            {
                patronParties[venue] = map = new Dictionary<string, List<JObject>>(StringComparer.OrdinalIgnoreCase);
                foreach (var party in venue.Rows(PartiesSet).Where(p => (int?)p["PartyStatusId"] != StatusDeleted))
                {
                    foreach (var id in PartyPatronIds(party))
                    {
                        if (!map.TryGetValue(id, out var list))
                        {
                            map[id] = list = new List<JObject>();
                        }
                        list.Add(party);
                    }
                }
            }
            return map.TryGetValue(patronId ?? "", out var found) ? found : new List<JObject>();
        }

        static string Favorite(IEnumerable<string> names) =>
            names.Where(n => n != null).GroupBy(n => n).OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal).Select(g => g.Key).FirstOrDefault();

        /// <summary>
        /// Service.Merge {Merge: {GUId: the merged fields as a JSON string, FromId, IntoId}}: the fields go to the kept
        /// record, repoint moves what refers to the other one, which is then removed. Replies with the kept record.
        /// </summary>
        JObject MergeRecords(Call c, string set, Action<string, string> repoint)
        {
            var merge = c.Json["Merge"] as JObject ?? throw Error(400, "Merge is missing.");
            var from = Find(c.Venue, set, (string)merge["FromId"]) ?? throw Error(404, set + "(" + merge["FromId"] + ") not found.");
            var into = Find(c.Venue, set, (string)merge["IntoId"]) ?? throw Error(404, set + "(" + merge["IntoId"] + ") not found.");
            if (from == into)
            {
                throw Error(400, "A record cannot be merged into itself.");
            }
            var fields = Parse((string)merge["GUId"] ?? "{}") as JObject ?? throw Error(400, "Merge.GUId must hold a JSON object.");
            string fromId = Id(from), intoId = Id(into);
            Update(c.Venue, set, into, fields, c);
            repoint(fromId, intoId);
            // repoint's writes may have bumped both records, which replaces the stored rows: find them again.
            Remove(c.Venue, set, Find(c.Venue, set, fromId), c);
            return Read(c.Venue, set, Find(c.Venue, set, intoId));
        }
    }
}
