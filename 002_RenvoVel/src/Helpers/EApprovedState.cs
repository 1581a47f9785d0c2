namespace RenvoVel.Helpers
{
    /// <summary>
    /// Rejection bits in a party's ApprovedStatusId mask. They sit above the PartyApprovedStatuses
    /// bits (1 to 256) that share the mask, so both can be set together.
    /// </summary>
    enum EApprovedState
    {
        BarRejected = 512,
        HostessRejected = 1024,
        MobileRejected = 2048,
        WebServicesRejected = 4096,
        ManagerRejected = 8192
    }
}
