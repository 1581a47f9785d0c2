namespace RenvoVel.Helpers
{
    /// <summary>
    /// The LiveEventTypeId of a "Notify Live ViewModel" message.
    /// </summary>
    enum LiveEventType
    {
        SelectParty = 1
    }
}
