using DXMTool.ViewModels;
using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXM100A1 : UserControl
    {
        private System.TimeSpan TimeSpanMax = new System.TimeSpan(23, 59, 59);
        private System.TimeSpan TimeSpanMin = new System.TimeSpan(0, 0, 0);

        public TabControl_DXM100A1()
        {
            InitializeComponent();
        }
        

        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // Both bounds are inclusive, so 23:59:59 is accepted and 24:00:00 or any negative span
            // is refused; the unboxing cast throws if NewValue is null or not a TimeSpan.
            if (((System.TimeSpan)e.NewValue) > TimeSpanMax || ((System.TimeSpan)e.NewValue) < TimeSpanMin)
            {
                // Cancelling keeps the editor's previous value.
                e.IsCancel = true;
                e.Handled = true;
            }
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

        private void lbSetScriptFileSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DeviceVM)?.ScriptFileSelect_ChangedCommand.Execute(null);
        }

        private void cbIOBoardType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            (DataContext as DeviceVM)?.BaseBoardTypeChangedCommand.Execute(null);
        }

        private void tvSetLogging_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The view model takes the selected entry from the tree it is handed.
            (DataContext as DeviceVM)?.SetLogging_SelectedItemChangedCommand.Execute(sender);
        }

        private void Grid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // A property the XAML already gives its own column (editor or item list) is not
            // generated a second time.
            e.Cancel = ((DataGrid)sender).Columns.Any(c => c.SortMemberPath == e.PropertyName);
        }
    }
}
