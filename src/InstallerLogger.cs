using System;
using System.IO;

namespace InstallerGUI
{
    /// <summary>
    /// Appends timestamped lines to InstallerGUI.log in the temp folder. Burn calls back on its
    /// engine thread while the UI runs on its own, so every write is serialised.
    /// </summary>
    public static class InstallerLogger
    {
        static readonly object LogLock = new object();
        static readonly String LogPath = Path.Combine(Path.GetTempPath(), "InstallerGUI.log");

        public static void LOG(String message)
        {
            lock (LogLock)
            {
                File.AppendAllText(LogPath, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, System.Threading.Thread.CurrentThread.ManagedThreadId, message, Environment.NewLine));
            }
        }
    }
}
