// Stand-in for the kiosk's back-end server: api/Import, the upload of the kiosk's offline queue
// (KioskModel.Sync). {"sync":[records]} opens a session and applies each record to its DataType
// (EventParties keyed by PartyId, Patrons by PatronId) the way the kiosk's own POST or PUT of that
// set would (the record's Method); {sessionId, method:"progressimport"} reports the session's state
// and each record's result, {sessionId, method:"endimport"} closes it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        static readonly Dictionary<string, string> ImportKeys = new Dictionary<string, string> { { "EventParties", "PartyId" }, { "Patrons", "PatronId" } };

        /// <summary>Fields of a queued record that only the queue uses.</summary>
        static readonly string[] ImportQueueFields = { "Id", "Method", "PartyId", "PatronId", "DataType", "ActionDateTime", "SyncEmployeeId" };

        readonly Dictionary<string, JObject> importSessions = new Dictionary<string, JObject>();

        [Area]
        void ImportArea()
        {
            Map("POST", "api/Import", Scope.Venue, c =>
            {
                var body = c.Json;
                if (body["sync"] is JArray records)
                {
                    var session = new JObject(new JProperty("Id", Guid.NewGuid().ToString()), new JProperty("VenueId", c.Venue.VenueId.ToString()), new JProperty("Status", "importing"), new JProperty("Data", new JArray()));
                    importSessions[(string)session["Id"]] = session;
                    foreach (var record in records.OfType<JObject>())
                    {
                        ((JArray)session["Data"]).Add(ImportRecord(c, record));
                    }
                    session["Status"] = "imported";
                    return new JObject(new JProperty("Id", session["Id"]));
                }
                string id = (string)body["sessionId"] ?? "";
                if (!importSessions.TryGetValue(id, out var open) || (string)open["VenueId"] != c.Venue.VenueId.ToString())
                {
                    throw Error(404, "Import session '" + id + "' not found.");
                }
                switch ((string)body["method"])
                {
                    case "progressimport":
                        return new JObject(new JProperty("Id", id), new JProperty("Status", open["Status"]), new JProperty("Data", open["Data"]));
                    case "endimport":
                        importSessions.Remove(id);
                        return new JObject(new JProperty("Id", id), new JProperty("Status", "ended"));
                    default:
                        throw Error(400, "Unknown import method '" + body["method"] + "'.");
                }
            });
        }

        /// <summary>Runs the record through the route of its set's POST or PUT; a POST of a row that already exists updates it.</summary>
        JObject ImportRecord(Call c, JObject record)
        {
            var result = new JObject(new JProperty("Id", record["Id"]));
            try
            {
                string set = (string)record["DataType"] ?? "", method = ((string)record["Method"] ?? "").ToUpperInvariant();
                if (!ImportKeys.TryGetValue(set, out var keyField) || (method != "POST" && method != "PUT"))
                {
                    throw Error(400, "Cannot import " + method + " of '" + set + "'.");
                }
                string key = (string)record[keyField] ?? throw Error(400, keyField + " is missing.");
                var entity = (JObject)record.DeepClone();
                foreach (var field in ImportQueueFields)
                {
                    entity.Remove(field);
                }
                if (Find(c.Venue, set, key) != null)
                {
                    method = "PUT";
                }
                if (method == "POST")
                {
                    entity["Id"] = key;
                }
                string path = method == "POST" ? set : set + "(" + key + ")";
                var route = routes.First(r => r.Method == method && r.Scope == Scope.Venue && r.Path.IsMatch(path));
                route.Handler(new Call
                {
                    Request = c.Request,
                    Match = route.Path.Match(path),
                    Query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                    RawBody = Encoding.UTF8.GetBytes(entity.ToString()),
                    Venue = c.Venue,
                    Method = method,
                    Phone = c.Phone,
                    BaseUrl = c.BaseUrl
                });
                result["Status"] = "ok";
            }
            catch (Failure f)
            {
                result["Status"] = "error";
                result["Message"] = (string)f.Body["error"]?["message"] ?? f.Message;
            }
            return result;
        }
    }
}
