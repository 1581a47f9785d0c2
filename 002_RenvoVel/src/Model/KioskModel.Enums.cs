namespace RenvoVel.Model
{
    internal partial class KioskModel
    {
        /// <summary>
        /// What happened to the live party list, sent with "Notify Live ViewModel".
        /// </summary>
        internal enum PartiesListAction
        {
            RecurRemove
        }

        /// <summary>
        /// Which live party page to show, sent with "Notify Live ViewModel".
        /// </summary>
        internal enum PartyPageSelected
        {
            Queued
        }
    }
}
