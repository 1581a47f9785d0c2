using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class BrandDTO : BaseDTO
    {
        public int Id { get; set; }
        public string LogoUrl { get; set; }
        public string Name { get; set; }
        public string OrderIdFormatting { get; set; }
        /// <summary>
        /// Reuses MemberTranslationDTO, so each translation holds only a language code and a name.
        /// </summary>
        public List<MemberTranslationDTO> Translations { get; set; }
        public List<MemberDto> MemberTypes { get; set; }
        public List<OptionModifierDto> OptionModifiers { get; set; }
        public List<MenuDTO> Menus { get; set; }
    }
}
