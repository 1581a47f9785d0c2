/*
 * Three constant strings sharing a Dict_Date_ prefix; they are keys, not date format patterns.
 */
namespace RenvoVel.Helpers
{
    static class DateTimeFormats
    {
        public const string DateTime1 = "Dict_Date_DateTime1";
        public const string DateTime2 = "Dict_Date_DateTime2";
        public const string Hour = "Dict_Date_Hour";
    }
}
