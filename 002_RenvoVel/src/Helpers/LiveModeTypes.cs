/*
 * Two live modes, Details as 1 and Edit as 2, stored as int constants.
 */
namespace RenvoVel.Helpers
{
    static class LiveModeTypes
    {
        public const int Details = 1;
        public const int Edit = 2;
    }
}
