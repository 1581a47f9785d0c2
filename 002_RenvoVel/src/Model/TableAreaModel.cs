using System;

namespace RenvoVel.Model
{
    /// <summary>
    /// Table area record as the server sends it and the local areas file holds it.
    /// </summary>
    public class TableAreaModel
    {
        public Guid Id { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Name { get; set; }
        public double? Order { get; set; }
        public int? Left { get; set; }
        public int? Top { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Attributes { get; set; }
        public string Background { get; set; }
    }
}
