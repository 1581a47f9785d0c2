using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class PaymentMethodDTO : BaseDTO
    {
        public int Id { get; set; }
        public int? PaymentServiceId { get; set; }
        /// <summary>
        /// Up to three optional service ids; any of them may be null.
        /// </summary>
        public int? PaymentServiceId2 { get; set; }
        public int? PaymentServiceId3 { get; set; }
        public string PaymentServiceName { get; set; }
        public double? Conversion { get; set; }
        public string Currency { get; set; }
        public bool Deleted { get; set; }
        public bool IsOnlinePayment { get; set; }
        public bool IsPaymentOnArrival { get; set; }
        public string MerchantId { get; set; }
        public string Name { get; set; }
        public string Parameters { get; set; }
        public int? TipServiceId { get; set; }
        public string TipServiceName { get; set; }
        public int Type { get; set; }
        public bool WarehouseEnabled { get; set; }
        public bool HasTip { get; set; }
        /// <summary>
        /// Plain ints; this class does not resolve them to departments.
        /// </summary>
        public List<int> DepartmentIds { get; set; }
        public List<LanguageDTO> Languages { get; set; }
    }
}
