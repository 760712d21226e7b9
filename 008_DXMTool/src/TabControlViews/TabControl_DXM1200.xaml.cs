using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using DXM;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXM1200 : UserControl
    {
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);

        private TimeSpan TimeSpanMin = new TimeSpan(0, 0, 0);

        public TabControl_DXM1200()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cancels any edit outside 00:00:00 to 23:59:59, so the previous value stays; 24:00:00 or
        /// a negative span is refused.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }
    }
}
