/*
 * Fetches patrons, open orders and notifications from KioskServer, sends keep-alive, log and
 * notification requests to it, and maps the JSON replies into DTOs. GetPatrons builds an OData
 * query string and maps each PatronModel into a PatronDTO. GetOrders posts a modified-since date
 * and routes each OrderModel through SetOrderDtoFromModel, which shifts timestamps to the venue
 * offset, before caching the models with SaveUpdateListModel. PostKeepAlive gathers hardware
 * identifiers and records the device id and the keep-alive time in Data.Globals. Dispose releases
 * syncDataTimer.
 */
using Excel;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using RenvoVel.Helpers;
using RenvoVel.Server;

using RenvoVel.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Windows;

using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        /// <summary>
        /// Both lock objects are static, so every KioskModel instance shares them.
        /// </summary>
        private static readonly object Locker = new object();
        private static readonly object LockerLocalDataSave = new object();

        /// <summary>
        /// Carries a list together with its element type, so one event can report updates for any
        /// kind of list.
        /// </summary>
        public class UpdateDataEventArgs : EventArgs
        {
            public Type ListType { get; set; }
            public object List { get; set; }
        }

        internal async Task<List<PatronDTO>> GetPatrons(long partyId, string filter, int? skip, int? take)
        {
            // $count=true makes the server return the @odata.count value that is read below. A
            // null skip or take is formatted as an empty value.
            string request = string.Format("{0}?$skip={2}&$top={3}&$count=true&$expand=PatronNotes,AccountHistory,Summary{1}",
                PatronsUrl,
                filter != null ? "&$filter=" + EncodeUrl(filter) : string.Empty,
                skip,
                take);
            dynamic result = await KioskServer.GetAsync(request);
            JArray jArray = ToJArray(result);
            int? count = (int)result["@odata.count"];

            var list = new List<PatronDTO>();
            foreach (var item in jArray.ToObject<List<PatronModel>>(jsonSerializer))
            {
                var dto = new PatronDTO();
                // Promoter is left out of the mapping because the DTO's Promoter is an
                // EmployeeDTO, which is built below from the model's ItemId and Name.
                SerializerHelper.Map(item, dto, new[] { "Promoter" });

                if (item.PromoterId.HasValue)
                    dto.Promoter = new EmployeeDTO() { Id = item.Promoter.ItemId.Value, Name = item.Promoter.Name };
                list.Add(dto);
            }
            return list;
        }

        internal object PostKeepAlive()
        {
            var deviceId = string.Empty;
            var batteryInformation = string.Empty;
            var osInformation = string.Empty;
            try
            {
                // The device id joins three hardware values into one string. If any of the three
                // calls, or the battery or OS lookup, throws, the catch block replaces all of them
                // together.
                deviceId = HardwareInfo.GetProcessorId() + HardwareInfo.GetBiosSerialNumber() + HardwareInfo.GetBoardProductId();
                batteryInformation = HardwareInfo.GetBattery();
                osInformation = HardwareInfo.GetOSInformation();

            }
            catch (Exception)
            {
                // After a failure the id becomes the all-zero Guid text, and the battery and OS
                // fields are sent as null.
                deviceId = Guid.Empty.ToString();
                batteryInformation = null;
                osInformation = null;
            }
            // The id is stored before the post, so it stays set even if the request throws.
            Data.Globals.DeviceId = deviceId;
            var content = JObject.FromObject(new
            {
                Type = 2,
                DeviceId = deviceId,
                LiveSalesman = Data.LiveLoggedEmployee != null ? Data.LiveLoggedEmployee.Name : Data.System.PhoneNumber,
                BatteryInformation = batteryInformation,
                AppVersion = Data.Globals.AppVersion,
                OsInformation = osInformation
            });

            var result = KioskServer.Post("api/VenueDevices/KeepAlive", content);
            // The keep-alive time is set only after Post returns without throwing.
            Data.Globals.LastKeepAlive = Now();
            return result;
        }

        internal List<OrderDTO> GetOrders(DateTimeOffset? modifiedDateTime)
        {
            // A null modifiedDateTime falls back to Today(-1).
            var content = JObject.FromObject(new
            {
                modifiedDateTime = modifiedDateTime ?? Today(-1)
            });
            var url = string.Format("{0}/{1}", OrdersUrl, "GetOpenTables");
            List<OrderModel> tables = ((dynamic)KioskServer.Post(url, content)).ToObject<List<OrderModel>>(jsonSerializer);
            List<OrderDTO> orderDTOs = new List<OrderDTO>();

            // Models are saved only when the server returns at least one table. An empty reply
            // leaves the saved data untouched and returns an empty list.
            if (tables.Any())
            {
                foreach (var item in tables)
                {
                    var orderDTO = new OrderDTO();
                    SetOrderDtoFromModel(orderDTO, item);
                    orderDTOs.Add(orderDTO);
                }
                SaveUpdateListModel(tables, FileTypes.Order, Today(-1));
            }
            return orderDTOs;
        }

        internal object OrderInvoice(Guid partyId)
        {
            var content = JObject.FromObject(new
            {
                partyId = partyId
            });
            var url = string.Format("{0}/{1}", OrdersUrl, "OrderInvoice");

            return KioskServer.Post(url, content);
        }

        internal object OrderXZ(Guid partyId)
        {
            var url = string.Format("{0}/{1}", OrdersUrl, "xz");
            // Posts an empty JSON object to the xz endpoint under OrdersUrl.
            return KioskServer.Post(url, new JObject());
        }

        internal void SetOrderDtoFromModel(OrderDTO dto, OrderModel model)
        {
            // Map copies every field first. The six timestamps are then converted again with
            // ToVenueOffset, so the DTO shows venue-local times.
            SerializerHelper.Map(model, dto);
            dto.OpenDateTime = ToVenueOffset(dto.OpenDateTime);
            dto.LastOrderDateTime = ToVenueOffset(dto.LastOrderDateTime);
            dto.CheckDateTime = ToVenueOffset(dto.CheckDateTime);
            dto.PayDateTime = ToVenueOffset(dto.PayDateTime);
            dto.ClosedDateTime = ToVenueOffset(dto.ClosedDateTime);
            dto.ModifiedDateTime = ToVenueOffset(dto.ModifiedDateTime);

            // OrderStage stays as Map left it when StageId is null. It becomes null when no
            // metadata stage has that id.
            if (model.StageId.HasValue)
                dto.OrderStage = Data.Metadata.PartyStages.FirstOrDefault(x => x.Id == model.StageId);
        }


        internal object PostNotificationSend(List<Guid> parties, DateTimeOffset eventTime, int? templateId, string text)
        {
            // The object is dynamic so that TemplateId and Text can be added as JSON properties
            // only when they are supplied; otherwise they are left out of the body.
            dynamic content = JObject.FromObject(new
            {
                eventTime = eventTime,
                parties = parties,
            });
            if (templateId.HasValue)
                content.TemplateId = templateId;
            if (text != null)
                content.Text = text;

            var url = string.Format("{0}/{1}", NotificationUrl, "Send");
            var result = KioskServer.Post(url, content);
            return result;
        }


        internal object PostLog(JObject content)
        {
            var url = string.Format("{0}/{1}", NotificationUrl, "Logger");
            var result = KioskServer.Post(url, content);
            return result;
        }

        internal object PutSystemNotification(Guid id, JObject content)
        {
            // The id goes in parentheses after the URL, following the OData key form, for example
            // SystemNotificationsUrl followed by "(id)".
            var url = string.Format(SystemNotificationsUrl + "({0})", id);
            var result = KioskServer.Put(url, content);
            return result;
        }

        internal void SetSystemNotificationDtoFromModel(SystemNotificationDTO dto, SystemNotificationModel model)
        {
            SerializerHelper.Map(model, dto);
            dto.CreatedDateTime = ToVenueOffset(dto.CreatedDateTime);
        }


        /// <summary>
        /// The parameter order is dto first, but SerializerHelper.Map takes the source model first,
        /// so the arguments are swapped here.
        /// </summary>
        internal void MapDtoFromModel(object dto, object model, params string[] excluded)
        {
            SerializerHelper.Map(model, dto, excluded);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Does nothing when syncDataTimer was never created. The disposing flag is not
            // checked.
            syncDataTimer?.Dispose();
        }
    }
}
