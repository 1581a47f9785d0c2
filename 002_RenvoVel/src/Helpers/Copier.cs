using Newtonsoft.Json;

namespace RenvoVel.Helpers
{
    /// <summary>
    /// Deep copy through a JSON round trip, so the copy shares no objects with the source.
    /// </summary>
    internal static class Copier
    {
        internal static T Clone<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }
    }
}
