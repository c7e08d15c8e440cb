/*
 * Runs a live-update window as a fixed page sequence: initial, driver check, install progress,
 * install complete. Each call to SetLiveUpdateWindowView advances currentPage one step and shows
 * the buttons for the new page. The constructor gives the bootstrapper model to a progress view
 * model, lets the USB driver check choose the starting page, and then shows it. Retry, Cancel, OK
 * and the window's own close all branch on currentPage. A close request is always turned into a
 * Cancel click, so every exit takes the same per-page path.
 */
using System;
using System.Globalization;
using System.Windows;
using InstallerGUI.ViewModels;
using System.Windows.Threading;
using InstallerGUI.Helper;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using InstallerGUI.Models;
using InstallerGUI.Enums;

namespace InstallerGUI.Views
{
    /// <summary>
    /// Interaction logic for LiveUpdateWindow.xaml
    /// </summary>
    public partial class LiveUpdateWindow : Window
    {
        /// <summary>
        /// Set to false only by DisableCancelOperation; nothing in this window reads it.
        /// </summary>
        public bool CanCancel { get; private set; }
        /// <summary>
        /// Set to true when the disconnect prompt is shown; the DriverCheck step calls
        /// PlanAction(Install) only when it is true.
        /// </summary>
        public bool DeviceUnplugPopUpShown { get; private set; }
        public BootstrapperApplicationModel model;
        /// <summary>
        /// Position in the page sequence; SetLiveUpdateWindowView moves it forward, and the button
        /// handlers branch on it.
        /// </summary>
        private Enums.Enums.PageType currentPage;
        /// <summary>
        /// Created once and kept hidden; it is shown when Cancel is pressed during install and
        /// closed when the install completes.
        /// </summary>
        private CancelWindow cancelWindow;

        public LiveUpdateWindow(BootstrapperApplicationModel model)
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : Start");
            InitializeComponent();   
            
            this.model = model;

            InstallerLogger.LOG("[UI] LiveUpdateWindow : SetOperationType");
            model.SetOperationType();

            this.DataContext = new InstallProgressVM(model);

            // This is only the default; CheckUSBDriverInstallation may replace it with DriverCheck
            // before the first page is shown.
            currentPage = Enums.Enums.PageType.OnInitial;

            this.CanCancel = true;

            DeviceUnplugPopUpShown = false;            
            cancelWindow = new CancelWindow(this);
            // 기획서 말고 UI 디자인에 아예 업데이트 하시겠습니까 ? 예 . 아니오 팝업 제외
            cancelWindow.Visibility = Visibility.Hidden;
            Activated += new EventHandler(LiveUpdateWindow_Activated);
            Deactivated += new EventHandler(LiveUpdateWindow_Deactivated);
            CustomTitleBar.MouseDown += new System.Windows.Input.MouseButtonEventHandler(TitleBar_MouseDown);

            // Must run before SetLiveUpdateWindowView, because the page it leaves in currentPage
            // decides what is shown first.
            CheckUSBDriverInstallation();
            SetLiveUpdateWindowView();

