// Stand-in for the kiosk's back-end server: the venue gateway calls (OfficeVenues list,
// Service.RequestVenueCreate, Service.SwitchVenue). Each venue it creates keeps its own sets and is
// served under <base>v/<venueId>/, the VenueOpenApiUrl it reports.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void VenuesArea()
        {
            Map("GET", "OfficeVenues", Scope.Root, c => Collection(c, null, "OfficeVenues", Venues.Values.Select(v => OfficeVenue(c, v))));

            Map("POST", @"OfficeVenues/Service\.RequestVenueCreate", Scope.Root, c =>
            {
                var venue = c.Json["venue"] as JObject ?? new JObject();
                string name = (string)venue["venueName"], culture = (string)venue["culture"], timeZone = (string)venue["timeZone"];
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(culture) || string.IsNullOrWhiteSpace(timeZone))
                {
                    return new JObject(new JProperty("PrivateCode", "GeneralError"));
                }
                var data = new VenueData { VenueId = Guid.NewGuid() };
                data.Office = new JObject(
                    new JProperty("Id", Guid.NewGuid().ToString()),
                    new JProperty("VenueId", data.VenueId.ToString()),
                    new JProperty("VenueName", name.Trim()),
                    new JProperty("DataCenterName", (string)venue["dataCenter"]),
                    new JProperty("OwnerName", (string)venue["ownerName"]),
                    new JProperty("StartOfflineMode", (bool?)venue["startOfflineMode"]),
                    new JProperty("CreatedDateTime", Stamp()));
                Venues[data.VenueId] = data;
                // Section 0 holds the venue settings the kiosk needs first: item 1 the culture,
                // item 2 the Windows time zone id (KioskModel.ToVenueOffset).
                InsertMetadata(data, "0", new JObject(new JProperty("ItemId", 1L), new JProperty("ItemName", "Culture"), new JProperty("ItemValue", culture), new JProperty("ItemOrder", 1), new JProperty("IsSystem", true)), c);
                InsertMetadata(data, "0", new JObject(new JProperty("ItemId", 2L), new JProperty("ItemName", "TimeZone"), new JProperty("ItemValue", timeZone), new JProperty("ItemOrder", 2), new JProperty("IsSystem", true)), c);
                // The owner is the venue's first employee, linked to the account that created it.
                Insert(data, "VenueEmployees", new JObject(
                    new JProperty("Name", (string)venue["ownerName"] ?? c.Phone),
                    new JProperty("PhoneNumber", c.Phone),
                    new JProperty("IsActive", true),
                    // Every right (Y) at each of the 130 positions of the kiosk's permission string.
                    new JProperty("Permissions", new string('Y', 130))), c);
                Log("Venue created: " + name + " (" + data.VenueId + ")");
                return new JObject(new JProperty("PrivateCode", "VenueCreated"), new JProperty("VenueId", data.VenueId.ToString()));
            });

            Map("POST", @"OfficeVenues/Service\.SwitchVenue", Scope.Any, c =>
            {
                string id = (string)c.Json["venue"]?["venueId"];
                if (!Guid.TryParse(id ?? "", out var venueId) || !Venues.TryGetValue(venueId, out var data) || (c.Venue != null && c.Venue != data))
                {
                    throw Error(404, "Venue " + id + " not found.");
                }
                var result = new JObject(new JProperty("Status", "ok"), new JProperty("VenueId", data.VenueId.ToString()));
                var employee = data.Rows("VenueEmployees").FirstOrDefault(e => (string)e["PhoneNumber"] == c.Phone && (bool?)e["IsActive"] != false);
                if (employee != null)
                {
                    result["EmployeeId"] = Id(employee);
                }
                return result;
            });
        }

        /// <summary>The OfficeVenues row of a venue, with its address seen from the caller's side.</summary>
        JObject OfficeVenue(Call c, VenueData venue)
        {
            var row = (JObject)venue.Office.DeepClone();
            row["VenueOpenApiUrl"] = c.BaseUrl + "v/" + venue.VenueId + "/";
            row["HybridClientVersion"] = ClientVersion;
            return row;
        }
    }
}
