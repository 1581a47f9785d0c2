/*
 * Plain record of a venue attribute: its name, type, area, and start and end times held as
 * strings, plus the tables it applies to.
 */
using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class VenueAttributeModel
    {
        public Guid Id { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Name { get; set; }
        public int? TypeId { get; set; }
        public string Area { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public bool? ConfirmationRequired { get; set; }
        public string Style { get; set; }
        /// <summary>
        /// May be null, and its entries are nullable table ids.
        /// </summary>
        public List<Guid?> Tables { get; set; }
    }

}
