using System.Windows;

// Customized
using System.IO.Ports;
using DXMTool.ViewModels;


namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for DXMR90x_Bootload.xaml
    /// </summary>
    public partial class DXMR90x_Bootload : Window
    {
        /// <summary>
        /// The opener sets the DataContext to its view model before ShowDialog.
        /// </summary>
        public DXMR90x_Bootload()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The upload starts in the view model's loaded command, which keeps this window to close it.
            (DataContext as DXMR90xVM)?.DXM90xBLWindowLoadedCMD.Execute(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops the view model's countdown timer.
            (DataContext as DXMR90xVM)?.DXM90xBLWindowClosedCMD.Execute(null);
        }
    }
}
