using System.Windows;
using System.Windows.Controls;
using DXMTool.ViewModels;


using System.Net.NetworkInformation;
using Ping = System.Net.NetworkInformation.Ping;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for SerialPortsFoundWin.xaml
    /// </summary>
    public partial class SerialPortsFoundWin : Window
    {
        public SerialPortsFoundWin(DeviceVM vm)
        {
            // Must run before code touches lbSerialPortsFound or the other named controls.
            InitializeComponent();
            // Any bindings here resolve against vm; a null vm leaves them with no source.
            DataContext = vm;
        }

        private void lbSerialPortsFound_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ConnectGrVM and DXMR50OnOrOfflineVM open this window; both hold UpdateCommPortSelCMD,
            // which takes the selected port as the connection's port.
            if (lbSerialPortsFound.SelectedItem != null)
            {
                ((dynamic)DataContext).UpdateCommPortSelCMD.Execute(null);
            }
        }
    }
}
