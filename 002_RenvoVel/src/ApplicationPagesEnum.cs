/*
 * Lists the navigable pages, sent as the payload of MSG_Goto_Application_Page; OnStartup sends
 * Login.
 */
namespace RenvoVel
{
    public partial class App
    {
        /// <summary>
        /// Values run without gaps from 0 to 26. Each name with an underscore comes after the entry
        /// named by its prefix.
        /// </summary>
        internal enum ApplicationPageEnum
        {
            Login = 0,
            Venues = 1,
            Dashboard = 2,
            Main = 3,
            Settings = 4,
            Settings_Venue = 5,
            Settings_SmsApproval = 6,
            Settings_Tables = 7,
            Settings_Workplans = 8,
            Patrons = 9,
            Patrons_Main = 10,
            Patrons_Merge = 11,
            Events = 12,
            Events_Calendar = 13,
            Events_Parties = 14,
            Team = 15,
            Team_Main = 16,
            Team_Merge = 17,
            Team_Import = 18,
            Live = 19,
            Reports = 20,
            Reports_Main = 21,
            TopPage = 22,
            TopPage_Main = 23,
            TablesSettings = 24,
            TablesSettings_Main = 25,
            TablesSettings_Layout = 26

        }
    }
}
