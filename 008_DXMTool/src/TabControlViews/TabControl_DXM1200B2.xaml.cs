using DXMTool.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DXMTool.TabControlViews
{
	/// <summary>
	/// Interaction logic for TabControl_DXM1200B2.xaml
	/// </summary>
	public partial class TabControl_DXM1200B2 : UserControl
	{
		/// <summary>
		/// Inclusive bounds; 23:59:59 is the latest accepted time.
		/// </summary>
		TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
		TimeSpan TimeSpanMin = new TimeSpan(00, 00, 00);

		public TabControl_DXM1200B2()
		{
			InitializeComponent();
		}

		private void EditValueChgd_TreeViewOnOffTime(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
		{
			// Rejects times outside one day, such as 24:00:00 or negative spans; cancelling keeps
			// the editor's previous value.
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
