namespace RenvoVel.Model
{
    /// <summary>
    /// One metadata item with the id of its section, as the server lists them and the local
    /// metadata file holds them.
    /// </summary>
    public class MetadataModel
    {
        public string MetadataId { get; set; }
        public long? ItemId { get; set; }
        public string ItemName { get; set; }
        public string ItemValue { get; set; }
        public int? ItemOrder { get; set; }
        public bool? IsSystem { get; set; }
    }
}
