/*
 * Runs the DXMR50 start screen. Choosing a product family sets both a header text and a numeric
 * family value for the view, and choosing a model switches BaseVM to the DXMR50 device view model
 * with that model number. Its connect path matches the general model chooser: the connect command
 * records DXMR50 as the preliminary model, probes serial ports with three queries, then opens the
 * port list or reports failure, and ConnCommand ends by calling BaseVM.Connect. The constructor
 * sets the DeviceVM capability flags for this device.
 */
using CommsLibNetX;
using DevExpress.Xpf.Core;
using DXMTool.TabControlViews;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace DXMTool.ViewModels;

public class DXMR50OnOrOfflineVM : DeviceVM
{
    /// <summary>
    /// The declaration order fixes SelectedDXMR50FamilyInt: None is 0, IO 1, ModbusRTU 2 and
    /// IO_ModbusRTU 3.
    /// </summary>
    public enum DXMR50Family { None, IO, ModbusRTU, IO_ModbusRTU }

    private DXMR50Family _selectedDXMR50Family;
    public DXMR50Family SelectedDXMR50Family
    {
        get => _selectedDXMR50Family;
        // Also notifies SelectedDXMR50FamilyInt, because that property is computed, has no setter
        // and would not otherwise refresh in bindings.
        set { _selectedDXMR50Family = value; NotifyPropertyChanged("SelectedDXMR50Family"); NotifyPropertyChanged("SelectedDXMR50FamilyInt"); }
    }
    public int SelectedDXMR50FamilyInt { get { return ((int)_selectedDXMR50Family); } }
    public ICommand SetDXMR50FamilyIOCMD { get; private set; }
    /// <summary>
    /// Each family setter pairs the enum value with its header text; ClearDXMR50Family puts both
    /// back to the starting state.
    /// </summary>
    void SetDXMR50FamilyIO()
    {
        SelectedDXMR50Family = DXMR50Family.IO;
        HeaderText = "I/O Only Models";
    }
    public ICommand SetDXMR50FamilyModbusCMD { get; private set; }
    void SetDXMR50FamilyModbus()
    {
        SelectedDXMR50Family = DXMR50Family.ModbusRTU;
        HeaderText = "Modbus RTU Only Models";
    }
    public ICommand SetDXMR50FamilyIOModbusCMD { get; private set; }
    void SetDXMR50FamilyIOModbus()
    {
        SelectedDXMR50Family = DXMR50Family.IO_ModbusRTU;
        HeaderText = "I/O Inputs and Modbus RTU Models";
    }
    public ICommand ClearDXMR50FamilyCMD { get; private set; }
    /// <summary>
    /// Public and also called first in the constructor, so HeaderText holds the default title
    /// before any binding reads it.
    /// </summary>
    public void ClearDXMR50Family()
    {
        SelectedDXMR50Family = DXMR50Family.None;
        HeaderText = "DXMR50 Configuration Software";
    }
    string _headerText;
    public string HeaderText { get => _headerText; set { _headerText = value; NotifyPropertyChanged("HeaderText"); } }

    public ICommand SetDeviceModelAndSubtypeCMD { get; private set; }
    /// <summary>
    /// The parameter is turned into text and then into an int, so a boxed 3 and the string "3" both
    /// give 3, while non-numeric text throws FormatException. The device view model is looked up
    /// under "DXMR50", the same key just written to PrelimDeviceModel, and is then given the model
    /// number.
    /// </summary>
    void SetDeviceModelAndSubtype(Object modelNumber)
    {
        BaseVM.PrelimDeviceModel = "DXMR50";
        int mNum = Convert.ToInt32(modelNumber.ToString());
        BaseVM.CurrentDeviceVM = BaseVM.TabControlDeviceVMs[BaseVM.PrelimDeviceModel];
        BaseVM.CurrentDeviceVM.DeviceModelChanged(mNum);
    }

    /// <summary>
    /// Probe state; GetDeviceInfo assigns new instances for each port and for each query.
    /// </summary>
    Comms dirComms;
    DXMProtocol dXMProto;
    List<ISynchronousComms> sendList;
    SerialCommPortInfo _selectedPort;
    List<SerialCommPortInfo> _serialCommPortInfos;
    public SerialCommPortInfo SelectedPort { get { return _selectedPort; } set { _selectedPort = value; NotifyPropertyChanged("SelectedPort"); } }
    /// <summary>
    /// Bound port list; each scan swaps in a new list, and this setter's notification updates the
    /// view.
    /// </summary>
    public List<SerialCommPortInfo> SerialCommPortInfos { get { return _serialCommPortInfos; } set { _serialCommPortInfos = value; NotifyPropertyChanged("SerialCommPortInfos"); } }

