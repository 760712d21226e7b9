using System.Windows;
using System.Windows.Controls;
using DXMTool.ViewModels;

using DXMTool.DataModels;
using static DXMTool.DXM.CUSTOM;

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
    }
}
