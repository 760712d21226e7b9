/*
 * Describes the DXM100 model. The constructor sets its name, a 115200 serial baud rate and feature
 * flags, with Python scripts turned off. Selection stores the DXM100 prefix in the config file,
 * rebuilds the register collections and lists the two IO board radio types it supports.
 */
using static DX80_MH.Radio;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DX80_MH;
using System.IO.Ports;
using System.Timers;
using System.Windows.Controls;
using System.Windows;
using CommsLibNetX;
using Microsoft.Win32;
using DXMXML;
using LiquidXmlObjects.NGGatewayConfigSchema;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using Sentry;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Media.Effects;

namespace DXMTool.ViewModels
{
    /// <summary>
    /// DXM100A1VM derives from this class, so anything changed in this constructor also runs for
    /// that model before it applies its own values.
    /// </summary>
    class DXM100VM : DeviceVM
    {
        public DXM100VM()
        {
            DeviceModelName = "DXM100";

            SerialConnectionBaudRate = 115200;

            HasDisplay = true;
            SupportsCloudSettings = true;
            SupportsPythonScripts = false;
        }

        public override void SetAsSelectedDeviceModel(bool firstSelection = false)
        {
            //Set current device prefix in the config file...
            BaseVM.ConfigFile.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM100;

            //Setup Header Registers
            SetUpRegisterCollections();
            
            // The Config tab is chosen only on the first selection; later selections keep whatever
            // tab is open.
            if (firstSelection)
            {
                MainTabIndex = (int)MainTabPages.Config;
            }

            //IO Boards... load radio types to search for onCommand
            SupportedIOBoards = new List<MHRadioType>()
                                        {
                                            MHRadioType.MicroDXM_900,
                                            MHRadioType.MicroDXM_900_RXOnly,
                                        };
        }
    }
}
