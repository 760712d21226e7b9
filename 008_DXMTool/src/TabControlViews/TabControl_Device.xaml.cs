/*
 * Hosts a device tab whose code-behind only builds the layout declared in its XAML, adding no
 * event handlers or logic here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;
using System.Windows.Media.Animation;
using System.Net.NetworkInformation;
using Ping = System.Net.NetworkInformation.Ping;
using DXMTool.ViewModels;
using System.Windows.Controls.Primitives;


namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_Device.xaml
    /// </summary>
    public partial class TabControl_Device : UserControl
    {
        public TabControl_Device()
        {
            // Loads the XAML markup and creates its named elements; without this call the control
            // shows nothing.
            InitializeComponent();
        }
    }
}
