/*
 * Switches the kiosk to a venue's local data and refreshes that data through sync calls.
 * InitSwitchVenue makes sure the venue folder exists, backs up patron files and copies settings,
 * then calls LoadLocalData. LoadLocalData reads settings, then the venue-level types, and reads
 * the live types only when asked. InitSwitchVenue then picks the logged-in employee and resets the
 * calendar. SyncVenueData and SyncLiveData pass venue-level and live types through
 * SyncAndSaveData, and fetch the layout image only when needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Microsoft.AspNet.SignalR.Client;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Windows.Resources;
using Microsoft.Win32;
using System.Net.Http;

namespace RenvoVel.Model
{
    partial class KioskModel: IDisposable
    {
        internal void InitSwitchVenue()
        {
            _venueFolder = null;

            // Creates the folder when it is missing, so the backup and copy steps below find it in
            // place.
            if (!Directory.Exists(Path.Combine(AppFolder, VenueFolder)))
            {
                Directory.CreateDirectory(Path.Combine(AppFolder, VenueFolder));
            }

            BackupFiles<PatronModel>();//other models don't change per venue
            CopySettingsToVenueFolder();

            var stopWatch = Stopwatch.StartNew();
            // Timing marks go into Data.Main.Info only when Data.Main exists, as elapsed seconds
            // rounded to three decimals; for example, 1.2346 s shows as 1.235.
            if (Data.Main != null) Data.Main.Info += Environment.NewLine + "Start LoadLocalData() " + Math.Round(stopWatch.Elapsed.TotalSeconds, 3);

            LoadLocalData();

            if (Data.Main != null) Data.Main.Info += Environment.NewLine + "End   LoadLocalData() " + Math.Round(stopWatch.Elapsed.TotalSeconds, 3);

            // This must follow LoadLocalData so that Data.Employees holds this venue's list.
            // FirstOrDefault leaves LoggedEmployee null when no employee matches
            // Data.System.EmployeeId.
            Data.LoggedEmployee = Data.Employees.FirstOrDefault(x => x.Id == Data.System.EmployeeId);

            CalendarDTO.ResetCalendar();

            if (Data.Main != null) Data.Main.Info += (Environment.NewLine + "Folder: "+ VenueFolder);
        }

        internal void LoadLocalData(bool withLive = false)
        {
            LoadLocalData<SettingsModel>();

            LoadLocalData<MetadataDTO>();
            LoadLocalData<VenueAttributeDTO>();
            LoadLocalData<LayoutDTO>();
            LoadLocalData<TableAreaDTO>();
            LoadLocalData<VenueTableDTO>();
            LoadLocalData<WorkplanDTO>();
            LoadLocalData<EmployeeDTO>();
            LoadLocalData<LayoutImageDTO>();

            // Without live data, existing live lists are kept and only null ones are replaced with
            // empty lists, so later code can enumerate them.
            if (withLive)
            {
                LoadLocalData<PatronDTO>();
                LoadLocalData<EventDTO>();
                LoadLocalData<PartyDTO>();
                LoadLocalData<OrderDTO>();
                LoadLocalData<SystemNotificationDTO>();

                LoadLocalLivePatrons();
                LoadLocalLiveParties();
            }
            else
            {
                if (Data.Patrons == null) Data.Patrons = new List<PatronDTO>();
                if (Data.LiveEvents == null) Data.LiveEvents = new List<EventDTO>();
                if (Data.LiveParties == null) Data.LiveParties = new List<PartyDTO>();
                if (Data.Orders == null) Data.Orders = new List<OrderDTO>();
                if (Data.SystemNotifications == null) Data.SystemNotifications = new List<SystemNotificationDTO>();
            }
        }

        internal void SyncVenueData(bool fullSync = false)
        {
            SyncAndSaveData<MetadataDTO>(fullSync);
            SyncAndSaveData<VenueAttributeDTO>(fullSync);
            SyncAndSaveData<LayoutDTO>(fullSync);
            SyncAndSaveData<TableAreaDTO>(fullSync);
            SyncAndSaveData<VenueTableDTO>(fullSync);
            SyncAndSaveData<WorkplanDTO>(fullSync);
            SyncAndSaveData<EmployeeDTO>(fullSync);

            // The layout image is synced on a full sync or when no image is held yet, so an
            // incremental sync with an image present skips it.
            if(fullSync || Data.LayoutImage.Image == null)
                SyncAndSaveData<LayoutImageDTO>(fullSync);
        }

        internal void SyncLiveData(bool fullSync = false)
        {
            SyncAndSaveData<PatronDTO>(fullSync);
            SyncAndSaveData<EventDTO>(fullSync);
            SyncAndSaveData<PartyDTO>(fullSync);
        }
    }
}
