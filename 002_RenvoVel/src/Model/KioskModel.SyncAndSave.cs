/*
 * Pulls server changes for one kind of data, chosen by the generic type T, and merges them into
 * the in-memory lists on Data, writing or reloading local files for some kinds. SyncAndSaveData
 * picks a branch from GetFileType<T>(). Most lists go through UpdateList, which asks SyncData for
 * records newer than the newest local ModifiedDateTime and merges them by Id. Orders go through
 * UpdateLocalListDTO instead. Both merge helpers raise the update event in a finally block, so
 * listeners hear about a sync even when the merge throws. GetSyncFilesCount counts the files
 * waiting in the venue's sync folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization.Json;
using System.Diagnostics;
using Newtonsoft.Json;
using RenvoVel.Helpers;

namespace RenvoVel.Model
{
    internal partial class KioskModel : IDisposable
    {
        /// <summary>
        /// Parties, patrons and events pass fullSync on as force, which keeps the existing items.
        /// The other list kinds clear their list and delete their file first, so UpdateList starts
        /// from empty and fetches everything. Any unhandled type throws.
        /// </summary>
        internal void SyncAndSaveData<T>(bool fullSync = false, bool forWindowClosing = false) 
        {
            var fileType = GetFileType<T>();
            var sw = Stopwatch.StartNew();

            if (fileType == FileTypes.Party)
            {
                UpdateList(Data.LiveParties, fullSync);
            }
            else if (fileType == FileTypes.Patron)
            {
                UpdateList(Data.Patrons, fullSync);
            }
            else if (fileType == FileTypes.Event)
            {
                UpdateList(Data.LiveEvents, fullSync);
            }
            else if (fileType == FileTypes.Order)
            {
                // Max of an empty list is null, and GetOrders then starts from yesterday.
                // The newest local ModifiedDateTime becomes the starting point for the server query.
                var updatedOrders = GetOrders(Data.Orders.Max(x => x.ModifiedDateTime));

                if (updatedOrders.Any())
                    UpdateLocalListDTO(Data.Orders, updatedOrders);
            } 
            else if (fileType == FileTypes.SystemNotification)
            {
                // Replacing the list with an empty one makes UpdateList find no newest date, so
                // every notification is fetched again.
                if (fullSync)
                {
                    Data.SystemNotifications = new List<SystemNotificationDTO>();
                    DeleteFile<SystemNotificationDTO>(fileType);
                }
                    
                UpdateList(Data.SystemNotifications);
            }
            else if (fileType == FileTypes.Employee)
            {
                if (fullSync)
                {
                    Data.Employees = new List<EmployeeDTO>();
                    DeleteFile<EmployeeDTO>(fileType);
                }
                UpdateList(Data.Employees);
            }
            else if (fileType == FileTypes.VenueAttributes)
            {
                if (fullSync)
                {
                    Data.VenueAttributes = new List<VenueAttributeDTO>();
                    DeleteFile<VenueAttributeDTO>(fileType);
                }
                UpdateList(Data.VenueAttributes);
            }
            else if (fileType == FileTypes.Layouts)
            {
                if (fullSync)
                {
                    Data.Layouts = new List<LayoutDTO>();
                    DeleteFile<LayoutDTO>(fileType);
                }
                UpdateList(Data.Layouts);
            }
            else if (fileType == FileTypes.TableAreas)
            {
                if (fullSync)
                {
                    Data.TableAreas = new List<TableAreaDTO>();
                    DeleteFile<TableAreaDTO>(fileType);
                }
      
                UpdateList(Data.TableAreas);
                
                try
                {
                    // The value is read as a JSON object keyed by each area's Order as text, with
                    // "{}" when it is missing. For example, {"2":"#FF0000"} colours the area with
                    // Order 2 red and every other area white. If parsing fails, the outer catch
                    // leaves all backgrounds unchanged.
                    var background = GetMetadataValue(MetadataSections.TopHostSettings, 34) ?? "{}";
                    var obj = JObject.Parse(background);

                    foreach (var area in Data.TableAreas)
                    {
                        try
                        {
                            // A missing key gives null and falls back to white. A value that
                            // cannot be cast to string throws, and the inner catch also sets
                            // white.
                            area.Background = (string)obj[area.Order.ToString()] ?? "#FFFFFF";
                        } catch
                        {
                            area.Background = "#FFFFFF";
                        }
                    }
                }
                catch {}
            }
            else if (fileType == FileTypes.Tables)
            {
                if (fullSync)
                {
                    Data.Tables = new List<VenueTableDTO>();
                    // Compositions and live tables are derived from Tables, so a full sync resets
                    // them too.
                    Data.TableCompositions = new Dictionary<Guid, List<Guid?>>();
                    Data.LiveTables = new List<LiveTableDTO>();
                    DeleteFile<VenueTableDTO>(fileType);
                }

                var updated = UpdateList(Data.Tables);
             
                // The dictionary is rebuilt from the whole Tables list, not only from the updated
                // tables. ToDictionary throws if two tables share an Id.
                Data.TableCompositions = Data.Tables.ToDictionary(x => x.Id, x => x.ComposedTables);

                // Only tables returned by this sync are mirrored into LiveTables. New Ids get a
                // fresh live table, and existing live tables have the fields mapped onto them.
                foreach (var table in updated) 
                {
                    var liveTable = Data.LiveTables.FirstOrDefault(x => x.Id == table.Id);
                    if (liveTable == null)
                    {
                        var newLiveTable = new LiveTableDTO();
                        SetLiveTableDtoFromVenueTableDTO(newLiveTable, table);   
                        Data.LiveTables.Add(newLiveTable);
                    } 
                    else
                    {
                        SerializerHelper.Map(table, liveTable);
                    }
                }
                
             
            }
            else if (fileType == FileTypes.LayoutImage)
            {
                dynamic image = GetLayoutImage();

                SaveToFile<LayoutImageDTO>(image);

                Data.LayoutImage = (LayoutImageDTO)image;
            }
            else if (fileType == FileTypes.Workplans)
            {
                dynamic data = GetWorkplans();

                // The file is written first and then reloaded through LoadLocalData, so Data is
                // refreshed from what was just saved.
                SaveToFile<List<WorkplanModel>>(data);

                LoadLocalData<WorkplanDTO>();
            }
            else if (fileType == FileTypes.Metadata)
            {
                dynamic data = GetMetadata();

                SaveToFile<List<MetadataModel>>(data);


                LoadLocalData<MetadataDTO>();
            }  
            else if (fileType == FileTypes.Settings)
            {
                // Settings and System make no server call. They only write the current in-memory
                // values to disk.
                SaveToFile<SettingsModel>(Data.SystemSettings);      
            }
            else if (fileType == FileTypes.System)
            {
                SaveToFile<SystemModel>(Data.System);
            }
            else
            {          
                throw new Exception("Set Load Type");              
            }
        }



        /// <summary>
        /// Returns the entities received from the server, not the merged list. Matching local items
        /// are updated in place, so references held elsewhere stay valid. For example, if local
        /// holds A and the server sends A and B, then A's fields are mapped over, B is appended,
        /// and the result is [A, B].
        /// </summary>
        private List<T> UpdateList<T>(List<T> localList, bool force = false)
        {
            dynamic jsonEntities = null;

            try
            {
                // Each item's ModifiedDateTime is read dynamically, and a null one counts as
                // DateTimeOffset.MinValue. On an empty list FirstOrDefault gives null, so the first
                // sync asks for everything, the same as a forced sync.
                var maxDate = localList.Select(x => (((dynamic)x).ModifiedDateTime == null) ? DateTimeOffset.MinValue : ((dynamic)x).ModifiedDateTime).OrderByDescending(x => x).FirstOrDefault();

                // A forced sync drops the date, so SyncData is asked for everything. Local items
                // the server does not return are kept.
                if (force)
                    maxDate = null;

                jsonEntities = SyncData(GetFileType<T>(), maxDate);

                foreach (var json in jsonEntities)
                {
                    // This is a linear search for each received entity, so the cost grows with the
                    // local count times the received count.
                    var localItem = localList.FirstOrDefault(x => ((dynamic)x).Id == json.Id);

                    if (localItem == null)
                    {
                        localList.Add(json);
                        continue;
                    }

                    SerializerHelper.Map(json, localItem);
                }

            }
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The event carries the received entities. They are null if SyncData threw before
                // anything was assigned.
                FireUpdateDataEvent(new UpdateDataEventArgs { ListType = typeof(T), List = jsonEntities });
            }


            return jsonEntities;
        }

        /// <summary>
        /// Merges an already-fetched update list by Id. Unknown Ids are appended, and known ones
        /// are updated in place. The event reports updateList, not the whole local list.
        /// </summary>
        private void UpdateLocalListDTO<T>(List<T> localList, List<T> updateList)
        {
            try
            {
                foreach (var update in updateList)
                {
                    var local = localList.FirstOrDefault(x => ((dynamic)x).Id == ((dynamic)update).Id);

                    if (local == null)
                    {
                        localList.Add(update);
                        continue;
                    }

                    if (typeof(T) == typeof(OrderDTO))
                    {
                        var localOrder = local as OrderDTO;
                        var updateOrder = update as OrderDTO;

                        // A handled order whose stage changed has its flag reset to null. Because
                        // the map below skips IsHandled, the flag otherwise keeps its local value.
                        // For example, local handled in stage S1 and updated to stage S2 becomes
                        // null, while staying in S1 keeps it true.
                        if (localOrder.IsHandled == true && localOrder.IsHandled != null)
                        {
                            if (localOrder.StageId != updateOrder.StageId)
                            {
                                localOrder.IsHandled = null;
                            }
                        }                        

                        SerializerHelper.Map(update, local, new string[] { "IsHandled"});
                        continue;
                    }


                    SerializerHelper.Map(update, local);
                }
            } 
            catch(Exception ex)
            {
                throw ex;
            }
            finally
            {
                FireUpdateDataEvent(new UpdateDataEventArgs { ListType = typeof(T), List = updateList });
            }
        }



        /// <summary>
        /// Returns null when the sync folder does not exist, which tells it apart from 0 for an
        /// empty folder. Only "*.top" files directly inside the folder are counted, not those in
        /// subfolders.
        /// </summary>
        internal int? GetSyncFilesCount()
        {
            var path = Path.Combine(AppFolder, VenueFolder, "sync");

            if (!Directory.Exists(path))
                return null;

            return Directory.GetFiles(path, "*.top").Count();
        }

    }
}
