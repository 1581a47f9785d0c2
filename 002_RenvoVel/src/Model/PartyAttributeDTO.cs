/*
 * Attribute tag for a party, with an image path built from Style.
 */
using System;

namespace RenvoVel.Model
{
    public class PartyAttributeDTO : BaseDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Area { get; set; }
        public string Style { get; set; }

        public string ImagePath
        {
            // This is a relative path three folders up. A null Style leaves only the folder.
            get { return "..\\..\\..\\Resources\\Images\\" + Style; }
        }
    }
}
