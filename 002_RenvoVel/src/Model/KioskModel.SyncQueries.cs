/*
 * Syncs cached lists and builds server queries for the kiosk. Downloaded lists are merged by Id
 * into a cached file on a background task, under the shared Locker, and dated types are trimmed to
 * items after a cutoff. Each file type string picks its progress title, OData-style filter
 * fragment, expand clause and base URL. GetEvent returns the live event starting on a venue day,
 * or a new one built from a matching workplan. GetPastParties loads one event and its parties from
 * the server into the live collections.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using RenvoVel.Helpers;
using RenvoVel.Server;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        private void SaveUpdateListModel<T>(List<T> mList, string fileType, DateTimeOffset? time)
        {
            // Runs detached and is not awaited, so callers return before the file is written; the
            // lock keeps it from interleaving with other code that locks Locker.
            Task.Run(() =>
            {
                lock (Locker)
                {
                    var file = LoadFromFile<List<T>>(fileType);
                    // If the cached file cannot be loaded, the incoming list is dropped and
                    // nothing is saved.
                    if (file == null)
                        return;
                    foreach (var model in mList)
                    {
                        // Matches by the runtime Id property of each item, so T must expose Id. An
                        // unmatched item is appended, and a matched one has the incoming values
                        // mapped onto the cached entry.
                        var f = file.Where(m => ((dynamic)m).Id == ((dynamic)model).Id).FirstOrDefault();
                        if (f == null)
                            file.Add(model);
                        else
                            SerializerHelper.Map(model, f);
                    }

                    // Only Party, Event, Order and SystemNotification are trimmed, keeping items
                    // strictly later than time. Other types keep every merged item.
                    if (time != null)
                    {
                        if (fileType == FileTypes.Party)
                            file = file.Where(m => ((dynamic)m).ExpectedDateTime > time).ToList();
                        else if (fileType == FileTypes.Event)
                            file = file.Where(m => ((dynamic)m).EventDateTime > time).ToList();
                        else if (fileType == FileTypes.Order)
                            file = file.Where(m => ((dynamic)m).OpenDateTime > time).ToList();
                        else if (fileType == FileTypes.SystemNotification)
                            file = file.Where(m => ((dynamic)m).CreatedDateTime > time).ToList();
                    }
                    SaveToFile<List<T>>(file);
                }
            });
        }

        private string GetSyncTitle(string fileType)
        {
            if (fileType == FileTypes.Party)
                return ResourcesHelper.Get("Dict_Reservations");
            else if (fileType == FileTypes.Patron)
                return ResourcesHelper.Get("Dict_Patrons");
            else if (fileType == FileTypes.Event)
                return ResourcesHelper.Get("Dict_Events");
            else if (fileType == FileTypes.SystemNotification)
                return ResourcesHelper.Get("Dict_Notifications");
            else
                return ResourcesHelper.Get("Dict_PleaseWait");
        }

        private string GetFilter(string fileType, DateTimeOffset? modifiedDateTime, DateTimeOffset? time)
        {
            // A date filter is added only when modifiedDateTime is null or time is later than it.
            // With modified 10:00 and time 12:00 the clause is added; with time 09:00 an empty
            // string is returned.
            bool noFilter = modifiedDateTime == null ? true : time > modifiedDateTime;
            if (fileType == FileTypes.Party)
            {
                if (!noFilter)
                    return string.Empty;
                // The leading space and "and" mean this is joined onto an existing filter
                // expression. Parties use gt, while events and notifications use ge. The
                // offset-bearing timestamp goes through EncodeUrl before joining the URL.
                return ' ' + "and ExpectedDateTime gt " + EncodeUrl(time.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"));
            }
            else if (fileType == FileTypes.Event)
            {
                if (!noFilter)
                    return string.Empty;
                return ' ' + "and EventDateTime ge " + EncodeUrl(time.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"));
            }
            else if (fileType == FileTypes.SystemNotification)
            {
                if (!noFilter)
                    return string.Empty;
                return ' ' + "and CreatedDateTime ge " + EncodeUrl(time.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz"));
            }
            else
                return string.Empty;


        }

        private string GetExpand(string fileType)
        {
            // Only patrons request related notes, account history and summary in the same call.
            if (fileType == FileTypes.Patron)
                return "&$expand=PatronNotes,AccountHistory,Summary";
            return string.Empty;
        }

        private string GetBaseURL(string fileType)
        {
            if (fileType == FileTypes.Party)
                return PartiesUrl;
            else if (fileType == FileTypes.Patron)
                return PatronsUrl;
            else if (fileType == FileTypes.Tables)
                return TablesUrl;
            else if (fileType == FileTypes.Event)
                return EventsUrl;
            else if (fileType == FileTypes.SystemNotification)
                return SystemNotificationsUrl;
            else if (fileType == FileTypes.Employee)
                return EmployeesUrl;
            else if (fileType == FileTypes.VenueAttributes)
                return VenueAttributesUrl;
            else if (fileType == FileTypes.Layouts)
                return LayoutsUrl;
            else if (fileType == FileTypes.TableAreas)
                return TableAreasUrl;
            else if (fileType == FileTypes.Workplans)
                return WorkplansUrl;
            else
                throw new Exception("Set URL Type");
        }

        internal EventDTO GetEvent(DateTime time)
        {
            var queryTime = ToVenueOffset(time, true).Value;
            // Truncates to midnight in venue time, so the window runs from 00:00:00 of that day up
            // to, and not including, the next midnight.
            queryTime = queryTime.Subtract(queryTime.TimeOfDay);
            var toTime = queryTime.AddDays(1);

            // The first live event whose start falls within the venue day is reused, and no
            // workplan is consulted.
            var eventDto = Data.LiveEvents.FirstOrDefault(x => queryTime <= x.EventStartDateTime && x.EventStartDateTime < toTime);
            if (eventDto != null)
                return eventDto;

            // DaysOfWeek is a bit mask: Sunday is 1, Monday 2, Saturday 64. The day's own
            // workplan comes first, else the first whose days hold it, as in EventDetailsViewModel.
            double dow = Math.Pow(2, (int)time.DayOfWeek);
            // Ordering by a bool puts false before true. For Tuesday, dow is 4, so a workplan with
            // DaysOfWeek 4 ranks before one with 126. If none contains the bit, workplan is null.
            var workplan = Data.Workplans.Where(x => (x.DaysOfWeek & (int)dow) == dow).OrderBy(x => x.DaysOfWeek != dow).FirstOrDefault();
            eventDto = new EventDTO();
            CreateEventFromWorkplan(eventDto, workplan, time);
            // Marks the event as built locally rather than loaded from the server.
            eventDto.IsNew = true;

            return eventDto;
        }

        internal void GetPastParties(Guid eventId)
        {
            var query = string.Format("{0}({1})", EventsUrl, eventId);
            var jsonResult = KioskServer.Get(query);
            EventModel model = ((JToken)jsonResult).ToObject<EventModel>(jsonSerializer);

            var mDto = new EventDTO();
            SetEventDtoFromModel(mDto, model);
           
            // The event is added before the parties request. If that second call throws, the event
            // stays in LiveEvents without parties.
            Data.LiveEvents.Add(mDto);

            query = string.Format("{0}({1})/Parties", EventsUrl, eventId);
            jsonResult = KioskServer.Get(query);
            // The parties response passes through ToJArray before conversion, unlike the single
            // event above, which is cast straight to JToken.
            var tmpParties = ((JArray)ToJArray(jsonResult)).ToObject<List<PartyModel>>(jsonSerializer);
            foreach (var partyModel in tmpParties)
            {
                var partyDto = new PartyDTO();
                SetPartyDtoFromModel(partyDto, partyModel);
                Data.LiveParties.Add(partyDto);
            }
        }
    }
}
