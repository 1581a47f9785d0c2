/*
 * Stage ids numbered 1 to 8 in sequence, from PreOrder through Check and Paid to Done.
 */
namespace RenvoVel.Helpers
{
    static class StageTypes
    {
        public const int PreOrder = 1;
        public const int Ordered = 2;
        public const int Starters = 3;
        public const int Main = 4;
        public const int Dessert = 5;
        public const int Check = 6;
        public const int Paid = 7;
        public const int Done = 8;
    }
}
