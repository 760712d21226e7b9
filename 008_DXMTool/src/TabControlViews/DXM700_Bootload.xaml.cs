using System.Windows;
using System.Windows.Controls;
using System.Security.RightsManagement;
using System.Linq.Expressions;

// Customized
using System.IO.Ports;
using DXMTool.ViewModels;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for DXM700_Bootload.xaml
    /// </summary>
    public partial class DXM700_Bootload : Window
    {
        /// <summary>
        /// The opener sets the DataContext to its view model before ShowDialog.
        /// </summary>
        public DXM700_Bootload()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The upload starts in the view model's loaded command, which keeps this window to close it.
            (DataContext as DXM700VM)?.DXM700BLWindowLoadedCMD.Execute(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops the view model's countdown timer.
            (DataContext as DXM700VM)?.DXM700BLWindowClosedCMD.Execute(null);
        }
    }
}
