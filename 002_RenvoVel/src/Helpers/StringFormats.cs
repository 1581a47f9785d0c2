/*
 * Round-trip timestamp pattern with seven fractional-second digits and a UTC offset.
 */
namespace RenvoVel.Helpers
{
    static class StringFormats
    {
        public const string DateTimeOffSet = "yyyy-MM-ddTHH:mm:ss.fffffffzzz";
    }
}
