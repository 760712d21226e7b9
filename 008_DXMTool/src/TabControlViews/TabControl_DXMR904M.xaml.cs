using Comms;
using DXM;
using DXM.UI.Schedule;
using DXM.UI.ThresholdsUI;
using DXM.UI.TrackerRules;
using DXMComms;
using DXMRMConfigWndView;
using DXMRMConfigWndViewModel;
using DXMScheduleModels;
using DXMTool.Misc;
using DXMTool.Schedule_UI;
using DXMTrackerModels;
using DXMXml;
using DXMXml.Schedule;
using LiquidXmlObjects.NGGatewayConfigSchema.Schedule;
using Protocols;
using Protocols.CIP;
using Protocols.LightweightM2M;
using Protocols.LightweightM2M.Enums;
using Protocols.LightweightM2M.Rest;
using Protocols.LightweightM2M.TLV;
using Protocols.Modbus;
using Protocols.Profinet;
using Sentry;
using System;
using System.IO.Packaging;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using DXMComms.Messages;
using Banner.BootLoaderLibrary;
using x86UCT;
using DX80MH;

namespace DXMTool.TabControlViews
{
    /// <summary>
    /// Interaction logic for TabControl_DXMR904M.xaml
    /// </summary>
    public partial class TabControl_DXMR904M : UserControl
    {
        /// <summary>
        /// Both bounds are inclusive. 00:00:00 and 23:59:59 pass, while 24:00:00 or any negative
        /// span is cancelled.
        /// </summary>
        private TimeSpan TimeSpanMax = new TimeSpan(23, 59, 59);
        private TimeSpan TimeSpanMin = new TimeSpan(00, 00, 00);

        public TabControl_DXMR904M()
        {
            InitializeComponent();
        }

        #region Helper functions
        /// <summary>
        /// Cancels the edit and marks the event handled, so the on/off time editor keeps its last
        /// accepted value.
        /// </summary>
        private void EditValueChgd_TreeViewOnOffTime(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            // NewValue is unboxed, so it must hold a TimeSpan. Null or another type throws.
            if (((TimeSpan)e.NewValue) > TimeSpanMax || ((TimeSpan)e.NewValue) < TimeSpanMin)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }
        #endregion
    }
}