    public ICommand UpdateCommPortSelCMD { get; private set; }
    /// <summary>
    /// Copies the chosen port's name into BaseVM.CommPort; a null SelectedPort throws here.
    /// </summary>
    private void UpdateCommPortSelCMDImpl()
    {
        BaseVM.CommPort = SelectedPort.PortName;
    }
    public ICommand DXMR50ConnectCmd { get; private set; }
    public ICommand ConnCommand { get; private set; }
    public ICommand FindSerialPortsCMD { get; private set; }
    /// <summary>
    /// Clears the family first so the header starts at its default, then binds the commands. The
    /// flags declare no display, cloud settings, MQTT, real-time clock or SD card, allow reboot
    /// with bypass, and show only abstracted registers.
    /// </summary>
    public DXMR50OnOrOfflineVM() : base()
    {
        ClearDXMR50Family();
        SetDXMR50FamilyIOCMD = new ActionCommand(SetDXMR50FamilyIO);
        SetDXMR50FamilyModbusCMD = new ActionCommand(SetDXMR50FamilyModbus);
        SetDXMR50FamilyIOModbusCMD = new ActionCommand(SetDXMR50FamilyIOModbus);
        ClearDXMR50FamilyCMD = new ActionCommand(ClearDXMR50Family);
        SetDeviceModelAndSubtypeCMD = new ActionCommand(SetDeviceModelAndSubtype);
        SerialCommPortInfos = new List<SerialCommPortInfo>();

        DXMR50ConnectCmd = new ActionCommand(DXMR50ConnectCmdImpl);
        ConnCommand = new ActionCommand(ConnCommandImpl);
        FindSerialPortsCMD = new ActionCommand(FindSerialPortsCMDImpl);
        UpdateCommPortSelCMD = new ActionCommand(UpdateCommPortSelCMDImpl);

        HasDisplay = false;
        SupportsCloudSettings = false;
        SupportsMQTT = false;
        SupportsRebootWithBypass = true;
        HasRTC = false;
        SupportsSDCard = false;
        ShowAbstractedRegistersOnly = true;
    }


    /// <summary>
    /// An empty port name makes GetDeviceInfo scan every port. The message appears only when none
    /// answered fully, but the port list is replaced either way.
    /// </summary>
    private void FindSerialPortsCMDImpl()
    {
        var tokenSource = new CancellationTokenSource();
        CancellationToken token = tokenSource.Token;
        if(GetDeviceInfo(token, "", out _, out _).Contains("Failed"))
        {
            DXMessageBox.Show("Failed finding COM Ports. The list might not be complete. Please check connections and try again.");
        }

    }

    /// <summary>
    /// Needs the dialog Window as its parameter because of the direct cast. The model is marked
    /// selected before Connect, and the dialog closes after Connect returns.
    /// </summary>
    private void ConnCommandImpl(object diagWindow)
    {
        Window sp = (Window)diagWindow;
        BaseVM.IsDeviceModelSelected = true;
        BaseVM.Connect();
        sp.Close();
    }

