/*
 * Ties an IP phone event to a party, an optional patron and a timestamp.
 */
using System;

namespace RenvoVel.Model
{
    public class IpPhoneDTO : BaseDTO
    {
        public PatronDTO Patron { get; set; }
        public Guid? PartyId { get; set; }
        public DateTimeOffset? TimeStamp { get; set; }
        public bool IsPatron
        {
            get
            {
                // A patron whose Id is Guid.Empty counts as no patron, the same as null.
                return Patron != null && Patron.Id != Guid.Empty;
            }
        }
    }
}
