/*
 * Single-letter permission codes Y, R and N, plus a PermissionsLength constant of 130.
 */
namespace RenvoVel.Helpers
{
    static class PermissionTypes
    {
        public const int PermissionsLength = 130;
        public const string Allowed = "Y";
        public const string ReadOnly = "R";
        public const string Denied = "N";
    }
}
