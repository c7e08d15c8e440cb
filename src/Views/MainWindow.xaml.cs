/*
 * Runs the interactive install or uninstall. It sets the run's mode, opens the first page in
 * PageFrame, and on Next plans the action for the page that last recorded itself in currentPage.
 * Planning hands control to the model, which starts Apply and shuts the run down when it
 * completes. Closing the window before any plan ends the run as cancelled; after a plan, closing
 * leaves the outcome to the model.
 */
using PageType = InstallerGUI.Enums.Enums.PageType;
using InstallerModeType = InstallerGUI.Enums.Enums.InstallerModeType;
using InstallerGUI.Models;
using InstallerGUI.Views.Uninstall;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;

namespace InstallerGUI.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public BootstrapperApplicationModel model;
        public ResourceManager rm;
        /// <summary>
        /// Written by the pages themselves. Next plans only for ServiceInformation or UninstallInfo
        /// and does nothing on any other page.
        /// </summary>
        public PageType currentPage;
        /// <summary>
        /// Never reset, so after the first plan, closing the window no longer cancels the run.
        /// </summary>
        private bool planned;

        /// <summary>
        /// Shows UninstallStart for an uninstall and ServiceInformation otherwise. Each page records
        /// itself in currentPage, which tells Next what to plan.
        /// </summary>
        public MainWindow(BootstrapperApplicationModel model)
        {
            InstallerLogger.LOG("[UI] MainWindow : Start");
            InitializeComponent();
            this.model = model;
            rm = model.rm;
            Title = rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture);

            // Must run before the page is chosen, since the mode it sets picks UninstallStart or
            // ServiceInformation.
            model.SetOperationType();
            if (model.InstallerMode == InstallerModeType.Uninstall)
                PageFrame.Navigate(new UninstallStart(this));
            else
                PageFrame.Navigate(new ServiceInformation(this));
            InstallerLogger.LOG("[UI] MainWindow : End");
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] MainWindow : NextButton_Click : Current Page -> " + currentPage);
            if (currentPage == PageType.ServiceInformation)
                Plan(LaunchAction.Install);
            else if (currentPage == PageType.UninstallInfo)
                Plan(LaunchAction.Uninstall);
        }

        private void Plan(LaunchAction action)
        {
            // Disabling Next keeps a second click from planning again while Burn works.
            planned = true;
            NextButton.IsEnabled = false;
            model.PlanAction(action);
        }

        public void ShowLicense()
        {
            InstallerLogger.LOG("[UI] MainWindow : ShowLicense");
            // License.txt is read from this assembly's folder; if it is missing, ReadAllText
            // throws before the window is built.
            String licensePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "License.txt");
            Window licenseWindow = new Window
            {
                Owner = this,
                Title = rm.GetString("PC_DEX_BODY_DEX_FOR_PC_SOFTWARE_LICENCE_AGREEMENT", CultureInfo.CurrentCulture),
                Width = 560,
                Height = 480,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new TextBox
                {
                    Text = File.ReadAllText(licensePath),
                    IsReadOnly = true,
                    TextWrapping = TextWrapping.Wrap,
                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                }
            };
            // ShowDialog blocks until the license window closes; Owner keeps it above this window
            // and centred on it.
            licenseWindow.ShowDialog();
        }

        /// <summary>
        /// Closing before Next has planned anything ends the run with the cancel code.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            InstallerLogger.LOG("[UI] MainWindow : Window_Closing : planned : " + planned);
            // After a plan, the window may close without ending the run; the model's ApplyComplete
            // handling sets the exit code.
            if (!planned)
                model.ShutDownWithCancelCode();
        }
    }
}
