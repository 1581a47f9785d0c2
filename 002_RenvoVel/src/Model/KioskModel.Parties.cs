namespace RenvoVel.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Helpers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Server;

    /// <summary>
    /// The kiosk model.
    /// </summary>
    internal partial class KioskModel : IDisposable
    {
        #region Common methods

        /// <summary>
        /// The get party activities.
        /// </summary>
        /// <param name="entityId">
        /// The entity id.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <param name="skip">
        /// The skip.
        /// </param>
        /// <param name="take">
        /// The take.
        /// </param>
        /// <returns>
        /// All matched party activities between skip and take.
        /// </returns>
        internal List<PartyActivityDTO> GetPartyActivities(Guid? entityId, out int? count, int? skip, int? take)
        {
            // Count is reset first so that a failed request never leaves the previous value in
            // place.
            count = 0;
            string relationActivitiesUrl = string.Format("{0}({1})/PartyActivities", this.PartiesUrl, entityId);
            // Ordering by time and then id gives a stable order, so skip/top pages do not overlap
            // or drop rows when times tie.
            relationActivitiesUrl += string.Format("?$orderby=ActivityDateTime,ActivityId&$skip={0}&$top={1}&$count=true", skip, take);
            dynamic partyActivities = KioskServer.Get(relationActivitiesUrl);
            JArray pasArray = ToJArray(partyActivities);
            // The total comes from "@odata.count", which the server returns because the query asks
            // for $count=true; paging relies on it, not on the page size.
            count = (int)partyActivities["@odata.count"];
            var activities = new List<PartyActivityDTO>();
            PartyActivityDTO newItem;
            foreach (var pa in pasArray.ToObject<List<PartyActivityModel>>(this.jsonSerializer))
            {
                newItem = new PartyActivityDTO();
                SerializerHelper.Map(pa, newItem);
                if (pa.ActivityId != null)
                {
                    // The activity name is looked up in cached metadata; an unknown id leaves the
                    // name null rather than failing.
                    newItem.ActivityName = this.Data.Metadata.PartyActivities.Where(x => x.Id == pa.ActivityId).Select(x => x.Name).FirstOrDefault();
                }

                activities.Add(newItem);
            }

            return activities;
        }

        #endregion Common methods

        #region Party Search Bubble methods

        /// <summary>
        /// The get parties for search bubble grid.
        /// </summary>
        /// <param name="eventId">
        /// The event id.
        /// </param>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <param name="date">
        /// The date.
        /// </param>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <param name="orderBy">
        /// The order by.
        /// </param>
        /// <param name="skip">
        /// The skip.
        /// </param>
        /// <param name="take">
        /// The take.
        /// </param>
        /// <returns>
        /// All matched parties by filter between skip and take.
        /// </returns>
        internal List<PartyDTO> GetPartiesForGrid(ref Guid? eventId, ref int? count, DateTime? date, string filter, string orderBy, int? skip, int? take)
        {
            List<PartyDTO> result = new List<PartyDTO>();
            count = 0;
            string url = null;
            dynamic resp = null;

            // Without a date there is no day to search, so an empty list is returned with a count
            // of 0.
            if (date == null)
            {
                return result;
            }

            if (eventId == null)
            {
                DateTimeOffset? fromOffset = this.ToVenueOffset(date);
                // Round-trip format keeps the venue offset (zzz) so the server compares against
                // venue-local midnight, not UTC midnight.
                string firstOffsetUtcString = fromOffset.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");
                // The window ends at the next midnight, which the strict "lt" below leaves out.
                DateTimeOffset? toOffset = fromOffset.Value.AddDays(1);
                string secondOffsetUtcString = toOffset.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");

                url = string.Format("{0}?$filter=EventStartDateTime ge {1} and EventStartDateTime lt {2}&$select=Id", this.EventsUrl, this.EncodeUrl(firstOffsetUtcString), this.EncodeUrl(secondOffsetUtcString));
                resp = KioskServer.Get(url);
                JArray eventsO = ToJArray(resp);
                // No event on that day means no parties; the count stays 0.
                if (eventsO.Count == 0)
                {
                    return result;
                }

                // When several events fall on the date, only the first returned is used; the
                // chosen id is written back through the ref parameter so later pages reuse it.
                eventId = (from x in eventsO select (Guid?)x["Id"]).FirstOrDefault();
                if (eventId == null)
                {
                    return result;
                }
            }

            // The filter text is URL-encoded but orderBy is inserted as given, so callers must
            // pass an orderBy that is already valid in a URL.
            url = string.Format("{0}({1})/Parties?$select=Id,Title,PartyStatusId,Size,Notes,Spending,MinimumSpending,ExpectedDateTime,ReferredByName,Tables,Flag{2}{3}&$skip={4}&$top={5}&$count=true", this.EventsUrl, eventId, filter != null ? "&$filter=" + this.EncodeUrl(filter) : string.Empty, orderBy != null ? "&$orderby=" + orderBy : string.Empty, skip, take);
            resp = KioskServer.Get(url);
            JArray partiesO = ToJArray(resp);

            count = (int)resp["@odata.count"];
            foreach (PartyModel pm in partiesO.ToObject<List<PartyModel>>(this.jsonSerializer))
            {
                PartyDTO toAdd = new PartyDTO();
                SetPartyDtoFromModel(toAdd, pm);
                result.Add(toAdd);
            }

            return result;
        }

        /// <summary>
        /// The get future parties for search bubble grid.
        /// </summary>
        /// <param name="count">
        /// The count.
        /// </param>
        /// <param name="filter">
        /// The filter.
        /// </param>
        /// <param name="orderBy">
        /// The order by.
        /// </param>
        /// <param name="skip">
        /// The skip.
        /// </param>
        /// <param name="take">
        /// The take.
        /// </param>
        /// <returns>
        /// All matched parties by filter between skip and take.
        /// </returns>
        internal List<PartyDTO> GetFuturePartiesForGrid(ref int? count, string filter, string orderBy, int? skip, int? take)
        {
            // "From now on" uses the kiosk's local clock converted to the venue offset.
            DateTimeOffset? fromOffset = this.ToVenueOffset(DateTime.Now);
            string fromOffsetUtcString = fromOffset.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");

            // The caller's filter is joined to the date condition with "and", so it must be a bare
            // expression without "$filter=". Without an orderBy, results are sorted by
            // ExpectedDateTime.
            string url = string.Format("EventParties?$filter=ExpectedDateTime ge {0}{1}&$orderby={2}&$skip={3}&$top={4}&$select=Id,Title,PartyStatusId,Size,Notes,Spending,MinimumSpending,ExpectedDateTime,ReferredById,ReferredByName,Tables,Flag&$count=true", this.EncodeUrl(fromOffsetUtcString), filter != null ? " and " + this.EncodeUrl(filter) : string.Empty, orderBy != null ? orderBy : "ExpectedDateTime", skip, take);
            dynamic resp = KioskServer.Get(url);
            JArray partiesO = ToJArray(resp);

            count = (int)resp["@odata.count"];
            var result = new List<PartyDTO>();
            foreach (PartyModel pm in partiesO.ToObject<List<PartyModel>>(this.jsonSerializer))
            {
                PartyDTO toAdd = new PartyDTO();
                SetPartyDtoFromModel(toAdd, pm);
                result.Add(toAdd);
            }

            return result;
        }

        #endregion Party Search Bubble methods

        #region Live Parties methods

        /// <summary>
        /// The get parties for live.
        /// </summary>
        /// <param name="eventId">
        /// The event id.
        /// </param>
        /// <returns>
        /// All parties matched by event.
        /// </returns>
        internal object GetPartiesForLive(Guid? eventId)
        {
            List<PartyDTO> result = new List<PartyDTO>();
            // A null event returns an empty list without calling the server.
            if (eventId == null)
            {
                return result;
            }

            // This call has no $skip or $top, so it returns every party of the event, ordered by
            // expected time.
            string url = string.Format("{0}({1})/Parties?$orderby=ExpectedDateTime", this.EventsUrl, eventId);
            dynamic resp = KioskServer.Get(url);
            JArray partiesO = ToJArray(resp);
            foreach (PartyModel pm in partiesO.ToObject<List<PartyModel>>(this.jsonSerializer))
            {
                PartyDTO toAdd = new PartyDTO();
                SetPartyDtoFromModel(toAdd, pm);
                result.Add(toAdd);
            }

            return result;
        }
        #endregion Live Parties methods
    }
}
