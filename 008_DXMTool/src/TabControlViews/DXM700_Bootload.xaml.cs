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
    /// Interaction logic for DXM700_Bootload.xaml
    /// </summary>
    public partial class DXM700_Bootload : Window
    {
        /// <summary>
        /// The XAML declares only an empty Grid, and no DataContext is assigned here.
        /// </summary>
        public DXM700_Bootload()
        {
            InitializeComponent();
        }
    }
}
