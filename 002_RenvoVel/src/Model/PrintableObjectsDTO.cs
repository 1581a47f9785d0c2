using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class PrintableObjectsDTO : BaseDTO
    {
        public List<ScriptDTO> Scripts { get; set; }
        public List<FilterDTO> Filters { get; set; }
    }

    public class ScriptDTO : BaseDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
    }

    public class FilterDTO : BaseDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Mode is a plain int; nothing here gives its values a meaning.
        /// </summary>
        public int Mode { get; set; }
        public string Script { get; set; }
    }
}
