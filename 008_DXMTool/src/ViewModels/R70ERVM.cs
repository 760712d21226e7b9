using System.Collections.Generic;
using static DX80_MH.Radio;
using static DXMXML.FirmwareNotification;

namespace DXMTool.ViewModels
{
  /// <summary>
  /// ViewModel for the DXMR70ER
  /// </summary>
  internal class R70ERVM : DeviceVM
  {   
    /// <summary>
    /// Constructor
    /// </summary>
    public R70ERVM() :
      base()
    {
      DeviceModelName = "R70ER";
      SubTabsUsingRegPanel = new List<string> { "Local Registers In Use" , "Protocol Conversion" };

      SerialConnectionBaudRate = 115200;
      HasDisplay = false;
      SupportsCloudSettings = true;
      SupportsMQTT = true;
      HasRTC = false;
      SupportsSDCard = false;
      
    }
    
    /// <summary>
    /// Set up this VM for the DXMR70xx
    /// </summary>
    public override void SetAsSelectedDeviceModel(bool firstSelection = false)
    {
      // Unlike the DXMR50, this model connects through the legacy DXM connection type at 115200
      // baud.
      BaseVM.ConfigFile.CurrentDeviceType = DXMPrefix.R70ER;

      //Add SubTab register viewmodels based on current MainTab and the device's SubTabsWithRegisters list.
      SetUpRegisterCollections();
      if(firstSelection)
      {
        MainTabIndex = 1;//Communication tab first.
      }
      SupportedIOBoards = new List<MHRadioType>();
      BaseVM.CurrentConnectionType = CommsLibNetX.Comms.ConnectionType.TCP;
      BaseVM.VPNChecked = false;
      if (BaseVM.IPConnectionString == "0.0.0.0")
      {
        BaseVM.IPConnectionString = "192.168.18.18";
      }
    }
  }
}
