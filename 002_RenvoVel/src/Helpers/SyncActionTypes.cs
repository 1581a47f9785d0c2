namespace RenvoVel.Helpers
{
    /// <summary>
    /// The mode SetDtoFromModel is called with. Mode 1 is LoadList's date filter, so incoming
    /// records take another value and are never filtered by date.
    /// </summary>
    enum SyncActionTypes
    {
        Comming = 2
    }
}
