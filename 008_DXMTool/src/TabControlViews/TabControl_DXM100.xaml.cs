using DXMTool.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_DXM100.xaml
    /// </summary>
    public partial class TabControl_DXM100
    {
        private readonly TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private readonly TimeSpan TimeSpanMin = new TimeSpan(0, 0, 0);

        public TabControl_DXM100()
        {
            InitializeComponent();
        }

        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // Bounds are inclusive. 23:59:59 passes, while 24:00:00 and negative spans are
            // refused.
            if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin)
            {
                // Cancelling the change keeps the editor's previous value instead of the
                // out-of-range one.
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
