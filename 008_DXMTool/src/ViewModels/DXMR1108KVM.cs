using DXM;
using System.Collections.Generic;
using DXMTool.TabControlViews;
using DXMXML.FirmwareNotification;
using Comms = CommsLibNetX.Comms;

namespace DXMTool.ViewModels
{
	class DXMR1108KVM : DeviceVM
	{
		public DXMR1108KVM()
		{
			DeviceModelName = "DXMR1108K";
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
			this.BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.DXMR1108K;

			SetUpRegisterCollections();

			if(firstSelection)
			{
				this.MainTabIndex = 1;
			}

			this.SupportedIOBoards = new List<DX80_MH.Radio.MHRadioType>();

			this.BaseVM.CurrentConnectionType = Comms.ConnectionType.Ethernet;
			this.BaseVM.VPNChecked = false;
			if (this.BaseVM.IPConnectionString == "0.0.0.0")
			{
				this.BaseVM.IPConnectionString = "192.168.0.1";
			}
		}
	}
}
