/*
 * Exercises RegistryManager against the real registry. The tests cover writing per-user defaults,
 * loading stored per-user values into RegistryKeyList, returning the install path, and reading
 * machine-wide values from the 32-bit view of HKLM. The constructor and Dispose both clear the
 * application's per-user key, its Run entry and its 32-bit machine key, so each test starts and
 * ends without them. Sharing the Registry collection with SilentRunTests stops the two classes
 * from running in parallel on the same keys.
 */
using InstallerGUI.Models;
using InstallerGUI.Stubs;
using InstallerGUI.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System;
using System.Linq;
using Xunit;

namespace InstallerGUI.Tests
{
    [Collection("Registry")]
    public class RegistryManagerTests : IDisposable
    {
        const String AppKey = @"SOFTWARE\Quavilor\Quavilor DeX";
        const String RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        readonly RegistryManager registryManager;

        public RegistryManagerTests()
        {
            // Removes leftovers from an interrupted earlier run before the manager is built, since
            // xUnit calls Dispose only after a test.
            Dispose();
            BurnEngine engine = new BurnEngine();
            // The bundle version is stored in the engine's packed long form, and the tests expect
            // it written back as the dotted string 2.0.0.7.
            engine.SetVariableVersion("WixBundleVersion", Engine.VersionToLong(new Version(2, 0, 0, 7)));
            BootstrapperApplication application = (BootstrapperApplication)engine.CreateApplication(LaunchAction.Install, Display.Full);
            registryManager = new RegistryManager(new BootstrapperApplicationModel(application));
        }

        public void Dispose()
        {
            // Passing false makes the deletes do nothing when the key or value is absent, so
            // cleanup also works on a clean machine.
            Registry.CurrentUser.DeleteSubKeyTree(AppKey, false);
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                run.DeleteValue("Quavilor DeX", false);
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(AppKey, false);
        }

        [Fact]
        public void RunWithUiWritesDefaultsAndKeepsAutorunEntry()
        {
            // Seeds an autorun entry to show that a run with the full UI leaves an existing entry
            // in place.
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                run.SetValue("Quavilor DeX", "dex.exe");
            registryManager.LanguageCultureInfo = "de-DE";

            registryManager.setRegistryValues();

            using (RegistryKey app = Registry.CurrentUser.OpenSubKey(AppKey))
            {
                // GetValue returns DWORD data boxed as int, so the expected numbers are int
                // literals; Language comes from LanguageCultureInfo and Version from the bundle
                // variable.
                Assert.Equal(1, app.GetValue("Autorun"));
                Assert.Equal("", app.GetValue("LastPosition"));
                Assert.Equal(1, app.GetValue("CheckReceiveNotice"));
                Assert.Equal(0, app.GetValue("IsVeryFirstRun"));
                Assert.Equal(0, app.GetValue("AltTabForWindowsOnly"));
                Assert.Equal(0, app.GetValue("KeepScreenOn"));
                Assert.Equal(5, app.GetValue("UIHintEnabled"));
                Assert.Equal("de-DE", app.GetValue("Language"));
                Assert.Equal("2.0.0.7", app.GetValue("Version"));
            }
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                Assert.Equal("dex.exe", run.GetValue("Quavilor DeX"));
        }

        [Fact]
        public void StoredValuesReplaceDefaultsUnlessOfTheWrongType()
        {
            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(AppKey))
            {
                // KeepScreenOn is stored as a string so the manager ignores it and keeps its
                // default of 0, while the DWORD Autorun and the string LastPosition replace their
                // defaults.
                app.SetValue("Autorun", 0, RegistryValueKind.DWord);
                app.SetValue("LastPosition", "10,20", RegistryValueKind.String);
                app.SetValue("KeepScreenOn", "yes", RegistryValueKind.String);
            }

            registryManager.getRegistryValues();

            Assert.Equal(0, DwordValue("Autorun"));
            Assert.Equal("10,20", registryManager.RegistryKeyList.OfType<StringRegistryKey>().Single(key => key.ValueName == "LastPosition").ValueData);
            Assert.Equal(0, DwordValue("KeepScreenOn"));
            // CheckReceiveNotice was never stored, so its default of 1 remains.
            Assert.Equal(1, DwordValue("CheckReceiveNotice"));
        }

        [Fact]
        public void InstallationPathIsEmptyUntilStored()
        {
            // Before InstallPath exists, the manager returns an empty string rather than null.
            Assert.Equal("", registryManager.getInstallationPath());

            using (RegistryKey app = Registry.CurrentUser.CreateSubKey(AppKey))
                app.SetValue("InstallPath", @"D:\Apps\Quavilor DeX");

            Assert.Equal(@"D:\Apps\Quavilor DeX", registryManager.getInstallationPath());
        }

        [Fact]
        public void MachineWideValuesComeFromThe32BitView()
        {
            // While the 32-bit machine key is absent, the licence check reads as false and the
            // count as zero.
            Assert.False(registryManager.IsLicenseAgreementRegChecked());
            Assert.Equal(0, registryManager.GetTotalSilentInstallationCount());

            using (RegistryKey app = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(AppKey))
            {
                app.SetValue("LicenseAgreementChecked", 1, RegistryValueKind.DWord);
                app.SetValue("SilentInsCount", 3, RegistryValueKind.DWord);
            }

            Assert.True(registryManager.IsLicenseAgreementRegChecked());
            Assert.Equal(3, registryManager.GetTotalSilentInstallationCount());
        }

        /// <summary>
        /// Single throws if no DWORD entry or several share this name, so a missing or duplicated
        /// entry fails the test.
        /// </summary>
        int DwordValue(String name)
        {
            return registryManager.RegistryKeyList.OfType<DwordRegistryKey>().Single(key => key.ValueName == name).ValueData;
        }
    }
}
