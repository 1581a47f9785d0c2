/*
 * One line of an order, with price, tax, quantity and meal grouping.
 */
using System;

namespace RenvoVel.Model
{
    public class OrderItemDTO : BaseDTO
    {
        public string  Index { get; set; }
        public string  ItemCategoryName { get; set; }
        public string ItemName { get; set; }
        public double? ItemPrice { get; set; }
        public double? ItemTax { get; set; }
        public string MealCat { get; set; }
        public string MealIndex { get; set; }
        public int? Quantity { get; set; }
        public DateTimeOffset? TimeStamp { get; set; }
        public double? UnitValue { get; set; }
        public bool IsSubItem
        {
            // Any MealIndex other than the string "0", including null, marks a sub item.
            get { return MealIndex != "0"; }
        }

        public bool IsCanceled
        {
            get
            {
                // A negative quantity means canceled. A null Quantity compares as false, so it is
                // not treated as canceled.
                return Quantity < 0;
            }
        }
    }
}
