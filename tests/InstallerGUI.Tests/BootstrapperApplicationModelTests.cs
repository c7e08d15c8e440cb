/*
 * Drives BootstrapperApplicationModel through a stub Burn engine and checks three behaviours: how
 * the launch action and display level choose the installer mode, which related bundles detection
 * records for upgrade, and that setting ShouldCancel makes the progress callbacks answer Cancel.
 * xUnit builds a new class instance for each test, so each test gets a fresh engine and related
 * bundles added in one test do not leak into another.
 */
using InstallerGUI.Models;
using InstallerGUI.Stubs;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using InstallerModeType = InstallerGUI.Enums.Enums.InstallerModeType;

namespace InstallerGUI.Tests
{
    public class BootstrapperApplicationModelTests
    {
        readonly BurnEngine engine = new BurnEngine();

        /// <summary>
        /// Casts the engine's result to the concrete BootstrapperApplication, because the model's
        /// constructor takes that type and the tests need its events and Engine property.
        /// </summary>
        BootstrapperApplication CreateApplication(LaunchAction action, Display display)
        {
            return (BootstrapperApplication)engine.CreateApplication(action, display);
        }

        /// <summary>
        /// Uninstall gives Uninstall whatever the display level is; with Install, a Passive display
        /// gives LiveUpdate and a Full display gives Install.
        /// </summary>
        [Theory]
        [InlineData(LaunchAction.Uninstall, Display.Passive, InstallerModeType.Uninstall)]
        [InlineData(LaunchAction.Install, Display.Passive, InstallerModeType.LiveUpdate)]
        [InlineData(LaunchAction.Install, Display.Full, InstallerModeType.Install)]
        public void OperationTypeFollowsTheActionThenTheDisplay(LaunchAction action, Display display, InstallerModeType expected)
        {
            BootstrapperApplicationModel model = new BootstrapperApplicationModel(CreateApplication(action, display));

            // InstallerMode is read only after SetOperationType has run.
            model.SetOperationType();

            Assert.Equal(expected, model.InstallerMode);
        }

        [Fact]
        public void DetectionKeepsOnlyMajorUpgradeBundles()
        {
            // The related bundles are queued before Detect so the stub can report them during
            // detection: one major upgrade and one downgrade.
            engine.RelatedBundles.Add(new KeyValuePair<String, RelatedOperation>("{OLD}", RelatedOperation.MajorUpgrade));
            engine.RelatedBundles.Add(new KeyValuePair<String, RelatedOperation>("{NEWER}", RelatedOperation.Downgrade));
            BootstrapperApplication application = CreateApplication(LaunchAction.Install, Display.Full);
            BootstrapperApplicationModel model = new BootstrapperApplicationModel(application);
            ManualResetEventSlim detected = new ManualResetEventSlim();
            // Detect may finish asynchronously, so the test waits up to 30 seconds on this event
            // instead of asserting right after the call.
            application.DetectComplete += delegate { detected.Set(); };

            application.Engine.Detect();

            Assert.True(detected.Wait(TimeSpan.FromSeconds(30)));
            // Assert.Single fails if the downgrade bundle was also kept, so this checks the
            // filtering and not just that the upgrade was recorded.
            Assert.Equal("{OLD}", Assert.Single(model._bundlesToUpgrade));
        }

        [Fact]
        public void ProgressIsCancelledOnceShouldCancelIsSet()
        {
            IBootstrapperApplication application = CreateApplication(LaunchAction.Install, Display.Passive);
            BootstrapperApplicationModel model = new BootstrapperApplicationModel((BootstrapperApplication)application);

            // Before the flag is set, progress must not come back as Cancel, which shows that the
            // Cancel results below come from ShouldCancel.
            Assert.NotEqual(Result.Cancel, application.OnExecuteProgress("Package", 10, 10));
            model.ShouldCancel = true;

            // The callbacks are called through the interface, the way the engine calls them, and
            // all three must honour the same flag.
            Assert.Equal(Result.Cancel, application.OnCacheAcquireProgress("Package", "Package", 1, 10, 10));
            Assert.Equal(Result.Cancel, application.OnExecuteProgress("Package", 10, 10));
            Assert.Equal(Result.Cancel, application.OnProgress(10, 10));
        }
    }
}
