/*
 * Only one role constant is defined here: Unset, equal to 0.
 */
namespace RenvoVel.Helpers
{
    static class EmployeeRoles
    {
        public const int Unset = 0;
    }
}
