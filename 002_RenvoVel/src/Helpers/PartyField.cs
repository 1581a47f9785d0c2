namespace RenvoVel.Helpers
{
    /// <summary>
    /// The EmployeeGroups mask GetEmployees is called with to list the employees a party field can
    /// take: referrers are promoters, as in the party details slider, and the booking is made by
    /// the managers who log in at the kiosk.
    /// </summary>
    static class PartyField
    {
        public const long Referrer = EmployeeGroups.Promoter;
        public const long CreatedBy = EmployeeGroups.VIPManager;
    }
}
