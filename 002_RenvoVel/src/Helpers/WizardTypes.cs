/*
 * Wizard step ids as numeric strings. Ids 0 to 19 cover party fields and adding contacts or
 * patrons. Ids 100 to 103 are the status and flag filter and save steps, and 110 updates a contact
 * patron.
 */
namespace RenvoVel.Helpers
{
    static class WizardTypes
    {
        public const string AddContact = "0";
        public const string Size = "1";
        public const string Attributes = "2";
        public const string Tables = "3";
        public const string LockedTables = "4";
        public const string Duration = "5";
        public const string Date = "6";
        public const string Time = "7";
        public const string BookedBy = "8";
        public const string Referrer = "9";
        public const string Notes = "10";
        public const string RemovePatrons = "11";
        public const string Status = "12";
        public const string Occasion = "13";
        public const string Stage = "14";
        public const string Flag = "15";
        public const string Spending = "16";
        public const string MinimumBottles = "17";
        public const string MinimumSpending = "18";
        public const string AddPatron = "19";
        /// <summary>
        /// The filter and save entries start at 100, apart from the run of 0 to 19. Because these
        /// are strings, ordinal comparison puts "100" before "19".
        /// </summary>
        public const string StatusFilter = "100";
        public const string FlagFilter = "101";
        public const string StatusSave = "102";
        public const string FlagSave = "103";
        public const string UpdateContactPatron = "110";
    }
}
