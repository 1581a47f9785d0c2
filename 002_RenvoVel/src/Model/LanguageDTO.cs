using System;

namespace RenvoVel.Model
{
    public class LanguageDTO : BaseDTO
    {
        public int Id { get; set; }
        public bool Active { get; set; }
        public string Code { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// DateCreated must always have a value, while DateLastModified may be absent.
        /// </summary>
        public DateTime? DateLastModified { get; set; }
    }
}
