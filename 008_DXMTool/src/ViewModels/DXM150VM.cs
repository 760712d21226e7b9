/*
 * Sets the DXM150 flags, with Python scripts off and MQTT left to the base default. Selection
 * records the type, rebuilds the registers, opens Config the first time, and lists two radio board
 * types.
 */
using System.Collections.Generic;
using static DX80_MH.Radio;
using DXMTool.TabControlViews;
using static DXMXML.FirmwareNotification;

namespace DXMTool.ViewModels
{
	class DXM150VM : DeviceVM
	{
		public DXM150VM()
		{
			DeviceModelName = "DXM150";
			SerialConnectionBaudRate = 115200;
			HasDisplay = true;
			SupportsCloudSettings = true;
			SupportsPythonScripts = false;
		}

		public override void SetAsSelectedDeviceModel(bool firstSelection = false)
		{
			BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.DXM150;

			SetUpRegisterCollections();

			if(firstSelection)
				this.MainTabIndex = (int)MainTabPages.Config;
			this.SupportedIOBoards = new List<MHRadioType>() { MHRadioType.DX80DR9M_P, MHRadioType.DX80DR24C_P };
		}
	}
}
