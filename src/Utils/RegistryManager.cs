/*
 * Keeps a list of per-user application settings with built-in defaults, can overwrite them from
 * values already stored under the current user hive, and writes the list back. When the autorun
 * value is not 1, writing also removes the per-user startup entry. For the current user hive, the
 * registry view requested (64- or 32-bit) follows the OS bitness. Machine-wide lookups of the
 * license flag and the silent install count always read the 32-bit view of the local machine hive
 * and return defaults when nothing is found. Each entry's RegistryValueKind decides which subclass
 * it is cast to.
 */
using InstallerGUI.Helper;
using InstallerGUI.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace InstallerGUI.Utils
{
    public class RegistryManager
    {
        /// <summary>
        /// Settings to write, in order. An entry's RegistryValueKind must be DWord for a
        /// DwordRegistryKey and String for a StringRegistryKey, because the read and write loops
        /// pick the cast from the kind.
        /// </summary>
        public List<DeXRegistryInfo> RegistryKeyList;
        readonly String RegLocation_DeX = @"SOFTWARE\Quavilor\Quavilor DeX";
        readonly String RegLocation_Run = @"Software\Microsoft\Windows\CurrentVersion\Run";

        readonly String RegName_Autorun = "Autorun";
        readonly String RegName_LastPosition = "LastPosition";
        readonly String RegName_CheckReceiveNotice = "CheckReceiveNotice";
        readonly String RegName_IsVeryFirstRun = "IsVeryFirstRun";
        readonly String RegName_AltTabForWindowsOnly = "AltTabForWindowsOnly";
        readonly String RegName_KeepScreenOn = "KeepScreenOn";
        readonly String RegName_Language = "Language";
        readonly String RegName_Version = "Version";
        readonly String RegName_LicenseAgreementChecked = "LicenseAgreementChecked";
        readonly String RegName_InstallPath = "InstallPath";
        readonly String RegName_SilentInsCount = "SilentInsCount";
        readonly String RegName_Run_QuavilorDeX = "Quavilor DeX";
        readonly String RegName_UIHintEnabled = "UIHintEnabled";

        /// <summary>
        /// Default for LastPosition; it is written as an empty string value unless
        /// getRegistryValues replaced it with a stored one.
        /// </summary>
        readonly String RegValue_LastPosition = "";

        /// <summary>
        /// Values stored in the DWORD flag settings, where 1 is on and 0 is off.
        /// </summary>
        readonly int REGISTRY_VALUE_SET = 1;
        readonly int REGISTRY_VALUE_RESET = 0;
        readonly int REGISTRY_VALUE_DEFAULT_UIHintEnabled = 5;

        /// <summary>
        /// Read only when setRegistryValues runs, where it becomes the Language value.
        /// </summary>
        public String LanguageCultureInfo { get; set; }

        private InstallerGUI.Models.BootstrapperApplicationModel _model;

        public RegistryManager(InstallerGUI.Models.BootstrapperApplicationModel model)
        {
            InstallerLogger.LOG("Registry manager : Start");
            _model = model;

            RegistryKeyList = new List<DeXRegistryInfo>();
            // With no UI or an embedded UI the Autorun default is 0, otherwise 1. Because
            // ConfigureAutoRunPolicy acts on this value when it is written, a default of 0 also
            // removes the startup entry.
            if(model.BootstrapperApplication.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.None || model.BootstrapperApplication.Command.Display == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Embedded)
                RegistryKeyList.Add(new DwordRegistryKey(RegName_Autorun, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_RESET));
            else
                RegistryKeyList.Add(new DwordRegistryKey(RegName_Autorun, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_SET));
            RegistryKeyList.Add(new StringRegistryKey(RegName_LastPosition, Microsoft.Win32.RegistryValueKind.String, RegValue_LastPosition));
            RegistryKeyList.Add(new DwordRegistryKey(RegName_CheckReceiveNotice, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_SET));
            RegistryKeyList.Add(new DwordRegistryKey(RegName_IsVeryFirstRun, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_RESET));
            RegistryKeyList.Add(new DwordRegistryKey(RegName_AltTabForWindowsOnly, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_RESET));
            RegistryKeyList.Add(new DwordRegistryKey(RegName_KeepScreenOn, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_RESET));
            // Unlike the other DWORD settings, this one defaults to 5 rather than to 0 or 1.
            RegistryKeyList.Add(new DwordRegistryKey(RegName_UIHintEnabled, Microsoft.Win32.RegistryValueKind.DWord, REGISTRY_VALUE_DEFAULT_UIHintEnabled));

            InstallerLogger.LOG("Registry manager : End");
        }


        public void setRegistryValues()
        {
            InstallerLogger.LOG("Registry manager : Set Registry Values : Start");
            RegistryExtensions.RegistryHiveType regType;
            // The OS bitness, not the process, picks which view RegistryExtensions.OpenBaseKey is
            // asked for.
            if (WindowsVersionChecker.is64BitOs())
            {
                regType = RegistryExtensions.RegistryHiveType.X64;
                InstallerLogger.LOG("Registry manager : Set Registry Values : is64BitOs : true");
            }
            else
            {
                regType = RegistryExtensions.RegistryHiveType.X86;
                InstallerLogger.LOG("Registry manager : Set Registry Values : is64BitOs : false");
            }
            RegistryKey localUserKey = RegistryExtensions.OpenBaseKey(RegistryHive.CurrentUser, regType);
            // CreateSubKey opens the key for writing and creates it when absent.
            RegistryKey localUserAppKey = localUserKey.CreateSubKey(RegLocation_DeX);

            InstallerLogger.LOG("Registry manager : Set Registry Values : Create Sub Key at Quavilor DeX HKCU path");

            // Language and Version are appended at write time, so the current LanguageCultureInfo
            // and model version are used. They are not in the list yet if getRegistryValues runs
            // before this call, so it does not load them.
            RegistryKeyList.Add(new StringRegistryKey(RegName_Language, Microsoft.Win32.RegistryValueKind.String, LanguageCultureInfo));
            RegistryKeyList.Add(new StringRegistryKey(RegName_Version, Microsoft.Win32.RegistryValueKind.String, _model.Version.ToString()));

            foreach (DeXRegistryInfo regInfo in RegistryKeyList)
            {
                // Entries of any kind other than DWord or String are not written.
                if (regInfo.RegistryValueKind == Microsoft.Win32.RegistryValueKind.DWord)
                {
                    DwordRegistryKey regDwordInfo = regInfo as DwordRegistryKey;
                    localUserAppKey.SetValue(regDwordInfo.ValueName, regDwordInfo.ValueData, regDwordInfo.RegistryValueKind);
                    InstallerLogger.LOG(String.Format("Registry manager : Set Registry Values : HKCU : {0} : {1}", regDwordInfo.ValueName, regDwordInfo.ValueData));
                    // After Autorun is written, the startup entry under the Run key is brought in
                    // line with its value.
                    if (regDwordInfo.ValueName.Equals(RegName_Autorun))
                    {
                        ConfigureAutoRunPolicy(localUserKey, regDwordInfo.ValueData);
                    }
                }
                else if (regInfo.RegistryValueKind == Microsoft.Win32.RegistryValueKind.String)
                {
                    StringRegistryKey regStringInfo = regInfo as StringRegistryKey;
                    localUserAppKey.SetValue(regStringInfo.ValueName, regStringInfo.ValueData, regStringInfo.RegistryValueKind);
                    InstallerLogger.LOG("Registry manager : Set Registry Values : HKCU : " + regStringInfo.ValueName + " : " + regStringInfo.ValueData);
                }
            }

            // Both keys are closed here, the app subkey before the base key it was created from.
            localUserAppKey.Close();
            localUserKey.Close();

            InstallerLogger.LOG("Registry manager : Set Registry Values : End");
        }

        /// <summary>
        /// Returns without touching anything when Autorun is 1. For any other value, it opens or
        /// creates the current user's Run key and deletes the application's startup value. Passing
        /// false means a missing value raises no error. For example, a silent install with the
        /// default 0 removes any existing startup entry.
        /// </summary>
        private void ConfigureAutoRunPolicy(RegistryKey localUserKey, int valueData)
        {
            InstallerLogger.LOG(String.Format("Registry manager : ConfigureAutoRunPolicy : Autorun: {0}",valueData));
            if (valueData == REGISTRY_VALUE_SET)
            {
                return;
            }
            else
            {
                RegistryKey runAppKey = localUserKey.CreateSubKey(RegLocation_Run);
                if (runAppKey != null)
                {
                    runAppKey.DeleteValue(RegName_Run_QuavilorDeX, false);
                }
                runAppKey.Close();
            }
        }

        /// <summary>
        /// Returns the application's current user key opened for writing, creating it when absent.
        /// The base key is closed here, while the caller owns the returned key and must close it.
        /// </summary>
        public RegistryKey GetAppRegistrationKey()
        {
            InstallerLogger.LOG("Registry manager : Get App Registration Key : Start");
            RegistryExtensions.RegistryHiveType regType;
            if (WindowsVersionChecker.is64BitOs())
            {
                InstallerLogger.LOG("Registry manager : Get Registry Values : is64BitOs : true");
                regType = RegistryExtensions.RegistryHiveType.X64;
            }
            else
            {
                InstallerLogger.LOG("Registry manager : Get Registry Values : is64BitOs : false");
                regType = RegistryExtensions.RegistryHiveType.X86;
            }

            RegistryKey localUserKey = RegistryExtensions.OpenBaseKey(RegistryHive.CurrentUser, regType);
            RegistryKey appKey = localUserKey.CreateSubKey(RegLocation_DeX);
            localUserKey.Close();
            InstallerLogger.LOG("Registry manager : Get App Registration Key : End");
            return appKey;
        }

        public void getRegistryValues()
        {
            InstallerLogger.LOG("Registry manager : Get Registry Values : Start");
            RegistryKey appKey = GetAppRegistrationKey();
            if (appKey == null)
                return;
            InstallerLogger.LOG("Registry manager : Get Registry Values : Found Quavilor DeX HKCU path");

            // Replaces each list entry's default with the stored value when one exists; names with
            // no stored value keep their defaults. If this runs before setRegistryValues, the
            // existing settings are written back instead of the defaults.
            for (int i = 0; i < RegistryKeyList.Count; i++)
            {
                var value = appKey.GetValue(RegistryKeyList[i].ValueName);
                if (value != null)
                {
                    try
                    {
                        if (RegistryKeyList[i].RegistryValueKind == Microsoft.Win32.RegistryValueKind.DWord)
                        {
                            var dVar = RegistryKeyList[i] as DwordRegistryKey;
                            // A stored value of another type makes the cast throw; the catch below
                            // logs it and the entry keeps its previous value.
                            dVar.ValueData = (int)value;
                            InstallerLogger.LOG(String.Format("Registry manager : Get Registry Values : HKCU : Found {0} : {1}", dVar.ValueName, dVar.ValueData));
                        }
                        else if (RegistryKeyList[i].RegistryValueKind == Microsoft.Win32.RegistryValueKind.String)
                        {
                            var sVar = RegistryKeyList[i] as StringRegistryKey;
                            sVar.ValueData = (string)value;
                            InstallerLogger.LOG("Registry manager : Get Registry Values : HKCU : Found " + sVar.ValueName + " : " + sVar.ValueData);
                        }
                    }
                    catch (Exception e)
                    {
                        InstallerLogger.LOG("Registry manager : Get Registry Values : HKCU : Found " + RegistryKeyList[i].ValueName + " : Exception : " + e.Message);
                    }
                }
            }
            appKey.Close();
            InstallerLogger.LOG("Registry manager : Get Registry Values : End");
        }

        public string getInstallationPath()
        {

            InstallerLogger.LOG("Registry manager : Get Installation Path : Start");
            RegistryKey appKey = GetAppRegistrationKey();

            // A missing value gives an empty string, while a stored value that is not a string
            // becomes null through the as cast.
            var path = appKey.GetValue(RegName_InstallPath);
            appKey.Close();
            if(path != null )
            {
                InstallerLogger.LOG("Registry manager : Get Installation Path : Return value : " + (path as String));
                return path as String;
            }
            else
                return "";


        }

        /// <summary>
        /// Opens the application key read-only in the 32-bit view of the local machine hive;
        /// OpenSubKey does not create it. Returns null when the key is absent, or when opening
        /// throws, after logging the exception.
        /// </summary>
        public RegistryKey GetAppHKLMRegistrationKey()
        {
            InstallerLogger.LOG("Registry manager : Get App Registration Key : Start");
            RegistryKey appKey = null;

            try
            {
                RegistryKey localUserKey = RegistryExtensions.OpenBaseKey(RegistryHive.LocalMachine, RegistryExtensions.RegistryHiveType.X86);
                appKey = localUserKey.OpenSubKey(RegLocation_DeX);
            }
            catch (Exception e)
            {
                InstallerLogger.LOG("Registry manager : Exception : " + e.Message + " : Exception Type: " + e.GetType().ToString());
            }
            InstallerLogger.LOG("Registry manager : Get App Registration Key : End");
            return appKey;
        }

        public Boolean IsLicenseAgreementRegChecked()
        {
            InstallerLogger.LOG("IsLicenseAgreementRegChecked : (+)");
            RegistryKey appKey = GetAppHKLMRegistrationKey();
            if (appKey != null)
            {
                InstallerLogger.LOG("IsLicenseAgreementRegChecked : Found App HKLM Registration Key");
                var value = appKey.GetValue(RegName_LicenseAgreementChecked);
                if (value != null)
                {
                    InstallerLogger.LOG("IsLicenseAgreementRegChecked : Found " + RegName_LicenseAgreementChecked + " key");
                    // True only when the key and value exist and the value equals 1; a missing
                    // key, a missing value or any other number gives false.
                    if ((int)value == REGISTRY_VALUE_SET)
                    {
                        InstallerLogger.LOG(String.Format("IsLicenseAgreementRegChecked : {0} key value is {1}", RegName_LicenseAgreementChecked, REGISTRY_VALUE_SET));
                        return (true);
                    }
                }
            }
            return (false);
        }

        /// <summary>
        /// Reads SilentInsCount from the machine-wide key and closes the key before using the
        /// value. Returns 0 when the key or the value is missing.
        /// </summary>
        public int GetTotalSilentInstallationCount()
        {
            InstallerLogger.LOG("GetTotalSilentInstallationCount : (+)");
            RegistryKey appKey = GetAppHKLMRegistrationKey();
            if (appKey != null)
            {
                InstallerLogger.LOG("GetTotalSilentInstallationCount : Found App HKLM Registration Key");
                var value = appKey.GetValue(RegName_SilentInsCount);
                appKey.Close();
                if (value != null)
                {
                    InstallerLogger.LOG(String.Format("GetTotalSilentInstallationCount : {0} key value is {1}", RegName_SilentInsCount, value));
                    return ((int)value);
                }
            }
            return (0);
        }
    }

    /// <summary>
    /// Base for list entries: ValueName is the registry value name, and RegistryValueKind is both
    /// the kind written and the tag the loops use to choose a subclass.
    /// </summary>
    public abstract class DeXRegistryInfo
    {
        public String ValueName { get; set; }
        public RegistryValueKind RegistryValueKind { get; set; }
    }

    /// <summary>
    /// String setting whose ValueData is written as is and may be replaced by getRegistryValues.
    /// </summary>
    public class StringRegistryKey : DeXRegistryInfo
    {
        public String ValueData { get; set; }
        public StringRegistryKey(String valueName, RegistryValueKind registryValueKind, String valueData)
        {
            this.ValueName = valueName;
            this.RegistryValueKind = registryValueKind;
            this.ValueData = valueData;
        }
    }

    /// <summary>
    /// DWORD setting holding its data as an int.
    /// </summary>
    public class DwordRegistryKey : DeXRegistryInfo
    {
        public int ValueData { get; set; }
        public DwordRegistryKey(String valueName, RegistryValueKind registryValueKind, int valueData)
        {
            this.ValueName = valueName;
            this.RegistryValueKind = registryValueKind;
            this.ValueData = valueData;
        }
    }   
}
