/*
 * Pairs a type string with an untyped value, without change notification.
 */
namespace RenvoVel.Model
{
    public class LiveWizardDTO
    {
        public string Type { get; set; }
        public object Value { get; set; }
    }
}
