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
    /// Interaction logic for TabControl_DXMR50.xaml
    /// </summary>
    public partial class TabControl_DXMR50 : UserControl
    {
        /// <summary>
        /// These bounds are inclusive, because the handlers reject only values strictly greater
        /// than the upper bound or strictly less than the lower one.
        /// </summary>
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpan10Min = new TimeSpan(00, 10, 00);
        private TimeSpan TimeSpanMin1 = new TimeSpan(00, 00, 01);
        private TimeSpan TimeSpanMin0 = new TimeSpan(00, 00, 00);
        
        public TabControl_DXMR50()
        {
            InitializeComponent();
        }

        #region Helper functions

        private void ButtonEdit_Limit_0_10Min(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            // NewValue must be a boxed TimeSpan. With an upper bound of 00:10:00, that value is
            // accepted and 00:10:01 is cancelled.
            if (((TimeSpan)e.NewValue) > TimeSpan10Min || ((TimeSpan)e.NewValue) < TimeSpanMin0)
            {
                // Cancelling leaves the editor on its previous value, and marking the event
                // handled keeps it from propagating further.
                e.IsCancel = true;
                e.Handled = true;
            }
        }

        private void ButtonEdit_EditValueChanging(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            // Unlike the other handlers, the lower bound here is one second, so 00:00:00 is
            // cancelled while 00:00:01 through 23:59:59 pass.
            if (((TimeSpan)e.NewValue) > TimeSpanMax || ((TimeSpan)e.NewValue) < TimeSpanMin1)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }

        private void ButtonEdit_Limit_0_235959(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            if (((TimeSpan)e.NewValue) > TimeSpanMax || ((TimeSpan)e.NewValue) < TimeSpanMin0)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// This check uses the same 00:00:00 to 23:59:59 range as ButtonEdit_Limit_0_235959.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            if (((TimeSpan)e.NewValue) > TimeSpanMax || ((TimeSpan)e.NewValue) < TimeSpanMin0)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }

        private void TabItem_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sub-tab changes bubble up here as well and count as tab changes; the selection
            // changes of the grids, lists and combo boxes inside the tabs do not.
            if (e.OriginalSource is TabControl && DataContext is DeviceVM vm)
            {
                vm.TabChangedCommand.Execute(null);
            }
        }

        /// <summary>
        /// If DataContext is not a DeviceVM, the selection change is ignored.
        /// </summary>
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
    #endregion // Helper functions


}
