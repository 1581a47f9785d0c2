using MvvmFoundation.Wpf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using RenvoVel.Helpers;
using RenvoVel.Server;

namespace RenvoVel.Model
{
    internal partial class KioskModel : IDisposable
    {
        #region Methods

        #region Sync

        private void Sync(JArray data)
        {
            var method = "api/Import";

            dynamic resp = null;
            // A non-null id means an import session is already open, so no new upload is posted
            // and polling resumes on that session.
            if (syncDataImportId == null)
            { 
                resp = KioskServer.Post(method, JObject.FromObject(new { sync = data }));
                syncDataImportId = (string)resp["Id"].Value;
            }
            Data.Globals.IsSync = true;

            var importMessage = JObject.FromObject(new { sessionId = syncDataImportId, method = "progressimport" });
            // Loop ends on server status "imported", or by an early return when a poll fails; the
            // next run then resumes polling on the session, or uploads afresh when the server
            // rejected it.
            while (resp == null || resp.Status != "imported")
                try
                {
                    Thread.Sleep(2000);
                    resp = KioskServer.Post(method, importMessage);

                    // Each result item carries the Id of a sync record and its status; only "ok"
                    // items have their local file removed.
                    dynamic results = JArray.Parse(resp.Data.ToString());

                    if (results != null)
                    {
                        foreach (dynamic item in results)
                        {
                            if (item.Status == "ok")
                            {
                                try
                                {
                                    // SyncFiles maps a record Id to its file path; a failed delete
                                    // is logged and does not stop the remaining items.
                                    File.Delete(SyncFiles[(Guid)item.Id]);
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteMessage("Sync() Delete File", ex);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    if (resp?.Status == "Error")
                        syncDataImportId = null;
                    return;
                }
            // The session is closed and the id cleared so the next Sync posts a fresh upload.
            resp = KioskServer.Post(method, JObject.FromObject(new { sessionId = syncDataImportId, method = "endimport" }));
            syncDataImportId = null;
        }

        internal void SyncParty(Guid partyId, JObject content, string method)
        {
            SaveLocalParties();

            var syncDir = Path.Combine(AppFolder, VenueFolder, "sync");
            if (!Directory.Exists(syncDir))
                Directory.CreateDirectory(syncDir);

            var actionDate = Now();
            Guid? syncEmployeeId = Data.LiveLoggedEmployee == null ? (Guid?)null : Data.LiveLoggedEmployee.Id;
            JToken buffertoken;
            // This Id is the one the server returns in progress results; the file name uses a
            // separate Guid.
            content.Add("Id", Guid.NewGuid());
            content.Add("Method", method);
            content.Add("PartyId", partyId);
            content.Add("DataType", "EventParties");
            content.Add("ActionDateTime", actionDate);
            if (syncEmployeeId != null)
                content.Add("SyncEmployeeId", syncEmployeeId);

            if (method == "POST")
            {
                content.Add("InviteTypeId", 1);
                content.Add("InvitedDateTime", actionDate);
                if (syncEmployeeId != null)
                {
                    // For new bookings the logged-in employee overrides any BookedById already
                    // present.
                    if (content.TryGetValue("BookedById", out buffertoken))
                        content["BookedById"] = syncEmployeeId;
                    else
                        content.Add("BookedById", syncEmployeeId);
                }
            }

            SaveToFile(Path.Combine(syncDir, Guid.NewGuid() + ".top"), content.ToString());
        }

        /// <summary>
        /// Runs after a venue switch, once InitSwitchVenue has set up the venue's folder: loads the
        /// venue's live data too and, unless offline, pulls all of the venue's data (a full sync)
        /// into the progress the sync loading dialog shows (Data.SyncLoading, done at the end);
        /// then starts the sync timer.
        /// </summary>
        internal void SyncSwitchVenue()
        {
            var syncLoading = Data.SyncLoading;
            try
            {
                LoadLocalData(true);
                if (Data.Globals.IsOfflineMode != true)
                {
                    SyncVenueData(true);
                    SyncLiveData(true);
                    SyncAndSaveData<SystemNotificationDTO>(true);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteMessage("SyncSwitchVenue()", ex);
            }
            if (syncLoading != null)
                syncLoading.IsDone = true;
            syncDataTimer = new Timer(x => SyncDataTimerTick(), null, SyncDataTimerPeriod, SyncDataTimerPeriod);
        }

        /// <summary>
        /// One run of the sync timer, skipped while another runs: uploads the offline queue (the
        /// records SyncParty and SyncPatron wrote into the venue's sync folder), then, unless
        /// offline, pulls what changed on the server.
        /// </summary>
        internal void SyncDataTimerTick()
        {
            if (syncDataBusy)
                return;
            syncDataBusy = true;
            Data.Globals.SyncDataTimerDateTime = Now();
            Data.Globals.SyncDataTimerStatus = "Running";
            try
            {
                if (GetSyncFilesCount() > 0)
                {
                    var data = new JArray();
                    SyncFiles.Clear();
                    foreach (var path in Directory.GetFiles(Path.Combine(AppFolder, VenueFolder, "sync"), "*.top"))
                    {
                        var record = JObject.Parse(LoadFromFile(path));
                        SyncFiles[(Guid)record["Id"]] = path;
                        data.Add(record);
                    }
                    Sync(data);
                }

                if (Data.Globals.IsOfflineMode != true)
                {
                    Data.Globals.SyncRequestDateTime = Now();
                    Data.Globals.SyncLogDateTime = Now().ToString();
                    SyncVenueData();
                    SyncLiveData();
                    SyncAndSaveData<SystemNotificationDTO>();
                    SyncAndSaveData<OrderDTO>();
                    Data.Globals.SyncDoneDateTime = Now();
                }
                Data.Globals.SyncDataTimerStatus = "Done";
            }
            catch (Exception ex)
            {
                Data.Globals.SyncDataTimerStatus = ex.Message;
                Logger.WriteMessage("SyncDataTimerTick()", ex);
            }
            finally
            {
                // Sync sets IsSync while it uploads; closing the main window waits for it to clear.
                Data.Globals.IsSync = false;
                syncDataBusy = false;
            }
        }

        #endregion

        #endregion
    }
}
