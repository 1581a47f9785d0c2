/*
 * Holds part of the kiosk model: an update-data event with a protected raiser, plus fields for a
 * System.Threading sync timer, shared sync state, JSON lookup lists and a venue folder.
 */
using System;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MvvmFoundation.Wpf;
using LocalViewModel = RenvoVel.ViewModel;

namespace RenvoVel.Model
{
    /// <summary>
    /// Model for the Kiosk.
    /// </summary>
    internal partial class KioskModel : IDisposable
    {
		// Declare Event
		public event EventHandler<UpdateDataEventArgs> OnUpdateDataEvent;

        // Wrapper method for use by derived classes
        protected virtual void FireUpdateDataEvent(UpdateDataEventArgs e)
        {
            // Copying the delegate first means a handler removed by another thread after the null
            // check can't cause a null call.
            EventHandler<UpdateDataEventArgs> handler = OnUpdateDataEvent;
            
            if (handler != null)
            {
                // Handlers run synchronously on the calling thread, with this model as sender.
                handler(this, e);
            }
        }


        private Timer syncDataTimer;
        /// <summary>
        /// Milliseconds, so one minute.
        /// </summary>
        private const int SyncDataTimerPeriod = 60000;
        /// <summary>
        /// Static, so this flag and the import id are shared by every KioskModel instance.
        /// </summary>
        private static bool syncDataBusy;
        private static string syncDataImportId;
		
		#region Data-sets

        private JArray _languages;
        private JArray _tableShapes;
        private JArray _tableShapeSizes;
        private JArray _hourList;
        private JArray _dataCenters;
        private JArray _cultures;
        private JArray _timeZones;
        private JArray _days;
        private JArray _messageGroups;
        private JArray _yesNoList;

        #endregion

        private string _venueFolder;
    }
}
