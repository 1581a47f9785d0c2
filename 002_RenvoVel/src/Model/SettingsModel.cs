namespace RenvoVel.Model
{
    /// <summary>
    /// The venue's local settings file.
    /// </summary>
    public class SettingsModel
    {
        public LastViewModel LastView { get; set; }

        public double StatisticsHoursInterval { get; set; }
    }

    /// <summary>
    /// The module shown last, so the kiosk can reopen it.
    /// </summary>
    public class LastViewModel
    {
        public string Module { get; set; }
    }
}
