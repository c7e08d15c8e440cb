/*
 * Reports whether Windows itself is 64-bit, whatever the bitness of this process.
 */
using System;

namespace InstallerGUI.Helper
{
    public static class WindowsVersionChecker
    {
        public static bool is64BitOs()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
