using DXMTool.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_DXM1200X2.xaml
    /// </summary>
    public partial class TabControl_DXM1200X2 : UserControl
    {
        /// <summary>
        /// The last second of a day is the upper bound, so 24:00:00 is refused.
        /// </summary>
        TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        /// <summary>
        /// Any negative span is refused.
        /// </summary>
        TimeSpan TimeSpanMin = new TimeSpan(0, 0, 0);
        public TabControl_DXM1200X2()
        {
            InitializeComponent();
        }

        /*If the sensor tree view time entry exceeds 1 day cancel input*/
        private void EditValueChgd_TreeViewOnOffTime(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            /*If on or off time is greater then the max day or earlier then midnight retain the last entered time*/
            if (((System.TimeSpan)e.NewValue > TimeSpanMax) || ((System.TimeSpan)e.NewValue < TimeSpanMin))
            {
                // Cancelling keeps the editor's previous value, and marking it handled stops the
                // change from going further.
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
