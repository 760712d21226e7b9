using System;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Threading;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXM100A1 : UserControl
    {
        private System.TimeSpan TimeSpanMax = new System.TimeSpan(23, 59, 59);
        private System.TimeSpan TimeSpanMin = new System.TimeSpan(0, 0, 0);

        public TabControl_DXM100A1()
        {
            InitializeComponent();
        }
        

        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // Both bounds are inclusive, so 23:59:59 is accepted and 24:00:00 or any negative span
            // is refused; the unboxing cast throws if NewValue is null or not a TimeSpan.
            if (((System.TimeSpan)e.NewValue) > TimeSpanMax || ((System.TimeSpan)e.NewValue) < TimeSpanMin)
            {
                // Cancelling keeps the editor's previous value.
                e.IsCancel = true;
                e.Handled = true;
            }
        }
    }
}
