using DXMTool.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Xceed.Wpf.Toolkit;
using static CommsLibNetX.Comms;
using Protocols;
using CommsLibNetX;
using DXMXML;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Security.Policy;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXMR1108K : UserControl
    {
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpanMin = new TimeSpan(00, 00, 00);

        public TabControl_DXMR1108K()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accepts 00:00:00 through 23:59:59 inclusive, so 24:00:00 or any negative span is
        /// cancelled.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // A cleared editor passes with no range check.
            if (e.NewValue == null)
                return;

            if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin)
            {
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

        private void cbPushMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model reads the method from the selected item's Content.
            (DataContext as DeviceVM)?.SetPushMethodCommand.Execute(((ComboBox)sender).SelectedItem);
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
