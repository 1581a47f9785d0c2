/*
 * Plain data holder for one table offered as available, with its seating pattern, expected time
 * window and group. It raises no change notifications.
 */
namespace RenvoVel.Model
{
    using System;

    public class AvailableTablesModel
    {
        public Guid TableId { get; set; }
        public string TableName { get; set; }
        public int? SeatingPattern { get; set; }
        public DateTimeOffset? ExpectedDateTime { get; set; }
        public DateTimeOffset? ExpectedDurationDateTime { get; set; }
        public int? GroupId { get; set; }
        public bool? Current { get; set; }
    }
}
