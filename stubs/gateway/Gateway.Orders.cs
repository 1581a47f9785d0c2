// Stand-in for the kiosk's back-end server: api/Orders (KioskModel.GetOrders, OrderInvoice,
// OrderXZ). The venue's orders (OrderModel rows of the set "Orders") come from its point of sale,
// which is not rebuilt, so they are what was stored there. GetOpenTables {modifiedDateTime} answers
// the bare array of orders modified after that time; OrderInvoice {partyId} records an invoice of the
// party's orders and answers it; xz {} records the X report (totals) of the orders and answers it.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace RenvoVelGateway
{
    public partial class Gateway
    {
        [Area]
        void OrdersArea()
        {
            Map("POST", "api/Orders/GetOpenTables", Scope.Venue, c =>
            {
                var after = DateOf(c.Json["modifiedDateTime"]) ?? throw Error(400, "The modifiedDateTime is missing.");
                return new JArray(c.Venue.Rows("Orders").Where(o => DateOf(o["ModifiedDateTime"]) > after));
            });

            Map("POST", "api/Orders/OrderInvoice", Scope.Venue, c =>
            {
                string partyId = (string)c.Json["partyId"];
                var party = Find(c.Venue, "EventParties", partyId ?? "") ?? throw Error(404, "EventParties(" + partyId + ") not found.");
                var orders = c.Venue.Rows("Orders").Where(o => SameKey(o["PartyId"], Id(party))).ToList();
                return Insert(c.Venue, "OrderInvoices", new JObject(
                    new JProperty("Status", "ok"),
                    new JProperty("PartyId", Id(party)),
                    new JProperty("Orders", new JArray(orders)),
                    new JProperty("Subtotal", orders.Sum(o => (decimal?)o["Subtotal"] ?? 0)),
                    new JProperty("Paid", orders.Sum(o => (decimal?)o["Paid"] ?? 0))), c);
            });

            Map("POST", "api/Orders/xz", Scope.Venue, c =>
            {
                var orders = c.Venue.Rows("Orders");
                return Insert(c.Venue, "OrderReports", new JObject(
                    new JProperty("Status", "ok"),
                    new JProperty("Count", orders.Count),
                    new JProperty("Open", orders.Count(o => o["ClosedDateTime"] == null || o["ClosedDateTime"].Type == JTokenType.Null)),
                    new JProperty("Subtotal", orders.Sum(o => (decimal?)o["Subtotal"] ?? 0)),
                    new JProperty("Paid", orders.Sum(o => (decimal?)o["Paid"] ?? 0)),
                    new JProperty("PaidTax", orders.Sum(o => (decimal?)o["PaidTax"] ?? 0)),
                    new JProperty("Service", orders.Sum(o => (decimal?)o["Service"] ?? 0)),
                    new JProperty("Discount", orders.Sum(o => (decimal?)o["Discount"] ?? 0))), c);
            });
        }
    }
}
