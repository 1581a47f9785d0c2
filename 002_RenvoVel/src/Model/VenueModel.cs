using System;

namespace RenvoVel.Model
{
    /// <summary>
    /// A venue as listed by the venue gateway. VenueOpenApiUrl is the venue server's address.
    /// </summary>
    public class VenueModel
    {
        public Guid Id { get; set; }

        public Guid VenueId { get; set; }

        public string VenueName { get; set; }

        public string DataCenterName { get; set; }

        public string VenueOpenApiUrl { get; set; }

        public string HybridClientVersion { get; set; }
    }
}
