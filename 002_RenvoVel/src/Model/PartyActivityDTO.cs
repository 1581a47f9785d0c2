/*
 * Records one party activity with the patron, table and employee involved, plus a composed
 * one-line description. It raises no change notifications.
 */
using System;

namespace RenvoVel.Model
{
    public class PartyActivityDTO
    {
        public Guid Id { get; set; }
        public int? ActivityId { get; set; }
        public Guid? PartyId { get; set; }
        public int? PartyStatusId { get; set; }
        public Guid? PatronId { get; set; }
        public int? PartyPatronStatusId { get; set; }
        public string PatronName { get; set; }
        public Guid? TableId { get; set; }
        public int? PartyTableStatusId { get; set; }
        public string TableName { get; set; }
        public Guid? EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public DateTimeOffset? ActivityDateTime { get; set; }
        public string ActivityValue { get; set; }
        public string ActivityName { get; set; }

        public string ActivityDescription
        {
            get
            {
                // Only the name is followed by a space, and the other parts join with no
                // separator, with nulls acting as empty. For example, "Moved", a null patron, "T4"
                // and a null value give "Moved T4".
                return ActivityName + " " + PatronName + TableName + ActivityValue;
            }
        }
    }
}
