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
    /// Interaction logic for DXM1200_Bootload.xaml
    /// </summary>
    public partial class DXM1200_Bootload : Window
    {
        /// <summary>
        /// The opener sets the DataContext to its view model before ShowDialog.
        /// </summary>
        public DXM1200_Bootload()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Opened by DXM1200VM, DXM1200X2VM and DXM1200B2VM, which hold these members under one name.
            // The upload starts in the loaded command, which keeps this window to close it.
            ((dynamic)DataContext).DXM1200BLWindowLoadedCMD.Execute(this);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Stops the view model's countdown timer.
            ((dynamic)DataContext).DXM1200BLWindowClosedCMD.Execute(null);
        }
    }
}
