// Stand-in for the kiosk's back-end server: <Set>(id)/AuditLog for EventParties, Patrons and
// VenueEmployees. Each PUT adds a row {Id, TimeStamp, Type, ColumnName, OriginalValue, NewValue,
// EmployeeName} for every field it changed; party Patrons/Tables show as the names of their rows.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const string AuditSet = "AuditLogs";

        static readonly string[] UnauditedFields = { "Id", "CreatedDateTime", "ModifiedDateTime", "ModifiedBy", "ModifiedById" };

        /// <summary>Keeps the audit trail of a set; an area calls it after its own write hooks, so the rows see the final values.</summary>
        void AuditTrail(string set)
        {
            AfterWrite(set, change =>
            {
                if (change.Method != "PUT")
                {
                    return;
                }
                var employee = CallerEmployee(change);
                foreach (var field in change.Diff.Properties().Select(p => p.Name).Where(n => !UnauditedFields.Contains(n)))
                {
                    string before = AuditText(change.Venue, field, change.Before[field]), after = AuditText(change.Venue, field, change.After[field]);
                    if (before != after)
                    {
                        change.Venue.Rows(AuditSet).Add(new JObject(
                            new JProperty("Id", Guid.NewGuid().ToString()),
                            new JProperty("EntitySet", set),
                            new JProperty("EntityId", Id(change.After)),
                            new JProperty("TimeStamp", change.After["ModifiedDateTime"]),
                            new JProperty("Type", "Modified"),
                            new JProperty("ColumnName", field),
                            new JProperty("OriginalValue", before),
                            new JProperty("NewValue", after),
                            new JProperty("EmployeeName", employee?["Name"])));
                    }
                }
            });
            Nav(set, "AuditLog", (venue, row) => new JArray(venue.Rows(AuditSet)
                .Where(a => (string)a["EntitySet"] == set && SameKey(a["EntityId"], Id(row)))
                .Select(a => new JObject(((JObject)a).Properties().Where(p => p.Name != "EntitySet" && p.Name != "EntityId").Select(p => new JProperty(p))))));
        }

        string AuditText(VenueData venue, string field, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            if (value is JArray rows && (field == "Tables" || field == "Patrons"))
            {
                return string.Join(", ", rows.OfType<JObject>()
                    .Select(r => field == "Tables" ? (string)Find(venue, "VenueTables", (string)r["TableId"])?["Name"] : (string)Find(venue, "Patrons", (string)r["PatronId"])?["Name"] ?? (string)r["Name"])
                    .OrderBy(n => n, StringComparer.Ordinal));
            }
            return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
        }
    }
}
