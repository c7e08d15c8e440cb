/*
 * Averages Burn's cache and execute overall percentages into one Progress value and raises
 * PropertyChanged for it after each update. Both handlers run on whatever thread raises Burn's
 * progress events.
 */
using InstallerGUI.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.ComponentModel;

namespace InstallerGUI.ViewModels
{
    /// <summary>
    /// Overall install progress, 0 to 100: Burn's cache phase fills the first half and its
    /// execute phase the second.
    /// </summary>
    public class InstallProgressVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int cacheProgress;
        private int executeProgress;

        public int Progress
        {
            // Integer average: cache at 100 and execute at 45 give 72, since 145 / 2 rounds down.
            get { return (cacheProgress + executeProgress) / 2; }
        }

        public InstallProgressVM(BootstrapperApplicationModel model)
        {
            model.BootstrapperApplication.CacheAcquireProgress += (sender, e) => { cacheProgress = e.OverallPercentage; OnProgressChanged(); };
            model.BootstrapperApplication.ExecuteProgress += (sender, e) => { executeProgress = e.OverallPercentage; OnProgressChanged(); };
        }

        private void OnProgressChanged()
        {
            // Copied to a local first, so a handler removed between the null check and the call
            // cannot cause a call through null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs("Progress"));
        }
    }
}
