// Stand-in for the kiosk's back-end server: api/VenueDevices/KeepAlive (KioskModel.PostKeepAlive,
// NetworkStatusViewModel). Keeps each device's last report {Type, DeviceId, LiveSalesman,
// BatteryInformation, AppVersion, OsInformation} by DeviceId, stamped with LastKeepAliveDateTime,
// and answers the stored row.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void DevicesArea()
        {
            Map("POST", "api/VenueDevices/KeepAlive", Scope.Venue, c =>
            {
                var report = (JObject)c.Json.DeepClone();
                string deviceId = (string)report["DeviceId"];
                if (string.IsNullOrEmpty(deviceId))
                {
                    throw Error(400, "The DeviceId is missing.");
                }
                report.Remove("Id");
                report["LastKeepAliveDateTime"] = Stamp();
                var stored = c.Venue.Rows("VenueDevices").FirstOrDefault(r => (string)r["DeviceId"] == deviceId);
                return stored == null ? Insert(c.Venue, "VenueDevices", report, c) : Update(c.Venue, "VenueDevices", stored, report, c);
            });
        }
    }
}
