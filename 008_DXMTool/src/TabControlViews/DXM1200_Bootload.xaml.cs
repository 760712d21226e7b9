using System.Windows;
using System.Windows.Controls;
using System.Security.RightsManagement;
using System.Linq.Expressions;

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
    /// Interaction logic for DXM1200_Bootload.xaml
    /// </summary>
    public partial class DXM1200_Bootload : Window
    {
        /// <summary>
        /// Sets no DataContext, so the window shows only the empty Grid declared in its XAML.
        /// </summary>
        public DXM1200_Bootload()
        {
            InitializeComponent();
        }
    }
}
