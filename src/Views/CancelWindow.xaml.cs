using System.Windows;

namespace InstallerGUI.Views
{
    /// <summary>
    /// Asks whether to cancel the running update. Yes cancels only while the update still can be
    /// cancelled; both answers hide the window for the next time.
    /// </summary>
    public partial class CancelWindow : Window
    {
        private readonly LiveUpdateWindow liveUpdateWindow;

        public CancelWindow(LiveUpdateWindow liveUpdateWindow)
        {
            InitializeComponent();
            this.liveUpdateWindow = liveUpdateWindow;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] CancelWindow : Yes : CanCancel : " + liveUpdateWindow.CanCancel);
            if (liveUpdateWindow.CanCancel)
                liveUpdateWindow.model.ShouldCancel = true;
            Visibility = Visibility.Hidden;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            InstallerLogger.LOG("[UI] CancelWindow : No");
            Visibility = Visibility.Hidden;
        }
    }
}
