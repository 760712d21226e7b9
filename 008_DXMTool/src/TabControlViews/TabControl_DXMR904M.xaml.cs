using DXMTool.ViewModels;
using DXM;
using CommsLibNetX;
using DXMXML;
using Protocols;
using Sentry;
using System;
using System.IO.Packaging;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using DX80_MH;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_DXMR904M.xaml
    /// </summary>
    public partial class TabControl_DXMR904M : UserControl
    {
        /// <summary>
        /// Both bounds are inclusive. 00:00:00 and 23:59:59 pass, while 24:00:00 or any negative
        /// span is cancelled.
        /// </summary>
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpanMin = new TimeSpan(00, 00, 00);

        public TabControl_DXMR904M()
        {
            InitializeComponent();
        }

        #region Helper functions
        /// <summary>
        /// Cancels the edit and marks the event handled, so the on/off time editor keeps its last
        /// accepted value.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            // NewValue is unboxed, so it must hold a TimeSpan. Null or another type throws.
            if (((TimeSpan)e.NewValue) > TimeSpanMax || ((TimeSpan)e.NewValue) < TimeSpanMin)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }
        #endregion

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sub-tab changes bubble up here as well and count as tab changes; the selection
            // changes of the grids, lists and combo boxes inside the tabs do not.
            if (e.OriginalSource is TabControl && DataContext is DeviceVM vm)
            {
                vm.TabChangedCommand.Execute(null);
            }
        }

        private void lbSetScriptFileSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DeviceVM)?.ScriptFileSelect_ChangedCommand.Execute(null);
        }

        private void Grid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // A property the XAML already gives its own column (editor or item list) is not
            // generated a second time.
            e.Cancel = ((DataGrid)sender).Columns.Any(c => c.SortMemberPath == e.PropertyName);
        }
    }
}
