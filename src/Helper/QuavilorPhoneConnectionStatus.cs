using Microsoft.Win32;
using System;
using System.Management;

namespace InstallerGUI.Helper
{
    /// <summary>
    /// Asks Windows about the Quavilor USB driver and the Quavilor phones plugged in now.
    /// </summary>
    public static class QuavilorPhoneConnectionStatus
    {
        static readonly String Vendor = "Quavilor";

        /// <summary>
        /// True when no driver package from Quavilor is in the Windows driver store.
        /// </summary>
        public static bool DriverNotInstalled()
        {
            using (RegistryKey packages = Registry.LocalMachine.OpenSubKey(@"SYSTEM\DriverDatabase\DriverPackages"))
            {
                if (packages != null)
                {
                    foreach (String name in packages.GetSubKeyNames())
                    {
                        using (RegistryKey package = packages.OpenSubKey(name))
                        {
                            String provider = package == null ? null : package.GetValue("Provider") as String;
                            if (provider != null && provider.IndexOf(Vendor, StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                InstallerLogger.LOG("QuavilorPhoneConnectionStatus : Driver package found : " + name);
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The number of Quavilor phones present as portable devices; 0 when none is connected.
        /// </summary>
        public static int QuavilorPhoneConnected()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_PnPEntity WHERE PNPClass = 'WPD' AND Manufacturer LIKE '%Quavilor%'"))
            using (ManagementObjectCollection phones = searcher.Get())
            {
                InstallerLogger.LOG("QuavilorPhoneConnectionStatus : Connected phones : " + phones.Count);
                return phones.Count;
            }
        }
    }
}
