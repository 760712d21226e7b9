using System.Windows;

// Customized
using DXMTool.DXM;
using DXMTool.Serial;
using System.IO.Ports;
using DXMTool.ViewModels;
using static DXMTool.DXM.CUSTOM;
using DXMTool.DataModels;


namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for DXMR90x_Bootload.xaml
    /// </summary>
    public partial class DXMR90x_Bootload : Window
    {
        /// <summary>
        /// No DataContext is set; the XAML holds only an empty Grid.
        /// </summary>
        public DXMR90x_Bootload()
        {
            InitializeComponent();
        }
    }
}
