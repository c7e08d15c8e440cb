using Microsoft.Win32;

namespace InstallerGUI.Helper
{
    /// <summary>
    /// Opens a registry hive in an explicit view, so a 32-bit installer process can reach the
    /// native 64-bit view and the other way round.
    /// </summary>
    public static class RegistryExtensions
    {
        public enum RegistryHiveType
        {
            X86,
            X64
        }

        public static RegistryKey OpenBaseKey(RegistryHive registryHive, RegistryHiveType registryType)
        {
            RegistryView view = registryType == RegistryHiveType.X64 ? RegistryView.Registry64 : RegistryView.Registry32;
            return RegistryKey.OpenBaseKey(registryHive, view);
        }
    }
}
