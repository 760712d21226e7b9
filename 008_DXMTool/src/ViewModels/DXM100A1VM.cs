/*
 * DXM100A1 variant of the DXM100 model. It runs the DXM100 constructor first and then sets its own
 * name and flags. On selection it records the DXM100A1 prefix and accepts only the receive-only IO
 * board radio.
 */
using static DX80_MH.Radio;
using DXMXML;
using static DXMXML.FirmwareNotification;
using System.Collections.Generic;

namespace DXMTool.ViewModels
{
    class DXM100A1VM : DXM100VM
    {
        public DXM100A1VM() : base()
        {
            DeviceModelName = "DXM100A1";
            SerialConnectionBaudRate = 115200;
            HasDisplay = true;
            SupportsCloudSettings = true;
            SupportsPythonScripts = false;
        }

        /// <summary>
        /// Replaces the DXM100 override without calling it, so the DXM100 prefix and its two-board
        /// list are never applied to this model.
        /// </summary>
        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.DXM100A1;
            //Setup Header Registers
            SetUpRegisterCollections();

            if (firstSelection)
            {
                MainTabIndex = (int)MainTabPages.Config;
            }

            //IO Boards... load radio types to search for onCommand
            SupportedIOBoards = new List<MHRadioType>()
                                        {
                                            MHRadioType.MicroDXM_900_RXOnly,
                                        };
        }
    }
}
