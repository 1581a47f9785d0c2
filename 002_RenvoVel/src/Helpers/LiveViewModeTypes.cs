/*
 * Live view modes numbered 0 to 3, with Main as 0.
 */
namespace RenvoVel.Helpers
{
    static class LiveViewModeTypes
    {
        public const int Main = 0;
        public const int Calender = 1;
        public const int Scheduler = 2;
        public const int FullScheduler = 3;
    }
}
