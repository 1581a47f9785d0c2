// Stand-in for the kiosk's back-end server: the venue gateway calls (OfficeVenues list,
// Service.RequestVenueCreate, Service.SwitchVenue). Each venue it creates keeps its own sets and is
// served under <base>v/<venueId>/, the VenueOpenApiUrl it reports; it starts with the data every
// venue gets from the server: its settings, system metadata, owner and weekday workplans.
using System;
using System.Collections.Generic;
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
                foreach (var section in SystemMetadata)
                {
                    for (int i = 0; i < section.Value.Length; i++)
                    {
                        InsertMetadata(data, section.Key, new JObject(new JProperty("ItemId", section.Value[i].Id), new JProperty("ItemName", section.Value[i].Name), new JProperty("ItemOrder", i + 1), new JProperty("IsSystem", true)), c);
                    }
                }
                // A workplan for each weekday (DaysOfWeek Sunday 1 .. Saturday 64), 20:00 to 02:00
                // of the venue's clock (no offset: a template's times of day), with one shift.
                for (int day = 0; day < 7; day++)
                {
                    Insert(data, "EventWorkplans", new JObject(
                        new JProperty("Name", ((DayOfWeek)day).ToString()),
                        new JProperty("Title", ((DayOfWeek)day).ToString()),
                        new JProperty("DaysOfWeek", 1 << day),
                        new JProperty("EventStartDateTime", "2000-01-01T20:00:00"),
                        new JProperty("EventEndDateTime", "2000-01-01T02:00:00"),
                        new JProperty("WorkplanShifts", new JArray(new JObject(
                            new JProperty("Name", "Evening"),
                            new JProperty("StartTime", "20:00"),
                            new JProperty("EndTime", "02:00"),
                            new JProperty("KitchenCapacity", 99),
                            new JProperty("SeatDuration", "[{\"From\":1,\"To\":99,\"Value\":2.0}]"))))), c);
                }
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

        /// <summary>
        /// The system items every venue gets, of the sections whose item ids the kiosk names by
        /// constant (its Helpers GenderTypes 6, PartyStatuses 7, StageTypes 13), in the order of
        /// their ids.
        /// </summary>
        static readonly Dictionary<string, (long Id, string Name)[]> SystemMetadata = new Dictionary<string, (long Id, string Name)[]>
        {
            ["6"] = new[] { (1L, "Male"), (2L, "Female") },
            ["7"] = new[] { (1L, "Invited"), (2L, "Reserved"), (3L, "Arrived"), (4L, "Seated"), (5L, "Done"), (6L, "NoShow"), (7L, "Canceled"),
                (8L, "Standby"), (9L, "Pos"), (10L, "Entered"), (11L, "WithoutTable"), (99L, "Deleted") },
            ["13"] = new[] { (1L, "PreOrder"), (2L, "Ordered"), (3L, "Starters"), (4L, "Main"), (5L, "Dessert"), (6L, "Check"), (7L, "Paid"), (8L, "Done") }
        };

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
