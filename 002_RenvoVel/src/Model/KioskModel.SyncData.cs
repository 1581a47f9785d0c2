/*
 * Queues local patron changes as JSON files and pulls paged lists of entities from the server.
 * SyncPatron first saves the local patrons, then adds an id, method, patron id, data type,
 * timestamp and an optional employee to the caller's JSON object, and writes it as a new ".top"
 * file in the venue's sync folder. SyncData maps a file type to a DTO and model pair and hands off
 * to SyncList. SyncList pages through the server 200 records at a time, using the first response's
 * count to end the loop and to drive SyncLoading progress. The fetched records become models,
 * which are saved locally and returned as DTOs marked as incoming.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using RenvoVel.Helpers;
using Excel;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using RenvoVel.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvoVel.Model
{
    internal partial class KioskModel : IDisposable
    {
        /// <summary>
        /// The caller's JObject is changed in place, and JObject.Add throws if a property already
        /// exists, so content must not already hold any of the keys added below.
        /// </summary>
        internal void SyncPatron(Guid patronId, JObject content, string method)
        {
            // save all local patrons container
            SaveLocalPatrons();

            // The sync folder is created on first use, so the first queued change does not fail
            // for lack of a folder.
            string syncFolder = Path.Combine(AppFolder, this.VenueFolder, "sync");

            if (!Directory.Exists(syncFolder))
                Directory.CreateDirectory(syncFolder);

            DateTimeOffset now = Now();

            var user = Data.LiveLoggedEmployee?.Id;

            // The record Id is a different Guid from the file name on the last line, so every call
            // writes a new file and no queued change overwrites another.
            content.Add("Id", Guid.NewGuid());
            content.Add("Method", method);
            content.Add("PatronId", patronId);
            content.Add("DataType", "Patrons");
            content.Add("ActionDateTime", now);
            // SyncEmployeeId is written only while an employee is logged in, otherwise the key is
            // left out entirely.
            if (user != null)
                content.Add("SyncEmployeeId", user);

            SaveToFile(Path.Combine(syncFolder, Guid.NewGuid() + ".top"), content.ToString());
        }

        #region Sync By Type 
        /// <summary>
        /// Returns the List of DTOs built by SyncList, typed as object. Any file type not matched
        /// below throws.
        /// </summary>
        internal object SyncData(string fileType, DateTimeOffset? modifiedDateTime)
        {
            if (fileType == FileTypes.Party)
            {
                return SyncList<PartyDTO, PartyModel>(FileTypes.Party, modifiedDateTime);
            }
            else if (fileType == FileTypes.Patron)
            {
                return SyncList<PatronDTO, PatronModel>(FileTypes.Patron, modifiedDateTime);
            }
            else if (fileType == FileTypes.Tables)
            {
                return SyncList<VenueTableDTO, VenueTableModel>(FileTypes.Tables, modifiedDateTime);
            }
            else if (fileType == FileTypes.Event)
            {
                return SyncList<EventDTO, EventModel>(FileTypes.Event, modifiedDateTime);
            }
            else if (fileType == FileTypes.Order)
            {
                return SyncList<OrderDTO, OrderModel>(FileTypes.Order, modifiedDateTime);
            }
            else if (fileType == FileTypes.SystemNotification)
            {
                return SyncList<SystemNotificationDTO, SystemNotificationModel>(FileTypes.SystemNotification, modifiedDateTime);
            }
            else if (fileType == FileTypes.Employee)
            {
                return SyncList<EmployeeDTO, EmployeeModel>(FileTypes.Employee, modifiedDateTime);
            }
            else if (fileType == FileTypes.VenueAttributes)
            {
                return SyncList<VenueAttributeDTO, VenueAttributeModel>(FileTypes.VenueAttributes, modifiedDateTime);
            }
            else if (fileType == FileTypes.Layouts)
            {
                return SyncList<LayoutDTO, LayoutModel>(FileTypes.Layouts, modifiedDateTime);
            }
            else if (fileType == FileTypes.TableAreas)
            {
                return SyncList<TableAreaDTO, TableAreaModel>(FileTypes.TableAreas, modifiedDateTime);
            }
            else if (fileType == FileTypes.Workplans)
            {
                return SyncList<WorkplanDTO, WorkplanModel>(FileTypes.Workplans, modifiedDateTime);
            }
            else
            {
                throw new Exception("Set Sync Type");
            }
        }

        /// <summary>
        /// T is the DTO returned to the caller and K is the model deserialized from the server. T
        /// needs a parameterless constructor because one DTO is created per model.
        /// </summary>
        private List<T> SyncList<T, K>(string fileType, DateTimeOffset? modifiedDateTime) where T : new()
        {
            Stopwatch watch = Stopwatch.StartNew();

            var list = new List<T>();

            DateTimeOffset? today = null;
            int skip = 0;
            int take = 200;
            int? GETCount = null;

            JArray array = new JArray();

            // Parties and events are limited to data from Today(-1) and notifications to
            // Today(-3). Other types leave today null, and that value goes to both GetFilter and
            // SaveUpdateListModel.
            if (fileType == FileTypes.Party || fileType == FileTypes.Event)
                today = Today(-1);
            else if (fileType == FileTypes.SystemNotification)
                today = Today(-3); // get messages last 3 days.

            var baseURL = GetBaseURL(fileType);
            var filter = GetFilter(fileType, modifiedDateTime, today);
            var expand = GetExpand(fileType);

            // This runs after GetFilter has already received the original value. A missing date
            // becomes 1900, so the "gt" filter still forms and the whole set is downloaded.
            if (!modifiedDateTime.HasValue)
                modifiedDateTime = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero);

            if (Data.SyncLoading != null)
            {
                Data.SyncLoading.Title = GetSyncTitle(fileType);
                Data.SyncLoading.Progress = 0;
                // Count is a placeholder of 1 until the server's total is known.
                Data.SyncLoading.Count = 1;
            }

            dynamic response = null;
            try
            {
                do
                {
                    // Only the first request adds $count=true. For example, with skip 0 and take
                    // 200, the query ends "&$skip=0&$top=200&$count=true", followed by the expand
                    // string.
                    var query = string.Format("{0}?$filter=ModifiedDateTime gt {1}{2}&$skip=" + skip + "&$top={3}{4}{5}",
                        baseURL,
                        EncodeUrl(modifiedDateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz")),
                        filter,
                        take,
                        (GETCount == null) ? "&$count=true" : string.Empty,
                        expand);

                    watch.Restart();
                    response = null;
                    response = KioskServer.Get(query);
                    watch.Stop();

                    if (GETCount == null)
                    {
                        // The total is read only from the first page. If it is missing, the call
                        // is treated as a server failure.
                        GETCount = (int?)response["@odata.count"];

                        if (GETCount == null)
                            throw new InvalidOperationException("GET Count is null. timeout server.");

                        if (Data.SyncLoading != null)
                            Data.SyncLoading.Count = GETCount.Value;
                    }

                    JArray arr = ToJArray(response);

                    for (int i = 0; i < arr.Count; i++)
                        array.Add(arr[i]);

                    // Example with a total of 450: skip goes 200, 400, then 600, which is clamped
                    // to 450, and the loop stops after three requests. With a total of 0, skip is
                    // clamped to 0 and the loop ends after one request.
                    skip += take;

                    if (GETCount != null && skip > GETCount && (GETCount != null))
                        skip = GETCount.Value;

                    if (Data.SyncLoading != null)
                        Data.SyncLoading.Progress = skip;

                    // One timing line is appended per page, showing the record count, the progress
                    // against the total, and the seconds taken.
                    Data.Globals.SyncLogDateTime += String.Concat(Environment.NewLine, $"GET( {arr.Count} ) ".PadRight(15), skip, "/", GETCount, " @ ", Math.Round(watch.Elapsed.TotalSeconds, 3), " - ", fileType);

                    if (Data.Main != null) Data.Main.Info += String.Concat(Environment.NewLine, $"GET( {arr.Count} ) ".PadRight(15), skip, "/", GETCount, " @ ", Math.Round(watch.Elapsed.TotalSeconds, 3), " - ", fileType);
                }
                while (skip < GETCount && GETCount != null);


            }
            catch (Exception q)
            {
                // On any failure the pages fetched so far are dropped. Loading is marked done, a
                // toast is shown, and the exception is rethrown with the file type and the cause's
                // message.
                if (Data.SyncLoading != null)
                    Data.SyncLoading.IsDone = true;

                AddToast(ResourcesHelper.Get("Dict_Err_UnableToAccessServer"), ToastsTypes.FailToast);

                throw new InvalidOperationException(ResourcesHelper.Get("Dict_Err_UnableToAccessServer") + " " + fileType + Environment.NewLine + q.Message);
            }

            // All pages are collected first and deserialized once with the shared serializer.
            var models = array.ToObject<List<K>>(jsonSerializer);

            if (models.Any())
            {
                foreach (var model in models)
                {
                    T jsonDto = new T();

                    // Each DTO is marked with the Comming action type, which distinguishes
                    // incoming data from local changes.
                    SetDtoFromModel<T, K>(fileType, jsonDto, model, (int)SyncActionTypes.Comming);

                    list.Add(jsonDto);
                }

                // Results are saved only when any arrived. An empty download returns an empty list
                // without calling SaveUpdateListModel.
                SaveUpdateListModel(models, fileType, today);
            }

            return list;
        }
        #endregion 
    }
}
