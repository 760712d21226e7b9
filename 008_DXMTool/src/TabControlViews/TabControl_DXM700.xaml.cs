/*
 * Code-behind for a WPF device view that checks time entries and passes selection changes to the
 * view model. Four time-editor handlers cancel a pending edit when the new TimeSpan falls outside
 * an inclusive range built from the fields below, and they let a null value through unchecked. The
 * selection handlers look for a DeviceVM in DataContext and run one of its commands, doing nothing
 * when there is none.
 */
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
    public partial class TabControl_DXM700 : UserControl
    {
        /// <summary>
        /// Shared inclusive bounds: 23:59:59 is the ceiling for the day-range checks and ten
        /// minutes for the short check, with one second or zero as the floors.
        /// </summary>
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpan10Min = new TimeSpan(00, 10, 00);
        private TimeSpan TimeSpanMin1 = new TimeSpan(00, 00, 01);
        private TimeSpan TimeSpanMin0 = new TimeSpan(00, 00, 00);

        public TabControl_DXM700()
        {
            InitializeComponent();
        }

        private void ButtonEdit_Limit_0_10Min(object sender, EditValueChangingEventArgs e)
        {
            // A cleared editor gives null and is accepted; any other value must be a TimeSpan or
            // the cast throws.
            if (e.NewValue != null)
            {
                // Both ends are inclusive: 00:10:00 passes and 00:10:01 is cancelled.
                if ((TimeSpan)e.NewValue > TimeSpan10Min || (TimeSpan)e.NewValue < TimeSpanMin0)
                {
                    // IsCancel keeps the editor's previous value, and Handled stops later handlers
                    // from acting on the rejected change.
                    e.IsCancel = true;
                    e.Handled = true;
                }
            }
        }

        private void ButtonEdit_EditValueChanging(object sender, EditValueChangingEventArgs e)
        {
            if (e.NewValue != null)
            {
                // The floor here is one second, so a zero span of 00:00:00 is rejected, unlike in
                // the other time checks.
                if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin1)
                {
                    e.IsCancel = true;
                    e.Handled = true;
                }
            }
        }

        private void ButtonEdit_Limit_0_235959(object sender, EditValueChangingEventArgs e)
        {
            if (e.NewValue != null)
            {
                if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin0)
                {
                    e.IsCancel = true;
                    e.Handled = true;
                }
            }
        }

        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            if (e.NewValue != null)
            {
                // Same range as ButtonEdit_Limit_0_235959, from 00:00:00 through 23:59:59.
                if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin0)
                {
                    e.IsCancel = true;
                    e.Handled = true;
                }
            }
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sub-tab changes bubble up here as well and count as tab changes; the selection
            // changes of the grids, lists and combo boxes inside the tabs do not.
            if (e.OriginalSource is TabControl && DataContext is DeviceVM vm)
            {
                // Runs whichever tab was selected, with no parameter passed.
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
