/*
 * Metadata section ids are held as numeric strings rather than ints, so they are compared and
 * passed around as text. The values do not run in one sequence. Ids 0 to 18 form one run, the Pos
 * sections use 41 to 44, and 100, 200, 201 and 999 stand apart. Because they are strings, ordinal
 * ordering differs from numeric ordering: "100" sorts before "41".
 */
using System;

namespace RenvoVel.Helpers
{
    static class MetadataSections
    {
        public const string VenueSettings = "0";
        public const string EmployeeRoles = "1";
        public const string OccasionTypes = "2";
        public const string NotificationTemplates = "3";
        public const string MemberStatuses = "4";
        public const string PatronStatuses = "5";
        public const string GenderTypes = "6";
        public const string PartyStatuses = "7";
        public const string PartyPatronStatuses = "8";
        public const string PartyTableStatuses = "9";
        public const string PatronCreateSources = "10";
        public const string PartyActivities = "11";
        public const string SystemMessages = "12";
        public const string PartyStages = "13";
        public const string Flags = "14";
        public const string NotesTemplates = "15";
        public const string FoodPreferences = "16";
        public const string BlockCriteria = "17";
        public const string InvitationSummary = "18";
        /// <summary>
        /// The point-of-sale group starts at 41, which leaves 19 to 40 unused. A new section must
        /// not reuse an id that is already taken.
        /// </summary>
        public const string PosArea = "41";
        public const string PosCategoryTax = "42";
        public const string PosPaymentType = "43";
        public const string PosOrderType = "44";
        public const string TopHostSettings = "100";
        public const string EmailTemplates = "200";
        public const string ReportsQueue = "201";
        public const string MetadataVersion = "999";
    }
}
