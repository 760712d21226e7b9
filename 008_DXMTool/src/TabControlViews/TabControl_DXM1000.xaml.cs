using DXMTool.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXM1000 : System.Windows.Controls.UserControl
    {
        #region variables
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpanMin = new TimeSpan(0, 0, 0);
        #endregion

        #region Methods

        public TabControl_DXM1000()
        {
            InitializeComponent();
        }

        #region First Tab - Settings
        #region Sched Event viewer Time Limit

        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // Keeps scheduled on/off times within one day, both bounds inclusive: 23:59:59 passes,
            // while 1.00:00:00 or any negative span is rejected. The cast throws if NewValue is
            // null.
            if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin)
            {
                // Cancelling keeps the editor's previous value.
                e.IsCancel = true;
                e.Handled = true;
            }
        }
        #endregion

        #endregion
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

        private void cbPushMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The view model reads the method from the selected item's Content.
            (DataContext as DeviceVM)?.SetPushMethodCommand.Execute(((ComboBox)sender).SelectedItem);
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
