namespace RenvoVel.Helpers
{
    /// <summary>
    /// Party status ids under the names the party checks use; the values are those of
    /// PartyStatuses.
    /// </summary>
    enum EPartyStatus
    {
        Invited = PartyStatuses.Invited,
        Approved = PartyStatuses.Reserved,
        Arrived = PartyStatuses.Arrived,
        Parked = PartyStatuses.Standby,
        Rejected = PartyStatuses.Canceled
    }
}
