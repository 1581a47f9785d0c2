using System;
using System.Linq;
using System.Management;

namespace RenvoVel.Helpers
{
    /// <summary>
    /// Device details read through WMI for the keep-alive message. Where WMI is unavailable the
    /// calls throw, and the caller falls back to an empty device id.
    /// </summary>
    internal static class HardwareInfo
    {
        internal static string GetProcessorId()
        {
            return Read("Win32_Processor", "ProcessorId");
        }

        internal static string GetBiosSerialNumber()
        {
            return Read("Win32_BIOS", "SerialNumber");
        }

        internal static string GetBoardProductId()
        {
            return Read("Win32_BaseBoard", "Product");
        }

        /// <summary>
        /// Charge left in percent and the WMI battery status code; empty without a battery.
        /// </summary>
        internal static string GetBattery()
        {
            return Read("Win32_Battery", "EstimatedChargeRemaining", "BatteryStatus");
        }

        internal static string GetOSInformation()
        {
            return Read("Win32_OperatingSystem", "Caption", "Version", "OSArchitecture");
        }

        /// <summary>
        /// The listed properties of the first instance of a WMI class, joined by ", ".
        /// </summary>
        private static string Read(string wmiClass, params string[] properties)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT " + string.Join(", ", properties) + " FROM " + wmiClass))
            using (var results = searcher.Get())
            {
                foreach (ManagementBaseObject item in results)
                {
                    return string.Join(", ", properties.Select(x => Convert.ToString(item[x])?.Trim()));
                }
            }
            return string.Empty;
        }
    }
}
