using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class MenuDTO : BaseDTO
    {
        public int Id { get; set; }
        public int BrandId { get; set; }
        public string Title { get; set; }
        public bool IsDefault { get; set; }
        public List<MenuTranslationDTO> Translations { get; set; }
        public List<ActiveTimeDTO> ActiveTimes { get; set; }
    }

    public class MenuTranslationDTO : BaseDTO
    {
        public int Id { get; set; }
        public string LanguageCode { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MinimumOrderMessage { get; set; }
    }

    public class ActiveTimeDTO : BaseDTO
    {
        public int Id { get; set; }
        public int MenuId { get; set; }
        public bool AlwaysActive { get; set; }
        /// <summary>
        /// Days is a plain int here; nothing in this class gives its values a meaning.
        /// </summary>
        public int Days { get; set; }
        /// <summary>
        /// Times of day as TimeSpan; either end may be null.
        /// </summary>
        public TimeSpan? StartTime { get; set; }
        public TimeSpan? EndTime { get; set; }
    }
}
