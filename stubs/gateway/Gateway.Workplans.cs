// Stand-in for the kiosk's back-end server: EventWorkplans beyond the generic set routes: shift ids
// for new shifts, and Service.CanChange {WorkplansUpdates: [{id, content}]} (the shape
// SettingsWorkplansViewModel builds its updates in) -> {CanChange, value: [{Id, CanChange, Events}]}:
// a workplan cannot change while events still to come on its weekdays (old or new DaysOfWeek,
// Sunday 1 .. Saturday 64) hold open parties; Events lists those events.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void WorkplansArea()
        {
            AfterWrite("EventWorkplans", change => NumberShifts(change, "WorkplanShifts"));

            Map("POST", @"EventWorkplans/Service\.CanChange", Scope.Venue, c =>
            {
                var venue = c.Venue;
                var zone = VenueZone(venue);
                var now = DateTimeOffset.UtcNow;
                var results = new JArray();
                foreach (var update in (c.Json["WorkplansUpdates"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    string id = (string)(update["id"] ?? update["Id"]);
                    var content = update["content"] as JObject ?? update;
                    int days = ((int?)Find(venue, "EventWorkplans", id)?["DaysOfWeek"] ?? 0) | ((int?)content["DaysOfWeek"] ?? 0);
                    var events = venue.Rows("VenueEvents").Where(e => DateOf(e["EventDateTime"]) is DateTimeOffset at
                            && (DateOf(e["EventEndDateTime"]) ?? at) >= now
                            && (days & (1 << (int)ZoneTime(zone, at, at.Offset).DayOfWeek)) != 0
                            && venue.Rows(PartiesSet).Any(p => SameKey(p["EventId"], Id(e)) && !IsClosed(p)))
                        .Select(e => Id(e)).ToList();
                    results.Add(new JObject(new JProperty("Id", id), new JProperty("CanChange", events.Count == 0), new JProperty("Events", new JArray(events))));
                }
                return new JObject(new JProperty("CanChange", results.All(r => (bool)r["CanChange"])), new JProperty("value", results));
            });
        }
    }
}
