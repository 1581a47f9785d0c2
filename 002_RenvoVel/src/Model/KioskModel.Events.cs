/*
 * The set of methods in this class bridges the UI client and the data facility. 
 * All methodes accessing data 
 * 
*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RenvoVel.Helpers; 

using RenvoVel.Server;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        #region --------------- RenvoVel Data API -------------

        /// <summary>
        /// Connects the UI to the data services, using the local Data cache for employees and
        /// metadata and KioskServer for remote event and party records. Employees are filtered and
        /// sorted in memory. Remote reads build a URL and deserialize the JSON with jsonSerializer.
        /// SerializerHelper.Map then copies the values onto a DTO, and each of the three event
        /// times goes through ToVenueOffset. Post and Put pass JSON content through unchanged,
        /// while the calendar query turns raw per-status counts into four grouped totals per event.
        /// </summary>
        internal List<EmployeeDTO> GetEmployees(long employeeGroupMask)
        {
            var items = Data.Employees.AsQueryable();

            // Each set bit in the mask adds another Where, so with several bits an employee must
            // hold every matching permission, and a zero mask keeps all employees. A permission
            // counts as granted when the character at that position of Permissions is "Y".
            if ((employeeGroupMask & EmployeeGrpMask.Employees) > 0) 
                items = items.Where(x => x.Permissions[(int)KeyBitPositions.EmployeeAccess].ToString() == "Y");
            if ((employeeGroupMask & EmployeeGrpMask.TravelAgent) > 0)
                items = items.Where(x => x.Permissions[(int)KeyBitPositions.TransportAgentAccess].ToString() == "Y");
            if ((employeeGroupMask & EmployeeGrpMask.Managers) > 0)
                items = items.Where(x => x.Permissions[(int)KeyBitPositions.ManagersAccess].ToString() == "Y");

            // ToList runs the whole query at this point, so the returned list is a snapshot sorted
            // by Name.
            return items.OrderBy(x => x.Name).ToList();
        }

        internal EventDTO GetEvent(Guid Id)
        {
            // Event URLs take the form EventsUrl(id), the same shape PutEvent builds.
            var url = string.Format("{0}({1})", EventsUrl, Id);
            var obj = KioskServer.Get(url);
            var model = ((JToken)obj).ToObject<EventModel>(jsonSerializer);
            var eventDTO = new EventDTO();
            SerializerHelper.Map(model, eventDTO);
            // GetEventByDate and SetEventDtoFromModel repeat this mapping and time adjustment.
            eventDTO.EventDateTime = ToVenueOffset(eventDTO.EventDateTime, ignoreOffset: false);
            eventDTO.EventStartDateTime = ToVenueOffset(eventDTO.EventStartDateTime, ignoreOffset: false);
            eventDTO.EventEndDateTime = ToVenueOffset(eventDTO.EventEndDateTime, ignoreOffset: false);
            // The ModifiedBy id is resolved against the cached employees and gives null when no
            // employee matches.
            if (model.ModifiedBy != null) 
                eventDTO.ModifiedBy = Data.Employees.FirstOrDefault(x => x.Id == model.ModifiedBy);
            return eventDTO;
        }

        internal Object PostEvent(JObject content)
        {
            return KioskServer.Post(EventsUrl, content);
        }

        internal Object PutEvent(Guid id,JObject content)
        {
            var url = string.Format(EventsUrl + "({0})", id);
            return KioskServer.Put(url, content);
        }

        
        internal object GetCalendarInfo(DateTime time)
        {
            // Unlike the returned event times, the input uses ToVenueOffset's default
            // ignoreOffset, and .Value assumes the result is not null.
            var date = ToVenueOffset(time);
            var time1 = date.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");
            // The range runs from the given instant up to, and not including, one month later. For
            // example, 2024-03-01T00:00 gives an end of 2024-04-01T00:00 for the "lt" filter.
            var time2 = date.Value.AddMonths(1).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");
            // The zzz offset can contain '+', so both bounds go through EncodeUrl before they are
            // placed in the filter.
            var url = string.Format(@"{0}/Service.CalendarInfo?$filter=EventDateTime ge {1} and EventDateTime lt {2}", EventsUrl, EncodeUrl(time1), EncodeUrl(time2));

            var obj = KioskServer.Get(url);
            JArray array = ToJArray(obj);
            var model = array.ToObject<List<CalendarEventDTO>>(jsonSerializer);

            foreach (var item in model)
            {
                item.EventDateTime = ToVenueOffset(item.EventDateTime, ignoreOffset: false);
                item.EventStartDateTime = ToVenueOffset(item.EventStartDateTime, ignoreOffset: false);
                item.EventEndDateTime = ToVenueOffset(item.EventEndDateTime, ignoreOffset: false);
                // A left join keeps every party status from metadata, with Count 0 where the event
                // has no entry for it. For example, statuses A, B and C with only B=3 reported
                // give A=0, B=3, C=0.
                var ss = from m in Data.Metadata.PartyStatuses
                         join sc in item.Statuses on m.Id equals sc.StatusId into j
                         from a in j.DefaultIfEmpty()
                         select new StatusCountDTO()
                         {
                             Status = m,
                             StatusId = m.Id,
                             Count = a != null ? a.Count : 0
                         };
                // The four groups come in a fixed order: standby; reserved, invited and without
                // table; done; canceled and no-show. Because ss is a lazy query, it runs again for
                // each group.
                item.CalendarStatuses = new List<CalendarStatusesDTO>()
                         {
                             GroupStatuses(ss, PartyStatuses.Standby),
                             GroupStatuses(ss, PartyStatuses.Reserved, PartyStatuses.Invited, PartyStatuses.WithoutTable),
                             GroupStatuses(ss, PartyStatuses.Done),
                             GroupStatuses(ss, PartyStatuses.Canceled, PartyStatuses.NoShow)
                         };
            }
            return model;
        }

        private CalendarStatusesDTO GroupStatuses(IEnumerable<StatusCountDTO> scDTO, params int[] statuses)
        {
            // StatusId.Value throws if a status id is null.
            var grp = scDTO.Where(x => statuses.Contains(x.StatusId.Value));
            // Sum adds up the counts in the group. DisplayStatus is the Status of the first id
            // passed, for example Reserved for the second group, or null if that id is not in the
            // metadata.
            return new CalendarStatusesDTO()
            {
                Details = grp,
                Sum = grp.Sum(x => x.Count),
                DisplayStatus = grp.Where(x => x.StatusId == statuses.FirstOrDefault()).Select(x => x.Status).FirstOrDefault(),
            };
        }

        internal Object GetEventByDate(DateTime? date)
        {
            // A null date returns null and makes no server call.
            if (date == null) return null;
            var dt = ToVenueOffset(date).Value;
            // Removing TimeOfDay moves the value to midnight of the venue-offset day, so the range
            // covers exactly one day.
            dt = dt.Subtract(dt.TimeOfDay);
            var from = dt.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");
            // The end of the range is the next midnight, which the "lt" filter leaves out.
            var to = dt.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz");
            var url = string.Format(@"{0}?$filter=EventStartDateTime ge {1} and EventStartDateTime lt {2}", EventsUrl, EncodeUrl(from), EncodeUrl(to));
            var obj = KioskServer.Get(url);
            JArray array = ToJArray(obj);

            // An empty day gives null, and when there are several events only the first one
            // returned is used.
            if (array.Count == 0) return null;
            var model = array.FirstOrDefault().ToObject<EventModel>(jsonSerializer);
            var eventDTO = new EventDTO();
            SerializerHelper.Map(model, eventDTO);
            eventDTO.EventDateTime = ToVenueOffset(eventDTO.EventDateTime, ignoreOffset: false);
            eventDTO.EventStartDateTime = ToVenueOffset(eventDTO.EventStartDateTime, ignoreOffset: false);
            eventDTO.EventEndDateTime = ToVenueOffset(eventDTO.EventEndDateTime, ignoreOffset: false);
            if (model.ModifiedBy != null) eventDTO.ModifiedBy = Data.Employees.FirstOrDefault(x => x.Id == model.ModifiedBy);
            return eventDTO;
        }

        internal void CreateEventFromWorkplan(EventDTO e, WorkplanDTO wp, DateTime date)
        {
            // Only the calendar day of date is used, and its time is discarded.
            date = date.Subtract(date.TimeOfDay);
            e.EventShifts = new List<EventShiftDTO>();
            SerializerHelper.Map(wp,e);

            // Need to regenerate the guids for the shifts else we'll have duplicates each iteration
            e.Id = Guid.NewGuid();
            // IsNew marks the event as not yet saved.
            e.IsNew = true;
            e.EventDateTime = ToVenueOffset(date);
            // Each boundary is the event date plus the time of day from the workplan value, and
            // the casts throw if the value is null. For example, a workplan running 18:00 to 02:00
            // on 5 March gives an end of 02:00 on 5 March, which the check below moves to 6 March.
            e.EventStartDateTime = e.EventDateTime.Value + ((DateTimeOffset)e.EventStartDateTime).DateTime.TimeOfDay;
            e.EventEndDateTime = e.EventDateTime.Value + ((DateTimeOffset)e.EventEndDateTime).DateTime.TimeOfDay;
            if (e.EventEndDateTime <= e.EventStartDateTime) // go beyond midnight 
                e.EventEndDateTime = e.EventEndDateTime.Value.AddDays(1);


            foreach (var item in wp.WorkplanShifts)
            {
                var shift = new EventShiftDTO();
                // Each workplan shift is copied with EventShiftId and Workplan passed to Map, and
                // then receives a new id so repeated calls never reuse shift ids.
                SerializerHelper.Map(item, shift, "EventShiftId", "Workplan");
                shift.EventShiftId = Guid.NewGuid();
                e.EventShifts.Add(shift);
            }
        }

        /// <summary>
        /// This applies the same mapping, time adjustment and ModifiedBy lookup as GetEvent, but to
        /// a model and dto that the caller supplies.
        /// </summary>
        internal void SetEventDtoFromModel(EventDTO dto, EventModel model)
        {
            SerializerHelper.Map(model, dto);
            dto.EventDateTime = ToVenueOffset(dto.EventDateTime, ignoreOffset: false);
            dto.EventStartDateTime = ToVenueOffset(dto.EventStartDateTime, ignoreOffset: false);
            dto.EventEndDateTime = ToVenueOffset(dto.EventEndDateTime, ignoreOffset: false);
            if (model.ModifiedBy != null) dto.ModifiedBy = Data.Employees.FirstOrDefault(x => x.Id == model.ModifiedBy);
        }

        #endregion


        #region --------------- Party API -------------

        internal PartyDTO GetParty(Guid Id)
        {
            var url = string.Format("{0}({1})", PartiesUrl, Id);
            var obj = KioskServer.Get(url);
            var model = ((JToken)obj).ToObject<PartyModel>(jsonSerializer);
            var partyDTO = new PartyDTO();
            // The copy from the model is done by SetPartyDtoFromModel, so all party mapping goes
            // through that one place.
            SetPartyDtoFromModel(partyDTO, model);
            return partyDTO;
        }

        internal Object PostParty(JObject content)
        {
            return KioskServer.Post(PartiesUrl, content);
        }

        internal Object PutParty(Guid id, JObject content)
        {
            // Party URLs take the form PartiesUrl(id), matching GetParty.
            var url = string.Format(PartiesUrl + "({0})", id);
            return KioskServer.Put(url, content);
        }

        #endregion

    }
}
