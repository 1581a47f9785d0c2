namespace RenvoVel.Helpers
{
    /// <summary>
    /// The EmployeeGroups bits GetEmployees understands; callers pass the EmployeeGroups values
    /// (4 table servers, 16 promoters, 64 managers). Each bit requires the matching
    /// KeyBitPositions permission.
    /// </summary>
    static class EmployeeGrpMask
    {
        public const long Employees = EmployeeGroups.TableServer;
        public const long TravelAgent = EmployeeGroups.Promoter;
        public const long Managers = EmployeeGroups.VIPManager;
    }
}
