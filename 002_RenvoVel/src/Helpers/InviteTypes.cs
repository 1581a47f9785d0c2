/*
 * Invite kinds as powers of two, so they can be combined as flags.
 */
namespace RenvoVel.Helpers
{
    static class InviteTypes
    {
        public const int GuestList = 1;
        public const int Table = 2;
        public const int Ticket = 4;
    }
}
