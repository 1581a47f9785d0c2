namespace RenvoVel.Helpers
{
    /// <summary>
    /// Positions in an employee's Permissions string (one Y, R or N per position, see
    /// PermissionTypes); the permissions slider names position i by the resource
    /// Dict_Permissions_i.
    /// </summary>
    enum KeyBitPositions
    {
        EmployeeAccess = 1,
        TransportAgentAccess = 2,
        ManagersAccess = 3
    }
}
