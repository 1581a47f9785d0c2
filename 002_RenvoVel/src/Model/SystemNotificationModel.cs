/*
 * Plain record of one system notification: subject and body, type and status codes, and who
 * created, modified and checked it, with the matching timestamps. It also holds notify and snooze
 * times, optional patron and party links, and a nullable deleted flag. It contains no logic, so
 * every rule about these values lives with whatever code reads or writes it.
 */
using RenvoVel.Helpers;
using System;
using System.Net.NetworkInformation;
using Newtonsoft.Json;

namespace RenvoVel.Model
{
    public class SystemNotificationModel
    {
        public Guid Id { get; set; }
        public string ModifiedByName { get; set; }
        public string CreatedByName { get; set; }
        public string CheckedByName { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public int? TypeId { get; set; }
        public int? StatusId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTimeOffset? CheckedDateTime { get; set; }
        public DateTimeOffset? NotifyDateTime { get; set; }
        public DateTimeOffset? SnoozeDateTime { get; set; }
        public Guid? PatronId { get; set; }
        public Guid? PartyId { get; set; }
        public Guid? CheckedById { get; set; }
        public Guid? CreatedById { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        /// <summary>
        /// ExtraInfo is free text; no structure is enforced here.
        /// </summary>
        public string ExtraInfo { get; set; }
        public bool? IsDeleted { get; set; }
    }
}
