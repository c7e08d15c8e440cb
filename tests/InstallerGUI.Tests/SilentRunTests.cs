/*
 * Runs a silent install end to end through the stub Burn engine. OnStartup with Display.None is
 * expected to plan a single Install, apply it and quit on its own. The tests then check the exit
 * code and what reached the per-user registry, for both a successful and a failing apply status.
 */
using InstallerGUI.Stubs;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System;
using Xunit;

namespace InstallerGUI.Tests
{
    [Collection("Registry")]
    public class SilentRunTests : IDisposable
    {
        const String AppKey = @"SOFTWARE\Quavilor\Quavilor DeX";
        const String RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(AppKey, false);
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                run.DeleteValue("Quavilor DeX", false);
        }

        /// <summary>
        /// Resets the keys and seeds an autorun entry so each test can see whether the silent path
        /// removes it. The helper fails unless the application quits within 30 seconds with exactly
        /// one planned Install.
        /// </summary>
        BurnEngine StartSilentInstall(int applyStatus)
        {
            Dispose();
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(RunKey))
                run.SetValue("Quavilor DeX", "dex.exe");
            BurnEngine engine = new BurnEngine();
            // The stub reports this status for the apply step; 0 counts as success, and the tests
            // expect any other value to come back as the exit code.
            engine.ApplyStatus = applyStatus;
            engine.SetVariableVersion("WixBundleVersion", Engine.VersionToLong(new Version(1, 2, 3, 4)));

            engine.CreateApplication(LaunchAction.Install, Display.None).OnStartup();

            Assert.True(engine.WaitForQuit(TimeSpan.FromSeconds(30)));
            Assert.Equal(LaunchAction.Install, Assert.Single(engine.PlannedActions));
            return engine;
        }

        [Fact]
        public void SilentInstallSavesSettingsWithoutAutorunAndQuitsWithZero()
        {
            BurnEngine engine = StartSilentInstall(0);

            Assert.Equal(0, engine.ExitCode);
            using (RegistryKey app = Registry.CurrentUser.OpenSubKey(AppKey))
            {
                // A successful silent install writes Autorun as 0 and deletes the seeded Run
                // entry.
                Assert.Equal(0, app.GetValue("Autorun"));
                Assert.Equal("1.2.3.4", app.GetValue("Version"));
                Assert.NotNull(app.GetValue("Language"));
            }
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                Assert.Null(run.GetValue("Quavilor DeX"));
        }

        [Fact]
        public void FailedApplyQuitsWithItsErrorAndSavesNothing()
        {
            const int installFailure = unchecked((int)0x80070643);

            BurnEngine engine = StartSilentInstall(installFailure);

            Assert.Equal(installFailure, engine.ExitCode);
            // When the apply fails, no settings key is created and the seeded Run entry is left
            // untouched.
            Assert.Null(Registry.CurrentUser.OpenSubKey(AppKey));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(RunKey))
                Assert.Equal("dex.exe", run.GetValue("Quavilor DeX"));
        }
    }
}