            this.Title = model.rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture);
            CustomTitleBarText.Text = string.Format(model.rm.GetString("PC_DEX_BODY_UPDATE_PS", CultureInfo.CurrentCulture), model.rm.GetString("PC_DEX_BODY_DEX_FOR_PC", CultureInfo.CurrentCulture));
            InstallerLogger.LOG("[UI] LiveUpdateWindow : Title : " + CustomTitleBarText.Text);
            InstallerLogger.LOG("[UI] LiveUpdateWindow : End");
        }

        private void CheckUSBDriverInstallation()
        {
            InstallerLogger.LOG("Live update : Driver Information check : Start");
            // Three outcomes. Driver missing and phone connected leaves OnInitial, so the user is
            // asked to unplug. Driver missing and phone disconnected sets DriverCheck. Driver
            // installed also sets DriverCheck. In both DriverCheck cases the first view step goes
            // straight to the progress page.
            if (QuavilorPhoneConnectionStatus.DriverNotInstalled())
            {
                InstallerLogger.LOG("Live update : DriverNotInstalled");
                // Sets the driver flag and empties the upgrade bundle list before Detect runs
                // again, so detection runs with the flag in place.
                model.SetToStringVariables("ShouldInstallUsbDriver", "true");
                model._bundlesToUpgrade.Clear();

                model.BootstrapperApplication.Engine.Detect();

                // A result of 0 is treated as no phone attached; RetryButton_Click uses the same
                // test.
                if (QuavilorPhoneConnectionStatus.QuavilorPhoneConnected() == 0)
                {
                    currentPage = Enums.Enums.PageType.DriverCheck;                     
                }
            }
            else
            {
                currentPage = Enums.Enums.PageType.DriverCheck;                
            }
          
            InstallerLogger.LOG("Live update : Driver Information check : End");           
        }

        void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a left-button press starts the drag, because DragMove needs the left button to
            // be down.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }
        private void LiveUpdateWindow_Deactivated(object sender, EventArgs e)
        {
            CloseButton.IsWindowsActivated = false;
            // The title text is greyed while the window is inactive and turns darker again in
            // LiveUpdateWindow_Activated.
            CustomTitleBarText.Foreground = new SolidColorBrush(Color.FromRgb(0xB2, 0xB2, 0xB2));
        }

        private void LiveUpdateWindow_Activated(object sender, EventArgs e)
        {
            CloseButton.IsWindowsActivated = true;
            CustomTitleBarText.Foreground = new SolidColorBrush(Color.FromRgb(0x47, 0x47, 0x47));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : CloseButton_Click");
            // Close goes through Window_Closing, which cancels the close and raises a Cancel click
            // instead, so this does not close the window directly.
            this.Close();
        }

        public void SetLiveUpdateWindowView()
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : SetLiveUpdateWindowView : Start");
            InstallerLogger.LOG("[UI] LiveUpdateWindow : SetLiveUpdateWindowView : Current Page -> " + currentPage);
            // InstallComplete has no case here, so calls made after completion only write to the
            // log.
            switch (currentPage)
            {
                case Enums.Enums.PageType.OnInitial:
                    currentPage = Enums.Enums.PageType.DriverCheck;
                    // Lets the next step, reached through Retry, plan the install.
                    DeviceUnplugPopUpShown = true;
                    WixBootstrapper.Dispatcher.Invoke(new Action(delegate
                    {  
                        ProgressStatusText.Text = model.rm.GetString("PC_DEX_BODY_DISCONNECT_YOUR_PHONE_TO_INSTALL_THE_UPDATE", CultureInfo.CurrentCulture);

                        InstallerLogger.LOG("[UI] LiveUpdateWindow : DriverCheck Text : " + ProgressStatusText.Text);
                        ProgressBar.Visibility = Visibility.Hidden;
                        ProgressStatusText.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Visible;
                        OKButton.Visibility = Visibility.Hidden;
                        // Retry is the way forward from this page; it advances only after the
                        // phone is unplugged.
                        RetryButton.Visibility = Visibility.Visible;
                    }));                    
                    break;
                case Enums.Enums.PageType.DriverCheck:
                    currentPage = Enums.Enums.PageType.InstallProgress;                    
                    WixBootstrapper.Dispatcher.Invoke(new Action(delegate
                    {
                        ProgressBar.Visibility = Visibility.Visible;
                        ProgressStatusText.Visibility = Visibility.Hidden;
                        CancelButton.Visibility = Visibility.Visible;
                        OKButton.Visibility = Visibility.Hidden;
                        RetryButton.Visibility = Visibility.Hidden;
                    }));
                    InstallerLogger.LOG("[UI] LiveUpdateWindow : SetLiveUpdateWindowView : kill existing dex");
                    // The running app is stopped before the install is planned.
                    DeXProcessControl.StopQuavilorDeX();
                    // If the constructor went straight to DriverCheck, this is still false, so no
                    // install is planned here.
                    if (DeviceUnplugPopUpShown)
                    {
                        InstallerLogger.LOG("[UI] LiveUpdateWindow : SetLiveUpdateWindowView : PlanAction Install");
                        model.PlanAction(LaunchAction.Install);
                    }
                    break;

                case Enums.Enums.PageType.InstallProgress:
                    currentPage = Enums.Enums.PageType.InstallComplete;   
                    WixBootstrapper.Dispatcher.Invoke(new Action(delegate
                    {
                        // Closes the confirmation window in case it was opened by Cancel during
                        // the install.
                        cancelWindow.Close();
                        ProgressStatusText.Text = model.rm.GetString("PC_DEX_BODY_UPDATE_COMPLETE", CultureInfo.CurrentCulture);  
                        InstallerLogger.LOG("[UI] LiveUpdateWindow : InstallComplete Text : " + ProgressStatusText.Text);
                        ProgressBar.Visibility = Visibility.Hidden;
                        ProgressStatusText.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Hidden;
                        OKButton.Visibility = Visibility.Visible;
                        RetryButton.Visibility = Visibility.Hidden;

                    }));
                    break;                
            }
            InstallerLogger.LOG("[UI] LiveUpdateWindow : SetLiveUpdateWindowView : End of Set page for: " + model.InstallerMode + " to : " + currentPage + " ");
            InstallerLogger.LOG("[UI] LiveUpdateWindow : SetLiveUpdateWindowView : End");
        }
 
        internal void ShowStorageSpacePopUp()
        {
            InstallerLogger.LOG("Not enough space");
            // The message box is modal, so shutdown with the cancel code happens only after the
            // user dismisses it.
            MessageBox.Show(model.rm.GetString("PC_DEX_BODY_NOT_ENOUGH_SPACE_IN_INTERNAL_STORAGE_TO_INSTALL_DEX_APP_PLEASE_FREE_UP_SOME_SPACE_AND_TRY_AGAIN", CultureInfo.CurrentCulture), model.rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture), MessageBoxButton.OK);
            model.ShutDownWithCancelCode();            
        }

        public void DisableCancelOperation()
        {
            InstallerLogger.LOG("LiveUpdateWindow : DisableCancelOperation : Start");           
            // The flag and the button state change together on the dispatcher thread.
            WixBootstrapper.Dispatcher.Invoke(new Action(delegate
            {
                    this.CanCancel = false;
                    CancelButton.IsEnabled = false;
            }));

            InstallerLogger.LOG("LiveUpdateWindow : DisableCancelOperation : End");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : CancelButton_Click : Start");
            InstallerLogger.LOG("[UI] LiveUpdateWindow : CancelButton_Click : Current Page -> " + currentPage);
             
            ChangeFocusInWindow();
            // There is no OnInitial case; by the time the window is shown, SetLiveUpdateWindowView
            // has already moved past OnInitial.
            switch (currentPage)
            {
                case Enums.Enums.PageType.InstallProgress:
                    WixBootstrapper.Dispatcher.Invoke(new Action(delegate
                    {
                        // This only shows the confirmation window; the install keeps running until
                        // that window acts.
                        cancelWindow.Visibility = Visibility.Visible;
                    }));                   
                    break;

                case Enums.Enums.PageType.DriverCheck:
                    // At this page no install has been planned yet (the unplug prompt), so
                    // cancelling marks ShouldCancel and shuts down with the cancel code.
                    model.ShouldCancel = true;
                    model.ShutDownWithCancelCode();
                    break;

                case Enums.Enums.PageType.InstallComplete:
                    WixBootstrapper.Dispatcher.Invoke(new Action(delegate
                    {
                        // On the completion page, Cancel and a close request act exactly like OK.
                        OKButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    }));
                    break;
            }
            InstallerLogger.LOG("[UI] LiveUpdateWindow : CancelButton_Click : End");
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {            
            InstallerLogger.LOG("[UI] LiveUpdateWindow : OKButton_Click");

            ChangeFocusInWindow();
            // OK does nothing on any other page; only completion starts the app and ends the
            // dispatcher without a cancel code.
            if (currentPage == Enums.Enums.PageType.InstallComplete)
            {
                InstallerLogger.LOG("[UI] LiveUpdateWindow : OKButton_Click : run app after install");
                DeXProcessControl.StartQuavilorDeX(model);

                InstallerLogger.LOG("[UI] LiveUpdateWindow : OKButton_Click : Close with success");
                // Close with success exit code
                WixBootstrapper.Dispatcher.InvokeShutdown();   
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : Window_Closing : Start");
            // The close is always cancelled; the window ends only through the shutdown calls made
            // by the Cancel and OK paths.
            e.Cancel = true;
             
            WixBootstrapper.Dispatcher.Invoke(new Action(delegate
            {
                CancelButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }));
            InstallerLogger.LOG("[UI] LiveUpdateWindow : Window_Closing : End");
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : RetryButton_Click");
            ChangeFocusInWindow();
            // If the phone is still connected, nothing changes and the unplug prompt stays up;
            // once it reads 0, the view advances to the install.
            if (QuavilorPhoneConnectionStatus.QuavilorPhoneConnected() == 0)
            {               
                InstallerLogger.LOG("[UI] LiveUpdateWindow : RetryButton_Click : Device is disconnected");
                SetLiveUpdateWindowView();
            }
        }

        private void ChangeFocusInWindow()
        {
            InstallerLogger.LOG("[UI] LiveUpdateWindow : ChangeFocusInWindow");
           // For preventing button hover effect when the pop up window gains focus
           CloseButton.Focus();
        }
    }
}
