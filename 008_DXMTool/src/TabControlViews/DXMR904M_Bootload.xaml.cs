using System.Windows;

// Customized
using DXMTool.DXM;
using DXMTool.Serial;
using System.IO.Ports;
using DXMTool.ViewModels;
using static DXMTool.DXM.CUSTOM;
using DXMTool.DataModels;
using System.Reflection.Emit;
using DXMXml;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for DXMR904M_Bootload.xaml
    /// </summary>
    public partial class DXMR904M_Bootload : Window
    {
        /// <summary>
        /// Takes no arguments and sets no DataContext; its only content is the empty Grid from
        /// XAML.
        /// </summary>
        public DXMR904M_Bootload()
        {
            InitializeComponent();
        }
    }
}
