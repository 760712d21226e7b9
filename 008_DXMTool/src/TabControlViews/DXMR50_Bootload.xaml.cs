using System.Windows;

// Customized
using DXMTool;
using DXMTool.DXM;
using DXMTool.Serial;
using System.IO.Ports;
using DXMTool.ViewModels;
using static DXMTool.DXM.CUSTOM;
using DXMTool.DataModels;


namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for DXMR50_Bootload.xaml
    /// </summary>
    public partial class DXMR50_Bootload : Window
    {
        /// <summary>
        /// No DataContext is set; the XAML holds only an empty Grid.
        /// </summary>
        public DXMR50_Bootload()
        {
            InitializeComponent();
        }
    }
}
