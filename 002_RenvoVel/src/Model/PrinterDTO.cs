using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class PrinterDTO : BaseDTO
    {
        public int Id { get; set; }
        public int AppId { get; set; }
        public string Name { get; set; }
        public string Protocol { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Port and SocketPort are separate optional ports; either may be null.
        /// </summary>
        public int? Port { get; set; }
        public bool Ssl { get; set; }
        public int? SocketPort { get; set; }
        public int Type { get; set; }
        public string MacAddress { get; set; }
        public List<PrintTemplateDTO> PrintTemplates { get; set; }
    }

    public class PrintTemplateDTO : BaseDTO
    {
        public string BalanceCashbookTemplate { get; set; }
        public string BalancePolzaTemplate { get; set; }
        public string BalanceTemplate { get; set; }
        public string DescriptionTemplate { get; set; }
        public string DescriptionParameters { get; set; }
        public bool InstructEnabled { get; set; }
        public string InstructTemplate { get; set; }
        public string NoTipTemplate { get; set; }
        /// <summary>
        /// PageSize is a plain int, with no range check here.
        /// </summary>
        public int PageSize { get; set; }
        public bool ShowTips { get; set; }
        public string TitleTemplate { get; set; }
        public string TitleParameters { get; set; }
        public string TipTemplate { get; set; }
        public string TotalTemplate { get; set; }
        /// <summary>
        /// Each template carries its own language, so one printer may hold several templates.
        /// </summary>
        public LanguageDTO Language { get; set; }
    }
}
