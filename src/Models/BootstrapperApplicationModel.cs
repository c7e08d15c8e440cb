/*
 * Turns Burn's callbacks into one run's outcome. Related major-upgrade bundles are collected
 * during detection, and a successful plan starts Apply at once. ApplyComplete records Burn's
 * status as FinalResult and saves settings after an install or update; it then shuts down, or
 * leaves a successful live update open. Every shutdown is posted to WixBootstrapper's static
 * Dispatcher, and when its loop ends Run hands FinalResult to Engine.Quit. Until SetOperationType
 * runs, InstallerMode keeps its default, Install, which governs saving, shutting down and the
 * error wording.
 */
using InstallerGUI.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Threading;
using InstallerModeType = InstallerGUI.Enums.Enums.InstallerModeType;

namespace InstallerGUI.Models
{
    /// <summary>
    /// The state of one run, shared by WixBootstrapper and the windows. It applies after a
    /// successful plan, answers Burn's progress with Cancel once ShouldCancel is set, saves the
    /// per-user settings after an install or update and holds the exit code for Engine.Quit.
    /// It holds no window: a silent run uses it where WPF is missing.
    /// </summary>
    public class BootstrapperApplicationModel
    {
        /// <summary>
        /// ERROR_INSTALL_USEREXIT, the exit code of a run the user cancelled.
        /// </summary>
        public const int CancelCode = 1602;

        public BootstrapperApplication BootstrapperApplication { get; private set; }
        public ResourceManager rm { get; private set; }
        public InstallerModeType InstallerMode { get; private set; }
        /// <summary>
        /// Filled by OnDetectRelatedBundle with the product code of each related bundle reported as
        /// a major upgrade; a repeated report is added again.
        /// </summary>
        public List<String> _bundlesToUpgrade = new List<String>();
        /// <summary>
        /// Starts at 0. It is set to Burn's status on a failed plan or on any apply, or to
        /// CancelCode.
        /// </summary>
        public int FinalResult { get; private set; }

        /// <summary>
        /// Volatile because the UI thread sets it through CancelWindow while OnProgress reads it on
        /// Burn's engine thread.
        /// </summary>
        private volatile bool shouldCancel;
        public bool ShouldCancel
        {
            get { return shouldCancel; }
            set { shouldCancel = value; }
        }

        public Version Version
        {
            get { return BootstrapperApplication.Engine.VersionVariables["WixBundleVersion"]; }
        }

        public int SystemUiLanguageCode
        {
            // InstalledUICulture is the language Windows was installed with, not the user's
            // current UI language; en-US, for example, gives 1033.
            get { return CultureInfo.InstalledUICulture.LCID; }
        }

        public BootstrapperApplicationModel(BootstrapperApplication bootstrapperApplication)
        {
            InstallerLogger.LOG("Model : Start");
            BootstrapperApplication = bootstrapperApplication;
            rm = Properties.Resources.ResourceManager;

            // Subscribed for every display mode, silent runs included. One progress handler serves
            // all three progress events, so a cancel takes effect in whichever phase is running.
            bootstrapperApplication.DetectRelatedBundle += OnDetectRelatedBundle;
            bootstrapperApplication.PlanComplete += OnPlanComplete;
            bootstrapperApplication.CacheAcquireProgress += OnProgress;
            bootstrapperApplication.ExecuteProgress += OnProgress;
            bootstrapperApplication.Progress += OnProgress;
            bootstrapperApplication.ApplyComplete += OnApplyComplete;
            InstallerLogger.LOG("Model : End");
        }

        public void SetOperationType()
        {
            // Uninstall takes precedence over display mode. Any other action shown passively
            // counts as a live update; everything else, such as Install with Display.None, counts
            // as an install.
            if (BootstrapperApplication.Command.Action == LaunchAction.Uninstall)
                InstallerMode = InstallerModeType.Uninstall;
            else if (BootstrapperApplication.Command.Display == Display.Passive)
                InstallerMode = InstallerModeType.LiveUpdate;
            else
                InstallerMode = InstallerModeType.Install;
            InstallerLogger.LOG("Model : SetOperationType : " + InstallerMode);
        }

        public void SetToStringVariables(String name, String value)
        {
            InstallerLogger.LOG("Model : SetToStringVariables : " + name + " : " + value);
            // Writes into Burn's string variable table, where WixBootstrapper's UsbDriverRequest
            // reads values back.
            BootstrapperApplication.Engine.StringVariables[name] = value;
        }

        public void PlanAction(LaunchAction action)
        {
            InstallerLogger.LOG("Model : PlanAction : " + action);
            // The result arrives through OnPlanComplete, which starts Apply itself when the plan
            // succeeds.
            BootstrapperApplication.Engine.Plan(action);
        }

