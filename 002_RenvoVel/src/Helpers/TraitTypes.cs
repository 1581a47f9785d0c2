/*
 * One trait id, named WithoutPhoneNumber, held as the string "1".
 */
namespace RenvoVel.Helpers
{
    static class TraitTypes
    {
        public const string WithoutPhoneNumber = "1";
    }
}
