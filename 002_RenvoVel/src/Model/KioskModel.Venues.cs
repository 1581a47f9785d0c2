/*
 * Venue and table operations for the kiosk, each sending a request through KioskServer and handing
 * back the server's reply. SwitchVenue and CreateNewVenue call KioskServer.RedirectServer before
 * posting. EmployeeLogin and the table calls do not redirect, so they run against whatever
 * KioskServer setup is in place when they are called. A successful SwitchVenue also updates shared
 * Data state (employee id, hub status).
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using RenvoVel.Server;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        /// <summary>
        /// Switches the kiosk to the given venue. Returns true when offline without force, or once
        /// the service accepts the switch; returns false when the call throws or returns null, and
        /// null when the service reports "Error" (access denied).
        /// </summary>
        internal bool? SwitchVenue(dynamic selectedVenue, bool force = false)
        {
            var venueId = selectedVenue.VenueId;
            var dataCenterName = selectedVenue.DataCenterName;
            string url = (string)selectedVenue.VenueOpenApiUrl;

            // The redirect runs before the offline check, so the kiosk points at the selected
            // venue's URL even when it returns early without contacting the service.
            KioskServer.RedirectServer(url);

            if (!force
                && Data.Globals.IsOfflineMode == true)
            {
                return true;
            }

            var jObject = JObject.FromObject(new { venue = new { venueId, dataCenterName } });
            dynamic result = null;

            try
            {
                // Any exception is swallowed here and leaves result null, which the next check
                // turns into a false return.
                result = KioskServer.Post("OfficeVenues/Service.SwitchVenue", jObject);
            }
            catch (Exception)
            {
                
            }

            if (result == null)
            {
                return false;
            }

            if (result.Status ==  "Error")
            {
                // Returning null rather than false lets callers tell a refused switch apart from a
                // failed or empty call.
                return null;
            }

            if (result.EmployeeId != null)
            {
                Data.System.EmployeeId = (Guid)result.EmployeeId;
            }

            // The hub is joined with Data.VenueGuid, not the venueId read from selectedVenue.
            KioskServer.ConnectSignalR(Data.VenueGuid.ToString());
            Data.Globals.HubStatus = KioskServer.HubStatus;

            return true;
        }
        internal object CreateNewVenue(dynamic newVenue)
        {
            KioskServer.RedirectServer(KioskServer.VenueGatewayUrl);

            var venueName = newVenue.NewVenueName;
            var dataCenter = newVenue.NewVenueDataCenter;
            var culture = newVenue.NewVenueCulture;
            var timeZone = newVenue.NewVenueTimeZone;
            var ownerName = newVenue.NewVenueOwnerName;

            // Every new venue request asks for startOfflineMode = true.
            var jObject = JObject.FromObject(new { venue = new { venueName, dataCenter, culture, timeZone, ownerName, startOfflineMode = true } });

            var result = KioskServer.Post("OfficeVenues/Service.RequestVenueCreate", jObject);

            return result;
        }

        internal object EmployeeLogin(JObject content)
        {
            var result = KioskServer.Post("OfficeVenues/Service.EmployeeLogin", content);
            return result;
        }

        internal object GetTables()
        {
            var url = string.Format(TablesUrl);
            dynamic result = KioskServer.Get(url);

            // The dynamic GET reply is turned into a JArray, then deserialized with the class's
            // jsonSerializer into a list of VenueTableModel.
            JArray jArrayResult = ToJArray(result);
            var tableResult = ((JToken)jArrayResult).ToObject<List<VenueTableModel>>(jsonSerializer);

            return tableResult;
        }
        internal object PostTable(JObject content)
        {
            var result = KioskServer.Post(TablesUrl, content);
            return result;
        }
    }
}
