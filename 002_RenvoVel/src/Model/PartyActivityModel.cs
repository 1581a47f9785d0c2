/*
 * Flat record of one activity on a party. It carries patron, table and employee both as ids and as
 * display names, with status codes for each, plus the activity's time and a free-text value.
 */
using System;

namespace RenvoVel.Model
{
    public class PartyActivityModel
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
    }
}
