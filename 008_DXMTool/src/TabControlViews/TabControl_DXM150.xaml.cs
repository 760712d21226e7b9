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
    }
}
