/*
 * Approval statuses as power-of-two flags, so a reply state and a channel can share one value. For
 * example, Sent combined with Sms gives 2 | 128 = 130.
 */
namespace RenvoVel.Helpers
{
    static class PartyApprovedStatuses
    {
        public const int Failed = 1;
        public const int Sent = 2;
        public const int Approved = 4;
        public const int Decline = 8;
        public const int Contact = 16;
        public const int InvalidReply = 32;
        public const int Notification = 64;
        public const int Sms = 128;
        public const int Email = 256;
    }
}
