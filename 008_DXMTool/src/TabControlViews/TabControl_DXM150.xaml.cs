using DXMTool.ViewModels;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_DXM150.xaml
    /// </summary>
    public partial class TabControl_DXM150 : UserControl
    {
        TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        TimeSpan TimeSpanMin = new TimeSpan(00, 00, 00);
        public TabControl_DXM150()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Rejects any edit outside 00:00:00–23:59:59 so on/off times stay within one day;
        /// cancelling keeps the previous value.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            if ((TimeSpan)e.NewValue > TimeSpanMax)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
            // Negative spans are refused the same way.
            if ((TimeSpan)e.NewValue < TimeSpanMin)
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
