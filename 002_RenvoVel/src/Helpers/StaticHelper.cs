/*
 * Holds app-wide string constants and ready-made toast descriptions. The FileTypes names share
 * Logger's .top extension, and the System name reuses the jalrira name of Logger's folder. The
 * smaller classes hold string codes for table stages, shapes and sizes, directions and table
 * selection modes. ToastHelper builds toast settings as JSON objects holding a background colour,
 * text colour, bold flag and localized text.
 */
using System;
using System.Configuration;
using Newtonsoft.Json.Linq;

namespace RenvoVel.Helpers
{
    internal static class Constants
    {
        // The phone number of a support device that also writes a plain copy of each local file;
        // none unless the PlainCopyPhoneNumber setting names one.
        internal static string PlainCopyPhoneNumber = ConfigurationManager.AppSettings["PlainCopyPhoneNumber"] ?? string.Empty;
    }

    /// <summary>
    /// Bare file names only, with no folder.
    /// </summary>
    internal static class FileTypes
    {
        internal static string System = "jalrira.top";
        internal static string Venue = "venue.top";
        internal static string Settings = "settings.top";
        internal static string Tables = "tables.top";
        internal static string Layouts = "layouts.top";
        internal static string LayoutImage = "layoutimage.top";
        internal static string TableAreas = "tableareas.top";
        internal static string Metadata = "metadata.top";
        internal static string Workplans = "workplans.top";
        internal static string VenueAttributes = "venueattributes.top";
        internal static string Patron = "patrons.top";
        internal static string Party = "parties.top";
        internal static string Event = "events.top";
        internal static string Employee = "employees.top";
        internal static string Order = "orders.top";
        internal static string SystemNotification = "notifications.top";
        internal static string LocalPatrons = "localpatrons.top";
        internal static string LocalParties = "localparties.top";
    }
    /// <summary>
    /// These codes are strings, so comparisons must use the string value, for example "2" and not
    /// 2.
    /// </summary>
    internal static class TableStageTypes
    {
        internal static string Main = "1";
        internal static string Grid = "2";
        internal static string Compositions = "3";
    }
    internal static class ShapesConstants
    {
        internal static string Shape1 = "1";
        internal static string Shape2 = "2";
        internal static string Shape3 = "3";
        internal static string Shape4 = "4";
        /// <summary>
        /// Sizes are stored as strings as well, for example "50".
        /// </summary>
        internal static string ShapeSizes1 = "50";
        internal static string ShapeSizes2 = "60";
        internal static string ShapeSizes3 = "70";
        internal static string ShapeSizes4 = "80";
        internal static string ShapeSizes5 = "90";
    }
    internal static class Directions
    {
        /// <summary>
        /// Lowercase words, so matches must use the same casing.
        /// </summary>
        internal static string Top = "top";
        internal static string Bottom = "bottom";
        internal static string Right = "right";
        internal static string Left = "left";
    }
    internal static class TableSelectionTypes
    {
        internal static string Single = "1";
        internal static string Multiple = "2";
    }

    static class ToastHelper
    {
        /// <summary>
        /// The body is an expression, so every access builds a new JObject and re-reads the
        /// localized text. Callers can change what they receive without affecting later toasts.
        /// </summary>
        static JObject SystemToast => JObject.FromObject(new
        {
            BackgroundColor = "#e5BA32B4",//Purple Brush
            TextColor = "White",
            IsTextBold = false,
            Text = ResourcesHelper.Get("Dict_SystemToast")
        });
        static JObject SuccessToast => JObject.FromObject(new
        {
            BackgroundColor = "#e58cc051",//Green Brush
            TextColor = "White",
            IsTextBold = false,
            Text = ResourcesHelper.Get("Dict_SystemToast")
        });
        static JObject FailToast => JObject.FromObject(new
        {
            BackgroundColor = "#e5d92322",//Red Brush
            TextColor = "White",
            IsTextBold = false,
            Text = ResourcesHelper.Get("Dict_FailToast")
        });
        /// <summary>
        /// FailToast and SuccessToast return their own objects; SystemToast and any other value
        /// fall back to the system toast.
        /// </summary>
        internal static JObject GetToast(ToastsTypes type)
        {
            switch (type)
            {
                case ToastsTypes.FailToast:
                    return FailToast;
                case ToastsTypes.SuccessToast:
                    return SuccessToast;
                case ToastsTypes.SystemToast:
                default:
                    return SystemToast;
            }
        }
    }
}
