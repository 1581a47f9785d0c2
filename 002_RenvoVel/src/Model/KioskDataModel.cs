using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using RenvoVel.ViewModel;

namespace RenvoVel.Model
{
    /// <summary>
    /// In-memory data of the kiosk: the system record, the selected venue's lists loaded from the
    /// local files or the server, and the shared state the view models read.
    /// </summary>
    internal class KioskDataModel
    {
        public KioskDataModel()
        {
            Toasts = new ObservableCollection<JObject>();
        }

        public dynamic Globals { get; set; }

        public dynamic Events { get; set; }

        public MainViewModel Main { get; set; }

        public ObservableCollection<JObject> Toasts { get; set; }

        public SyncDTO SyncLoading { get; set; }

        public SystemModel System { get; set; }

        public SettingsModel SystemSettings { get; set; }

        public KioskMetadata Metadata { get; set; }

        /// <summary>
        /// The selected venue's id; null while no venue is selected.
        /// </summary>
        public Guid? VenueGuid => System?.SelectedVenue?.VenueId;

        public EmployeeDTO LoggedEmployee { get; set; }

        public EmployeeDTO LiveLoggedEmployee { get; set; }

        public List<EmployeeDTO> Employees { get; set; }

        public List<PatronDTO> Patrons { get; set; }

        public List<PartyDTO> LiveParties { get; set; }

        public List<EventDTO> LiveEvents { get; set; }

        public List<OrderDTO> Orders { get; set; }

        public List<SystemNotificationDTO> SystemNotifications { get; set; }

        public List<TableAreaDTO> TableAreas { get; set; }

        public List<VenueTableDTO> Tables { get; set; }

        public List<LiveTableDTO> LiveTables { get; set; }

        public List<LayoutDTO> Layouts { get; set; }

        public List<VenueAttributeDTO> VenueAttributes { get; set; }

        public List<WorkplanDTO> Workplans { get; set; }

        public LayoutImageDTO LayoutImage { get; set; }

        public Dictionary<Guid, List<Guid?>> TableCompositions { get; set; }

        /// <summary>
        /// Drops the venue's data, so the next venue starts from its own files. The system record,
        /// globals, main view model and toasts stay.
        /// </summary>
        public void Clear()
        {
            SystemSettings = null;
            Metadata = null;
            LoggedEmployee = null;
            LiveLoggedEmployee = null;
            Employees = null;
            Patrons = null;
            LiveParties = null;
            LiveEvents = null;
            Orders = null;
            SystemNotifications = null;
            TableAreas = null;
            Tables = null;
            LiveTables = null;
            Layouts = null;
            VenueAttributes = null;
            Workplans = null;
            LayoutImage = null;
            TableCompositions = null;
        }
    }
}
