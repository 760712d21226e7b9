using DXMTool.ViewModels;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using CommsLibNetX;
using DXM;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_DXM1500.xaml
    /// </summary>
    public partial class TabControl_DXM1500 : UserControl
    {
        /// <summary>
        /// Both bounds are inclusive, so 23:59:59 itself is accepted.
        /// </summary>
        TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        TimeSpan TimeSpanMin = new TimeSpan(0, 0, 0);

        public TabControl_DXM1500()
        {
            InitializeComponent();
        }
        
        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // NewValue must be a TimeSpan within one day; cancelling keeps the previous value, so
            // 24:00:00 or -00:01:00 is refused.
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
