/*
 * Wraps kiosk server calls for top-page files, images and blobs, for merging employee or patron
 * records, and for closing toast notifications. Each server method builds a JSON body or URL,
 * sends it through KioskServer and returns the reply, except that a TopPageFile create is turned
 * into null on success or an error message. Toasts are removed from Data.Toasts, and the timer
 * closes one ten seconds later on the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using RenvoVel.Helpers;
using RenvoVel.Server;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        #region Patron/Employee's Toplevel Page File Updates

        internal object TopPageFile(string action, dynamic jContent = null)
        {
            var json = JObject.FromObject(new
            {
                Action = action
            });

            // A create merges the given object's properties into the root beside Action, a write
            // nests the array under Content, and any other action sends Action alone.
            if (action == "create")
            {
                var content = (JObject)jContent;
                json.Merge(content);
            }
            else if (action == "write")
            {
                var content = (JArray)jContent;
                json.Add("Content", content);
            }

            dynamic response = KioskServer.Post("api/TopPage/PageFile", json);

            if (action == "create")
            {
                // Success is either a bare "ok" string or an object whose Status is "ok".
                if (response != null && (response as string == "ok" || response.Status == "ok"))
                {
                    return null;
                }

                // On failure the reply's Message is itself a JSON string, parsed again to pull its
                // inner Message; no reply at all is a general error.
                return response == null ? ResourcesHelper.Get("Dict_Err_Error") : (string)JObject.Parse((string)response.Message)["Message"];
            }

            return response;
        }

        internal object TopPageImage(string action, string file, string storageFileName = null)
        {
            var response = KioskServer.Post("api/TopPage/PageImage", JObject.FromObject(new
            {
                Action = action,
                File = file,
                StorageFileName = storageFileName
            }));

            return response;            
        }

        internal List<byte[]> TopPageBlobs(string url, IEnumerable<string> files)
        {
            var nodes = new List<byte[]>();

            foreach (var file in files)
            {
                // Files are fetched one after another in order, so the list lines up index by
                // index with files; the URL is plain concatenation, e.g. "pages/" and "a.png" give
                // "pages/a.png".
                var data = KioskServer.DownloadAsync(string.Format("{0}{1}", url, file));
                nodes.Add(data);
            }
            return nodes;
        }

        #endregion

        internal object Merge(Guid? fromId, Guid? intoId, JObject entity, int? entityType)
        {
            var url = string.Empty;

            // Only the employee and patron detail types choose a URL; any other type, or null,
            // leaves it empty.
            if (entityType == SliderTypes.EmployeeDetails && entityType != null)
            {
                url = string.Format("{0}/Service.Merge", EmployeesUrl);
            }
            else if (entityType == SliderTypes.PatronDetails && entityType != null)
            {
                url = string.Format("{0}/Service.Merge", PatronsUrl);
            }

            var json = JObject.FromObject(new
            {                
                Merge = new
                {
                    GUId = entity.ToString(),
                    FromId = fromId,
                    IntoId = intoId
                }
            });

            var result = KioskServer.Post(url, json);

            return result;
        }

        #region Toast Interface

        public void CloseToast(dynamic id, bool force = false)
        {            
            dynamic toast = Data.Toasts.FirstOrDefault(x => x["Id"] == id);

            // A pinned toast stays unless force is set; a missing or null IsPinned counts as
            // unpinned.
            if (toast != null && (force || (bool?)toast.IsPinned != true))
            {              
                Data.Toasts.Remove(toast);
            }
        }

        private void CloseToastTimer(dynamic id)
        {

            Task.Run(() =>
            {
                // The ten-second wait runs on a pool thread so the caller is not blocked, then the
                // removal is queued on the application dispatcher without force, so a toast pinned
                // by then survives.
                Thread.Sleep(10000);
                App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => { CloseToast(id); }));
            });
        }

        #endregion
    }
}
