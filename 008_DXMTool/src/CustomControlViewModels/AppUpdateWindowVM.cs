using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DXMTool.CustomControlViewModels
{
    /// <summary>
    /// Displays a dialog for the end user to download the most recent update.
    /// </summary>
    internal class AppUpdateWindowVM : System.ComponentModel.INotifyPropertyChanged
    {
        // The source text for the window.
        private string _updateText;

        // The URI for the updated app.
        private Uri _appUpdateURI;

        /// <summary>
        /// Binded to the Download button.
        /// </summary>
        public System.Windows.Input.ICommand DownloadUpdateCommand { get; private set; }

        /// <summary>
        /// Associated with the _updateText variable.
        /// </summary>
        public string UpdateText
        {
            get { return _updateText; }
            set { _updateText = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Associated with the _appUpdateURI variable.
        /// </summary>
        public Uri AppUpdateURI
        {
            get { return _appUpdateURI; }
            set { _appUpdateURI = value; NotifyPropertyChanged(); }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="updateTextIn">The update text.</param>
        /// <param name="appUpdateURIIn">The update URI.</param>
        public AppUpdateWindowVM(string updateTextIn, Uri appUpdateURIIn)
        {
            UpdateText = updateTextIn;
            AppUpdateURI = appUpdateURIIn;

            // The command passes its parameter to DownloadUpdate, so the view should bind the
            // window as CommandParameter.
            DownloadUpdateCommand = new ActionCommand(DownloadUpdate);
        }

        /// <summary>
        /// Opens the provided URI, then closes the update window.
        /// </summary>
        /// <param name="updateWindow">The source update window.</param>
        private void DownloadUpdate(object updateWindow)
        {
            // On .NET 8, UseShellExecute must be true for a web address to open in the default
            // browser instead of being run as a program. AbsoluteUri throws for a relative URI, so
            // AppUpdateURI must be absolute and non-null.
            Process.Start(new ProcessStartInfo(AppUpdateURI.AbsoluteUri) { UseShellExecute = true });

            // The command parameter is expected to be the update window itself. Any other value
            // opens the link and leaves the window open.
            if ((updateWindow != null) && (updateWindow is System.Windows.Window))
            {
                ((System.Windows.Window)updateWindow).Close();
            }
        }

        /// <summary>
        /// Mark property changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary />
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
