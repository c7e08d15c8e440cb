/*
 * Shows the uninstall start page. It records the uninstall info page as the window's current page
 * and applies right-to-left layout when the UI culture needs it. The title and body come from the
 * main window's resource manager, with the product name string substituted into the {0}
 * placeholder of each.
 */
using PageType = InstallerGUI.Enums.Enums.PageType;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Resources;
using System.Globalization;

namespace InstallerGUI.Views.Uninstall
{
    /// <summary>
    /// Interaction logic for UninstallStart.xaml
    /// </summary>
    public partial class UninstallStart : Page
    {
        public UninstallStart(MainWindow window)
        {
            InstallerLogger.LOG("[UI] UninstallStart : Start");
            InitializeComponent();
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                InstallerLogger.LOG("[UI] UninstallStart : RTL Set");
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            window.currentPage = PageType.UninstallInfo;
            UninstallPageTitle.Text = string.Format(window.rm.GetString("PC_DEX_BODY_UNINSTALL_PS", CultureInfo.CurrentCulture), window.rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture));
            UninstallPageBody.Text = string.Format(window.rm.GetString("PC_DEX_BODY_CLICK_THE_BUTTON_BELOW_TO_UNINSTALL_PS", CultureInfo.CurrentCulture), window.rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture));
            InstallerLogger.LOG("[UI] UninstallStart : End");
        }
    }
}
