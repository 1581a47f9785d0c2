/*
 * Fetches one page of audit log entries for a party, employee or patron from the kiosk server and
 * turns them into display objects with venue-adjusted timestamps, and posts report requests. Both
 * methods call KioskServer and show a failure toast when the reply has an Error status.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.OleDb;
using RenvoVel.Helpers;
using RenvoVel.Server;
using Newtonsoft.Json.Linq;

namespace RenvoVel.Model
{
    internal partial class KioskModel : IDisposable
    {
        internal List<AuditLogDTO> GetAuditLogs(Guid? entityId, int? entityType, out int? count, int? skip, int? take)
        {
            var dtos = new List<AuditLogDTO>();
            var url = string.Empty;
            // Zero is what the caller gets back when the request fails.
            count = 0;

            if (entityType == SliderTypes.PartyDetails)
            {
                url = string.Format("{0}({1})/AuditLog", PartiesUrl, entityId);
            }
            else if (entityType == SliderTypes.EmployeeDetails)
            {
                url = string.Format("{0}({1})/AuditLog", EmployeesUrl, entityId);
            }
            else if (entityType == SliderTypes.PatronDetails)
            {
                url = string.Format("{0}({1})/AuditLog", PatronsUrl, entityId);
            }
            // Newest entries come first, and skip and take select the page, so skip 20 with take
            // 10 returns entries 21 to 30.
            url += string.Format("?$orderby=TimeStamp desc&$skip={0}&$top={1}&$count=true", skip, take);
            var result = KioskServer.Get(url);
            if (result.Status == "Error")
            {
                AddToast(ResourcesHelper.Get("Dict_Err_GeneralError"), ToastsTypes.FailToast);
                return dtos;
            }
            JArray ar = ToJArray(result);
            // This is the server's total for all matching entries, not the size of this page.
            count = (int)result["@odata.count"];
            foreach (var model in ar.ToObject<List<AuditLogModel>>(jsonSerializer))
            {
                var dto = new AuditLogDTO();
                SerializerHelper.Map(model, dto);
                dto.TimeStamp = ToVenueOffset(dto.TimeStamp, false);
                dtos.Add(dto);
            }
            return dtos;
        }

        internal object PostReports(JObject content)
        {
            // The caller's object is changed in place.
            content.Add("savetostorage", true);
            var result = KioskServer.Post(ReportsUrl, content);
            if (result != null && result.Status == "Error")
            {
                AddToast(ResourcesHelper.Get("Dict_Err_Error"), ToastsTypes.FailToast);
            }
            return result;
        }
    }
}
