/*
 * Report kinds numbered 0 to 3, from account invites to patron reports.
 */
using System.Runtime.CompilerServices;

namespace RenvoVel.Helpers
{
    static class ReportTypes
    {
        public const int AccountInvites = 0;
        public const int InvitesPerShift = 1;
        public const int DailyHTML = 2;
        public const int Patron = 3;
    }
}
