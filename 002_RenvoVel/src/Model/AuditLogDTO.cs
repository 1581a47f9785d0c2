/*
 * Holds one audit record and turns its raw column name into a display label through resource
 * lookups.
 */
using System;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    public class AuditLogDTO : BaseDTO
    {
        public Guid Id { get; set; }
        public DateTimeOffset? TimeStamp { get; set; }
        public string Type { get; set; }
        public string ColumnName { get; set; }
        public string OriginalValue { get; set; }
        public string NewValue { get; set; }
        public string EmployeeName { get; set; }

        public string Column
        {
            get
            {
                // Tries the audit-specific key first, then the general key, and falls back to the
                // raw ColumnName. For example, "Size" looks up "Dict_Audit_Size" and then
                // "Dict_Size".
                var label = ResourcesHelper.Get("Dict_Audit_" + ColumnName);
                
                if (label == null)
                    label = ResourcesHelper.Get("Dict_" + ColumnName);
                
                return label ?? ColumnName;
            }
        }
    }
}
