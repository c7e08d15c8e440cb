using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InstallerGUI.Views
{
    /// <summary>
    /// The close button of a window's own title bar. It dims with the title text while the window
    /// is not active.
    /// </summary>
    public class CustomTitleButton : Button
    {
        private bool isWindowsActivated;

        public CustomTitleButton()
        {
            Content = "\u2715";
            Width = 46;
            Background = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            IsWindowsActivated = true;
        }

        public bool IsWindowsActivated
        {
            get { return isWindowsActivated; }
            set
            {
                isWindowsActivated = value;
                Foreground = new SolidColorBrush(value ? Color.FromRgb(0x47, 0x47, 0x47) : Color.FromRgb(0xB2, 0xB2, 0xB2));
            }
        }
    }
}
