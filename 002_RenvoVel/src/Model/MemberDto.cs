using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class MemberDto : BaseDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<MemberTranslationDTO> MemberTranslations { get; set; }
    }

    /// <summary>
    /// Pairs a language code with a translated name; BrandDTO.Translations uses it too.
    /// </summary>
    public class MemberTranslationDTO : BaseDTO
    {
        public string LanguageCode { get; set; }
        public string Name { get; set; }
    }
}