    private void DXMR50ConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXMR50";
        // Passing true routes an Ethernet choice to the serial-only message rather than to the IP
        // dialog.
        DoR90xConnect(BaseVM.SerialChecked, true, "Failed to connect to DXMR50. Please check connections and try again.");
    }
    /// <summary>
    /// Serial first runs a full port scan and opens the port list when at least one port answered,
    /// or shows serialFailedStr otherwise. Without serial, mDevice decides between the message and
    /// the IP dialog.
    /// </summary>
    private void DoR90xConnect(bool serialChecked, bool mDevice, string serialFailedStr)
    {
        if (serialChecked)
        {
            var tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            if (!GetDeviceInfo(token, "", out _, out _).Contains("Failed"))
            {
                var spwin = new SerialPortsFoundWin(this);
                spwin.ShowDialog();
            }
            else DXMessageBox.Show(serialFailedStr);
        }
        else if (mDevice) DXMessageBox.Show("DXMR90-4M does not support Ethernet connections. Please choose the Serial connection type.");
        else
        {
            EthGetIPWin eip = new EthGetIPWin(this);
            eip.ShowDialog();
        }
    }

    /// <summary>
    /// The result is "Success" when at least one port completed the firmware, model and
    /// serial-number queries, and "Failed" otherwise. An empty commport means every OS port name is
    /// tried and that list is stored in BaseVM.AvailableCommPorts. The out strings reflect only the
    /// final query attempted.
    /// </summary>
    string GetDeviceInfo(CancellationToken token, string commport, out string txStatusStr, out string rxStatusStr)
    {
        string retStr = "Failed";
        txStatusStr = "Failed";
        rxStatusStr = "Failed";

        List<string> ttyList;
        List<SerialCommPortInfo> serialCommPortInfosTemp = new List<SerialCommPortInfo>();

        if (string.IsNullOrEmpty(commport))
        {
            // Removes repeated port names so each one is probed once.
            ttyList = SerialPort.GetPortNames().Distinct().ToList();
            BaseVM.AvailableCommPorts = ttyList;
        }
        else ttyList = new List<string> { commport };
        foreach (string ttyPort in ttyList)
        {
            // do a tryconnect
            dirComms = new Comms();
            // A new link per port, serial at 19200 baud with no parity; the BaseVM.dxmComms
            // address and port are passed but not used as the connection type.
            dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, ttyPort, Comms.ConnectionType.Serial, 0, 19200, new List<int> { 500 }, Parity.None,
                token, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);
            dXMProto = new DXMProtocol(dirComms);
            sendList = new List<ISynchronousComms>();
            //Get FW Version
            dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
            dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
            sendList.Add(dXMProto);
            dXMProto.Send_wDelay(sendList, 30);
            txStatusStr = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
            rxStatusStr = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";
            // A failed send or receive, or a reply without "RSP", ends the probe for this port and
            // leaves it out of the results.
            if (txStatusStr.Contains("Success") && rxStatusStr.Contains("Success"))
            {
                SerialCommPortInfo serialPortInfo = new SerialCommPortInfo(ttyPort);
                int rspIdx = dXMProto.RXMessage.IndexOf("RSP");
                var dict = new Dictionary<string, string>();
                dict.Add("Port", ttyPort); dict.Add("FWvers", dXMProto.RXMessage);
                // Reports the unparsed reply together with its port, before any parsing that might
                // fail.
                BaseVM.SendSentryEvent("Got FWVers", dict);
                string fwVersResponseStr = "";
                if (rspIdx >= 0)
                {
                    // Keeps 8 characters beginning 7 after "RSP" starts. With
                    // "abRSP1234567890ABCDEF", RSP is at 2 and the field is "567890AB". Fewer than
                    // 15 characters from "RSP" on makes Substring throw.
                    fwVersResponseStr = dXMProto.RXMessage.Substring(rspIdx).Substring(7, 8);
                    serialPortInfo.FWVersion = fwVersResponseStr;
                    //Get Model
                    dXMProto = new DXMProtocol(dirComms); //recreate for a fresh message format run
                    sendList = new List<ISynchronousComms>();
                    dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                    dXMProto.TXCommand = 113;
                    sendList.Add(dXMProto);
                    dXMProto.Send_wDelay(sendList, 30);
                    txStatusStr = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                    rxStatusStr = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";
                    if (txStatusStr.Contains("Success") && rxStatusStr.Contains("Success"))
                    {
                        rspIdx = dXMProto.RXMessage.IndexOf("RSP");
                        dict = new Dictionary<string, string>();
                        dict.Add("Port", ttyPort); dict.Add("Model", dXMProto.RXMessage);
                        BaseVM.SendSentryEvent("Got Model", dict);
                        string modelResponseStr = "";
                        if (rspIdx >= 0)
                        {
                            // The model field runs from 7 past "RSP" to the end of the reply, with
                            // no length limit.
                            modelResponseStr = dXMProto.RXMessage.Substring(rspIdx).Substring(7);
                            serialPortInfo.ModelNumber = modelResponseStr;
                            //Get Serial #
                            dXMProto = new DXMProtocol(dirComms); //recreate for a fresh message format run
                            sendList = new List<ISynchronousComms>();
                            dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
                            dXMProto.TXCommand = 114;
                            sendList.Add(dXMProto);
                            dXMProto.Send_wDelay(sendList, 30);
                            txStatusStr = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
                            rxStatusStr = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";
                            if (txStatusStr.Contains("Success") && rxStatusStr.Contains("Success"))
                            {
                                rspIdx = dXMProto.RXMessage.IndexOf("RSP");
                                dict = new Dictionary<string, string>();
                                dict.Add("Port", ttyPort); dict.Add("SerialNum", dXMProto.RXMessage);
                                BaseVM.SendSentryEvent("Got SerialNum", dict);
                                string serialNumResponseStr = "";
                                if (rspIdx >= 0)
                                {
                                    serialNumResponseStr = dXMProto.RXMessage.Substring(rspIdx).Substring(7);
                                    serialPortInfo.SerialNumber = serialNumResponseStr;
                                    // Only reached after all three parses succeed, so a port never
                                    // enters the results half filled.
                                    serialCommPortInfosTemp.Add(serialPortInfo);
                                    retStr = "Success";
                                }
                            }
                        }
                    }
                }
            }
        }
        // Replaces the previous results even when nothing was found.
        SerialCommPortInfos = serialCommPortInfosTemp;
        // The selected port falls back to the saved last port, or to empty if none is saved,
        // regardless of any earlier selection.
        BaseVM.CommPort = string.IsNullOrEmpty(Properties.Settings.Default.LastCommPort) ? "" : Properties.Settings.Default.LastCommPort;
        return retStr;
    }
}
