using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using Ping = System.Net.NetworkInformation.Ping;
using DXMTool.ViewModels;
using System.Windows.Controls.Primitives;

using DXMTool.Resources;
using DXMTool.DXM;
using DXMTool.DataModels;
using DXMTool.Serial;
using static DataTables.DT_DXM1200;
using static DXMTool.DXM.CUSTOM;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_Device.xaml
    /// </summary>
    public partial class TabControl_Device : UserControl
    {
        public TabControl_Device()
        {
            // Creates fields such as rbSerial and tblockStatus; with no DataContext set here, the
            // control inherits its parent's.
            InitializeComponent();
        }
    }
}
