/*
 * Two enums: PageType names the pages that the installer window records as current, and
 * InstallerModeType says whether a run installs, uninstalls or live-updates.
 */
namespace InstallerGUI.Enums
{
    public class Enums
    {
        public enum PageType
        {
            OnInitial,
            DriverCheck,
            InstallProgress,
            InstallComplete,
            ServiceInformation,
            UninstallInfo
        }

        /// <summary>
        /// What this run does, set by BootstrapperApplicationModel.SetOperationType.
        /// </summary>
        public enum InstallerModeType
        {
            Install,
            Uninstall,
            LiveUpdate
        }
    }
}
