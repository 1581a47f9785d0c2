namespace RenvoVel.Helpers
{
    /// <summary>
    /// The patron edit tab is the patron details slider; KioskModel.Merge takes that slider number
    /// (2) as the patron entity type.
    /// </summary>
    enum PatronTabs
    {
        Edit = SliderTypes.PatronDetails
    }
}
