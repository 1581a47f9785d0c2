namespace RenvoVel.Helpers
{
    /// <summary>
    /// Deep copy through a JSON round trip (SerializerHelper's), so the copy shares no objects with
    /// the source.
    /// </summary>
    internal static class Copier
    {
        internal static T Clone<T>(T source)
        {
            return SerializerHelper.Deserialize<T>(SerializerHelper.Serialize(source));
        }
    }
}
