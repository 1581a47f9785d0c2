/*
 * Carries one order with its totals, timestamps, stage and item list. OpenDateTime, OrderStage and
 * IsHandled raise change notifications so bound views refresh, while every other property is plain
 * and updates silently.
 */
using System;
using System.Collections.Generic;

namespace RenvoVel.Model
{
    public class OrderDTO : BaseDTO
    {
        /// <summary>
        /// Backing fields for the three notifying properties.
        /// </summary>
        private MetadataBaseDTO _orderStage;
        private bool? _isHandled;
        private DateTimeOffset? _openDateTime;
        public Guid Id { get; set; }
        public Guid? PartyId { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string OrderId { get; set; }
        public string OrderType { get; set; }
        public string OrderArea { get; set; }
        public int? StageId { get; set; }
        public string TableName { get; set; }
        public string TableCount { get; set; }
        public string ServerName { get; set; }
        public string StationName { get; set; }
        public double? Subtotal { get; set; }
        public double? Paid { get; set; }
        public double? PaidTax { get; set; }
        public double? Service { get; set; }
        public double? Discount { get; set; }
        public DateTimeOffset? OpenDateTime { get { return _openDateTime; } set { _openDateTime = value; RaisePropertyChanged("OpenDateTime"); } }
        public DateTimeOffset? LastOrderDateTime { get; set; }
        public DateTimeOffset? CheckDateTime { get; set; }
        public DateTimeOffset? PayDateTime { get; set; }
        public DateTimeOffset? ClosedDateTime { get; set; }
        public MetadataBaseDTO OrderStage
        {
            get { return _orderStage; }
            // Setting OrderStage also copies its Id into StageId, or null when the stage is null,
            // which keeps the two in step. Setting StageId directly leaves OrderStage alone and
            // raises no notification of its own.
            set { _orderStage = value; RaisePropertyChanged("OrderStage"); StageId = _orderStage == null ? null : (int?)_orderStage.Id; }
        }

        public bool? IsHandled
        {
            get { return _isHandled; }
            set
            {
                _isHandled = value;
                RaisePropertyChanged("IsHandled");
            }
        }

        /// <summary>
        /// Nothing here creates this list, so it stays null until it is assigned, and callers must
        /// check for null before enumerating it.
        /// </summary>
        public List<OrderItemDTO> OrderItems { get; set; }
    }
}
