// Stand-in for the kiosk's back-end server: api/Reports/GenerateReport (KioskModel.PostReports,
// ReportGeneratorViewModel). {ReportType: "0".."3" (Helpers/ReportTypes), From, Until, PatronId?,
// savetostorage} makes the report of the venue's parties expected from the From day up to the end of
// the Until day: 0 AccountInvites (per referring account), 1 InvitesPerShift (per event and shift),
// 2 DailyHTML (per day, as HTML), 3 Patron (the PatronId's parties). The report is stored as the blob
// reports/<ReportName> and the answer is {Status, ReportId, ReportName, ReportType, TimeStamp, From,
// Until, Count (parties in the report), Duration}.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        static readonly string[] ReportNames = { "AccountInvites", "InvitesPerShift", "DailyHTML", "Patron" };

        [Area]
        void ReportsArea()
        {
            Map("POST", "api/Reports/GenerateReport", Scope.Venue, c =>
            {
                var watch = Stopwatch.StartNew();
                var body = c.Json;
                if (!int.TryParse((string)body["ReportType"] ?? "0", out int type) || type < 0 || type >= ReportNames.Length)
                {
                    throw Error(400, "Unknown report type '" + body["ReportType"] + "'.");
                }
                DateTimeOffset? from = DateOf(body["From"]), until = DateOf(body["Until"])?.AddDays(1);
                string patronId = (string)body["PatronId"];
                if (type == 3 && string.IsNullOrEmpty(patronId))
                {
                    throw Error(400, "The patron report needs a PatronId.");
                }
                var parties = c.Venue.Rows("EventParties").Select(r => Read(c.Venue, "EventParties", r)).Where(p =>
                {
                    var expected = DateOf(p["ExpectedDateTime"]);
                    return expected != null && !(expected < from) && !(expected >= until)
                        && (type != 3 || PartyPatronIds(p).Contains(patronId, StringComparer.OrdinalIgnoreCase));
                }).OrderBy(p => DateOf(p["ExpectedDateTime"])).ToList();

                var rows = new List<string[]>();
                switch (type)
                {
                    case 0:
                        rows.Add(new[] { "Account", "Invites", "Guests", "Patrons", "Spending" });
                        rows.AddRange(parties.GroupBy(p => (string)p["ReferredByName"] ?? "").Select(g => ReportRow(g.Key, g)));
                        break;
                    case 1:
                        rows.Add(new[] { "Date", "Event", "Shift", "Invites", "Guests", "Patrons", "Spending" });
                        rows.AddRange(parties.GroupBy(p => ReportShift(c.Venue, p)).Select(g => g.Key.Split('\n').Concat(ReportRow(null, g).Skip(1)).ToArray()));
                        break;
                    case 2:
                        rows.Add(new[] { "Date", "Invites", "Guests", "Patrons", "Spending" });
                        rows.AddRange(parties.GroupBy(p => DateOf(p["ExpectedDateTime"]).Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Select(g => ReportRow(g.Key, g)));
                        break;
                    default:
                        rows.Add(new[] { "Date", "Title", "Guests", "Spending", "PartyStatusId" });
                        rows.AddRange(parties.Select(p => new[] { (string)p["ExpectedDateTime"], (string)p["Title"], (string)p["Size"], (string)p["Spending"], (string)p["PartyStatusId"] }));
                        break;
                }

                string content = type == 2
                    ? "<html><body><h1>" + WebUtility.HtmlEncode(c.Venue.Office?["VenueName"] + " " + body["From"] + " - " + body["Until"]) + "</h1><table>"
                        + string.Concat(rows.Select(r => "<tr>" + string.Concat(r.Select(v => "<td>" + WebUtility.HtmlEncode(v ?? "") + "</td>")) + "</tr>")) + "</table></body></html>"
                    : string.Concat(rows.Select(r => string.Join(",", r.Select(v => v != null && v.IndexOfAny(new[] { ',', '"', '\n' }) >= 0 ? "\"" + v.Replace("\"", "\"\"") + "\"" : v)) + "\r\n"));
                var id = Guid.NewGuid();
                string name = ReportNames[type] + "-" + (from?.ToString("yyyyMMdd", CultureInfo.InvariantCulture) ?? "start") + "-" + id.ToString("N").Substring(0, 8) + (type == 2 ? ".html" : ".csv");
                var result = new JObject(
                    new JProperty("Status", "ok"),
                    new JProperty("ReportId", id.ToString()),
                    new JProperty("ReportName", name),
                    new JProperty("ReportType", type.ToString()),
                    new JProperty("TimeStamp", Stamp()),
                    new JProperty("From", body["From"]),
                    new JProperty("Until", body["Until"]),
                    new JProperty("Count", parties.Count));
                if ((bool?)body["savetostorage"] == true)
                {
                    Blobs(c.Venue)["reports/" + name] = Encoding.UTF8.GetBytes(content);
                }
                else
                {
                    result["Content"] = content;
                }
                result["Duration"] = watch.Elapsed.ToString("c");
                return result;
            });
        }

        /// <summary>Key, invites, guests, distinct patrons and spending of a group of parties.</summary>
        static string[] ReportRow(string key, IEnumerable<JObject> parties) => new[]
        {
            key,
            parties.Count().ToString(CultureInfo.InvariantCulture),
            parties.Sum(p => (decimal?)p["Size"] ?? 0).ToString(CultureInfo.InvariantCulture),
            parties.SelectMany(PartyPatronIds).Distinct(StringComparer.OrdinalIgnoreCase).Count().ToString(CultureInfo.InvariantCulture),
            parties.Sum(p => (decimal?)p["Spending"] ?? 0).ToString(CultureInfo.InvariantCulture)
        };

        /// <summary>Date, event title and name of the event's shift ("HH:mm" StartTime..EndTime) the party is expected in.</summary>
        string ReportShift(VenueData venue, JObject party)
        {
            var expected = DateOf(party["ExpectedDateTime"]).Value;
            var venueEvent = Find(venue, "VenueEvents", (string)party["EventId"] ?? "");
            var time = expected.TimeOfDay;
            var shift = (venueEvent?["EventShifts"] as JArray)?.FirstOrDefault(s =>
                TimeSpan.TryParse((string)s["StartTime"] ?? "", CultureInfo.InvariantCulture, out var start)
                && TimeSpan.TryParse((string)s["EndTime"] ?? "", CultureInfo.InvariantCulture, out var end)
                && (start <= end ? time >= start && time < end : time >= start || time < end));
            return string.Join("\n", expected.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), (string)venueEvent?["Title"] ?? "", (string)shift?["Name"] ?? "");
        }
    }
}
