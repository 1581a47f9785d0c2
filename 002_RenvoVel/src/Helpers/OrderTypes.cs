/*
 * Sort keys numbered 0 to 4, from table name through seat counts to area name.
 */
namespace RenvoVel.Helpers
{
    static class OrderTypes
    {
        public const int TableName = 0;
        public const int SeatingPriority = 1;
        public const int MinimumSeats = 2;
        public const int MaximumSeats = 3;
        public const int AreaName = 4;
    }
}
