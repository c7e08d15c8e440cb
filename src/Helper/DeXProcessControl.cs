/*
 * Stops every running process named Quavilor DeX and waits for each one to exit. Later it starts
 * the executable of that name from the installation path that RegistryManager reports for the
 * model. A failure to kill or start a process is logged and swallowed.
 */
using InstallerGUI.Models;
using InstallerGUI.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace InstallerGUI.Helper
{
    /// <summary>
    /// Stops the running Quavilor DeX before an update and starts the installed one afterwards.
    /// </summary>
    public static class DeXProcessControl
    {
        /// <summary>
        /// The name has no extension because GetProcessesByName matches names without .exe; the
        /// start path appends .exe to the same name.
        /// </summary>
        static readonly String ProcessName = "Quavilor DeX";

        public static void StopQuavilorDeX()
        {
            foreach (Process process in Process.GetProcessesByName(ProcessName))
            {
                InstallerLogger.LOG("DeXProcessControl : Stop process " + process.Id);
                try
                {
                    process.Kill();
                    // Kill only begins termination, so WaitForExit keeps this loop from returning
                    // while the process is still shutting down.
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    InstallerLogger.LOG("DeXProcessControl : Stop : Exception : " + e.Message);
                }
            }
        }

        public static void StartQuavilorDeX(BootstrapperApplicationModel model)
        {
            // The path is built outside the try, so only a failure of Process.Start itself is
            // logged and swallowed here.
            String exePath = Path.Combine(new RegistryManager(model).getInstallationPath(), ProcessName + ".exe");
            InstallerLogger.LOG("DeXProcessControl : Start " + exePath);
            try
            {
                Process.Start(exePath);
            }
            catch (Exception e)
            {
                InstallerLogger.LOG("DeXProcessControl : Start : Exception : " + e.Message);
            }
        }
    }
}
