// Stand-in for the kiosk's back-end server: api/Notification/Send (KioskModel.PostNotificationSend),
// api/Notification/Logger (KioskModel.PostLog) and the check of a to-do item (ToDoLists(id) PUT with
// CheckedById, KioskModel.PutSystemNotification). Send {eventTime, parties: [party ids], TemplateId?
// (an item of metadata section 3, whose ItemValue's NotificationTemplate is the text), Text?} records
// one notification per party (with the party's contact patron and phone) and answers
// {Status: "ok", Count, Notifications: [the records]}; the SMS service itself is not rebuilt, so
// each message is written to the log.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        const string NotificationSet = "Notifications";

        [Area]
        void NotificationArea()
        {
            Map("POST", "api/Notification/Send", Scope.Venue, c =>
            {
                var body = c.Json;
                var partyIds = (body["parties"] as JArray)?.Select(p => (string)p).ToList();
                if (partyIds == null || partyIds.Count == 0)
                {
                    throw Error(400, "No parties to send to.");
                }
                string text = (string)body["Text"];
                var templateId = (long?)body["TemplateId"];
                if (templateId != null)
                {
                    var template = MetadataItem(c.Venue, "3", templateId.Value)
                        ?? throw Error(404, "Notification template " + templateId + " not found.");
                    text = text ?? (string)(Parse((string)template["ItemValue"] ?? "{}") as JObject)?["NotificationTemplate"];
                }
                if (string.IsNullOrWhiteSpace(text))
                {
                    throw Error(400, "The message has no Text and no template text.");
                }
                var parties = partyIds.Select(id => Find(c.Venue, "EventParties", id) ?? throw Error(404, "EventParties(" + id + ") not found.")).ToList();
                var sent = new JArray();
                foreach (var party in parties)
                {
                    var patron = Find(c.Venue, "Patrons", (string)party["ContactPatronId"] ?? (string)party["Patrons"]?.FirstOrDefault()?["PatronId"] ?? "");
                    var record = Insert(c.Venue, NotificationSet, new JObject(
                        new JProperty("PartyId", Id(party)),
                        new JProperty("PatronId", patron == null ? null : Id(patron)),
                        new JProperty("PhoneNumber", patron?["PhoneNumber"]),
                        new JProperty("EventTime", body["eventTime"]),
                        new JProperty("TemplateId", templateId),
                        new JProperty("Text", text),
                        new JProperty("SentByPhone", c.Phone),
                        new JProperty("Status", "sent")), c);
                    Log("Message to " + ((string)record["PhoneNumber"] ?? "party " + Id(party)) + ": " + text);
                    sent.Add(record);
                }
                return new JObject(new JProperty("Status", "ok"), new JProperty("Count", sent.Count), new JProperty("Notifications", sent));
            });

            Map("POST", "api/Notification/Logger", Scope.Venue, c =>
            {
                var entry = Insert(c.Venue, "Logs", c.Json, c);
                Log("Kiosk log: " + c.Json.ToString(Newtonsoft.Json.Formatting.None));
                return new JObject(new JProperty("Status", "ok"), new JProperty("Id", Id(entry)));
            });

            // Checking a to-do item names the checking employee and the time; clearing CheckedById clears both.
            AfterWrite("ToDoLists", change =>
            {
                if (change.Method == "DELETE" || change.Diff.Property("CheckedById") == null)
                {
                    return;
                }
                string employeeId = (string)change.After["CheckedById"];
                if (employeeId == null)
                {
                    change.After["CheckedByName"] = null;
                    change.After["CheckedDateTime"] = null;
                    return;
                }
                var employee = Find(change.Venue, "VenueEmployees", employeeId) ?? throw Error(400, "VenueEmployees(" + employeeId + ") not found.");
                change.After["CheckedByName"] = employee["Name"];
                change.After["CheckedDateTime"] = change.After["ModifiedDateTime"];
            });
        }
    }
}
