using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class DepartmentDTO : BaseDTO
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public string Name { get; set; }
        public bool DequeueDishes { get; set; }
        public List<LanguageDTO> Languages { get; set; }
    }
}
