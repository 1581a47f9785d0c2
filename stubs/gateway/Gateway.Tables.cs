// Stand-in for the kiosk's back-end server: VenueTables beyond the generic set routes (TableAreas and
// Layouts need no more than those). Reads give a plain table ComposedTables [its own Id] and Area the
// name of its TableAreaId; a write's TableAttributes set which VenueAttributes list the table.
// Service.CanDeleteTable {tableId} -> {CanDelete}: false while a current or future party holds the table.
// Service.AvialableTables {content: {ExpectedDateTime, ExpectedDurationDateTime, PartyId}} -> value[]
// {TableId, TableName, SeatingPattern, ExpectedDateTime, ExpectedDurationDateTime, Current}: the tables
// (not IsExcluded) that no other party holds in that time, unless it is closed (done, no-show, cancelled,
// deleted); Current marks the tables the asked party holds already.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void TablesArea()
        {
            OnRead("VenueTables", (venue, row) =>
            {
                if (!(row["ComposedTables"] is JArray composed) || composed.Count == 0)
                {
                    row["ComposedTables"] = new JArray(Id(row));
                }
                var area = Find(venue, "TableAreas", (string)row["TableAreaId"]);
                if (area != null)
                {
                    row["Area"] = area["Name"]?.DeepClone();
                }
            });

            AfterWrite("VenueTables", change =>
            {
                var chosen = change.Method == "DELETE" ? new JArray() : change.Diff["TableAttributes"] as JArray;
                if (chosen == null)
                {
                    return;
                }
                string tableId = Id(change.Before ?? change.After);
                foreach (var attribute in change.Venue.Rows("VenueAttributes").ToList())
                {
                    var tables = (attribute["Tables"] as JArray ?? new JArray()).Where(t => !SameKey(t, tableId)).ToList();
                    bool listed = tables.Count != (attribute["Tables"] as JArray ?? new JArray()).Count, wanted = chosen.Any(a => SameKey(a, Id(attribute)));
                    if (listed != wanted)
                    {
                        var list = new JArray(tables.Select(t => t.DeepClone()));
                        if (wanted)
                        {
                            list.Add(tableId);
                        }
                        Update(change.Venue, "VenueAttributes", attribute, new JObject(new JProperty("Tables", list)), change.Call);
                    }
                }
            });

            Map("POST", @"VenueTables/Service\.CanDeleteTable", Scope.Venue, c =>
            {
                string tableId = (string)c.Json["tableId"];
                if (Find(c.Venue, "VenueTables", tableId) == null)
                {
                    throw Error(404, "VenueTables(" + tableId + ") not found.");
                }
                var now = DateTimeOffset.UtcNow;
                bool used = c.Venue.Rows(PartiesSet).Any(p => !IsClosed(p)
                    && PartyTableIds(p).SelectMany(t => TableMembers(c.Venue, t)).Contains(tableId, StringComparer.OrdinalIgnoreCase)
                    && (new[] { StatusArrived, StatusSeated }.Contains((int?)p["PartyStatusId"] ?? 0) || (DateOf(p["ExpectedDurationDateTime"]) ?? DateOf(p["ExpectedDateTime"])) >= now));
                return new JObject(new JProperty("CanDelete", !used));
            });

            Map("POST", @"VenueTables/Service\.AvialableTables", Scope.Venue, c =>
            {
                var content = c.Json["content"] as JObject ?? throw Error(400, "content is missing.");
                var from = DateOf(content["ExpectedDateTime"]) ?? throw Error(400, "content.ExpectedDateTime is missing.");
                var until = DateOf(content["ExpectedDurationDateTime"]) ?? from;
                string partyId = (string)content["PartyId"];
                var held = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var current = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var party in c.Venue.Rows(PartiesSet).Where(p => !IsClosed(p)))
                {
                    var members = PartyTableIds(party).SelectMany(t => TableMembers(c.Venue, t));
                    DateTimeOffset? starts = DateOf(party["ExpectedDateTime"]), ends = DateOf(party["ExpectedDurationDateTime"]) ?? starts;
                    if (SameKey(party["Id"], partyId))
                    {
                        current.UnionWith(members);
                    }
                    else if (starts != null && (starts == from || (starts < until && from < ends)))
                    {
                        held.UnionWith(members);
                    }
                }
                return new JObject(new JProperty("value", new JArray(c.Venue.Rows("VenueTables")
                    .Where(t => (bool?)t["IsExcluded"] != true && !TableMembers(c.Venue, Id(t)).Any(held.Contains))
                    .OrderBy(t => (string)t["Name"], StringComparer.OrdinalIgnoreCase)
                    .Select(t => new JObject(
                        new JProperty("TableId", t["Id"]),
                        new JProperty("TableName", t["Name"]),
                        new JProperty("SeatingPattern", t["SeatingPattern"]),
                        new JProperty("ExpectedDateTime", content["ExpectedDateTime"]),
                        new JProperty("ExpectedDurationDateTime", content["ExpectedDurationDateTime"]),
                        new JProperty("Current", current.Count > 0 && TableMembers(c.Venue, Id(t)).All(current.Contains)))))));
            });
        }

        /// <summary>The physical tables a table stands for: its ComposedTables, or itself.</summary>
        IEnumerable<string> TableMembers(VenueData venue, string tableId)
        {
            var composed = Find(venue, "VenueTables", tableId)?["ComposedTables"] as JArray;
            return composed != null && composed.Count > 0 ? composed.Select(m => (string)m).Where(m => m != null) : new[] { tableId };
        }
    }
}
