/*
 * Declares the DXM1500 capability flags. Selecting the model records it as current, rebuilds the
 * register collections, opens the Config tab on first selection, and lists two supported radio I/O
 * board types.
 */
using System.Collections.Generic;
using static DX80_MH.Radio;
using DXMTool.TabControlViews;
using static DXMXML.FirmwareNotification;

namespace DXMTool.ViewModels
{
	class DXM1500VM : DeviceVM
	{
		public DXM1500VM()
		{
			DeviceModelName = "DXM1500";
			SerialConnectionBaudRate = 115200;
			HasDisplay = true;
			SupportsCloudSettings = true;
			SupportsMQTT = true;
		}

		public override void SetAsSelectedDeviceModel(bool firstSelection = false)
		{
			BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.DXM1500;

			SetUpRegisterCollections();

			if(firstSelection)
				this.MainTabIndex = (int)MainTabPages.Config;

			this.SupportedIOBoards = new List<MHRadioType>() { MHRadioType.DX80DR9M_P, MHRadioType.DX80DR24C_P};
		}
	}
}
