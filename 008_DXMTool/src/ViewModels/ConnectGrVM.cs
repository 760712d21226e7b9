/*
 * Lets the user pick a DXM model and a connection type, then opens either a serial-port list or an
 * Ethernet IP dialog. Each model command stores its model in BaseVM.PrelimDeviceModel before any
 * probing. When serial is chosen, GetDeviceInfo asks every serial port for firmware version, model
 * and serial number, and publishes the ports that answered all three through SerialCommPortInfos.
 * Both dialogs are given this view model, so the final step comes back through ConnCommand, which
 * marks the model as selected, calls BaseVM.Connect and closes the dialog.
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

public class ConnectGrVM : DeviceVM
{
    /// <summary>
    /// dirComms, dXMProto and sendList are reassigned for every port and every query inside
    /// GetDeviceInfo, so after a scan they hold whatever the last probe left.
    /// </summary>
    Comms dirComms;
    DXMProtocol dXMProto;
    List<ISynchronousComms> sendList;
    SerialCommPortInfo _selectedPort;
    List<SerialCommPortInfo> _serialCommPortInfos;
    /// <summary>
    /// Setting this raises a change notification so the port dialog's selection binding stays
    /// current; UpdateCommPortSelCMD copies its port name into BaseVM.CommPort.
    /// </summary>
    public SerialCommPortInfo SelectedPort { get { return _selectedPort; } set { _selectedPort = value; NotifyPropertyChanged("SelectedPort"); } }
    /// <summary>
    /// Each scan replaces the whole list rather than editing it in place, so this setter's
    /// notification is what refreshes the bound port list.
    /// </summary>
    public List<SerialCommPortInfo> SerialCommPortInfos { get { return _serialCommPortInfos; } set { _serialCommPortInfos = value; NotifyPropertyChanged("SerialCommPortInfos"); } }

    public ICommand UpdateCommPortSelCMD { get; private set; }
    /// <summary>
    /// Reads SelectedPort.PortName directly, so a port must already be selected; a null
    /// SelectedPort throws here.
    /// </summary>
    private void UpdateCommPortSelCMDImpl()
    {
        BaseVM.CommPort = SelectedPort.PortName;
    }
    public ICommand DXM700ConnectCmd { get; private set; }
    public ICommand DXM1200ConnectCmd { get; private set; }
    public ICommand DXM1200B2ConnectCmd { get; private set; }
    public ICommand DXM1200X2ConnectCmd { get; private set; }
    public ICommand DXMR50ConnectCmd { get; private set; }
    public ICommand DXMR90xConnectCmd { get; private set; }
    public ICommand DXMR90mConnectCmd { get; private set; }
    public ICommand DXMR90x1eConnectCmd { get; private set; }
    public ICommand DXMR90kConnectCmd { get; private set; }
    public ICommand ConnCommand { get; private set; }
    public ICommand FindSerialPortsCMD { get; private set; }

    /// <summary>
    /// Starts with an empty port list so bindings have a list before any scan, then binds each
    /// command to its handler. Only ConnCommand's handler takes a parameter, which is the dialog
    /// window.
    /// </summary>
    public ConnectGrVM() : base()
    {
        SerialCommPortInfos = new List<SerialCommPortInfo>();

        DXM700ConnectCmd = new ActionCommand(DXM700ConnectCmdImpl);
        DXM1200ConnectCmd = new ActionCommand(DXM1200ConnectCmdImpl);
        DXM1200B2ConnectCmd = new ActionCommand(DXM1200B2ConnectCmdImpl);
        DXM1200X2ConnectCmd = new ActionCommand(DXM1200X2ConnectCmdImpl);
        DXMR50ConnectCmd = new ActionCommand(DXMR50ConnectCmdImpl);
        DXMR90xConnectCmd = new ActionCommand(DXMR90xConnectCmdImpl);
        DXMR90x1eConnectCmd = new ActionCommand(DXMR90x1eConnectCmdImpl);
        DXMR90mConnectCmd = new ActionCommand(DXMR90mConnectCmdImpl);
        DXMR90kConnectCmd = new ActionCommand(DXMR90kConnectCmdImpl);
        ConnCommand = new ActionCommand(ConnCommandImpl);
        FindSerialPortsCMD = new ActionCommand(FindSerialPortsCMDImpl);
        UpdateCommPortSelCMD = new ActionCommand(UpdateCommPortSelCMDImpl);
    }

    /// <summary>
    /// Passes an empty port name, so every port is rescanned. The warning appears only when no port
    /// answered all three queries, and the list is still replaced by whatever the scan found.
    /// </summary>
    private void FindSerialPortsCMDImpl()
    {
        var tokenSource = new CancellationTokenSource();
        CancellationToken token = tokenSource.Token;
        if (GetDeviceInfo(token, "", out _, out _).Contains("Failed"))
        {
            DXMessageBox.Show("Failed finding COM Ports. The list might not be complete. Please check connections and try again.");
        }

    }

    /// <summary>
    /// The parameter is cast straight to Window, so the command must be given the dialog itself.
    /// IsDeviceModelSelected is set before Connect runs, and the dialog closes only after Connect
    /// returns.
    /// </summary>
    private void ConnCommandImpl(object diagWindow)
    {
        Window sp = (Window)diagWindow;
        BaseVM.IsDeviceModelSelected = true;
        BaseVM.Connect();
        sp.Close();
    }

    /// <summary>
    /// DXMR50 passes mDevice true, so choosing Ethernet shows the serial-only message instead of
    /// opening the IP dialog.
    /// </summary>
    private void DXMR50ConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXMR50";
        DoR90xConnect(BaseVM.SerialChecked, true, "Failed to connect to DXMR50. Please check connections and try again.");
    }
    private void DXMR90mConnectCmdImpl() 
    {
        BaseVM.PrelimDeviceModel = "DXMR904M";
        DoR90xConnect(BaseVM.SerialChecked, true, "Failed to connect to DXMR90-4M. Please check connections and try again.");
    }
    /// <summary>
    /// mDevice is false, so when serial is not checked the 4K goes on to the IP dialog.
    /// </summary>
    private void DXMR90kConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXMR904K";
        DoR90xConnect(BaseVM.SerialChecked, false, "Failed to connect to DXMR90-4K. Please check connections and try again.");
    }
    private void DXMR90xConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXMR90x";
        DoR90xConnect(BaseVM.SerialChecked, false, "Failed to connect to DXMR90-X1. Please check connections and try again.");
    }
    /// <summary>
    /// Stores the same model string as the X1 command; only the failure message differs.
    /// </summary>
    private void DXMR90x1eConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXMR90x";
        DoR90xConnect(BaseVM.SerialChecked, false, "Failed to connect to DXMR90-X1e. Please check connections and try again.");
    }
    /// <summary>
    /// With serial chosen, all ports are scanned and the port list opens only if at least one port
    /// answered; otherwise serialFailedStr is shown. With Ethernet chosen, mDevice models get a
    /// message and all others open the IP dialog.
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
    /// Same flow as DoDXM1200Connect, written out inline: a serial scan followed by the port list
    /// or an error, and otherwise the IP dialog.
    /// </summary>
    private void DXM700ConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXM700";
        if (BaseVM.SerialChecked)
        {
            var tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            if (!GetDeviceInfo(token, "", out _, out _).Contains("Failed"))
            {
                SerialPortsFoundWin sp = new SerialPortsFoundWin(this);
                sp.ShowDialog();
            }
            else DXMessageBox.Show("Failed to connect to DXM700. Please check connections and try again.");
        }
        else
        {
            EthGetIPWin eip = new EthGetIPWin(this);
            eip.ShowDialog();
        }
    }
    private void DXM1200ConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXM1200";
        DoDXM1200Connect(BaseVM.SerialChecked, "Failed to connect to DXM1200. Please check connections and try again.");
    }
    private void DXM1200B2ConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXM1200B2";
        DoDXM1200Connect(BaseVM.SerialChecked, "Failed to connect to DXM1200B2. Please check connections and try again.");
    }
    private void DXM1200X2ConnectCmdImpl()
    {
        BaseVM.PrelimDeviceModel = "DXM1200X2";
        DoDXM1200Connect(BaseVM.SerialChecked, "Failed to connect to DXM1200X2. Please check connections and try again.");
    }
    /// <summary>
    /// Unlike DoR90xConnect there is no serial-only case, so every non-serial choice opens the IP
    /// dialog.
    /// </summary>
    private void DoDXM1200Connect(bool serialChecked, string serialFailedStr)
    {
        if (serialChecked)
        {
            var tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            if (!GetDeviceInfo(token, "", out _, out _).Contains("Failed"))
            {
                SerialPortsFoundWin sp = new SerialPortsFoundWin(this);
                sp.ShowDialog();
            }
            else DXMessageBox.Show(serialFailedStr);
        }
        else
        {
            EthGetIPWin eip = new EthGetIPWin(this);
            eip.ShowDialog();
        }
    }

    /// <summary>
    /// Returns "Success" if any probed port answered all three queries and "Failed" otherwise;
    /// callers only test for "Failed". An empty commport scans every OS port name and stores that
    /// list in BaseVM.AvailableCommPorts, while a named port is probed alone. The out status
    /// strings describe only the last query sent to the last port.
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
            // Distinct keeps a name that is listed twice from being probed twice.
            ttyList = SerialPort.GetPortNames().Distinct().ToList();
            BaseVM.AvailableCommPorts = ttyList;
        }
        else ttyList = new List<string> { commport };
        foreach (string ttyPort in ttyList)
        {
            // do a tryconnect
            dirComms = new Comms();
            // Each port gets its own new serial link at 19200 baud with no parity. The address and
            // port from BaseVM.dxmComms are passed along, but the connection type is Serial.
            dirComms.ConfigureCommsWEth(Comms.TimeoutPolicy.TimeoutPerMessage, 20, ttyPort, Comms.ConnectionType.Serial, 0, 19200, new List<int> { 500 }, Parity.None,
                token, BaseVM.dxmComms.IPAddress, BaseVM.dxmComms.IPPort);
            dXMProto = new DXMProtocol(dirComms);
            sendList = new List<ISynchronousComms>();
            //Get FW Version
            dXMProto.MessageFormat = Comms.PacketFormat.ASCII;
            dXMProto.TXCommand = (ushort)DXMProtocol.Commands.GetFWVers;
            sendList.Add(dXMProto);
            dXMProto.Send_wDelay(sendList, 30);
            // Status is read after Send_wDelay returns and turned into text that the next test
            // checks for "Success".
            txStatusStr = dXMProto.TXStatus == Comms.Errors.Success ? "TXSuccess" : "TXFail";
            rxStatusStr = dXMProto.RXStatus == Comms.Errors.Success ? "RXSuccess" : "RXFail";
            // Each stage goes on only when both send and receive succeeded and the reply contains
            // "RSP". Any failure leaves this port out of the list, and the loop moves to the next
            // port.
            if (txStatusStr.Contains("Success") && rxStatusStr.Contains("Success"))
            {
                SerialCommPortInfo serialPortInfo = new SerialCommPortInfo(ttyPort);
                int rspIdx = dXMProto.RXMessage.IndexOf("RSP");
                var dict = new Dictionary<string, string>();
                dict.Add("Port", ttyPort); dict.Add("FWvers", dXMProto.RXMessage);
                // The raw reply is reported along with its port before it is parsed, so replies
                // that fail to parse are still logged.
                BaseVM.SendSentryEvent("Got FWVers", dict);
                string fwVersResponseStr = "";
                if (rspIdx >= 0)
                {
                    // Takes the 8 characters that start 7 places after the "R" of "RSP". Example:
                    // for the reply "xxRSP1234567890ABCDEF", RSP is at 2, so the result is
                    // "567890AB". If fewer than 15 characters remain from "RSP" on, Substring
                    // throws.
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
                            // Unlike the firmware field, the model keeps everything from 7 places
                            // past "RSP" to the end of the reply.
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
                                    // A port is added only here, after all three replies have
                                    // parsed, so a port that answers only part of the sequence
                                    // never reaches the list.
                                    serialCommPortInfosTemp.Add(serialPortInfo);
                                    retStr = "Success";
                                }
                            }
                        }
                    }
                }
            }
        }
        // The list is replaced even when it is empty, which clears ports found by an earlier scan.
        SerialCommPortInfos = serialCommPortInfosTemp;
        // CommPort is reset to the saved last port, or to empty when none is saved, overwriting
        // any port set earlier.
        BaseVM.CommPort = string.IsNullOrEmpty(Properties.Settings.Default.LastCommPort) ? "" : Properties.Settings.Default.LastCommPort;
        return retStr;
    }
}

/// <summary>
/// Holds one discovered port. GetDeviceInfo builds it with only the port name and fills firmware,
/// model and serial number as each reply parses, so fields that are never set stay empty strings.
/// </summary>
public class SerialCommPortInfo
{
    public string PortName { get; set; }
    public string SerialNumber { get; set; }
    public string ModelNumber { get; set; }
    public string FWVersion { get; set; }
    public SerialCommPortInfo(string portname = "", string _serialNumberIn = "", string _modelNumberIn = "", string _fwVers = "") 
        { PortName = portname; SerialNumber = _serialNumberIn; ModelNumber = _modelNumberIn; FWVersion = _fwVers; }
}
