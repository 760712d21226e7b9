using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using Xceed.Wpf.Toolkit;
using DX80MH200Series;
using Comms.Comms;
using Protocols;
using CommsLibNetX;
using DXMXml;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Security.Policy;
using ClickOnceOnlineHelper;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXMR1108K : UserControl
    {
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpanMin = new TimeSpan(00, 00, 00);

        public TabControl_DXMR1108K()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Accepts 00:00:00 through 23:59:59 inclusive, so 24:00:00 or any negative span is
        /// cancelled.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // A cleared editor passes with no range check.
            if (e.NewValue == null)
                return;

            if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }
    }
}
