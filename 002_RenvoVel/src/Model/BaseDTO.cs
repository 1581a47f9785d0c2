/*
 * Base for model objects that combines change notification from ObservableObject with a JSON
 * serializer, which each instance creates for itself.
 */
using MvvmFoundation.Wpf;
using Newtonsoft.Json;

namespace RenvoVel.Model
{
    public class BaseDTO : ObservableObject
    {
        /// <summary>
        /// Dates read back as DateTimeOffset and keep their offset, and self-references are skipped
        /// instead of throwing.
        /// </summary>
        internal JsonSerializer jsonSerializer = new JsonSerializer()
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };
    }
}
