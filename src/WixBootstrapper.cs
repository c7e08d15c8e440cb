using InstallerGUI.Models;
using InstallerGUI.Utils;
using InstallerGUI.Views;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml.Linq;

[assembly: BootstrapperApplication(typeof(InstallerGUI.WixBootstrapper))]

namespace InstallerGUI
{
    /// <summary>
    /// The class Burn's managed host creates. After detection the run follows Burn's display
    /// mode: Full shows MainWindow, Passive is the live update, and None or Embedded is a silent
    /// run of Command.Action. Windows are only touched in the methods of the first two, so a
    /// silent run needs no WPF.
    /// </summary>
    public class WixBootstrapper : BootstrapperApplication
    {
        public static Dispatcher Dispatcher;

        readonly String UsbDriverVariable = "ShouldInstallUsbDriver";

        private BootstrapperApplicationModel model;

        /// <summary>
        /// Set once the live update window exists: whether a detection should plan the install.
        /// </summary>
        private Func<bool> liveUpdatePlansAfterDetect;

        protected override void Run()
        {
            InstallerLogger.LOG("WixBootstrapper : Run : " + Command.Action + " : " + Command.Display);
            Dispatcher = Dispatcher.CurrentDispatcher;
            model = new BootstrapperApplicationModel(this);
            DetectComplete += OnDetectComplete;

            Engine.Detect();
            Dispatcher.Run();

            InstallerLogger.LOG("WixBootstrapper : Run : Quit : " + model.FinalResult);
            Engine.Quit(model.FinalResult);
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            InstallerLogger.LOG(String.Format("WixBootstrapper : DetectComplete : 0x{0:X8}", e.Status));
            switch (Command.Display)
            {
                case Display.Full:
                    ShowMainWindow();
                    break;
                case Display.Passive:
                    LiveUpdateDetectComplete();
                    break;
                default:
                    model.SetOperationType();
                    model.PlanAction(Command.Action);
                    break;
            }
        }

        private void ShowMainWindow()
        {
            Dispatcher.BeginInvoke(new Action(delegate
            {
                new MainWindow(model).Show();
            }));
        }

        /// <summary>
        /// The first detection opens the live update window. The install is planned after a
        /// detection unless the window shows the unplug prompt (Retry plans then) or has just asked
        /// for a new detection to add the USB driver (the plan follows that detection).
        /// </summary>
        private void LiveUpdateDetectComplete()
        {
            bool redetecting = false;
            if (liveUpdatePlansAfterDetect == null)
            {
                String driverRequest = UsbDriverRequest();
                Dispatcher.Invoke(new Action(ShowLiveUpdateWindow));
                redetecting = UsbDriverRequest() == "true" && driverRequest != "true";
            }
            if (!redetecting && liveUpdatePlansAfterDetect())
                model.PlanAction(LaunchAction.Install);
        }

        private String UsbDriverRequest()
        {
            return Engine.StringVariables.Contains(UsbDriverVariable) ? Engine.StringVariables[UsbDriverVariable] : null;
        }

        private void ShowLiveUpdateWindow()
        {
            String installPath = new RegistryManager(model).getInstallationPath();
            if (installPath.Length == 0)
                installPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            DriveChecker.SetRequiredSpace(GetRequiredSpace());
            DriveChecker.CheckIfNeedToFreeSpace(installPath);

            LiveUpdateWindow window = new LiveUpdateWindow(model);
            if (DriveChecker.NeedToFreeSpace)
            {
                liveUpdatePlansAfterDetect = () => false;
                window.ShowStorageSpacePopUp();
                return;
            }
            ExecuteBegin += delegate { window.DisableCancelOperation(); };
            ApplyComplete += delegate (object sender, ApplyCompleteEventArgs e)
            {
                if (e.Status >= 0)
                    window.SetLiveUpdateWindowView();
            };
            liveUpdatePlansAfterDetect = () => !window.DeviceUnplugPopUpShown;
            window.Show();
        }

        /// <summary>
        /// The installed size of every package, from the BootstrapperApplicationData.xml that Burn
        /// puts beside this assembly.
        /// </summary>
        private static long GetRequiredSpace()
        {
            String dataPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BootstrapperApplicationData.xml");
            return XDocument.Load(dataPath).Descendants()
                .Where(element => element.Name.LocalName == "WixPackageProperties")
                .Sum(element => (long?)element.Attribute("InstalledSize") ?? 0);
        }
    }
}
