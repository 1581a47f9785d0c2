/*
 * Plain data record for one order. It links to a venue and a party and holds table, server and
 * station names, money amounts, a handled flag and the order's lifecycle timestamps. It holds no
 * logic. Apart from Id, every member is nullable or a string, so a missing value stays null
 * instead of turning into zero or a default date.
 */
using MvvmFoundation.Wpf;
using System;
using System.Windows;

namespace RenvoVel.Model
{
    #region Order related models

    public class OrderModel
    {
   
        public Guid Id { get; set; }
        public Guid? VenueId { get; set; }
        public Guid? PartyId { get; set; }
        public DateTimeOffset? ModifiedDateTime { get; set; }
        public string Code { get; set; }
        public string OrderId { get; set; }
        public string OrderType { get; set; }
        public string OrderArea { get; set; }
        public int? StageId { get; set; }
        public string TableName { get; set; }
        public string TableCount { get; set; }
        public string ServerName { get; set; }
        public string StationName { get; set; }
        /// <summary>
        /// Money amounts are nullable doubles, so an unknown amount is null rather than 0.
        /// </summary>
        public double? Subtotal { get; set; }
        public double? Paid { get; set; }
        public double? PaidTax { get; set; }
        public double? Service { get; set; }
        public double? Discount { get; set; }
        public bool? IsHandled { get; set; }
        public DateTimeOffset? OpenDateTime { get; set; }
        public DateTimeOffset? LastOrderDateTime { get; set; }
        public DateTimeOffset? CheckDateTime { get; set; }
        public DateTimeOffset? PayDateTime { get; set; }
        public DateTimeOffset? ClosedDateTime { get; set; }
    }

    #endregion //Order related models
}
