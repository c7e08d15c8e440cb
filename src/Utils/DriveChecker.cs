/*
 * Decides whether the installer must ask for more disk space by comparing free bytes on the
 * relevant drives with a required size set beforehand through SetRequiredSpace. Both check methods
 * first refresh the drive list and the system drive root, then store their verdict in
 * NeedToFreeSpace. The full check may then overwrite that verdict with the result for the install
 * drive.
 */
using System;
using System.IO;

namespace InstallerGUI.Utils
{
    public static class DriveChecker
    {
        public static bool NeedToFreeSpace { get; private set; }

        static DriveInfo[] AllDrives = null;
        static String SystemDrivePath = null;
        static long RequiredSpace = 0;

        public static void SetRequiredSpace(long size)
        {
            InstallerLogger.LOG(String.Format("DriveChecker: Required space: {0}", size));
            RequiredSpace = size;
        }

        public static void CheckIfNeedToFreeSpace(String installPath)
        {
            InitializeDriveInfo();
            // The install drive is checked only when the system drive has enough room and the
            // install path sits on a different root; when both roots match, the system drive's
            // verdict stands.
            if (!CheckIfNeedToFreeSystemDriveSpace())
            {
                String installPathRoot = Path.GetPathRoot(installPath);

                if (!installPathRoot.Equals(SystemDrivePath, StringComparison.OrdinalIgnoreCase))
                {
                    NeedToFreeSpace = CheckSpaceOnDriveNotEnough(installPathRoot, RequiredSpace);
                }
            }
            InstallerLogger.LOG(String.Format("DriveChecker: Need to free space: {0}", NeedToFreeSpace));
        }

        public static bool CheckIfNeedToFreeSystemDriveSpace()
        {
            InitializeDriveInfo();
            NeedToFreeSpace = CheckSpaceOnDriveNotEnough(SystemDrivePath, RequiredSpace);
            InstallerLogger.LOG(String.Format("DriveChecker: Need to free space in {0} Drive: {1}", SystemDrivePath, NeedToFreeSpace));
            return NeedToFreeSpace;
        }
        private static void InitializeDriveInfo()
        {
            AllDrives = DriveInfo.GetDrives();
            SystemDrivePath = Path.GetPathRoot(Environment.SystemDirectory);
        }
        /// <summary>
        /// Matches drives by root name ignoring case, so "c:\" matches "C:\". Free space must
        /// strictly exceed size, and a root with no ready matching drive counts as not enough.
        /// </summary>
        private static bool CheckSpaceOnDriveNotEnough(String installPathRoot, Int64 size)
        {
            foreach (DriveInfo drive in AllDrives)
            {
                if (drive.IsReady)
                {
                    if (drive.RootDirectory.FullName.Equals(installPathRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        if (drive.AvailableFreeSpace > size)
                            return false;
                        else
                            return true;
                    }
                }
            }
            return true;
        }
    }
}
