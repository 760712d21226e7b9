using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Comms;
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
    }
}
