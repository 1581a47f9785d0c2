/*
 * Employee groups as long powers of two, from 1 to 1024, so several groups can be combined in one
 * bit mask.
 */
namespace RenvoVel.Helpers
{
    static class EmployeeGroups
    {
        /// <summary>
        /// Unset is 1, not 0, so it has its own bit in a mask.
        /// </summary>
        public const long Unset = 1;
        public const long DJ = 2;
        public const long TableServer = 4;
        public const long Bouncer = 8;
        public const long Promoter = 16;
        public const long GuestManager = 32;
        public const long VIPManager = 64;
        public const long EventManager = 128;
        public const long ClubManager = 256;
        public const long Owner = 512;
        public const long Administrator = 1024;
    }
}
