/*
 * Two button pairings, OkCancel and YesNo, which take the default values 0 and 1.
 */
namespace RenvoVel.Helpers
{
    public enum ButtonsTypes
    {
        OkCancel, YesNo
    }
}
