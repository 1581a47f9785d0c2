/*
 * Keeps the kiosk's working data in encrypted files on local disk and rebuilds the in-memory
 * KioskDataModel from them. LoadLocalData picks a file kind from the generic type through
 * GetFileType, reads it with LoadFromFile, and turns the stored models into DTOs through LoadList
 * and SetDtoFromModel, dropping old dated records on the way. Writes go through SaveToFile, which
 * serializes, encrypts and writes under Locker; LoadFromFile and DeleteFile take the same lock.
 * Parties and patrons created on the kiosk are kept in their own files under LockerLocalDataSave
 * and merged back into the live lists. A few thin wrappers forward device registration, login and
 * the venue list to KioskServer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RenvoVel.Helpers;
using RenvoVel.Server;

namespace RenvoVel.Model
{
    partial class KioskModel : IDisposable
    {
        Dictionary<Guid, string> SyncFiles = new Dictionary<Guid, string>();
        /// <summary>
        /// Reads and writes dates as ISO text, parses them as DateTimeOffset and keeps their
        /// offsets; only Venues uses it here.
        /// </summary>
        private JsonSerializer jsonSerializer = new JsonSerializer
        {
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            DateParseHandling = DateParseHandling.DateTimeOffset,
            DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind
        };

        /// <summary>
        /// Root of all local files: the System file sits directly here, and every other file sits
        /// in a per-venue subfolder (see GetPath).
        /// </summary>
        string AppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "jalrira", "System Files");

        public KioskDataModel Data { get; set; }

        public KioskModel()
        {
            // Data and its Globals must exist before InitFileSystem runs, since the loaders write
            // into Data.
            Data = new KioskDataModel();
            Data.Globals = new ExpandoObject();
            InitFileSystem();
        }

        /// <summary>
        /// Relative server endpoints. PatronNotesUrl holds a {0} placeholder for string formatting,
        /// and metadataUrl and DropDownsUrl end in "=" so a query value is appended to them.
        /// </summary>
        string TablesUrl = "VenueTables";        
        string LayoutsUrl = "Layouts";
        string TableAreasUrl = "TableAreas";
        string UploadUrl = "api/upload";
        string metadataUrl = "VenueMetadata?metadata=";
        string WorkplansUrl = "EventWorkplans";

        string PatronsUrl = "Patrons";
        string PatronNotesUrl = "Patrons({0})/PatronNotes";
        string DropDownsUrl = "DropDowns?EmployeeGroups=";
        string EventsUrl = "VenueEvents";
        string PartiesUrl = "EventParties";
        string EmployeesUrl = "VenueEmployees";
        string VenueAttributesUrl = "VenueAttributes";
        string ReportsUrl = "api/Reports/GenerateReport";
        string OrdersUrl = "api/Orders";
        string NotificationUrl = "api/Notification";
        string SystemNotificationsUrl = "ToDoLists";

        private void LoadLocalData<T>()
        {
            // The type argument only chooses the file kind; T itself is not used to build anything
            // here.
            var fileType = GetFileType<T>();

            if (fileType == FileTypes.Party)
            {
                Data.LiveParties = LoadList<PartyDTO, PartyModel>();
            }
            else if (fileType == FileTypes.Patron)
            {
                Data.Patrons = LoadList<PatronDTO, PatronModel>();
            }
            else if (fileType == FileTypes.Event)
            {
                Data.LiveEvents = LoadList<EventDTO, EventModel>();
            }
            else if (fileType == FileTypes.Order)
            {
                Data.Orders = LoadList<OrderDTO, OrderModel>();
            }
            else if (fileType == FileTypes.SystemNotification)
            {
                Data.SystemNotifications = LoadList<SystemNotificationDTO, SystemNotificationModel>();
            }
            else if (fileType == FileTypes.Employee)
            {
                Data.Employees = LoadList<EmployeeDTO, EmployeeModel>();
            }
            else if (fileType == FileTypes.VenueAttributes)
            {
                Data.VenueAttributes = LoadList<VenueAttributeDTO, VenueAttributeModel>();
            }
            else if (fileType == FileTypes.Layouts)
            {
                Data.Layouts = LoadList<LayoutDTO, LayoutModel>();
            }
            else if (fileType == FileTypes.TableAreas)
            {
                Data.TableAreas = LoadList<TableAreaDTO, TableAreaModel>();
            }
            else if (fileType == FileTypes.Tables)
            {
                Data.Tables = LoadList<VenueTableDTO, VenueTableModel>();
                // Keyed by table Id, so two tables with the same Id make ToDictionary throw and
                // stop the load.
                Data.TableCompositions = Data.Tables.ToDictionary(x => x.Id, x => x.ComposedTables);
                // Builds one live-table DTO for each venue table, in the same order as
                // Data.Tables.
                Data.LiveTables = Data.Tables.Select(x => { var res = new LiveTableDTO(); SetLiveTableDtoFromVenueTableDTO(res, x); return res; }).ToList();
            }
            else if (fileType == FileTypes.LayoutImage)
            {
                Data.LayoutImage = LoadFromFile<LayoutImageDTO>(FileTypes.LayoutImage);
            }
            else if (fileType == FileTypes.Workplans)
            {
                Data.Workplans = LoadList<WorkplanDTO, WorkplanModel>();
            }
            else if (fileType == FileTypes.Metadata)
            {
                // Metadata is read as a raw model list and wrapped, not passed through LoadList,
                // so it gets no date filter.
                var meta = LoadFromFile<List<MetadataModel>>(fileType);
                Data.Metadata = new KioskMetadata(SetMetaDtoFromMetaModel(meta));
            }
            else if (fileType == FileTypes.System)
            {
                Data.System = LoadFromFile<SystemModel>(fileType);
                if (Data.System == null)
                {
                    Data.System = new SystemModel(Data.System);
                }
                // The saved token is pushed into KioskServer so later server calls use it; Login
                // copies it back the other way.
                KioskServer.Token = Data.System.Token;
                if (Data.System.CultureInfo == null)
                {
                    // The culture defaults once, from the machine culture, only when none is
                    // saved. Example: a machine culture named "he-IL" lowercases to "he-il" and is
                    // kept; "fr-FR" falls back to "en-us".
                    if (System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() == "he-il")
                    {
                        Data.System.CultureInfo = "he-il";
                    }
                    else
                    {
                        Data.System.CultureInfo = "en-us";
                    }
                }
            }
            else if (fileType == FileTypes.Settings)
            {
                Data.SystemSettings = LoadFromFile<SettingsModel>(fileType);
            }
            else
            {
                throw new Exception("Set Load Type");
            }
        }
        /// <summary>
        /// T is the in-memory DTO and K the stored model; each stored model becomes one new T
        /// unless SetDtoFromModel rejects it.
        /// </summary>
        private List<T> LoadList<T, K>()
            where T : new()
        {
            var fileType = GetFileType<T>();
            var list = new List<T>();
            DateTimeOffset? starting = null;
            // Parties, events and orders keep only records from the Today(-1) cutoff on, and
            // system notifications from the Today(-3) cutoff on; every other kind gets no cutoff.
            if (fileType == FileTypes.Party || fileType == FileTypes.Event || fileType == FileTypes.Order)
            {
                starting = Today(-1);
            }
            if (fileType == FileTypes.SystemNotification)
            {
                starting = Today(-3);
            }
            // A missing or unreadable file gives an empty list, so the loaded list is empty rather
            // than null.
            var models = LoadFromFile<List<K>>(fileType) ?? new List<K>();
            foreach (var model in models)
            {
                var dto = new T();
                // Mode 1 turns on the date filter; a false result means the record is older than
                // the cutoff and is left out.
                if (SetDtoFromModel(fileType, dto, model, 1, starting))
                {
                    list.Add(dto);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns false only to drop a dated record in mode 1, and true after the DTO has been
        /// filled. With a null time the lifted comparison is false, so nothing is dropped.
        /// LayoutImage, Metadata, System and Settings are not handled and throw; LoadLocalData
        /// reads those directly instead.
        /// </summary>
        private bool SetDtoFromModel<T, K>(string fileType, T dto, K model, int? mode, DateTimeOffset? time = null)
        {
            if (fileType == FileTypes.Party)
            {
                // Example: with a cutoff at the start of a given day, a party whose
                // ExpectedDateTime falls before it compares less than the cutoff and is skipped.
                if (mode == 1 && (model as PartyModel).ExpectedDateTime < time)
                {
                    return false;
                }
                SetPartyDtoFromModel(dto as PartyDTO, model as PartyModel);
            }
            else if (fileType == FileTypes.Patron)
            {
                SetPatronDtoFromModel(dto as PatronDTO, model as PatronModel);
            }
            else if (fileType == FileTypes.Event)
            {
                if (mode == 1 && (model as EventModel).EventDateTime < time)
                {
                    return false;
                }
                SetEventDtoFromModel(dto as EventDTO, model as EventModel);
            }
            else if (fileType == FileTypes.Order)
            {
                if (mode == 1 && (model as OrderModel).OpenDateTime < time)
                {
                    return false;
                }
                SetOrderDtoFromModel(dto as OrderDTO, model as OrderModel);
            }
            else if (fileType == FileTypes.SystemNotification)
            {
                if (mode == 1 && (model as SystemNotificationModel).CreatedDateTime < time)
                {
                    return false;
                }
                SetSystemNotificationDtoFromModel(dto as SystemNotificationDTO, model as SystemNotificationModel);                
            }
            else if (fileType == FileTypes.Employee)
            {
                SetEmployeeDtoFromModel(dto as EmployeeDTO, model as EmployeeModel);
            }
            else if (fileType == FileTypes.VenueAttributes || fileType == FileTypes.Layouts || fileType == FileTypes.TableAreas)
            {
                // These three kinds have no custom mapping and are copied by the generic mapper.
                MapDtoFromModel(dto, model);
            }            
            else if (fileType == FileTypes.Tables)
            {
                SetTableDtoFromTableModel(dto as VenueTableDTO, model as VenueTableModel);
            }            
            else if (fileType == FileTypes.Workplans)
            {
                SetWorkplanDtoFromWorkplanModel(dto as WorkplanDTO, model as WorkplanModel);
            }
            else
            {
                throw new Exception("Set DTO to Model");
            }
            return true;
        }

        internal void InitTableAreas(FileAction action)
        {
            if (action == FileAction.SaveToFile)
            {
                // Maps each DTO back to a new stored model so the file holds the same shape that
                // LoadList reads.
                var models = Data.TableAreas.Select(x => { var m = new TableAreaModel(); SerializerHelper.Map(x, m); return m; }).ToList();
                SaveToFile<List<TableAreaModel>>(models);
            }
            else if (action == FileAction.LoadFromServer)
            {
                // The server result is written to disk first and then read back, so Data is built
                // through the same mapping path as at startup. Any other action does nothing.
                SaveToFile<List<TableAreaModel>>(GetTableAreas());
                LoadLocalData<TableAreaDTO>();
            }
        }

        internal void InitTables(FileAction action)
        {
            // Only LoadFromServer is handled; any other action is ignored.
            if (action == FileAction.LoadFromServer)
            {
                SaveToFile<List<VenueTableModel>>(GetTables());
                LoadLocalData<VenueTableDTO>();
            }
        }

        private string GetPath(string fileType)
        {
            // The System file is shared by all venues, so it sits outside the venue folder.
            if (fileType == FileTypes.System)
            {
                return Path.Combine(AppFolder, fileType);
            }
            return Path.Combine(AppFolder, VenueFolder, fileType);
        }
        /// <summary>
        /// Maps a DTO or model type to its file name. One generic layer is unwrapped through its
        /// first type argument, so List&lt;PartyModel&gt; resolves to the Party file. Types not
        /// listed throw.
        /// </summary>
        private string GetFileType<T>()
        {
            Type type = typeof(T);
            if (type.IsGenericType)
                type = type.GetGenericArguments()[0];
            if (type == typeof(PartyDTO) || type == typeof(PartyModel))
                return FileTypes.Party;
            if (type == typeof(PatronDTO) || type == typeof(PatronModel))
                return FileTypes.Patron;
            if (type == typeof(EventDTO) || type == typeof(EventModel))
                return FileTypes.Event;
            if (type == typeof(OrderDTO) || type == typeof(OrderModel))
                return FileTypes.Order;
            if (type == typeof(SystemNotificationDTO) || type == typeof(SystemNotificationModel))
                return FileTypes.SystemNotification;
            if (type == typeof(EmployeeDTO) || type == typeof(EmployeeModel))
                return FileTypes.Employee;
            if (type == typeof(VenueAttributeDTO) || type == typeof(VenueAttributeModel))
                return FileTypes.VenueAttributes;
            if (type == typeof(LayoutDTO) || type == typeof(LayoutModel))
                return FileTypes.Layouts;
            if (type == typeof(TableAreaDTO) || type == typeof(TableAreaModel))
                return FileTypes.TableAreas;
            if (type == typeof(VenueTableDTO) || type == typeof(VenueTableModel))
                return FileTypes.Tables;
            // Only the DTO type maps here, so layout images are stored as DTOs.
            if (type == typeof(LayoutImageDTO))
                return FileTypes.LayoutImage;
            if (type == typeof(WorkplanDTO) || type == typeof(WorkplanModel))
                return FileTypes.Workplans;
            if (type == typeof(MetadataDTO) || type == typeof(MetadataModel))
                return FileTypes.Metadata;
            if (type == typeof(SettingsModel))
                return FileTypes.Settings;
            if (type == typeof(SystemModel))
                return FileTypes.System;
            throw new Exception("Set Load Type");
        }
        /// <summary>
        /// T names the stored type, such as List&lt;TableAreaModel&gt;, and picks the file; content
        /// is serialized as T.
        /// </summary>
        private void SaveToFile<T>(dynamic content)
            where T : new()
        {
            var fileType = GetFileType<T>();
            var path = GetPath(fileType);
            byte[] data = SerializerHelper.Serialize<T>(content);
            // Encryption runs outside the lock; only the disk write holds Locker, which is shared
            // with LoadFromFile and DeleteFile.
            string encrypted = CryptoService.Encrypt(data);
            lock (Locker)
            {
                File.WriteAllText(path, encrypted, System.Text.Encoding.UTF8);
                // For the support phone number set in the settings (none by default), an unencrypted
                // copy is also written next to the file, with .top replaced by .txt.
                if (Data.System != null && !string.IsNullOrEmpty(Constants.PlainCopyPhoneNumber) && Data.System.PhoneNumber == Constants.PlainCopyPhoneNumber)
                {
                    File.WriteAllBytes(path.Replace(".top", ".txt"), data);
                }
            }
        }
        /// <summary>
        /// Reads, Base64-decodes, decrypts and deserializes one file. Any failure is logged and the
        /// file is deleted. When nothing was read and createInstanceT is true, a fresh empty T is
        /// created and saved, so the next start finds a valid file. Example: a corrupt Orders file
        /// is logged, removed and replaced by an empty list.
        /// </summary>
        private T LoadFromFile<T>(string fileType, bool createInstanceT = true)
            where T : new()
        {
            var path = GetPath(fileType);
            T item = default(T);
            if (File.Exists(path))
            {
                lock (Locker)
                {
                    try
                    {
                        var encrypted = File.ReadAllText(path, System.Text.Encoding.UTF8);
                        // The load path expects the stored text to be Base64, so whatever
                        // CryptoService.Encrypt returns must be Base64.
                        var data = Convert.FromBase64String(encrypted);
                        var decrypted = CryptoService.Decrypt(data);
                        item = SerializerHelper.Deserialize<T>(decrypted);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteMessage("LoadFromFile - " + fileType, e);
                        // DeleteFile locks Locker again on the same thread, which is allowed
                        // because Monitor locks are reentrant.
                        DeleteFile<T>(fileType);
                    }
                }
            }
            if (item == null)
            {
                if (createInstanceT)
                {
                    item = (T)Activator.CreateInstance(typeof(T));
                    // Saved outside the lock; SaveToFile takes Locker itself.
                    SaveToFile<T>(item);
                }
            }
            return item;
        }
        private void DeleteFile<T>(string fileType)
            where T : new()
        {
            var path = GetPath(fileType);
            if (File.Exists(path))
            {
                lock (Locker)
                {
                    File.Delete(path);
                }
            }
        }
        /// <summary>
        /// Uses the string overloads of CryptoService with no Base64 step and no lock, so these
        /// files are not interchangeable with the typed ones.
        /// </summary>
        private void SaveToFile(string filePath, string content)
        {
            string encrypted = CryptoService.Encrypt(content);
            File.WriteAllText(filePath, encrypted, System.Text.Encoding.UTF8);
        }
        private string LoadFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A missing file gives null, not an empty string.
                return null;
            }
            string encrypted = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
            return CryptoService.Decrypt(encrypted);
        }
        /// <summary>
        /// Deletes the stored .top files in venue folders but always keeps the Settings file. With
        /// allVenues false, only subfolders whose name matches the VenueFolder search pattern are
        /// cleared, and the shared System file is kept.
        /// </summary>
        internal void DeleteLocalFolder(bool allVenues = true)
        {
            string[] venues = null;
            if (allVenues)
            {
                venues = Directory.GetDirectories(Path.Combine(AppFolder));
            }
            else
            {
                venues = Directory.GetDirectories(Path.Combine(AppFolder), this.VenueFolder);
            }            
            foreach (var v in venues)
            {
                var topFiles = Directory.GetFiles(v, "*.top");
                foreach (var tf in topFiles)
                {
                    if (Path.GetFileName(tf) != FileTypes.Settings)
                    {
                        File.Delete(tf);
                    }
                }
            }
            if (allVenues)
            {
                // Removing the System file drops the saved token and culture, which LoadLocalData
                // then rebuilds from defaults.
                File.Delete(Path.Combine(AppFolder, FileTypes.System));
            }
        }
        /// <summary>
        /// Runs in the background and returns at once; LockerLocalDataSave keeps overlapping saves
        /// and loads of the local files from interleaving. Only parties flagged IsLocalParty are
        /// written, and errors are only logged.
        /// </summary>
        internal void SaveLocalParties()
        {
            Task.Run(() =>
            {
                lock (LockerLocalDataSave)
                {
                    try
                    {
                        var path = GetPath(FileTypes.LocalParties);
                        // Data.LiveParties is read from the background thread while other code may
                        // still change it.
                        var localParties = Data.LiveParties.Where(x => x.IsLocalParty == true).ToList();
                        if (localParties == null)
                        {
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                            return;
                        }
                        byte[] data = SerializerHelper.Serialize(localParties);
                        string encrypted = CryptoService.Encrypt(data);
                        File.WriteAllText(path, encrypted, System.Text.Encoding.UTF8);
                        if (Data.System != null && !string.IsNullOrEmpty(Constants.PlainCopyPhoneNumber) && Data.System.PhoneNumber == Constants.PlainCopyPhoneNumber)
                        {
                            File.WriteAllBytes(path.Replace(".top", ".txt"), data);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteMessage("SaveLocalParties() - ", e);
                    }
                }
            });

        }
        /// <summary>
        /// Same as SaveLocalParties, for patrons flagged IsLocalPatron and the LocalPatrons file.
        /// </summary>
        internal void SaveLocalPatrons()
        {
            Task.Run(() =>
            {
                lock (LockerLocalDataSave)
                {
                    try
                    {
                        var path = GetPath(FileTypes.LocalPatrons);
                        var localPatrons = Data.Patrons.Where(x => x.IsLocalPatron == true).ToList();
                        if (localPatrons == null)
                        {
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                            return;
                        }
                        byte[] data = SerializerHelper.Serialize(localPatrons);
                        string encrypted = CryptoService.Encrypt(data);
                        File.WriteAllText(path, encrypted, System.Text.Encoding.UTF8);
                        if (Data.System != null && !string.IsNullOrEmpty(Constants.PlainCopyPhoneNumber) && Data.System.PhoneNumber == Constants.PlainCopyPhoneNumber)
                        {
                            File.WriteAllBytes(path.Replace(".top", ".txt"), data);                            
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.WriteMessage("SaveLocalPatrons() - ", e);
                    }
                }
            });
        }
        /// <summary>
        /// Merges the saved local patrons into Data.Patrons by Id: unknown Ids are appended, and a
        /// known patron is overwritten only when the saved copy has a later ModifiedDateTime. Runs
        /// on the calling thread under the same lock as the background saves.
        /// </summary>
        internal void LoadLocalLivePatrons()
        {
            lock (LockerLocalDataSave)
            {
                try
                {
                    var path = GetPath(FileTypes.LocalPatrons);
                    List<PatronDTO> localPatrons = null;
                    if (File.Exists(path))
                    {
                        var content = string.Empty;
                        content = File.ReadAllText(path);
                        // Read with the same Base64-then-decrypt steps as LoadFromFile, but a
                        // failure here is only logged and the file is kept.
                        var decrypted = CryptoService.Decrypt(Convert.FromBase64String(content));
                        localPatrons = SerializerHelper.Deserialize<List<PatronDTO>>(decrypted);
                    }
                    if (localPatrons == null)
                    {
                        return;
                    }
                    foreach (var item in localPatrons)
                    {
                        var existsPatron = Data.Patrons.FirstOrDefault(x => x.Id == item.Id);
                        if (existsPatron == null)
                        {
                            Data.Patrons.Add(item);
                        }
                        else
                        {
                            if (item.ModifiedDateTime > existsPatron.ModifiedDateTime)
                            {
                                SerializerHelper.Map(item, existsPatron);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LoadLocalLivePatrons() - ", e);
                }
            }
        }
        /// <summary>
        /// Merges the saved local parties into Data.LiveParties by Id. Unlike patrons, a known
        /// party is always overwritten by the saved copy, with no date check.
        /// </summary>
        internal void LoadLocalLiveParties()
        {
            lock (LockerLocalDataSave)
            {
                try
                {
                    var path = GetPath(FileTypes.LocalParties);
                    List<PartyDTO> localParties = null;
                    if (File.Exists(path))
                    {
                        var content = string.Empty;
                        content = File.ReadAllText(path);
                        var decrypted = CryptoService.Decrypt(Convert.FromBase64String(content));
                        localParties = SerializerHelper.Deserialize<List<PartyDTO>>(decrypted);
                    }
                    if (localParties == null)
                    {
                        return;
                    }
                    foreach (var item in localParties)
                    {
                        var existsParty = Data.LiveParties.FirstOrDefault(x => x.Id == item.Id);
                        if (existsParty == null)
                        {
                            Data.LiveParties.Add(item);
                        }
                        else
                        {
                            SerializerHelper.Map(item, existsParty);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.WriteMessage("LoadLocalLiveParties() - ", e);
                }
            }
        }

        /// <summary>
        /// Both paths are inside the current venue folder; a missing source is ignored and an
        /// existing destination is overwritten.
        /// </summary>
        private void CopyFile(string source, string dest)
        {
            var src = Path.Combine(AppFolder, this.VenueFolder, source);
            var dst = Path.Combine(AppFolder, this.VenueFolder, dest);
            if (!File.Exists(src))
            {
                return;
            }
            System.IO.File.Copy(src, dst, true);
        }
        internal object RegisterDevice(string phoneNumber)
        {
            return KioskServer.RegisterDevice(phoneNumber);
        }
        internal object VerifyDevice(string phoneNumber, string code)
        {
            return KioskServer.VerifyDevice(phoneNumber, code);
        }

        /// <summary>
        /// Logs in with the stored JWT and then copies the token KioskServer now holds into
        /// Data.System, so the next LoadLocalData restores it after a save.
        /// </summary>
        internal object Login()
        {
            var content = KioskServer.Login(Data.System.TokenJWT);
            this.Data.System.Token = KioskServer.Token;
            return content;
        }

        internal object Register(string userName, string password)
        {
            return KioskServer.Register(userName, password);
        }

        internal List<VenueModel> Venues()
        {
            // Switches KioskServer to the venue gateway before the request; the venue list is
            // sorted by name on the server through the OData $orderby option.
            KioskServer.RedirectServer(KioskServer.VenueGatewayUrl);
            var content = KioskServer.Get("OfficeVenues?$orderby=VenueName");
            JArray results = ToJArray(content);
            // Converted with jsonSerializer so dates come back as DateTimeOffset with their
            // offsets kept.
            return ((JToken)results).ToObject<List<VenueModel>>(jsonSerializer);
        }
    }
}
