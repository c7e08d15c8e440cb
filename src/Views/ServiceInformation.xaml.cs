/*
 * Builds the service information page: localized welcome and warning texts with the product name
 * filled in, a help link whose address depends on the system UI language, and a license sentence
 * split into plain text around a clickable link. The Next button starts disabled, and only the
 * agreement checkbox handler turns it back on. Clicking the license link asks the main window to
 * show the license. Right-to-left layout is applied when the UI culture reads right to left.
 */
using PageType = InstallerGUI.Enums.Enums.PageType;
using InstallerGUI.Utils;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Documents;

namespace InstallerGUI.Views
{
    /// <summary>
    /// Interaction logic for ServiceInformation.xaml
    /// </summary>
    public partial class ServiceInformation : Page
    {
        MainWindow mainWindow;
        ResourceManager rm;
        String LearnMoreURL;

        public ServiceInformation(MainWindow window)
        {
            InstallerLogger.LOG("ServiceInformation : Start");
            InitializeComponent();
            // Localized strings come from the assembly's Resources table; the product name string
            // fills the {0} placeholder of several texts below.
            rm = new ResourceManager("InstallerGUI.Properties.Resources", Assembly.GetExecutingAssembly());
            if (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft)
            {
                InstallerLogger.LOG("[UI] ServiceInformation: RTL set");
                this.FlowDirection = FlowDirection.RightToLeft;
            }
            mainWindow = window;
            // Next stays disabled until the agreement checkbox handler enables it.
            mainWindow.NextButton.IsEnabled = false;
            window.currentPage = PageType.ServiceInformation;
            
            WelcomeText.Text = String.Format(rm.GetString("PC_DEX_BODY_WELCOME_TO_PS", CultureInfo.CurrentCulture), rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture));
            InstallerLogger.LOG("[UI] ServiceInformation page: WelcomeText: " + WelcomeText.Text);
            BannerText_2.Text = String.Format(rm.GetString("PC_DEX_BODY_YOUR_PHONE_MIGHT_GET_HOT_WHILE_USING_QUAVILOR_DEX", CultureInfo.CurrentCulture), rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture));
            InstallerLogger.LOG("[UI] ServiceInformation page: BannerText_2: " + BannerText_2.Text);

            WarningText.Inlines.Add(String.Format(rm.GetString("PC_DEX_BODY_APPS_OPEN_ON_YOUR_PHONE_MAY_RESTART_WHEN_YOU_START_OR_EXIT_QUAVILOR_DEX", CultureInfo.CurrentCulture), rm.GetString("SAS_PRODUCTNAME", CultureInfo.CurrentCulture)));
            Hyperlink LearnMoreHyperlink = new Hyperlink();
            LearnMoreHyperlink.Style = (Style)this.FindResource("HyperlinkStyle");
            LearnMoreHyperlink.Click += LearnMore_Click;
            // The leading newline puts the link text on its own line after the warning.
            LearnMoreHyperlink.Inlines.Add("\n" + rm.GetString("WP8_ALLSHAREPLAY_HOMEGUIDEPAGE_NEW_3", CultureInfo.CurrentCulture));
            WarningText.Inlines.Add(LearnMoreHyperlink);
            // The help address is built once here and reused by every click.
            LearnMoreURL = setLearnMoreLink();
            InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link set");

            string AgreementTextinSupportLanguage = rm.GetString("PC_DEX_BODY_I_AGREE_TO_THE_DEX_FOR_PC_SOFTWARE_LICENCE_AGREEMENT", CultureInfo.CurrentCulture);