        public void ShutDownWithCancelCode()
        {
            InstallerLogger.LOG("Model : ShutDownWithCancelCode");
            // Set before the queued shutdown, so Run's Engine.Quit sees 1602.
            FinalResult = CancelCode;
            ShutDown();
        }

        /// <summary>
        /// Queued on the UI thread, so work already posted there (a message, a page) comes first.
        /// </summary>
        private void ShutDown()
        {
            Dispatcher dispatcher = WixBootstrapper.Dispatcher;
            // Posting rather than calling lets this work from Burn's engine thread. Once the
            // dispatcher shuts down, Dispatcher.Run in WixBootstrapper.Run returns.
            dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(dispatcher.InvokeShutdown));
        }

        private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            InstallerLogger.LOG("Model : DetectRelatedBundle : " + e.ProductCode + " : " + e.Operation);
            // Only major upgrades are collected; every other related operation is just logged.
            if (e.Operation == RelatedOperation.MajorUpgrade)
                _bundlesToUpgrade.Add(e.ProductCode);
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            InstallerLogger.LOG(String.Format("Model : PlanComplete : 0x{0:X8}", e.Status));
            // Statuses are HRESULTs, and a failure has the high bit set, so as an int it is
            // negative: 0x80004005 is -2147467259.
            if (e.Status >= 0)
            {
                // IntPtr.Zero gives Apply no parent window handle.
                BootstrapperApplication.Engine.Apply(IntPtr.Zero);
            }
            else
            {
                // A failed plan exits with its status, and no message is shown for it.
                FinalResult = e.Status;
                ShutDown();
            }
        }

        private void OnProgress(object sender, ResultEventArgs e)
        {
            // Only ever overwrites the result with Cancel; while ShouldCancel is false, the result
            // Burn proposed stays.
            if (ShouldCancel)
                e.Result = Result.Cancel;
        }

        /// <summary>
        /// A live update that succeeds stays open on its completion page until the user presses
        /// OK; every other finished apply ends the run with Burn's status.
        /// </summary>
        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            InstallerLogger.LOG(String.Format("Model : ApplyComplete : 0x{0:X8} : ShouldCancel : {1}", e.Status, ShouldCancel));
            // Recorded first, so every branch exits with Burn's status unless
            // ShutDownWithCancelCode replaces it with 1602.
            FinalResult = e.Status;
            if (e.Status >= 0)
            {
                // Install and live update save settings, uninstall does not. A successful live
                // update is not shut down here; WixBootstrapper's own ApplyComplete handler
                // switches its window to the completed view.
                if (InstallerMode != InstallerModeType.Uninstall)
                    SaveUserSettings();
                if (InstallerMode != InstallerModeType.LiveUpdate)
                    ShutDown();
            }
            else if (ShouldCancel && InstallerMode == InstallerModeType.LiveUpdate)
            {
                // A cancelled live update exits with 1602 instead of Burn's failure status.
                ShutDownWithCancelCode();
            }
            else
            {
                Display display = BootstrapperApplication.Command.Display;
                // No message for a cancel the user asked for, nor for None or Embedded display. A
                // Full install failing with -2147467259 shows the installing message with
                // 0x80004005.
                if (!ShouldCancel && (display == Display.Full || display == Display.Passive))
                    ShowApplyError(e.Status);
                ShutDown();
            }
        }

        private void SaveUserSettings()
        {
            // Loads the stored values, replaces only the language with the current UI culture name
            // such as de-DE, then calls setRegistryValues.
            RegistryManager registryManager = new RegistryManager(this);
            registryManager.getRegistryValues();
            registryManager.LanguageCultureInfo = CultureInfo.CurrentUICulture.Name;
            registryManager.setRegistryValues();
        }

        private void ShowApplyError(int status)
        {
            String productName = rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture);
            // Only Uninstall mode gets the uninstall wording; install and live update share the
            // installing message.
            String failure = InstallerMode == InstallerModeType.Uninstall ? "PC_DEX_BODY_SOMETHING_WENT_WRONG_WHILE_UNINSTALLING_PS" : "PC_DEX_BODY_SOMETHING_WENT_WRONG_WHILE_INSTALLING_PS";
            // The first resource string is filled with the product name and the second with the
            // status as eight hex digits, so -2147467259 becomes 0x80004005.
            String message = String.Format(rm.GetString(failure, CultureInfo.CurrentCulture), productName) + Environment.NewLine
                + String.Format(rm.GetString("PC_DEX_BODY_ERROR_CODE_PS", CultureInfo.CurrentCulture), String.Format("0x{0:X8}", status));
            InstallerLogger.LOG("Model : ShowApplyError : " + message);
            // Show blocks on the thread that raised ApplyComplete, so the shutdown that follows is
            // queued only after the box is closed.
            MessageBox.Show(message, productName, MessageBoxButton.OK);
        }
    }
}
