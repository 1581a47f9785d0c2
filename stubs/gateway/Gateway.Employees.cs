// Stand-in for the kiosk's back-end server: VenueEmployees beyond the generic set routes (the grid's
// filters, IsActive ne true matching null, come from the OData core): the audit trail of PUTs and
// Service.Merge, which folds one employee into another and moves the patrons and parties that name it.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void EmployeesArea()
        {
            AuditTrail("VenueEmployees");

            Map("POST", @"VenueEmployees/Service\.Merge", Scope.Venue, c => MergeRecords(c, "VenueEmployees", (fromId, intoId) =>
            {
                foreach (var patron in c.Venue.Rows("Patrons").Where(p => SameKey(p["PromoterId"], fromId)).ToList())
                {
                    Update(c.Venue, "Patrons", patron, new JObject(new JProperty("PromoterId", intoId)), c);
                }
                foreach (var party in c.Venue.Rows(PartiesSet).ToList())
                {
                    var diff = new JObject(new[] { "ReferredById", "BookedById", "TableServerId" }.Where(f => SameKey(party[f], fromId)).Select(f => new JProperty(f, intoId)));
                    if (diff.HasValues)
                    {
                        Update(c.Venue, PartiesSet, party, diff, c);
                    }
                }
            }));
        }
    }
}
