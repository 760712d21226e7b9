using System;
using System.Windows;
using System.Windows.Controls;
using Banner.BootLoaderLibrary;
using Banner.Utilities;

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
	}
}
