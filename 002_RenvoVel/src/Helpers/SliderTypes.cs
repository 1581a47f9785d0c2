/*
 * Slider panel ids from 1 to 11, one per panel: party, patron, event and employee details, party
 * tables, audit trail, activities, permissions, report generator, recurring party and patron
 * search.
 */
namespace RenvoVel.Helpers
{
    static class SliderTypes
    {
        public const int PartyDetails = 1;
        public const int PatronDetails = 2;
        public const int EventDetails = 3;
        public const int PartyTables = 4;
        public const int EmployeeDetails = 5;
        public const int AuditTrail = 6;
        public const int PartyActivities = 7;
        public const int EmployeePermissions = 8;
        public const int ReportGenerator = 9;
        public const int RecurringParty = 10;
        public const int SearchPatron = 11;
    }
}
