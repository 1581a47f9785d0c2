/*
 * Party statuses as plain sequential ints, not flags. Combining them with OR is therefore
 * meaningless: Invited | Reserved gives 3, which is Arrived.
 */
namespace RenvoVel.Helpers
{
    static class PartyStatuses
    {
        public const int Invited = 1;
        public const int Reserved = 2;
        public const int Arrived = 3;
        public const int Seated = 4;
        public const int Done = 5;
        public const int NoShow = 6;
        public const int Canceled = 7;
        public const int Standby = 8;
        public const int Pos = 9;
        public const int Entered = 10;
        public const int WithoutTable = 11;
        /// <summary>
        /// Deleted sits at 99, apart from the run of 1 to 11.
        /// </summary>
        public const int Deleted = 99;
    }
}
