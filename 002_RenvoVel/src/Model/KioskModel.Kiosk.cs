using System;
using MvvmFoundation.Wpf;
using RenvoVel.Server;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Data.OleDb;
using System.Data.SqlClient;
using Excel;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        /// <summary>
        /// Posts a recurring booking and returns the server's value, or null after showing an error
        /// toast.
        /// </summary>
        internal dynamic PostRecurringParty(JObject content)
        {
            var Response = RenvoVel.Server.KioskServer.Post(PartiesUrl + "/Service.Recurring", content);
            // No response, or a status of exactly "Error", counts as failure; any other status
            // returns the value.
            if(Response == null || Response.Status == "Error")
            {
                AddToast(ResourcesHelper.Get("Dict_Err_Error"), ToastsTypes.FailToast);
                return null;
            }
            return Response.value;
        }
    }
}
