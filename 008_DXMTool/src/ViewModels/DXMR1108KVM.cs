/*
 * Configures the DXMR1108K as a model without display, clock or SD card that supports cloud, MQTT
 * and reboot with bypass. On selection it also forces a TCP connection, turns VPN off, and
 * replaces an all-zero IP with the default below.
 */
using DXM;
using System.Collections.Generic;
using DXMTool.TabControlViews;
using static DXMXML.FirmwareNotification;
using Comms = CommsLibNetX.Comms;

namespace DXMTool.ViewModels
{
	class DXMR1108KVM : DeviceVM
	{
		public DXMR1108KVM()
		{
			DeviceModelName = "DXMR1108K";
			// These sub-tabs are the ones named here as using the register panel.
			this.SubTabsUsingRegPanel = new List<string>() { "Local Registers In Use", "Protocol Conversion" };
			SerialConnectionBaudRate = 115200;
			HasDisplay = false;
			SupportsCloudSettings = true;
			SupportsMQTT = true;
			SupportsRebootWithBypass = true;
			HasRTC = false;
			SupportsSDCard = false;
		}

		public override void SetAsSelectedDeviceModel(bool firstSelection = false)
		{
			BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.DXMR1108K;

			SetUpRegisterCollections();

			if(firstSelection)
			{
				this.MainTabIndex = (int)MainTabPages.Config;
			}

			this.SupportedIOBoards = new List<DX80_MH.Radio.MHRadioType>();

			BaseVM.CurrentConnectionType = Comms.ConnectionType.TCP;
			BaseVM.VPNChecked = false;
			if (BaseVM.IPConnectionString == "0.0.0.0")
			{
				BaseVM.IPConnectionString = "192.168.0.1";
			}
		}
	}
}
