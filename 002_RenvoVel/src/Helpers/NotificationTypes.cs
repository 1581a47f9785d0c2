/*
 * Notification kinds as power-of-two flags from 1 to 256, so one value can carry several kinds.
 */
namespace RenvoVel.Helpers
{
    public static class NotificationTypes
    {
        public const int Plain = 1;
        public const int Reservation = 2;
        public const int Notification = 4;
        public const int Email = 8;
        public const int Approval = 16;
        public const int Decline = 32;
        public const int Contact = 64;
        public const int WaitingList = 128;
        public const int ArrivedList = 256;
        /// <summary>
        /// Combines four flags: 2 | 16 | 32 | 64 gives 114. To test a value, use (type &amp;
        /// InteractiveNotification) != 0.
        /// </summary>
        public const int InteractiveNotification = Reservation | Approval | Decline | Contact;
    }
}
