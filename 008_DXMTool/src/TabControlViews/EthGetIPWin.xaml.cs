using System.Windows;
using System.Windows.Controls;
using DXMTool.ViewModels;


using System.Net.NetworkInformation;
using Ping = System.Net.NetworkInformation.Ping;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for EthGetIPWin.xaml
    /// </summary>
    public partial class EthGetIPWin : Window
    {
        public EthGetIPWin(DeviceVM vm)
        {
            // Must run before any use of named controls such as tbIPAddr or cbVPN.
            InitializeComponent();
            // Any bindings in this window resolve against vm; a null vm leaves them with no
            // source.
            DataContext = vm;
        }

        private void lbConnectionOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the chosen device's address as the connection address.
            BaseVM.UpdateIPSelectionCommand.Execute(null);
        }
    }
}
