/*
 * Gender codes as ints, with 0 kept for Unset.
 */
namespace RenvoVel.Helpers
{
    static class GenderTypes
    {
        public const int Unset = 0;
        public const int Male = 1;
        public const int Female = 2;
    }
}
