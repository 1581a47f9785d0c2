using System;

namespace RenvoVel.Model
{
    /// <summary>
    /// The device's record, shared by all venues and kept in the system file at the root of the
    /// local folder.
    /// </summary>
    public class SystemModel
    {
        public SystemModel()
        {
        }

        /// <summary>
        /// Starts a new session from the device's registration: the phone number, the device token
        /// and the culture are kept; the login token, employee, venue and offline time are not.
        /// </summary>
        public SystemModel(SystemModel system)
        {
            if (system == null)
                return;

            PhoneNumber = system.PhoneNumber;
            TokenJWT = system.TokenJWT;
            CultureInfo = system.CultureInfo;
        }

        public string PhoneNumber { get; set; }

        public string TokenJWT { get; set; }

        public string Token { get; set; }

        public string CultureInfo { get; set; }

        public Guid? EmployeeId { get; set; }

        public VenueModel SelectedVenue { get; set; }

        public DateTimeOffset? OfflineTimeStamp { get; set; }
    }
}
