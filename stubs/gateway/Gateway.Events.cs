// Stand-in for the kiosk's back-end server: VenueEvents beyond the generic set routes:
// VenueEvents(id)/Parties (the parties whose EventId is the event), Service.CalendarInfo (the events
// of a range, each with Statuses [{StatusId, Count}] of its parties) and shift ids for new shifts.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void EventsArea()
        {
            ChildSet("VenueEvents", "Parties", PartiesSet, "EventId");
            AfterWrite("VenueEvents", change =>
            {
                StampModifiedBy(change, "ModifiedBy");
                NumberShifts(change, "EventShifts");
            });

            Map("GET", @"VenueEvents/Service\.CalendarInfo", Scope.Venue, c => Collection(c, c.Venue, "VenueEvents", c.Venue.Rows("VenueEvents").Select(e =>
            {
                var row = (JObject)e.DeepClone();
                row["Statuses"] = new JArray(c.Venue.Rows(PartiesSet)
                    .Where(p => SameKey(p["EventId"], Id(e)) && p["PartyStatusId"]?.Type == JTokenType.Integer)
                    .GroupBy(p => (int)p["PartyStatusId"])
                    .OrderBy(g => g.Key)
                    .Select(g => new JObject(new JProperty("StatusId", g.Key), new JProperty("Count", g.Count()))));
                return row;
            })));
        }

        /// <summary>Gives each shift of a written event or workplan without an EventShiftId a new one, and an Order by position.</summary>
        static void NumberShifts(Change change, string field)
        {
            if (change.After?[field] is JArray shifts)
            {
                int order = 0;
                foreach (var shift in shifts.OfType<JObject>())
                {
                    order++;
                    if ((string)shift["EventShiftId"] == null)
                    {
                        shift["EventShiftId"] = Guid.NewGuid().ToString();
                    }
                    if (shift["Order"] == null || shift["Order"].Type == JTokenType.Null)
                    {
                        shift["Order"] = order;
                    }
                }
            }
        }
    }
}
