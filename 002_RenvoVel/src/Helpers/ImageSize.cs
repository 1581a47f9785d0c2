/*
 * Two image sizes, 30 by 30 and 140 by 140, as enum members.
 */
namespace RenvoVel.Helpers
{
    enum ImageSize
    {
        Size30x30,
        Size140x140
    }
}
