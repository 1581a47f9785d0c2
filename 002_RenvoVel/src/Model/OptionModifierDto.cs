using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class OptionModifierDto : BaseDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Priority { get; set; }
        public List<PageTranslationDTO> PageTranslations { get; set; }
        public List<ModifierDto> Modifiers { get; set; }
    }

    public class ModifierDto : BaseDTO
    {
        public int Id { get; set; }
        public int Mode { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Member types reuse MemberDto, translations included.
        /// </summary>
        public List<MemberDto> MemberTypes { get; set; }
        public List<PageTranslationDTO> PageTranslations { get; set; }
    }

    /// <summary>
    /// Shared by OptionModifierDto and ModifierDto: one title per language code.
    /// </summary>
    public class PageTranslationDTO : BaseDTO
    {
        public string LanguageCode { get; set; }
        public string Title { get; set; }
    }
}
