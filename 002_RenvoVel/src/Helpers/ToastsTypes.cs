/*
 * Three toast styles: system, success and failure. SystemToast is the default, 0.
 */
namespace RenvoVel.Helpers
{
    enum ToastsTypes
    {
        SystemToast,
        SuccessToast,
        FailToast
    }
}
