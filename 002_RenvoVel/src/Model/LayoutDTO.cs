/*
 * Data shapes for a layout: its name, background, order, default flag and modification time, with
 * per-table entries marking which tables are active, plus a holder for an image string.
 */
using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class LayoutDTO : BaseDTO
    {
        public Guid Id { get; set; }
        public Boolean? IsDefault { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public String Name { get; set; }
        public String Background { get; set; }
        public Double? Order { get; set; }
        public List<TableLayoutDTO> TablesLayout { get; set; }
    }

    public class TableLayoutDTO
    {
        public Nullable<Guid> TableId { get; set; }
        public Boolean? IsActive { get; set; }
    }

    public class LayoutImageDTO
    {
        public String Image { get; set; }
    }
}
