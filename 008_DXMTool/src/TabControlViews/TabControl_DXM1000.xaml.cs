using System;
using DXMTool.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using ProtocolNamespace;
using DXMTool.Dialogs;
using DXMComm;
using DevExpress.Xpf.Editors;

namespace DXMTool.TabControlViews
{
    public partial class TabControl_DXM1000 : System.Windows.Controls.UserControl
    {
        #region variables
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpanMin = new TimeSpan(0, 0, 0);
        #endregion

        #region Methods

        public TabControl_DXM1000()
        {
            InitializeComponent();
        }

        #region First Tab - Settings
        #region Sched Event viewer Time Limit

        private void EditValueChgd_TreeViewOnOffTime(object sender, EditValueChangingEventArgs e)
        {
            // Keeps scheduled on/off times within one day, both bounds inclusive: 23:59:59 passes,
            // while 1.00:00:00 or any negative span is rejected. The cast throws if NewValue is
            // null.
            if ((TimeSpan)e.NewValue > TimeSpanMax || (TimeSpan)e.NewValue < TimeSpanMin)
            {
                // Cancelling keeps the editor's previous value.
                e.IsCancel = true;
                e.Handled = true;
            }
        }
        #endregion

        #endregion
        #endregion
    }
}