            InstallerLogger.LOG(String.Format("[UI] ServiceInformation page: Agreement Text length : {0}", AgreementTextinSupportLanguage.Length));
            // The agreement string must contain "%1" before "%2". If either is missing, IndexOf
            // returns -1 and a Substring call below throws.
            int indexOfFirstToken = AgreementTextinSupportLanguage.IndexOf("%1");
            int indexOfSecondToken = AgreementTextinSupportLanguage.IndexOf("%2");
            string BeforeHyperlinkText = AgreementTextinSupportLanguage.Substring(0, indexOfFirstToken);
            AgreementText.Inlines.Add(BeforeHyperlinkText);
            InstallerLogger.LOG("[UI] ServiceInformation page: BeforeHyperlinkText : " + BeforeHyperlinkText);
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.Style = (Style)this.FindResource("HyperlinkStyle");
            hyperlink.Click += Hyperlink_Click;
            // Four characters are skipped at each marker. For example, "ab%1xxLINK%2yycd" gives
            // "ab" before the link, "LINK" as the link text and "cd" after it.
            String HyperlinkText = AgreementTextinSupportLanguage.Substring(indexOfFirstToken + 4, (indexOfSecondToken - indexOfFirstToken) - 4);
            hyperlink.Inlines.Add(HyperlinkText);
            AgreementText.Inlines.Add(hyperlink);
            InstallerLogger.LOG("[UI] ServiceInformation page: HyperlinkText : " + HyperlinkText);
            string AfterHyperlinkText = AgreementTextinSupportLanguage.Substring(indexOfSecondToken + 4);
            AgreementText.Inlines.Add(AfterHyperlinkText);
            InstallerLogger.LOG("[UI] ServiceInformation page: AfterHyperlinkText : " + AfterHyperlinkText);
            InstallerLogger.LOG("ServiceInformation: End");
        }

        private void LearnMore_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link Click");
            try
            {
                // Any exception from Process.Start is logged and swallowed so the page keeps
                // working.
                Process.Start(LearnMoreURL);
            }
            catch (Exception ex)
            {
                InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link Click : Exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Chooses the language and country query values for the help address. When the model's
        /// system UI language differs from the current culture and appears in the first table, the
        /// language comes from the same index of the second table and the country from that
        /// culture's specific region; for example, "bg-BG" gives "bg" and "BG". Otherwise the
        /// language comes from a resource string and the country from the current culture's region.
        /// </summary>
        string setLearnMoreLink()
        {
            string CultureNameFromModel = CultureInfo.GetCultureInfo(mainWindow.model.SystemUiLanguageCode).ToString();
            string HostCultureName = CultureInfo.CurrentCulture.ToString();
            string common_langParam = "";
            string common_countryParam = "";

            if (HostCultureName != CultureNameFromModel)
            {
                InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link : Check in extra Supported Language");
                string[] LanguageArrayFromCultureName = new string[] { "ar-AE", "bg-BG", "cs", "hr-HR", "et", "gd", "el", "hu-HU", "lv-LV", "lt-LT", "mk-MK", "ro-RO", "sr", "sk-SK", "sl-SI", "th-TH" };
                // Parallel to the array above: index i of one pairs with index i of the other, so
                // both must keep the same length and order.
                string[] LanguageArrayFromResourceFile = new string[] { "ar_ae", "bg", "cs", "hr", "et", "gd", "el", "hu", "lv", "lt", "mk", "ro", "sr", "sk", "sl", "th" };
                for (int i = 0; i < LanguageArrayFromCultureName.Length; i++)
                {
                    if (LanguageArrayFromCultureName[i].Equals(CultureNameFromModel))
                    {
                        InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link : Found in extra Supported Language : " + CultureNameFromModel);
                        common_langParam = LanguageArrayFromResourceFile[i];
                        // CreateSpecificCulture turns neutral names such as "cs" into a specific
                        // culture that has a region for RegionInfo.
                        common_countryParam = (new RegionInfo(CultureInfo.CreateSpecificCulture(CultureNameFromModel).Name)).TwoLetterISORegionName;
                        break;
                    }
                }
            }
            // Still empty when the cultures match or the table had no entry for the model's
            // culture.
            if (common_langParam.Length == 0)
            {
                InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link : Check in Supported Language");
                common_langParam = rm.GetString("DEXONPC_FAQ_SUPPORTED_LANGUAGE", CultureInfo.CurrentCulture);
                common_countryParam = (new RegionInfo(HostCultureName)).TwoLetterISORegionName;
            }

            InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link : common_langParam : " + common_langParam + " : common_countryParam : " + common_countryParam);
            // The country fills {0} and the language fills {1} in the query string.
            String LearnMoreLink = String.Format("http://help.content.example/csweb/auth/gosupport.do?" +
                                                "serviceCd=sdex" +
                                                "&" +
                                                "targetUrl=/faq/searchFaq.do" +
                                                "&" +
                                                "chnlCd=WEB" +
                                                "&" +
                                                "_common_country={0}" +
                                                "&" +
                                                "_common_lang={1}" +
                                                "&" +
                                                "r_faq_id=159234",
                                                common_countryParam, common_langParam);

            InstallerLogger.LOG("[UI] ServiceInformation page: Learn More Link : Learn More URL : " + LearnMoreLink);
            return LearnMoreLink;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] ServiceInformation page: Software License Agreement : Click : Start");
            mainWindow.ShowLicense();
            InstallerLogger.LOG("[UI] ServiceInformation page: Software License Agreement : Click : End");
        }
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so comparing it with true treats null as unchecked.
            mainWindow.NextButton.IsEnabled = EULA_CheckBox.IsChecked == true;
        }
    }
}
