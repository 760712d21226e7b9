using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DXMTool.Models;
using DXMTool.TabControlViews.Utility;
using SharedUtils;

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
    }
}
