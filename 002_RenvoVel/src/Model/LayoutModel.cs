using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    /// <summary>
    /// Layout record as the server sends it and the local layouts file holds it.
    /// </summary>
    public class LayoutModel
    {
        public Guid Id { get; set; }
        public bool? IsDefault { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Name { get; set; }
        public string Background { get; set; }
        public double? Order { get; set; }
        public List<TableLayoutDTO> TablesLayout { get; set; }
    }
}
