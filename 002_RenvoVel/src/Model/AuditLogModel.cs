/*
 * Plain data record for one audit entry: which column changed, its original and new values, when
 * it changed, and the employee's name.
 */
using System;

namespace RenvoVel.Model
{
    public class AuditLogModel
    {
        public Guid Id { get; set; }
        public DateTimeOffset? TimeStamp { get; set; }
        public string Type { get; set; }
        public string ColumnName { get; set; }
        public string OriginalValue { get; set; }
        public string NewValue { get; set; }
        public string EmployeeName { get; set; }
    }
}
