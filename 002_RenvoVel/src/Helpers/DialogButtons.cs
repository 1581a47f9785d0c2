/*
 * Button results, with Cancel listed first so that it takes the default value 0.
 */
namespace RenvoVel.Helpers
{
    public enum DialogButtons
    {
        Cancel, Ok, Yes, No
    }
}
