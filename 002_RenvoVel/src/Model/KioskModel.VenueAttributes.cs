/*
 * Fetches every venue attribute from VenueAttributesUrl without filter or paging and maps each one
 * onto a VenueAttributeDTO. Each DTO's Tables holds its own list of table ids, built from the
 * model's list.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenvoVel.Server;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    internal partial class KioskModel : IDisposable
    {
        internal object GetVenueAttributes()
        {
            var url = String.Format("{0}", VenueAttributesUrl);
            dynamic result = KioskServer.Get(url);

            var json = (JArray)ToJArray(result);

            var list = new List<VenueAttributeDTO>();

            foreach (var venueAttribute in json.ToObject<List<VenueAttributeModel>>(jsonSerializer))
            {
                var venueAttributeDTO = new VenueAttributeDTO();
                // Tables is named in the Map call and then set on its own line as a new List, so
                // the DTO and model do not share one list instance.
                SerializerHelper.Map(venueAttribute, venueAttributeDTO, "Tables");
                venueAttributeDTO.Tables = new List<Guid?>(venueAttribute.Tables);

                list.Add(venueAttributeDTO);
            }

            return list;
        }
    }
}
