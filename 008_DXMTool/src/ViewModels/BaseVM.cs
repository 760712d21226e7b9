/*
 * Holds the application-wide state that every view model shares, as static members. Setters raise
 * StaticPropertyChanged so that WPF bindings to static properties refresh. The connect controls
 * write into the shared Comms object dxmComms, and Connect builds _mainDevice over it, probes the
 * baud rate and model, then sets IsConnected and the command gate AsyncDeviceCommand.Connected.
 * Discovery fills DXMsFoundViaTCP from a UDP broadcast, or from a ping sweep when the broadcast
 * finds nothing. File open, save, download and upload routines drive ConfigFile and report through
 * AddToAppWatcher, the progress bar and telemetry, while nested command classes let one device job
 * run at a time.
 */
using CommsLibNetX;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static CommsLibNetX.Comms;
using DX80;
using DXM;
using DXMTool.CustomControlViewModels;
using DXMTool.CustomControlViews;
using DXMTool.Properties;
using DXMXML;
using static DXMXML.ActionRuleFile;
using static DXMXML.FirmwareNotification;
using EnumsNET;
using Microsoft.Win32;


namespace DXMTool.ViewModels
{
    /// <summary>
    /// Base for the view models. Most of its state is static, so every derived view model and every
    /// binding sees the same connection, configuration file, status line and error table. The
    /// instance members are the INotifyPropertyChanged and INotifyDataErrorInfo plumbing, four MQTT
    /// change-state properties, and the reboot, file, download and upload actions that derived view
    /// models call.
    /// </summary>
    public class BaseVM : INotifyPropertyChanged, INotifyDataErrorInfo
    {
#region ConnectVM items
        /// <summary>
        /// Backing fields for the connect panel. Each public property below writes its field and
        /// then raises a static notification carrying the property name as a string, so that string
        /// must match the property name exactly or the binding never refreshes.
        /// </summary>
        private static string _connectStatusText;
        private static List<string> _availableCommPorts;
        private static bool _attemptingToConnect;
        private static bool _attemptingToConfigure;
        private static string _connectButtonText;
        private static string _commPort;

        private static IPAddress _deviceIP;
        private static bool _serialChecked;
        private static bool _tcpChecked;
        private static bool _vpnChecked;
        private static string _ipConnectionString;

        /// <summary>
        /// Subnet choices are prefixes ending in '.*', such as '192.168.1.*'. RefreshSubnetOptions
        /// builds them from this PC's network interfaces, and DiscoverIPs turns the chosen one into
        /// a broadcast address and a ping prefix.
        /// </summary>
        private static List<string> _subnetOptions;
        private static string _selectedSubnet;
        /// <summary>
        /// Scan results shown in the discovery list. DiscoverIPs clears the list at the start of
        /// every scan, and both the broadcast path and PingCompleted add to it from worker threads.
        /// </summary>
        private static AsyncObservableCollection<DXMFoundViaTCP> _dxmsFoundViaTCP;
        private static DXMFoundViaTCP _selectedDXMFoundViaTCP;
        private static bool _findingDXMsViaTCP;
        private static string _tcpScanButtonText;
        private static bool _rebooting;

        public static string ConnectStatusText
        {
            get { return _connectStatusText; }
            set
            {
                _connectStatusText = value;
                NotifyStaticPropertyChanged("ConnectStatusText");
            }
        }
        public static List<string> AvailableCommPorts
        {
            get { return _availableCommPorts; }
            set
            {
                _availableCommPorts = value;
                NotifyStaticPropertyChanged("AvailableCommPorts");
            }
        }
        public static bool AttemptingToConnect
        {
            get { return _attemptingToConnect; }
            set
            {
                _attemptingToConnect = value;
                NotifyStaticPropertyChanged("AttemptingToConnect");
                // CommsAvailable is computed and has no setter, so properties it depends on must
                // raise its name themselves when they change. Both AttemptingToConnect and
                // AttemptingToConfigure do this.
                NotifyStaticPropertyChanged("CommsAvailable");
            }
        }
        public static bool AttemptingToConfigure
        {
            get { return _attemptingToConfigure; }
            set
            {
                _attemptingToConfigure = value;
                NotifyStaticPropertyChanged("AttemptingToConfigure");
                NotifyStaticPropertyChanged("CommsAvailable");
            }
        }
        /// <summary>
        /// True when a device view model is selected and none of these is in progress: a connect, a
        /// configure, a configuration read, a sensor search, a sensor read or a TCP scan. A null
        /// CurrentDeviceVM short-circuits the expression to false before any of its members are
        /// read.
        /// </summary>
        public static bool CommsAvailable
        {
            get
            {
                return (CurrentDeviceVM != null &&
                        !AttemptingToConnect &&
                        !AttemptingToConfigure &&
                        !CurrentDeviceVM.GettingConfiguration &&
                        !CurrentDeviceVM.SearchingForSensors &&
                        !CurrentDeviceVM.ReadingSensorData &&
                        !FindingDXMsViaTCP);
            }
        }
        public static string ConnectButtonText
        {
            get { return _connectButtonText; }
            set
            {
                _connectButtonText = value;
                NotifyStaticPropertyChanged("ConnectButtonText");
            }
        }
        public static string CommPort
        {
            get { return _commPort; }
            set
            {
                // A port name that is not in AvailableCommPorts is dropped without any
                // notification, so the list has to be filled before this setter is used;
                // SetupConnect assigns it first for that reason. An accepted name is pushed to the
                // current device view model's RS-485 and single-wire port settings before it is
                // stored and announced.
                if (AvailableCommPorts.Contains(value))
                {
                    if (CurrentDeviceVM != null)
                    {
                        CurrentDeviceVM.SetRS485CommPort(value);
                        CurrentDeviceVM.SetSingleWireCommPort(value);
                    }

                    _commPort = value;
                    NotifyStaticPropertyChanged("CommPort");
                }
            }
        }
        public static IPAddress DeviceIP
        {
            get { return _deviceIP; }
            set
            {
                _deviceIP = value;
                NotifyStaticPropertyChanged("DeviceIP");
            }
        }
        /// <summary>
        /// TCP port parsed out of IPConnectionString. It becomes 8844 when the text has no port
        /// part. It is a plain auto-property, so changing it raises no notification of its own.
        /// </summary>
        public static ushort Port { get; set; }
        public static bool SerialChecked
        {
            get { return _serialChecked; }
            set
            {
                _serialChecked = value;
                NotifyStaticPropertyChanged("SerialChecked");
            }
        }
        public static bool TCPChecked
        {
            get { return _tcpChecked; }
            set
            {
                _tcpChecked = value;
                NotifyStaticPropertyChanged("TCPChecked");
            }
        }
        public static bool VPNChecked
        {
            get { return _vpnChecked; }
            set
            {
                _vpnChecked = value;
                // The application settings are saved on every change, before the change is
                // announced to bindings.
                Settings.Default.Save();
                NotifyStaticPropertyChanged("VPNChecked");
            }
        }

        /// <summary>
        /// Derived from the radio-button flags, with Serial taking priority over TCP. Serial gives
        /// Serial, TCP with VPN gives TCPOverVPN, TCP alone gives TCP, and neither flag set gives
        /// Auto.
        /// </summary>
        public static Comms.ConnectionType CurrentConnectionType
        {
            get
            {
                ConnectionType currentConnection = Comms.ConnectionType.Auto;
                if (SerialChecked)
                {
                    currentConnection = Comms.ConnectionType.Serial;
                }
                else if (TCPChecked)
                {
                    if (VPNChecked)
                        currentConnection = Comms.ConnectionType.TCPOverVPN;
                    else
                        currentConnection = Comms.ConnectionType.TCP;
                }


                return currentConnection;
            }
            set
            {
                // Choosing TCP clears Serial but leaves VPNChecked unchanged, so after an earlier
                // TCPOverVPN choice the getter still reads TCPOverVPN. Auto and any other unlisted
                // value leave all the flags as they were.
                switch (value)
                {
                    case ConnectionType.Serial:
                        SerialChecked = true;
                        TCPChecked = false;
                        break;
                    case ConnectionType.TCP:
                        SerialChecked = false;
                        TCPChecked = true;
                        break;
                    case ConnectionType.TCPOverVPN:
                        SerialChecked = false;
                        TCPChecked = true;
                        VPNChecked = true;
                        break;
                    default:

                        break;
                }
            }
        }

        /// <summary>
        /// Normalizes the typed 'address[:port]' text. The address part is rebuilt from at most
        /// four clamped octets and stored in DeviceIP, and the port part sets Port. The stored text
        /// is the rebuilt address, followed by ':port' only when the input contained a colon.
        /// </summary>
        public static string IPConnectionString
        {
            get { return _ipConnectionString; }
            set
            {
                //As value changes, refresh the DeviceIP and Port properties
                //If the selected IP address is invalid, return 0.0.0.0.
                IPAddress paddress;
                if (value != null)
                {
                    // Only the text before the first colon is treated as the address, and the text
                    // between the first and second colons as the port. Anything after a second
                    // colon is ignored.
                    string parseVal      = value.Contains(":") ? value.Split(':')[0] : value;
                    string parsePortVal  = value.Contains(":") ? value.Split(':')[1] : "";

                    // An address that fails the DXMConfigUtilities.LegalCharacters check is
                    // replaced as a whole by 0.0.0.0.
                    if (DXMConfigUtilities.LegalCharacters(parseVal))
                    {
                        // The previous DeviceIP text is kept so the loop below can tell that
                        // exactly one character was typed into the middle of it.
                        string devIP = Convert.ToString(DeviceIP);
                        string[] newVals;
                        string newIP;
                        int intval;

                        

                        if (!string.IsNullOrEmpty(parsePortVal))
                        {
                            // An oversized port is shrunk by dropping trailing digits rather than
                            // being clamped. For example, 99999 becomes 9999, and 700000 becomes
                            // 70000 and then 7000.
                            uint theport = Convert.ToUInt32(parsePortVal);
                            while (theport > 65535)
                                theport /= 10;

                            Port = Convert.ToUInt16(theport);
                        }
                        else
                        {
                            // With no port part, the port falls back to 8844, the same default
                            // that ReloadLastApplicationSettings uses when no port was saved.
                            Port = 8844;
                        }
                        

                        //this if snippet catches order of deletion in IP conn string (only way to deal with nonnumerals between items)
                        if ((parseVal.Length == devIP.Length + 1))
                        {
                            for (int i = 0; i < devIP.Length; i++)
                            {
                                if (devIP[i] != parseVal[i])
                                {
                                    if ((devIP != (parseVal.Substring(0, i) + parseVal.Substring(i + 1))) || (parseVal[i] == '.'))
                                        break;
                                    else
                                        parseVal = parseVal.Remove(i + 1, parseVal.Substring(i + 1).Split('.')[0].Length);
                                    break;
                                }
                            }
                        }
                        // Doubled dots are collapsed once, and at most four segments are used. A
                        // segment that parses is shrunk by dropping trailing digits until it is
                        // 255 or less, for example 2561 → 256 → 25. A segment that does not parse
                        // becomes 0.
                        newVals = parseVal.Replace("..", ".").Split('.');
                        newIP = "";
                        for (int i = 0; i < Math.Min(newVals.Length, 4); i++)
                        {
                            intval = 0;
                            paddress = new IPAddress(0);
                            if (int.TryParse(newVals[i], out intval))
                            {
                                while (intval > 255)
                                    intval /= 10;

                                // A negative segment such as '-5' ends up as 0 through this clamp.
                                // For non-negative numbers the loop above has already brought the
                                // value within range.
                                intval = Math.Max(0, Math.Min(255, intval));
                            }
                            newIP = newIP + ((i > 0) ? "." : "") + Convert.ToString(intval);
                        }

                        // The rebuilt dotted text is turned into the address object that DeviceIP
                        // receives below.
                        IPAddress.TryParse(newIP, out paddress);
                    }
                    else
                    {
                        paddress = new IPAddress(0);
                    }
                }
                else
                {
                    paddress = new IPAddress(0);
                }

                DeviceIP = paddress;
                _ipConnectionString = $"{paddress}{((value != null && value.Contains(":")) ? (":" + ((Port > 0) ? Convert.ToString(Port) : "")) : "")}";
                NotifyStaticPropertyChanged("IPConnectionString");
            }
        }
        public static List<string> SubnetOptions
        {
            get { return _subnetOptions; }
            set
            {
                _subnetOptions = value;
                NotifyStaticPropertyChanged("SubnetOptions");
            }
        }
        public static string SelectedSubnet
        {
            get { return _selectedSubnet; }
            set
            {
                _selectedSubnet = value;
                NotifyStaticPropertyChanged("SelectedSubnet");
            }
        }
        /// <summary>
        /// All TCP scanned Devices
        /// </summary>
        public static AsyncObservableCollection<DXMFoundViaTCP> DXMsFoundViaTCP
        {
            get { return _dxmsFoundViaTCP; }
            set
            {
                _dxmsFoundViaTCP = value;
                NotifyStaticPropertyChanged("DXMsFoundViaTCP");
            }
        }
        public static DXMFoundViaTCP SelectedDXMFoundViaTCP
        {
            get { return _selectedDXMFoundViaTCP; }
            set
            {
                _selectedDXMFoundViaTCP = value;
                NotifyStaticPropertyChanged("SelectedDXMFoundViaTCP");
            }
        }
        public static bool FindingDXMsViaTCP
        {
            get { return _findingDXMsViaTCP; }
            set
            {
                _findingDXMsViaTCP = value;
                NotifyStaticPropertyChanged("FindingDXMsViaTCP");
            }
        }
        public static string TCPScanButtonText
        {
            get { return _tcpScanButtonText; }
            set
            {
                _tcpScanButtonText = value;
                NotifyStaticPropertyChanged("TCPScanButtonText");
            }
        }

        public static bool Rebooting
        {
            get { return _rebooting; }
            set
            {
                _rebooting = value;
                NotifyStaticPropertyChanged("Rebooting");
            }
        }

        /// <summary>
        /// The static constructor calls this after dxmComms has been created and loaded from the
        /// saved settings. It forces Serial mode, seeds the IP text from the saved address and
        /// port, and lists the serial ports, preferring the saved port and otherwise taking the
        /// first. It then builds the subnet list and the scan commands. AvailableCommPorts is
        /// assigned before CommPort because the CommPort setter rejects names that are not in that
        /// list.
        /// </summary>
        protected static void SetupConnect()
        {
            ConnectButtonText   = "Connect";
            
            // The app always starts in Serial mode, whatever connection type
            // ReloadLastApplicationSettings restored into dxmComms.Connection.
            CurrentConnectionType = Comms.ConnectionType.Serial;
            IPConnectionString = $"{dxmComms.IPAddress}:{dxmComms.IPPort}";

            // Distinct keeps the list free of repeated names in case the operating system reports
            // a port more than once.
            AvailableCommPorts = SerialPort.GetPortNames().Distinct().ToList();
            // With no serial ports present, CommPort keeps its default value and the list stays
            // empty.
            if (AvailableCommPorts.Count != 0)
            {
                if (AvailableCommPorts.Contains(dxmComms.CommPort))
                {
                    CommPort = dxmComms.CommPort;
                }
                else
                {
                    CommPort = AvailableCommPorts[0];
                }
            }

            SubnetOptions = new List<string>();
            // The command is created before the first refresh so the view can run the same method
            // again later, for example after a network change.
            RefreshSubnetOptionsCommand = new ActionCommand(RefreshSubnetOptions);
            RefreshSubnetOptions();


            DXMsFoundViaTCP = new AsyncObservableCollection<DXMFoundViaTCP>();
            DiscoverIPsCommand      = new ActionCommand(DiscoverIPs);
            UpdateIPSelectionCommand = new ActionCommand(UpdateIPSelection);
            // The scan button's idle text. DiscoverIPs swaps in the cancel text while a scan runs
            // and puts this text back when it finishes.
            TCPScanButtonText       = "Scan Network for DXMs";

        }

        /// <summary>
        /// Re-Search For comm ports	
        /// </summary>
        public static ICommand RefreshConnectionCommPortsCommand { get; private set; }
        /// <summary>
        /// Rescans the serial port names and keeps the current CommPort while it still exists;
        /// otherwise it moves to the first port found. When no ports remain, CommPort keeps its old
        /// value even though the list no longer contains it.
        /// </summary>
        private static void RefreshConnectionCommPorts()
        {
            AvailableCommPorts = SerialPort.GetPortNames().Distinct().ToList();

            if ((AvailableCommPorts.Count > 0) && (!AvailableCommPorts.Contains(CommPort)))
            {
                CommPort = AvailableCommPorts[0];
            }
        }
        /// <summary>
        /// Get model firmware version and part number by testing a range of baudrates
        /// 
        /// Tests firstBaudToTest first, then the remaining supported baudrates from highest to lowest,
        /// returning when a successful response comes back from the serial device
        /// </summary>
        public static async Task<Tuple<string, string, System.Version, string, bool>> UpdateBaudForSerialDevice(CancellationToken? ct = null, uint firstBaudToTest = 19200)
        {
            // The default result has empty strings, version 0.0.0 and Item5 false, and callers
            // read that as failure. It is returned at once when no device or comms object exists
            // yet.
            var tRetval = new Tuple<string, string, System.Version, string, bool>("", "", new System.Version("0.0.0"), "", false);
            if (_mainDevice == null || dxmComms == null)
            {
                return tRetval;
            }

            //set retries = 1 in the case where we are trying to connect too fast
            //the retries will cause a 1 second delay and result in the device assuming the wrong baudrate
            int prevRetries = dxmComms.Retries;
            dxmComms.Retries = 1;

            // Trial order is firstBaudToTest first, then every other rate in
            // SerialPortValues.BaudRates from highest to lowest, so the first rate is not tried
            // twice. For example, if the set held 9600, 19200 and 38400, the default order would
            // be 19200, 38400, 9600.
            var baudToTest = new List<uint>() { firstBaudToTest };
            var sortedBaudSet = DXMXML.SerialPortValues.BaudRates.ToImmutableSortedSet();
            foreach (uint baud in sortedBaudSet.Reverse())
            {
                if (baud != firstBaudToTest)
                {
                    baudToTest.Add(baud);
                }
            }

            foreach (uint baud in baudToTest)
            {
                // The baud rate is changed on the shared comms object, so after a sweep in which
                // every rate fails, the link is left at the last rate tried.
                dxmComms.BaudRate = (int)baud;
                //test this baudrate
                tRetval = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(ct));

                //if this worked, return
                if (tRetval.Item5)
                {
                    // The caller's retry count is put back on the success exit here and after the
                    // loop, so later operations run with the user's setting again.
                    dxmComms.Retries = prevRetries;
                    return tRetval;
                }
            }
            dxmComms.Retries = prevRetries;
            return tRetval;
        }

        /// <summary>
        /// Starts a connection with the DXM, establishing a link via Lantronix or USB(RS232)
        /// </summary>
        public static ICommand ConnectCommand { get; private set; }
        /// <summary>
        /// Toggle action for the connect button. Pressing it during a connect cancels the shared
        /// token. Otherwise it checks the serial port, points dxmComms at the chosen link, builds
        /// _mainDevice, probes the device, and updates the connection state, saved settings and
        /// telemetry. Because it is async void, errors are caught inside. The reset at the end runs
        /// after both branches; the early missing-port return skips it, but at that point the flag
        /// and button text are still in their idle state.
        /// </summary>
        public async static void Connect()
        {
            if (AttemptingToConnect)
            {
                // Cancel throws ObjectDisposedException on a source that has already been
                // disposed, and the empty catch absorbs that, so a press after a finished job does
                // nothing.
                if (_AppwideTokenSource != null)
                {
                    try
                    {
                        _AppwideTokenSource.Cancel();
                    }
                    catch (Exception){}
                }
            }
            else
            {
                try
                {
                    // Serial mode checks the live port list rather than AvailableCommPorts, so an
                    // adapter unplugged since the last refresh is reported here before anything is
                    // opened.
                    if (SerialChecked && !SerialPort.GetPortNames().Contains(CommPort))
                    {
                        AsyncDeviceCommand.Connected = false;
                        IsConnected = false;
                        AddToAppWatcher($"Error: {CommPort} not found.",
                            DisplayStatus.Error,
                            AppwatcherDisplay.ShowOnMain);
                        ConnectedString = "Not Connected";
                        ConnectStatusText = "Not Connected";
                        CurrentDeviceVM.DeviceModelChanged();
                        return;
                    }

                    

                    //if all above is good, perform the connection
                    AttemptingToConnect = true;
                    // During a connect the button reads 'Click to cancel', and a second press
                    // takes the cancel branch at the top of this method.
                    ConnectButtonText = CancelVerbiage;

                    // The serial pass-through listener is closed and the watcher command disabled
                    // before the port is reconfigured. The watcher is enabled again only after a
                    // successful serial connect further down.
                    if (dxmComms.PassThruRunning)
                    {
                        dxmComms.CloseSerialListener();
                    }
                    ConfigureSerialWatcherCommand.ValidSerialConnection = false;
                    SerialConsoleDescription = SerialConsoleVerbiage;

                    string connectedStatus = "";
                    // The connection type, port, address and TCP port are read from the connect
                    // panel once here and copied into dxmComms below.
                    ConnectionType currentConnection = CurrentConnectionType;
                    string commPort = CommPort;
                    IPAddress devIP = DeviceIP;
                    ushort port = Port;


                    if (currentConnection == ConnectionType.TCPOverVPN && dxmComms.IPAddress != "0.0.0.0")
                    {
                        dxmComms.IPAddress = "0.0.0.0";
                        dxmComms.Connection = currentConnection;
                    }
                    else
                    {
                        dxmComms.Connection = CurrentConnectionType;
                    }
                    dxmComms.CommPort = commPort;
                    dxmComms.IPAddress = devIP.ToString();
                    dxmComms.IPPort = port;
                    // The controller on this link; the probes below and every device job use it.
                    _mainDevice = new DXM.Device(dxmComms);

                    Tuple<string, string, System.Version, string, bool> deviceDetails = new Tuple<string, string, System.Version, string, bool>("", "", new System.Version("0.0.0"), "", false);
                    // Each device call gets a fresh token source stored in _AppwideTokenSource, so
                    // the cancel branch and CancelCurrentCommsOperation reach whichever call is
                    // running. The source is disposed as soon as that call returns.
                    _AppwideTokenSource = new CancellationTokenSource();
                    CancellationToken ct = _AppwideTokenSource.Token;
                    SetupDeterminateProgBar();
                    // Task.Run with an async delegate returns a task that completes with the inner
                    // task's result, so deviceDetails receives the sweep's tuple.
                    deviceDetails = await Task.Run(() => UpdateBaudForSerialDevice(ct));
                    CleanupDeterminateProgBar();
                    _AppwideTokenSource.Dispose();

                    DisplayStatus goodConnect = DisplayStatus.Error;
                    var selectedDeviceModel = CurrentDeviceVM.DeviceModelName;

                    // For models that can report their model information, success depends on what
                    // the device returns. Other models are treated as connected without any device
                    // read, in the else branch below.
                    if (CurrentDeviceVM.ReadDeviceModelInformation)
                    {
                        // When the baud sweep failed, one more read is made at whatever baud rate
                        // the sweep left on the link.
                        if (!deviceDetails.Item5 && CurrentDeviceVM.ReadDeviceModelInformation)
                        {
                            _AppwideTokenSource = new CancellationTokenSource();
                            ct = _AppwideTokenSource.Token;
                            SetupDeterminateProgBar();
                            deviceDetails = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(ct));
                            CleanupDeterminateProgBar();
                            _AppwideTokenSource.Dispose();

                        }
                        // Success is judged by the firmware version text alone: any version other
                        // than 0.0.0 counts as connected, whatever Item5 says.
                        if (deviceDetails.Item3.ToString() != "0.0.0")
                        {
                            goodConnect = DisplayStatus.Success;
                            
                            // Only a successful connect saves the link. Serial saves the port and
                            // also points the serial listener and watcher window at it; TCP and
                            // TCPOverVPN save the address, type and port.
                            if (dxmComms.Connection == ConnectionType.Serial)
                            {
                                Settings.Default.LastCommPort = dxmComms.CommPort;
                                dxmComms.SerialListenerPort = dxmComms.CommPort;
                                Settings.Default.LastConnection = Convert.ToString(dxmComms.Connection);

                                ConfigureSerialWatcherCommand.WatcherTitle = $"All traffic on {dxmComms.CommPort}";
                                SerialConsoleDescription = $"View traffic on {dxmComms.CommPort}";
                                ConfigureSerialWatcherCommand.ValidSerialConnection = true;
                            }
                            else if (dxmComms.Connection == ConnectionType.TCPOverVPN || dxmComms.Connection == ConnectionType.TCP)
                            { 
                                Settings.Default.LastIPAddress = dxmComms.IPAddress;
                                Settings.Default.LastConnection = Convert.ToString(dxmComms.Connection);
                                Settings.Default.LastTCPPort = (ushort)dxmComms.IPPort;
                            }
                            Settings.Default.Save();

                            string detectedDeviceModel  = "Unknown";
                            var ioBoardInfo             = new DX80_MH.ManufacturingInformation();
                            string ioBoardType          = null;

                            
                            // A fixed list of ten part-number strings identifies a DXMR50. Any
                            // other part number leaves the model 'Unknown' and skips the model
                            // change and clock check below. DiscoverIPs and PingCompleted hold the
                            // same list, so all three must be changed together.
                            switch (deviceDetails.Item2)
                            {
                                case "817958":
                                case "818697":
                                case "817957":
                                case "817956":
                                case "817961":
                                case "817959":
                                case "817960":
                                case "817964":
                                case "817962":
                                case "817963":
                                    PrelimDeviceModel = "DXMR50";
                                    detectedDeviceModel = PrelimDeviceModel;
                                    break;
                                    
                                default:
                                    break;
                            }
                            connectedStatus = "Connected " + (detectedDeviceModel != "Unknown" ? detectedDeviceModel + " " : "") + "at " + (dxmComms.Connection == ConnectionType.Serial ? dxmComms.CommPort : dxmComms.IPAddress + ":" + dxmComms.IPPort.ToString());

                            // The device's network information is read on a worker thread before
                            // the connected flags are set.
                            await Task.Run(() => DeviceVM.RetrieveDeviceNetworkInformation());
                            AsyncDeviceCommand.Connected = true;
                            IsConnected = true;
                            ConnectedString = connectedStatus;
                            EthernetBackboneStatus = "";
                            if (detectedDeviceModel != "Unknown")
                            {
                                // The detected part number, as an integer, tells the device view
                                // model which model it is. Only the numeric part numbers listed
                                // above reach this call, so the conversion always has digits to
                                // parse.
                                CurrentDeviceVM.DeviceModelChanged(Convert.ToInt32(deviceDetails.Item2));
                                if (CurrentDeviceVM.HasRTC)
                                {
                                    await Task.Run(() => DeviceVM.GetDeviceTimeAction());

                                    // Compares CurrentDeviceDateTime with the PC's UTC time,
                                    // taking the absolute difference. More than 120 seconds either
                                    // way asks whether to set the device clock; for example, a
                                    // clock three minutes slow gives 180 and prompts.
                                    double diffFromComp = Math.Abs((DateTime.UtcNow - CurrentDeviceDateTime).TotalSeconds);
                                    if (diffFromComp > 120)
                                    {
                                        if (MessageBox.Show($"The connected DXM's clock is desynced from the current PC time. The DXM's clock reads {CurrentDeviceTime}, representing a discrepancy of {diffFromComp} seconds. Would you like to update the DXM's clock to match this PC (converted to UTC)?", "DXM Clock Synchronization", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                        {
                                            await DeviceVM.SetDeviceUTCTimeAction();
                                        }
                                    }
                                }
                            }

                            // The time fields go back to their placeholders after the check, on
                            // both the detected and undetected paths.
                            CurrentDeviceTime = "--:--:--";
                            CurrentDeviceDateTime = new DateTime();

                            // Telemetry for a successful connect. IO_Board_Model_Number reports
                            // 'Not Retrieved' because ioBoardType stays null on this path.
                            SendSentryEvent("Connected to DXM using v55",
                                new Dictionary<string, string>()
                                {
                                    {"ConnectionType", Convert.ToString(dxmComms.Connection)},
                                    {"Device_Model_Number", deviceDetails.Item2},
                                    {"IO_Board_Model_Number", ioBoardType != null ? ioBoardInfo.ModelNumber : "Not Retrieved"},
                                    {"Selected_Device_Model",  selectedDeviceModel},
                                    {"Detected_Device_Model", detectedDeviceModel},
                                    {"Firmware_Number", deviceDetails.Item4},
                                    {"Firmware_Version", deviceDetails.Item3.ToString()}
                                });

                        }
                        else
                        {
                            // Failure path: the status text becomes 'Failed connect' followed by
                            // the port or address, and is shown and logged after the branches.
                            ConnectedString = "Not Connected";
                            connectedStatus += $"Failed connect {(dxmComms.Connection == ConnectionType.Serial ? dxmComms.CommPort : dxmComms.IPAddress)}";
                            AsyncDeviceCommand.Connected = false;
                            IsConnected = false;
                            goodConnect = DisplayStatus.Error;

                            SendSentryEvent("Failed DXM Connection using v55",
                                new Dictionary<string, string>()
                                {
                                    {"ConnectionType", Convert.ToString(dxmComms.Connection)},
                                    {"FailureDescription", "Blank Firmware Version"},
                                    { "Device_Model_Number", deviceDetails.Item2 },
                                    { "Selected_Device_Model", selectedDeviceModel}
                                });
                        }
                    }
                    else
                    {
                        // Models that cannot report model information are marked connected without
                        // any device read, and the selected model name goes into the status text.
                        goodConnect = DisplayStatus.Success;
                        connectedStatus = $"Connected {CurrentDeviceVM.DeviceModelName} at {(dxmComms.Connection == ConnectionType.Serial ? dxmComms.CommPort : dxmComms.IPAddress + ":" + dxmComms.IPPort.ToString())}";
                        AsyncDeviceCommand.Connected = true;
                        IsConnected = true;
                        ConnectedString = connectedStatus;
                        CurrentDeviceTime = "--:--:--";
                        CurrentDeviceDateTime = new DateTime();
                        EthernetBackboneStatus = "";
                        CurrentDeviceVM.DeviceModelChanged();

                        SendSentryEvent("Connected to DXM using v55",
                            new Dictionary<string, string>()
                            {
                                {"ConnectionType", Convert.ToString(dxmComms.Connection)},
                                {"Device_Model_Number", "Not Retrieved"},
                                {"IO_Board_Model_Number", "Not Retrieved"},
                                {"Selected_Device_Model",  CurrentDeviceVM.DeviceModelName},
                                {"Detected_Device_Model", "Not Retrieved"},
                                {"Firmware_Number", "Not Retrieved"},
                                {"Firmware_Version", "Not Retrieved"}
                            });
                    }
                    // The same text goes to the connect panel, the main status line and the
                    // application log.
                    ConnectStatusText = connectedStatus;
                    AddToAppWatcher(connectedStatus, goodConnect, AppwatcherDisplay.ShowOnMain);
                }
                catch (Exception ecp)
                {
                    // Any exception during the attempt is sent to telemetry, the link is marked
                    // disconnected in both flags, and the message is shown with an 'ERROR' prefix.
                    SendSentryException(ecp,
                        new Dictionary<string, string>()
                        {
                            { "ExcDetails", "Failed to connect to device." }
                        });
                    AsyncDeviceCommand.Connected = false;
                    IsConnected = false;
                    _AppwideTokenSource.Dispose();
                    AddToAppWatcher("ERROR " + ecp.Message, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
            }

            AttemptingToConnect = false;
            ConnectButtonText = "Connect";
        }


        /// <summary>
        /// Sets Rebooting for the duration and runs the device reboot on a worker with a fresh
        /// shared token and the progress bar. The outcome goes to the log and status light only, at
        /// Inform level. When the serial pass-through listener is running, it is unsubscribed, the
        /// thread waits two seconds with Thread.Sleep, and it is subscribed again.
        /// </summary>
        protected async Task<bool> RebootDevice()
        {
            Rebooting = true;
            _AppwideTokenSource = new CancellationTokenSource();
            CancellationToken ct = _AppwideTokenSource.Token;
            SetupDeterminateProgBar();
            var retval = await Task.Run(() => _mainDevice.RebootDevice(ct));
            CleanupDeterminateProgBar();
            _AppwideTokenSource.Dispose();
            if (retval)
            {
                AddToAppWatcher("Restarting device.", DisplayStatus.Info, AppwatcherDisplay.Inform);
            }
            else
            {
                AddToAppWatcher("Failed to restart device.", DisplayStatus.Info, AppwatcherDisplay.Inform);
            }

            if (dxmComms.PassThruRunning)
            {
                ConfigureSerialWatcherCommand.Unsubscribe();
                Thread.Sleep(2000);
                ConfigureSerialWatcherCommand.Subscribe();
            }
            Rebooting = false;
            return retval;
        }


        /// <summary>
        /// Refreshes the available IP Subnet options (first three segments) based
        /// up the hosting PC's network interfaces
        /// </summary>
        public static ICommand RefreshSubnetOptionsCommand   { get; private set; }
        /// <summary>
        /// Refreshes the available IP Subnet options (first three segments) based
        /// up the hosting PC's network interfaces
        /// </summary>
        private static void RefreshSubnetOptions()
        {
            // Rebuilds SubnetOptions in place from the IPv4 addresses of every Ethernet and Wi-Fi
            // interface. The previous selection is kept when it is still offered.
            string prevSelection = SelectedSubnet;
            SubnetOptions.Clear();
            foreach (NetworkInterface ni in
                NetworkInterface.GetAllNetworkInterfaces())
            {
                if((ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet) ||
                   (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
                {
                    foreach (UnicastIPAddressInformation ip in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork && ip.Address.ToString().Contains('.'))
                        {
                            byte[] addr = ip.Address.GetAddressBytes();
                            byte[] mask = ip.IPv4Mask.GetAddressBytes();
                            byte[] net = new byte[4];
                            for (int i = 0; i < 4; i++)
                            {
                                net[i] = (byte)(mask[i] & addr[i]);
                            }

                            int maxOctets = Math.Min(4, 256 - mask[2]);
                            for (int i = 0; i < maxOctets; i++)
                            {
                                string prefix = Convert.ToString(net[0]) + "." + Convert.ToString(net[1]) + "." + Convert.ToString(net[2] + i) + ".*";
                                // Several interfaces on the same network would add the same
                                // prefix, so each prefix is added once.
                                if (!SubnetOptions.Contains(prefix))
                                {
                                    SubnetOptions.Add(prefix);
                                }
                            }
                        }
                    }
                }
            }

            // The list is sorted as strings, so '10.0.10.*' comes before '10.0.9.*'. The selection
            // prefers the previous choice, then '192.168.0.*', then the first entry. With no IPv4
            // interfaces the list stays empty and SelectedSubnet keeps its old value.
            if (SubnetOptions.Count > 0)
            {
                SubnetOptions.Sort();
                if ((prevSelection != null) && (SubnetOptions.Contains(prevSelection)))
                {
                    SelectedSubnet = prevSelection;
                }
                else if (SubnetOptions.Contains("192.168.0.*"))
                {
                    SelectedSubnet = "192.168.0.*";
                }
                else
                {
                    SelectedSubnet = SubnetOptions[0];
                }
            }
        }
        /// <summary>
        /// Reads any connected devices in the subnet specified by the user
        /// </summary>
        public static ICommand DiscoverIPsCommand { get; private set; }

        /// <summary>
        /// Reads any connected devices in the subnet specified by the user
        /// </summary>
        private async static void DiscoverIPs()
        {
            // Starts only when no scan is running, and shows the cancel text on the scan button
            // for the duration. The ping sweep below checks the shared token and stops early when
            // it is cancelled.
            if (!FindingDXMsViaTCP)
            {
                FindingDXMsViaTCP = true;
                TCPScanButtonText = CancelVerbiage;
                _AppwideTokenSource = new CancellationTokenSource();
                CancellationToken ct = _AppwideTokenSource.Token;
                SetupDeterminateProgBar();
                //first, try the discover broadcast method
                //if this fails, try pinging the subnet

                bool usedPingMethod = false;
                bool failureMessageShown = false;

                // The whole scan runs on a worker thread and adds to DXMsFoundViaTCP and
                // ApplicationLog from there. The method resumes after the await once both the
                // broadcast and the ping sweep have been sent.
                await Task.Run(async () =>
                {
                    //clear the GUI list
                    DXMsFoundViaTCP.Clear();
                    //add to the app log
                    ApplicationLog.Add($"Scanning network for DXMs via UDP broadcast...");



                    string broadcast            = (SelectedSubnet != null) && (!string.IsNullOrWhiteSpace(SelectedSubnet)) ? SelectedSubnet.Replace("*", "255") : "255.255.255.255";

                    // The client binds local port 19995 and broadcasting is enabled, so the
                    // replies sent back to port 19995 reach this client.
                    UdpClient udpClient = new UdpClient(19995);
                    udpClient.EnableBroadcast = true;
                    bool connected = true;
                    try
                    {
                        // Connect on a UDP client only fixes the default destination. If it
                        // throws, for example because the network is unreachable, the broadcast is
                        // skipped and the ping method runs.
                        udpClient.Connect(broadcast, 19995);
                    }
                    catch
                    {
                        udpClient.Close();
                        connected = false;
                    }

                    if (connected)
                    {
                        //send the broadcast twice to prevent packet loss issues
                        int random = new Random().Next();
                        // The request is the eight ASCII bytes of the discovery tag followed by
                        // the four bytes of a random int in machine byte order, twelve bytes in
                        // all.
                        byte[] idBytes = (Encoding.ASCII.GetBytes("iVu+DISC")).Concat(BitConverter.GetBytes(random)).ToArray();
                        int discover = 0;
                        while (discover < 2)
                        {
                            try
                            {
                                udpClient.Send(idBytes, idBytes.Length);
                            }
                            catch (Exception) { }

                            Thread.Sleep(150);
                            discover++;
                        }
                        UdpReceiveResult receiveBytes;
                        var discoveredDevices = new HashSet<IPAddress>();
                        //stop listening after 2s

                        var stopwatch = new System.Diagnostics.Stopwatch();
                        stopwatch.Start();
                        // Listens for two seconds, counted from the end of the sends. Each reply,
                        // including the TCP device query it triggers, is handled inside this
                        // window, so slow queries use up time in which other replies would
                        // otherwise be read.
                        while (stopwatch.ElapsedMilliseconds < 2000)
                        {
                            if (udpClient.Available > 0)
                            {
                                receiveBytes = await udpClient.ReceiveAsync();
                                if (receiveBytes.Buffer.Count() > 0)
                                {
                                    // Replies shorter than twelve characters, or not starting with
                                    // the response tag, are skipped. For valid replies the first
                                    // twelve characters are dropped, the same length as the
                                    // request's tag and number.
                                    string response = new string((Encoding.ASCII.GetChars(receiveBytes.Buffer)).ToArray());

                                    //verify the response
                                    if (response.Length < 12 || response.Substring(0, 8) != "iVu+RESP")
                                        continue;

                                    response = response.Substring(12);
                                    var textData = new Dictionary<string, string>();
                                    dxmComms.CommsBuffer.Add("Discovery Broadcast response: " + response);

                                    foreach (var item in response.Split(','))
                                    {
                                        if (item.Split('=').Length == 2)
                                        {
                                            textData[item.Split('=')[0]] = item.Split('=')[1];
                                        }
                                    }

                                    //if all the needed information is present, load to the DXMFoundViaTCP collection
                                    if (textData.ContainsKey("SerialNumber") && textData.ContainsKey("Version") && textData.ContainsKey("Name") && textData.ContainsKey("MAC") && textData.ContainsKey("IP") && IPAddress.TryParse(textData["IP"], out IPAddress assignedBroadcastIP) && !discoveredDevices.Contains(assignedBroadcastIP))
                                    {
                                        // All five keys must be present and IP must parse. The
                                        // HashSet drops a device that answers both broadcasts.
                                        // Each new device is then queried over TCP on the current
                                        // Port for its part number, firmware and MAC, while its
                                        // serial number and version come from the broadcast text.
                                        discoveredDevices.Add(assignedBroadcastIP);
                                        CommsLibNetX.Comms tmpComms = new CommsLibNetX.Comms()
                                        {
                                            Connection = ConnectionType.TCP,
                                            IPAddress = assignedBroadcastIP.ToString(),
                                            IPPort = Port
                                        };
                                        var tmpDevice = new DXM.Device(tmpComms, 256, false);
                                        var devFWInfo = await Task.Run(() => tmpDevice.GetSerialModelFirmwareVersionAndPN(null));
                                        var tmpMAC = tmpDevice.GetMAC(null);


                                        AddToAppWatcher($"DXM found via discovery broadcast at IP: {tmpComms.IPAddress}", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);

                                        DXMPrefix currDevice = DXMPrefix.Unknown;
                                        // The same part-number list as in Connect marks a DXMR50;
                                        // any other part number stays Unknown in the result list.
                                        switch (devFWInfo.Item2)
                                        {
                                            case "817958":
                                            case "818697":
                                            case "817957":
                                            case "817956":
                                            case "817961":
                                            case "817959":
                                            case "817960":
                                            case "817964":
                                            case "817962":
                                            case "817963":
                                                currDevice = DXMPrefix.DXMR50;
                                                break;
                                        }
                                        DXMsFoundViaTCP.Add(new DXMFoundViaTCP(textData["SerialNumber"], devFWInfo.Item2, new Version(textData["Version"]), devFWInfo.Item4, assignedBroadcastIP, tmpMAC, currDevice));
                                    }
                                }
                            }
                        }
                        stopwatch.Stop();
                        udpClient.Close();
                        // The count is logged before the ping fallback, so it reflects only
                        // devices that answered the broadcast.
                        ApplicationLog.Add($"UDP broadcast completed with {DXMsFoundViaTCP.Count} DXMs found.");
                    }
                    else
                    {
                        ApplicationLog.Add($"UDP broadcast failed - Network is unreachable.");
                    }

                    //if none found, use the PING method
                    if (DXMsFoundViaTCP.Count == 0)
                    {
                        // Recorded so that, after the worker finishes, the caller can log a
                        // summary of the ping sweep.
                        usedPingMethod = true;
                        ApplicationLog.Add($"Scanning network for DXMs via ping...");
                        // The first IntProgressBarUpdater call after SetupDeterminateProgBar sets
                        // the maximum, here 255, instead of adding. The sweep then adds 1 per
                        // address, and on cancel or a failed send it adds the remaining 256 − i so
                        // the bar reaches its end.
                        IntProgressBarUpdater(255);
                        string subnetprefix = "";
                        Ping pingSender;
                        // A selected subnet '192.168.1.*' becomes the prefix '192.168.1.'. Without
                        // one, the first non-loopback IPv4 address of this PC supplies its first
                        // three octets.
                        if ((SelectedSubnet != null) && (!string.IsNullOrWhiteSpace(SelectedSubnet)))
                        {
                            subnetprefix = SelectedSubnet.Replace("*", "");                            
                        }
                        else
                        {   //select subnet if the user hasn't specified one
                            IPAddress localAddress = new IPAddress(0);
                            foreach (var ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(ip => !IPAddress.IsLoopback(ip)))
                            {
                                if (ip.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    localAddress = ip.MapToIPv4();
                                    break;
                                }
                            }
                            string[] octets = localAddress.ToString().Split('.');
                            subnetprefix = octets[0] + "." + octets[1] + "." + octets[2] + ".";
                        }
                        
                        // Each ping uses its own Ping object, because a single Ping cannot run two
                        // SendAsync calls at once. The address string is passed as UserState so
                        // PingCompleted knows which host answered.
                        pingSender = new Ping();
                        pingSender.PingCompleted += PingCompleted;
                        //ping the default DXM address first, then each address on the subnet
                        pingSender.SendAsync("192.168.0.1", 500, "192.168.0.1");
                        // Sends are spaced ten milliseconds apart, each with a 500 ms timeout.
                        // PingCompleted runs for each one as it completes, independently of this
                        // loop.
                        Thread.Sleep(10);

                        if (!string.IsNullOrWhiteSpace(subnetprefix) && subnetprefix != "0.0.0.")
                        { 
                            for (int i = 0; i < 255; i++)
                            {
                                if (ct.IsCancellationRequested)
                                {
                                    AddToAppWatcher("DXM discovery via TCP cancelled.", DisplayStatus.Info, AppwatcherDisplay.ShowOnMain);
                                    IntProgressBarUpdater(256 - i);
                                    break;
                                }
                                string strIP = subnetprefix + i.ToString();
                                if (strIP != "192.168.0.1")
                                {
                                    pingSender = new Ping();
                                    pingSender.PingCompleted += PingCompleted;
                                    try
                                    {
                                        pingSender.SendAsync(strIP, 500, strIP);
                                        Thread.Sleep(10);
                                    }
                                    catch
                                    {
                                        IntProgressBarUpdater(256 - i);
                                        AddToAppWatcher("Failed to ping on specified subnet.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                                        failureMessageShown = true;
                                        break;
                                    }
                                }
                                IntProgressBarUpdater(1);
                            }
                        }
                    }
                });

                // Logged after the worker returns, so the count includes the ping responders added
                // up to that moment.
                if (usedPingMethod)
                {
                    ApplicationLog.Add($"Pings completed with {DXMsFoundViaTCP.Count} DXMs found.");
                }

                // The success message is left out only when a ping send threw, because that path
                // has already shown an error.
                if (!failureMessageShown)
                {
                    AddToAppWatcher("Finished scanning for DXMs.", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);
                }
                
                // Teardown mirrors the setup: the progress bar, the token source, the button text,
                // and finally the scanning flag.
                CleanupDeterminateProgBar();
                _AppwideTokenSource.Dispose();
                TCPScanButtonText = "Scan Network for DXMs";
                FindingDXMsViaTCP = false;
            }
        }

        /// <summary>
        /// A request to a specific subnet IP address has completed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async static void PingCompleted(object sender, PingCompletedEventArgs e)
        {
            // Runs once for each completed ping. A successful reply is followed by a full device
            // query over TCP on the current Port. Only a responder that answers that query with
            // Item5 true is added, which filters out other hosts on the subnet. A query that
            // throws is logged and the host is treated as not a device.
            CommsLibNetX.Comms tmpComms = new CommsLibNetX.Comms();
            DXM.Device tmpDevice = new DXM.Device(tmpComms, 256, false);

            //rudimentary filters to check for DXM
            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
            {
                tmpComms.Connection = ConnectionType.TCP;
                // UserState holds the address string that was pinged; it is parsed and formatted
                // again as the query target.
                tmpComms.IPAddress = IPAddress.Parse(e.UserState.ToString()).ToString();
                tmpComms.IPPort = Port;
                Tuple<string, string, System.Version, string, bool> devFWInfo = new Tuple<string, string, System.Version, string, bool>("", "", new System.Version(), "", false);

                try
                {
                    // No token is passed to this query, so cancelling the scan does not stop
                    // queries that have already started.
                    devFWInfo = await Task.Run(() => tmpDevice.GetSerialModelFirmwareVersionAndPN());
                }
                catch
                {
                    ApplicationLog.Add($"Failed to retrieve device info from ping responder at {e.UserState.ToString()}.");
                }

                if (devFWInfo.Item5)
                {
                    var tmpMAC = tmpDevice.GetMAC();
                    AddToAppWatcher($"DXM found via ping at IP: {tmpComms.IPAddress}", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain);

                    DXMPrefix currDevice = DXMPrefix.Unknown;
                    // Same part-number list as Connect and the broadcast path, mapping those ten
                    // strings to DXMR50.
                    switch (devFWInfo.Item2)
                    {
                        case "817958":
                        case "818697":
                        case "817957":
                        case "817956":
                        case "817961":
                        case "817959":
                        case "817960":
                        case "817964":
                        case "817962":
                        case "817963":
                            currDevice = DXMPrefix.DXMR50;
                            break;
                    }
                    // Unlike the broadcast path, the serial number and firmware version here come
                    // from the device's own reply. Each address is pinged once per sweep, so no
                    // duplicate check is made.
                    DXMsFoundViaTCP.Add(new DXMFoundViaTCP(devFWInfo.Item1, devFWInfo.Item2, devFWInfo.Item3, devFWInfo.Item4, IPAddress.Parse(tmpComms.IPAddress), tmpMAC, currDevice));
                }
            }

            
        }

        /// <summary>
        /// Update the selection IP address to the device found during the search
        /// </summary>
        public static ICommand UpdateIPSelectionCommand { get; private set; }

        /// <summary>
        /// Update the selection IP address to the device found during the search
        /// </summary>
        private static void UpdateIPSelection()
        {
            if (SelectedDXMFoundViaTCP != null && SelectedDXMFoundViaTCP.IPAddress.ToString() != "0.0.0.0")
            {
                IPConnectionString = SelectedDXMFoundViaTCP.IPAddress.ToString();
            }
        }
#endregion
        #region Application Members

        /// <summary>
        /// Device object used by every connected operation. Connect replaces it on each attempt;
        /// before the first attempt it is null, which UpdateBaudForSerialDevice checks for.
        /// </summary>
        public static DXM.Device _mainDevice;
        /// <summary>
        /// The single comms object shared by _mainDevice, the serial watcher command and
        /// DX80_MHDevice. Connection type, port, address and baud rate are changed on it in place
        /// rather than by creating a new object.
        /// </summary>
        internal static CommsLibNetX.Comms dxmComms;
        protected static DX80_MH.Device DX80_MHDevice;

        private static string _mainApplicationVersion;
        public static string MainApplicationVersion
        {
            get { return _mainApplicationVersion; }
            set
            {
                _mainApplicationVersion = value;
                NotifyStaticPropertyChanged("MainApplicationVersion");
            }
        }
        private static bool _isConnected;
        /// <summary>
        /// Connect sets this true on success and false on every failure path. It is set together
        /// with AsyncDeviceCommand.Connected, which is the flag that actually gates the device
        /// commands.
        /// </summary>
        public static bool IsConnected
        {
            get { return _isConnected; }
            set
            {
                _isConnected = value;
                NotifyStaticPropertyChanged("IsConnected");
            }
        }
        private static bool _showAdvSettings;
        public static bool ShowAdvSettings
        {
            get { return _showAdvSettings; }
            set
            {
                // Turning advanced settings off resets the main HTTP push settings of a loaded
                // configuration to fixed values: default vendor format, one sample, port 80, five
                // retries, plain HTTP, the default host and page, GUID id, no custom headers and
                // no authentication. With no configuration loaded, as at start-up, the reset is
                // skipped. The choice is saved in both directions.
                if (!value)
                {
                    if (ConfigFile != null)
                    {
                        ConfigFile.ExternalCommsFile.MainHTTPPush.VendorAsEnum = HTTPPush.PushFormat.Default;
                        HTTPPush.SampleCount = 1;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.Port = 80;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.NumberOfEthernetRetriesPerInterval = 5;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.UseHTTPS = false;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.Host = "push.cloudpush.example";
                        ConfigFile.ExternalCommsFile.MainHTTPPush.Page = "/push.aspx";
                        ConfigFile.ExternalCommsFile.MainHTTPPush.HostHdr = "";
                        ConfigFile.ExternalCommsFile.MainHTTPPush.CurrentID = HTTPPush.IDType.Guid;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.ClearCustomHeaders();
                        ConfigFile.ExternalCommsFile.MainHTTPPush.IncludeXMLGUIDonFirstPush = true;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.PushSerialNumber = true;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.IncludeModelNumber = false;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.IncludeCellQuality = false;
                        ConfigFile.ExternalCommsFile.MainHTTPPush.RequireAuth = false;
                    }
                }

                _showAdvSettings = value;
                Settings.Default.LastShowAdvancedSettings = value;
                Settings.Default.Save();

                NotifyStaticPropertyChanged("ShowAdvSettings");
            }
        }
        private static RegisterViewerVM _currentRegisterViewerVM;
        public static RegisterViewerVM CurrentRegisterViewerVM
        {
            get { return _currentRegisterViewerVM; }
            set
            {
                _currentRegisterViewerVM = value;
                NotifyStaticPropertyChanged("CurrentRegisterViewerVM");
            }
        }


        private static bool _enableVersionCheck;
        public static bool EnableVersionCheck
        {
            get { return _enableVersionCheck; }
            set
            {
                _enableVersionCheck = value;
                NotifyStaticPropertyChanged("EnableVersionCheck");
            }
        }
        /// <summary>
        /// No backing field: the value lives on the shared comms object, so the temporary retry
        /// count of 1 set by UpdateBaudForSerialDevice shows here during a sweep.
        /// </summary>
        public static int Retries
        {
            get { return dxmComms.Retries; }
            set
            {
                dxmComms.Retries = value;
                NotifyStaticPropertyChanged("Retries");
            }
        }

        public static string CancelVerbiage
        {
            get { return "Click to cancel"; }
        }
        public static string CommsSetupFailedVerbiage
        {
            get
            {
                return $"Error accessing {(((CurrentConnectionType == ConnectionType.Serial) || (CurrentConnectionType == ConnectionType.USB)) ? (!string.IsNullOrEmpty(dxmComms.CommPort) ? dxmComms.CommPort : "Comm Port") : ((dxmComms.IPAddress != "0.0.0.0") ? dxmComms.IPAddress : "specified IP Address"))}. " +
                    $"Please verify the {(((CurrentConnectionType == ConnectionType.Serial) || (CurrentConnectionType == ConnectionType.USB)) ? "USB" : "ethernet")} connection and ensure the DXM has power. If problem persists, restart this application and cycle the DXM's power.";
            }
        }

        #region DXM DateTime members

        private static DateTime _currentDeviceDateTime;
        public static DateTime CurrentDeviceDateTime
        {
            get { return _currentDeviceDateTime; }
            set
            {
                _currentDeviceDateTime = value;
                NotifyStaticPropertyChanged("CurrentDeviceDateTime");
            }
        }

        private static string _currentDeviceTime;
        public static string CurrentDeviceTime
        {
            get { return _currentDeviceTime; }
            set
            {
                _currentDeviceTime = value;
                NotifyStaticPropertyChanged("CurrentDeviceTime");
            }
        }
        #endregion

        #region DXM Slave ID Members
        private static ushort _internalSlaveID;
        public static ushort InternalSlaveID
        {
            get { return _internalSlaveID; }
            set
            {
                _internalSlaveID = value;
                NotifyStaticPropertyChanged("InternalSlaveID");
            }
        }
        private static string _internalSlaveIDStatus;
        public static string InternalSlaveIDStatus
        {
            get { return _internalSlaveIDStatus; }
            set
            {
                _internalSlaveIDStatus = value;
                NotifyStaticPropertyChanged("InternalSlaveIDStatus");
            }
        }
        #endregion
        #region Ethernet Backbone Members

        private static string _ethernetBackboneStatus;
        public static string EthernetBackboneStatus
        {
            get { return _ethernetBackboneStatus; }
            set
            {
                _ethernetBackboneStatus = value;
                NotifyStaticPropertyChanged("EthernetBackboneStatus");
            }
        }
        #endregion
        #endregion
        #region UCT Vars
        /// <summary>
        /// The selected read to be modified.
        /// </summary>
        protected static RTURead SelectedRTURead
        {
            get { return _selectedRTURead; }
            set
            {
                _selectedRTURead = value;
                NotifyStaticPropertyChanged("SelectedRTURead");
            }
        }
        private static RTURead _selectedRTURead;

        /// <summary>
        ///  The selected write to be modified.
        /// </summary>
        protected static RTUWrite SelectedRTUWrite
        {
            get { return _selectedRTUWrite; }
            set
            {
                _selectedRTUWrite = value;
                NotifyStaticPropertyChanged("SelectedRTUWrite");
            }
        } 
        private static RTUWrite _selectedRTUWrite;

        #endregion


        #region Device Selector Characteristics
        /// <summary>
        /// The model of the DXM hardware the user is configuring
        /// </summary>
        public static string DeviceModel
        {
            get { return _deviceModel; }
            set
            {
                _deviceModel = value;
                Settings.Default.LastDXMModel = value;
                Settings.Default.Save();
                NotifyStaticPropertyChanged("DeviceModel");
            }
        }
        private static string _deviceModel;
        /// <summary>
        /// Model guessed from the connected device's part number in Connect.
        /// TabControlNotSupportedMsg builds its text from it.
        /// </summary>
        public static string PrelimDeviceModel
        {
            get { return _prelimDeviceModel; }
            set
            {
                _prelimDeviceModel = value;
                NotifyStaticPropertyChanged("PrelimDeviceModel");
            }
        }
        private static string _prelimDeviceModel;
        public static string[] DeviceModelOptions
        {
            get { return _deviceModelOptions; }
            set
            {
                _deviceModelOptions = value;
                NotifyStaticPropertyChanged("DeviceModelOptions");
            }
        }

        /// <summary>
        /// The initial list starts with the 'Please Select' placeholder; the selected list holds
        /// the same fifteen models without it.
        /// </summary>
        public static readonly string[] _deviceModelOptionsInit     = { "Please Select", "DXM100", "DXM1000", "DXM100A1", "DXM1200", "DXM1200B2", "DXM1200X2", "DXM150", "DXM1500", "DXM700", "DXMR1108K", "DXMR50", "DXMR904K", "DXMR904M", "DXMR90x", "R70ER" };
        public static readonly string[] _deviceModelOptionsSelected = { "DXM100", "DXM1000", "DXM100A1", "DXM1200", "DXM1200B2", "DXM1200X2", "DXM150", "DXM1500", "DXM700", "DXMR1108K", "DXMR50", "DXMR904K", "DXMR904M", "DXMR90x", "R70ER" };

        /// <summary>
        /// Starts as the placeholder list; the static constructor assigns the same array again
        /// through the notifying property.
        /// </summary>
        public static string[] _deviceModelOptions = _deviceModelOptionsInit;
        /// <summary>
        /// View model of the selected device model. Setting it also refreshes ConnectStatusText.
        /// </summary>
        public static DeviceVM CurrentDeviceVM
        {
            get { return _currentDeviceVM; }
            set
            {
                _currentDeviceVM = value;
                ConnectStatusText = ConnectedString;
                NotifyStaticPropertyChanged("CurrentDeviceVM");
            }
        }
        private static DeviceVM _currentDeviceVM;
        public static bool IsDeviceModelSelected
        {
            get { return _isDeviceModelSelected; }
            set
            {
                _isDeviceModelSelected = value;
                NotifyStaticPropertyChanged("IsDeviceModelSelected");
            }
        }
        private static bool _isDeviceModelSelected;
        public static bool ShowMenuBar
        {
            get { return _showMenuBar; }
            set
            {
                _showMenuBar = value;
                NotifyStaticPropertyChanged("ShowMenuBar");
            }
        }
        private static bool _showMenuBar;
        public static string NotSupportedMsg
        {
            get { return _notSupportedMsg; }
            set
            {
                _notSupportedMsg = value;
                NotifyStaticPropertyChanged("NotSupportedMsg");
            }
        }
        private static string _notSupportedMsg;
        public static string TabControlNotSupportedMsg
        {
            // Built from PrelimDeviceModel on every read, so it always names the last detected
            // model. It raises no notification of its own.
            get { return "Traditional Setup Mode is not supported by " + PrelimDeviceModel + " devices. Please select or connect to a different DXM model."; }
        }

        #endregion

        #region XML File Members
        /// <summary>
        /// Device view models keyed by model name. UploadBootFileFunc looks up the target model
        /// here to check whether it supports MQTT; a model with no entry skips that check.
        /// </summary>
        public static Dictionary<string, DeviceVM> TabControlDeviceVMs = new Dictionary<string, DeviceVM>();
        public static DeviceVM TabControlDefaultVM = null;


        public static MainFile ConfigFile
        {
            get { return _configFile; }
            set
            {
                _configFile = value;
                NotifyStaticPropertyChanged("ConfigFile");
            }
        }
        public static MainFile _configFile;

        public static ObservableCollection<LocalRegisterPresenter> EIPInputs
        {
            get
            {
                // With no configuration loaded, every read returns a new empty collection; once
                // one is loaded, the shared static collections are returned. OpenFileAction raises
                // EIPInputs and EIPOutputs after a successful load so that bindings switch over.
                if (ConfigFile == null) return new ObservableCollection<LocalRegisterPresenter>();
                return LocalRegisterPresenter.EIPInputs;
            }
        }
        public static ObservableCollection<LocalRegisterPresenter> EIPOutputs
        {
            get
            {
                if (ConfigFile == null) return new ObservableCollection<LocalRegisterPresenter>();
                return LocalRegisterPresenter.EIPOutputs;
            }
        }

        public static string SaveFileName
        {
            get { return _saveFileName; }
            set
            {
                _saveFileName = value;

                NotifyStaticPropertyChanged("SaveFileName");
            }
        }
        private static string _saveFileName;

        public static string SaveFileFullPath
        {
            get { return _saveFileFullPath; }
            set
            {
                _saveFileFullPath = value;
                NotifyStaticPropertyChanged("SaveFileFullPath");
            }
        }
        private static string _saveFileFullPath;

        #endregion
        #region DateTime Command Members

        #endregion

        #region Device Connection Command Members
        /// <summary>
        /// Token source for whichever long device operation is running. Each operation creates a
        /// new one and disposes it when it finishes, and the cancel paths call Cancel on the
        /// current instance. Between operations the field still points at a disposed source, which
        /// is why CancelCurrentCommsOperation catches ObjectDisposedException.
        /// </summary>
        public static CancellationTokenSource  _AppwideTokenSource;
        /// <summary>
        /// ConnectStatusText follows this value only while a device view model is set. When one is
        /// assigned later, the CurrentDeviceVM setter copies the value across.
        /// </summary>
        public static string ConnectedString
        {
            get { return _connectedString; }
            set
            {
                _connectedString = value;
                if (CurrentDeviceVM != null)
                    ConnectStatusText = value;
                NotifyStaticPropertyChanged("ConnectedString");

            }
        }
        private static string _connectedString;

        /// <summary>
        /// The device's firmware version number must be greater than
        /// or equal to the CutOffVersion to be compatible with this 
        /// version of the configuration application.
        /// </summary>
        protected static Version VERSION_CUTOFF { get;  } = new Version("0.3.64");

        #endregion
        #region Serial Watcher Members
        public static SerialWatcherCommand ConfigureSerialWatcherCommand { get; protected set; }
        public static string SerialConsoleDescription
        {
            get { return _serialConsoleDescription; }
            set
            {
                _serialConsoleDescription = value;
                NotifyStaticPropertyChanged("SerialConsoleDescription");
            }
        }
        private static string _serialConsoleDescription;
        protected static string SerialConsoleVerbiage=> "Serial Console";
        #endregion
        #region MenuBar Members
        public static ICommand OpenFileCommand { get; protected set; }  
        #endregion
        #region Brand
        public static string DeviceCurrentIP
        {
            get { return _deviceCurrentIP; }
            protected set
            {
                _deviceCurrentIP = value;
                NotifyStaticPropertyChanged("DeviceCurrentIP");
            }
        }
        private static string _deviceCurrentIP;
        public static string DeviceSubnet
        {
            get { return _deviceSubnet; }
            protected set
            {
                _deviceSubnet = value;
                NotifyStaticPropertyChanged("DeviceSubnet");
            }
        }
        private static string _deviceSubnet;
        public static string DeviceGatewayIP
        {
            get { return _deviceGatewayIP; }
            protected set
            {
                _deviceGatewayIP = value;
                NotifyStaticPropertyChanged("DeviceGatewayIP");
            }
        }
        private static string _deviceGatewayIP;
        public static string DeviceMAC
        {
            get { return _deviceMAC; }
            protected set
            {
                _deviceMAC = value;
                NotifyStaticPropertyChanged("DeviceMAC");
            }
        }
        private static string _deviceMAC;
        
        
        /// <summary>
        /// Absolute path of the Resources folder next to the running assembly, ending in a
        /// backslash. PathContainsApplicationResourcesDirectory uses it to refuse saving into the
        /// stock configuration folders.
        /// </summary>
        public static readonly string ApplicationResourcesRootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\";
        #endregion
        #region Multiple Edit Register Panel Members

        /// <summary>
        /// Also raises ValueTypeOptionsSupported, so bindings to that name refresh with every
        /// spinner change.
        /// </summary>
        public static int EditRegister_SpinnerRegID
        {
            get { return _regPanel_SpinnerRegID; }
            set
            {
                _regPanel_SpinnerRegID = value;
                NotifyStaticPropertyChanged("EditRegister_SpinnerRegID");
                NotifyStaticPropertyChanged("ValueTypeOptionsSupported");
            }
        }
        public static int EditRegister_PreviousRegID
        {
            get { return _regPanel_PreviousRegID; }
            set
            {
                _regPanel_PreviousRegID = value;
                NotifyStaticPropertyChanged("EditRegister_PreviousRegID");
            }
        }

        public static LocalRegisterPresenter EditRegister_ActivePresenter
        {
            get
            {
                // Reading this property has a side effect. If the display register list contains
                // the active register and that register's LCD permission is None, the display
                // entry is removed through the device view model before the presenter is returned.
                // It needs ConfigFile and an active presenter to be set.
                var shownPToRemove = ConfigFile.RegisterFile.DisplayRegisterCollection.Where(reg => reg.LocalRegister == _editRegister_ActivePresenter.ID);
                if (shownPToRemove.Count() > 0 && shownPToRemove.First().CurrentRegisterPresenter.LCDPermsEnum == LocalRegister.Perms.None)
                {
                    CurrentDeviceVM.RemoveFromDisplayRegisterDelegate(shownPToRemove.First());
                }
                return _editRegister_ActivePresenter;
            }
            set
            {
                _editRegister_ActivePresenter = value;
                // When a units editor exists, it is synced to the new register's units; the
                // assigned presenter must not be null in that case.
                if (EditRegisterUnitsFieldVM != null)
                {
                    EditRegisterUnitsFieldVM.ExternalSetUnits(value.Units);
                }
                NotifyStaticPropertyChanged("EditRegister_ActivePresenter");
            }
        }
        public static UnitsFieldVM EditRegisterUnitsFieldVM
        {
            get { return _editRegisterUnitsFieldVM; }
            set
            {
                _editRegisterUnitsFieldVM = value;
                NotifyStaticPropertyChanged("EditRegisterUnitsFieldVM");
            }
        }
        public static UnitsFieldVM ModifyMultipleUnitsFieldVM
        {
            get { return _modifyMultipleUnitsFieldVM; }
            set
            {
                _modifyMultipleUnitsFieldVM = value;
                NotifyStaticPropertyChanged("ModifyMultipleUnitsFieldVM");
            }
        }

        private static int _regPanel_SpinnerRegID;
        private static int _regPanel_PreviousRegID;
        private static LocalRegisterPresenter _editRegister_ActivePresenter;
        private static UnitsFieldVM _editRegisterUnitsFieldVM;
        private static UnitsFieldVM _modifyMultipleUnitsFieldVM;

        public static int ModifyMultiple_LowerSpinnerID
        {
            get { return _modifyMultiple_LowerSpinnerID; }
            set
            {
                _modifyMultiple_LowerSpinnerID = value;
                NotifyStaticPropertyChanged("ModifyMultiple_LowerSpinnerID");
            }
        }
        public static int ModifyMultiple_LowerActiveID
        {
            get { return _modifyMultiple_LowerActiveID; }
            set
            {
                _modifyMultiple_LowerActiveID = value;
                NotifyStaticPropertyChanged("ModifyMultiple_LowerActiveID");
            }
        }
        public static int ModifyMultiple_UpperSpinnerID
        {
            get { return _modifyMultiple_UpperSpinnerID; }
            set
            {
                _modifyMultiple_UpperSpinnerID = value;
                NotifyStaticPropertyChanged("ModifyMultiple_UpperSpinnerID");
            }
        }
        public static int ModifyMultiple_UpperActiveID
        {
            get { return _modifyMultiple_UpperActiveID; }
            set
            {
                _modifyMultiple_UpperActiveID = value;
                NotifyStaticPropertyChanged("ModifyMultiple_UpperActiveID");
            }
        }
        private static int _modifyMultiple_LowerSpinnerID;
        private static int _modifyMultiple_LowerActiveID;
        private static int _modifyMultiple_UpperSpinnerID;
        private static int _modifyMultiple_UpperActiveID;
        #endregion

        #region Register Panel Members
        private static DXMXML.RegisterFile.DisplayRegister _displayRegisters_SelectedItem;
        public static DXMXML.RegisterFile.DisplayRegister DisplayRegisters_SelectedItem
        {
            get { return _displayRegisters_SelectedItem; }
            set
            {
                _displayRegisters_SelectedItem = value;
                NotifyStaticPropertyChanged("DisplayRegisters_SelectedItem");
                // Selecting a display register points the edit spinner at its local register and
                // switches the register panel to its first tab. Clearing the selection leaves both
                // unchanged.
                if (_displayRegisters_SelectedItem != null)
                {
                    EditRegister_SpinnerRegID = _displayRegisters_SelectedItem.LocalRegister;
                    NotifyStaticPropertyChanged("EditRegister_SpinnerRegID");
                    RegPanelTabIndex = 0;
                    NotifyStaticPropertyChanged("RegPanelTabIndex");
                }
                
            }
        }

        private static int _displayOrder_SelectedIndex;
        public static int DisplayOrder_SelectedIndex
        {
            get { return _displayOrder_SelectedIndex; }
            set
            {
                _displayOrder_SelectedIndex = value;
                NotifyStaticPropertyChanged("DisplayOrder_SelectedIndex");
            }
        }

        private static LocalRegisterPresenter _localRegisters_SelectedPresenter;
        public static LocalRegisterPresenter LocalRegisters_SelectedPresenter
        {
            get { return _localRegisters_SelectedPresenter; }
            set
            {
                _localRegisters_SelectedPresenter = value;
                NotifyStaticPropertyChanged("LocalRegisters_SelectedPresenter");
                // Selecting a local register moves the edit spinner to it and shows the first tab
                // of the register panel, the same as a display-register selection.
                if (_localRegisters_SelectedPresenter != null)
                {
                    EditRegister_SpinnerRegID = _localRegisters_SelectedPresenter.ID;
                    NotifyStaticPropertyChanged("EditRegister_SpinnerRegID");
                    RegPanelTabIndex = 0;
                    NotifyStaticPropertyChanged("RegPanelTabIndex");
                }
            }
        }
        private static int _registerPanelHeight;
        public static int RegPanelHeight
        {
            get { return _registerPanelHeight; }
            set
            {
                _registerPanelHeight = value;
                NotifyStaticPropertyChanged("RegPanelHeight");
            }
        }

        private static bool _registerPanelEnabled;
        public static bool RegPanelEnabled
        {
            get { return _registerPanelEnabled; }
            set
            {
                _registerPanelEnabled = value;
                NotifyStaticPropertyChanged("RegPanelEnabled");
            }
        }
        private static int _regPanelTabIndex;
        public static int RegPanelTabIndex
        {
            get { return _regPanelTabIndex; }
            set
            {
                _regPanelTabIndex = value;
                
                NotifyStaticPropertyChanged("RegPanelTabIndex");
            }
        }



        public static void EditRegisterSelectionChanged()
        {
            // Snaps the spinner value to a real register. If the spinner moved above the previous
            // id, the search goes upward; otherwise it goes downward. The found id is then stored
            // as both the previous and the spinner value. With registers 1–10 and 21–30, previous
            // 10 and spinner 11 give 21; moving the spinner back to 20 from 21 gives 10. On
            // failure the spinner reverts to the active presenter's id and a message is shown.
            try
            {
                EditRegister_ActivePresenter = GetNearestValidRegister(EditRegister_SpinnerRegID, (EditRegister_SpinnerRegID > EditRegister_PreviousRegID));
                EditRegister_PreviousRegID = EditRegister_ActivePresenter.ID;
                EditRegister_SpinnerRegID = EditRegister_ActivePresenter.ID;
                CurrentDeviceVM.RefreshAllRegisterViews(false);

            }
            catch(Exception ex)
            {
                SendSentryException(ex,
                        new Dictionary<string, string>()
                        {
                            { "ExcDetails", "Failed to load register info for Edit Register." }
                        });
                EditRegister_SpinnerRegID = EditRegister_ActivePresenter.ID;
                MessageBox.Show("Failed to load single register info. Please verify that you have the correct DXM model selected, and restart the application if this issue persists.");
            }
        }
        public static void ModifyMultipleRangeChanged()
        {
            try
            {
                // Snaps the lower and upper bounds of the range the same way, each searching in
                // its own direction. The upper bound is then raised to at least the lower one, so
                // a lower bound snapping to 25 and an upper bound snapping to 12 give the range
                // 25–25.
                ModifyMultiple_LowerSpinnerID = GetNearestValidRegister(ModifyMultiple_LowerSpinnerID, (ModifyMultiple_LowerSpinnerID > ModifyMultiple_LowerActiveID)).ID;
                ModifyMultiple_LowerActiveID = ModifyMultiple_LowerSpinnerID;
                ModifyMultiple_UpperSpinnerID = Math.Max(ModifyMultiple_LowerActiveID, GetNearestValidRegister(ModifyMultiple_UpperSpinnerID, (ModifyMultiple_UpperSpinnerID > ModifyMultiple_UpperActiveID)).ID);
                ModifyMultiple_UpperActiveID = ModifyMultiple_UpperSpinnerID;
            }
            catch (Exception ex)
            {
                SendSentryException(ex,
                        new Dictionary<string, string>()
                        {
                            { "ExcDetails", "Failed to load register info for Modify Multiple Registers." }
                        });
                // After a failure, both spinners go back to the last bounds that were accepted.
                ModifyMultiple_LowerSpinnerID = ModifyMultiple_LowerActiveID;
                ModifyMultiple_UpperSpinnerID = ModifyMultiple_UpperActiveID;
                MessageBox.Show("Failed to load multi-register info. Please verify that you have the correct DXM model selected, and restart the application if this issue persists.");
            }
        }

        /// <summary>
        /// Finds the local register closest to the candidate ID, searching upwards or downwards
        /// </summary>
        public static LocalRegisterPresenter GetNearestValidRegister(int candidateID, bool searchUpwards = false, bool useVirtualRegisters = false)
        {
            // Upward search: the lowest local id at or above the candidate, then (when allowed)
            // the lowest virtual id at or above it, and failing both the highest local register.
            // With locals 1–10 and candidate 15, the result is 10. Downward search checks virtual
            // registers first when allowed, taking the nearest id at or below the candidate, then
            // local ones, and failing both the lowest local register. Last() and First() throw
            // when there are no local registers.
            if (searchUpwards)
            {
                var localAbove = _configFile.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>()
                    .Where(x => x.ID >= candidateID)
                    .OrderBy(x => x.ID - candidateID);
                if (localAbove.Count() > 0)
                {
                    return localAbove.First();
                }

                if (useVirtualRegisters)
                {
                    var virtualAbove = _configFile.RegisterFile.VirtualRegisters.Values.Cast<LocalRegisterPresenter>()
                        .Where(x => x.ID >= candidateID)
                        .OrderBy(x => x.ID - candidateID);
                    if (virtualAbove.Count() > 0)
                    {
                        return virtualAbove.First();
                    }
                }

                return _configFile.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>().OrderBy(x => x.ID).Last();
            }

            if (useVirtualRegisters)
            {
                var virtualBelow = _configFile.RegisterFile.VirtualRegisters.Values.Cast<LocalRegisterPresenter>()
                    .Where(x => x.ID <= candidateID)
                    .OrderBy(x => Math.Abs(x.ID - candidateID));
                if (virtualBelow.Count() > 0)
                {
                    return virtualBelow.First();
                }
            }

            var localBelow = _configFile.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>()
                .Where(x => x.ID <= candidateID)
                .OrderBy(x => Math.Abs(x.ID - candidateID));
            if (localBelow.Count() > 0)
            {
                return localBelow.First();
            }

            return _configFile.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>().OrderBy(x => x.ID).First();
        }

        /// <summary>
        /// Finds the ID of the register closest to the candidate ID, searching upwards or downwards
        /// </summary>
        public static int GetNearestValidRegisterID(int candidateID, bool searchUpwards = false, bool includeVirtual = false)
        {
            // Works on one merged, sorted list of ids instead of presenters. Upward returns the
            // first id at or above the candidate, or else the largest id. Downward returns the
            // largest id at or below the candidate. With ids {5, 9, 12}: candidate 10 gives 12
            // upward and 9 downward, 13 upward gives 12, and 3 downward makes First() throw
            // InvalidOperationException.
            List<int> registerIDs = _configFile.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>().Select(x => x.ID).ToList();
            if (includeVirtual)
            {
                registerIDs.AddRange(_configFile.RegisterFile.VirtualRegisters.Values.Cast<VirtualRegister>().Select(x => x.ID).ToList());
            }
            registerIDs.Sort();

            if (searchUpwards)
            {
                var idsAbove = registerIDs.Where(id => id >= candidateID).OrderBy(id => id - candidateID);
                if (idsAbove.Count() > 0)
                {
                    return idsAbove.First();
                }
                return registerIDs[registerIDs.Count - 1];
            }

            return registerIDs.Where(id => id <= candidateID).OrderBy(id => Math.Abs(id - candidateID)).First();
        }

        #endregion
        #region Progress Bar Members
        public static int MainProgBarValue
        {
            get { return _mainProgBarValue; }
            set
            {
                _mainProgBarValue = value;
                NotifyStaticPropertyChanged("MainProgBarValue");
            }
        }
        public static int MainProgBarMax
        {
            get { return _mainProgBarMax; }
            set
            {
                _mainProgBarMax = value;
                NotifyStaticPropertyChanged("MainProgBarMax");
            }
        }
        public static bool MainProgBarIndeterminate
        {
            get { return _mainProgBarIndeterminate; }
            set
            {
                _mainProgBarIndeterminate = value;
                NotifyStaticPropertyChanged("MainProgBarIndeterminate");
            }
        }
        private static int _mainProgBarValue;
        private static int _mainProgBarMax;
        private static bool _mainProgBarIndeterminate;

        /// <summary>
        /// Progress&lt;int&gt; captures the synchronization context of the thread that creates it
        /// and posts every report back there, so worker threads can report without touching the UI
        /// directly. It is created when BaseVM is first initialized.
        /// </summary>
        public static IProgress<int> IntProgBarUpdater { get; set; } = new Progress<int>(IntProgressBarUpdater);

        /// <summary>
        /// Immediately after setting the determinate progress bar, some progress should be added to
        /// the progress bar, otherwise the progress bar will show as "indeterminate"
        /// </summary>
        public static void SetupDeterminateProgBar()
        {
            // Starts indeterminate with a placeholder maximum of 5. The first
            // IntProgressBarUpdater call then switches the bar to determinate and uses its
            // argument as the maximum. The empty Inform message sets the status light to Info and
            // adds a blank line to the application log.
            MainProgBarIndeterminate = true;
            MainProgBarMax = 5;
            MainProgBarValue = 0;
            AddToAppWatcher("", DisplayStatus.Info, AppwatcherDisplay.Inform);
        }
        /// <summary>
        /// Works in two phases. While the bar is indeterminate, x is the total (for example 255 for
        /// the ping sweep) and the value restarts at 0. After that, x is an increment, so reporting
        /// 1 per step reaches the total.
        /// </summary>
        public static void IntProgressBarUpdater(int x)
        {
            if(MainProgBarIndeterminate)
            {
                MainProgBarIndeterminate = false;
                MainProgBarMax = x;
                MainProgBarValue = 0;
            }
            else
            {
                MainProgBarValue += x;
            }
        }
        public static void CleanupDeterminateProgBar()
        {
            // Returns the bar to idle. Callers pair this with SetupDeterminateProgBar around each
            // device call, on failure paths as well.
            MainProgBarIndeterminate = false;
            MainProgBarMax = 5;
            MainProgBarValue = 0;
        }

        /// <summary>
        /// One timer shared by AddToAppWatcher and ShowMultipleStatusString. It keeps the status
        /// text shown for its interval, then its Tick handler clears StatusTextFadeOutIndicator and
        /// stops the timer.
        /// </summary>
        protected static DispatcherTimer _statusTextUpdateTimer;
        public static bool StatusTextFadeOutIndicator
        {
            get { return _statusTextFadeOutIndicator; }
            set
            {
                _statusTextFadeOutIndicator = value;
                NotifyStaticPropertyChanged("StatusTextFadeOutIndicator");
            }
        }
        private static bool _statusTextFadeOutIndicator;

        public static string LastAppResultString
        {
            get { return _lastAppResultString; }
            set
            {
                _lastAppResultString = value;
                NotifyStaticPropertyChanged("LastAppResultString");
            }
        }
        private static string _lastAppResultString;

        public static DisplayStatus FinalStatus
        {
            get { return _finalStatus; }
            set
            {
                _finalStatus = value;
                NotifyStaticPropertyChanged("FinalStatus");
            }
        }
        private static DisplayStatus _finalStatus;

        public static AsyncObservableCollection<string> ApplicationLog
        {
            get { return _applicationLog; }
            set
            {
                _applicationLog = value;
                NotifyStaticPropertyChanged("ApplicationLog");
            }
        }
        private static AsyncObservableCollection<string> _applicationLog;

        public static Brush ProgIndicatorLight
        {
            // A new brush is built on every read from FinalStatus: green for Success, red for
            // Error, silver otherwise. FinalStatus's setter does not raise this name, so
            // AddToAppWatcher raises it after each change.
            get
            {
                if (FinalStatus == DisplayStatus.Success)
                {
                    return new SolidColorBrush(Colors.ForestGreen);
                }
                else if (FinalStatus == DisplayStatus.Error)
                {
                    return new SolidColorBrush(Colors.Red);
                }
                else
                {
                    return new SolidColorBrush(Colors.Silver);
                }
                
            }
        }

        /// <summary>
        /// Logs the result, updates the status light and optionally shows the text on the main window
        /// </summary>
        public static void AddToAppWatcher(string resultString, DisplayStatus displayStatus, AppwatcherDisplay showOnMain = AppwatcherDisplay.ShowOnMain)
        {
            // Inform messages go only to the log and the status light. Every other level also
            // replaces the status text and restarts the fade timer, with two seconds for
            // ShowOnMain and eight for Persist, and an Error also plays the asterisk sound. The
            // indicator is set false and then true so that bindings see a fresh change even when
            // it was already true.
            if (showOnMain != AppwatcherDisplay.Inform)
            {
                if (displayStatus == DisplayStatus.Error)
                {
                    System.Media.SystemSounds.Asterisk.Play();
                }
                _statusTextUpdateTimer.Stop();
                StatusTextFadeOutIndicator = false;
                LastAppResultString = resultString;
                if (showOnMain == AppwatcherDisplay.Persist)
                {
                    _statusTextUpdateTimer.Interval = longTimeSpan;
                }
                else
                {
                    _statusTextUpdateTimer.Interval = shortTimeSpan;
                }
                StatusTextFadeOutIndicator = true;
                _statusTextUpdateTimer.Start();
            }
            FinalStatus = displayStatus;
            NotifyStaticPropertyChanged("ProgIndicatorLight");
            ApplicationLog.Add(resultString);
        }
        #endregion
        #region Static Constructor
        static BaseVM()
        {
            // Order matters here. The timer exists before anything can call AddToAppWatcher.
            // dxmComms exists before the saved settings are loaded into it and before SetupConnect
            // reads them. ShowAdvSettings runs while ConfigFile is still null, so its HTTP push
            // reset is skipped at start-up.
            IsDeviceModelSelected   = false;
            _statusTextUpdateTimer  = new DispatcherTimer();
            _statusTextUpdateTimer.Tick += _statusTextUpdateTimer_Tick;
            dxmComms                = new CommsLibNetX.Comms();
            ReloadLastApplicationSettings();
            DX80_MHDevice           = new DX80_MH.Device(dxmComms, 40, 2000);
            ConnectedString         = "";
            DeviceModelOptions      = _deviceModelOptionsInit;
            ApplicationLog          = new AsyncObservableCollection<string>();
            EnableVersionCheck      = false;
            ShowAdvSettings         = Settings.Default.LastShowAdvancedSettings;
            SetupConnect();
            RefreshConnectionCommPortsCommand   = new ActionCommand(RefreshConnectionCommPorts);
            ConnectCommand                      = new ActionCommand(Connect);
            // The serial watcher uses dxmComms's send, open-listener and close-listener methods
            // and displays dxmComms.CommsBuffer, the same buffer that DiscoverIPs writes broadcast
            // replies to.
            ConfigureSerialWatcherCommand       = new SerialWatcherCommand(dxmComms.SendListenerTraffic, dxmComms.OpenSerialListener,
                                                      dxmComms.CloseSerialListener, dxmComms) { TheSource = dxmComms.CommsBuffer };
            DownloadBootFileCommand             = new AsyncDeviceCommand(DownloadBootFileFunc);
        }

        public static ICommand DownloadBootFileCommand { get; private set; }

        protected static void CancelCurrentCommsOperation()
        {
            // Cancels the running device job, if there is one. When the token source has already
            // been disposed, the exception is reported to telemetry and an Inform message is
            // logged instead.
            try
            {
                if (_AppwideTokenSource != null && !_AppwideTokenSource.IsCancellationRequested)
                {
                    _AppwideTokenSource.Cancel();
                }              
            }
            catch (ObjectDisposedException ex)
            {
                SendSentryException(ex,
                    new Dictionary<string, string>()
                    {
                            { "ExcDetails", "Attempted to cancel current comms operation with no comms operations underway." }
                    });
                AddToAppWatcher("No comms operation underway", DisplayStatus.Info, AppwatcherDisplay.Inform);
            }

        }

        public static void SendSentryEvent(string eventName, Dictionary<string, string> details = null, Sentry.SentryLevel errorLevel = Sentry.SentryLevel.Info)
        {
            // Sends an info-level telemetry event by default. When details are given, it adds the
            // tool version and 'Singular' mode tags, and fills in Selected_Device_Model if the
            // caller did not. The caller's dictionary itself is modified. Every failure is
            // swallowed, so telemetry problems never reach the caller.
            try
            {
                var sentryEvent = new Sentry.SentryEvent();
                sentryEvent.Level = errorLevel;
                sentryEvent.Message = new Sentry.SentryMessage() { Message = eventName };
                if (details != null)
                {
                    details.Add("DXMTool_Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    details.Add("Configuration_Mode", "Singular");
                    if (!details.ContainsKey("Selected_Device_Model"))
                        details.Add("Selected_Device_Model", (CurrentDeviceVM != null && CurrentDeviceVM.DeviceModelName != null) ? CurrentDeviceVM.DeviceModelName : "Unassigned");
                    Sentry.HasTagsExtensions.SetTags(sentryEvent, details);
                }
                Sentry.SentrySdk.CaptureEvent(sentryEvent);
            }
            catch
            {
            }
        }

        public static void SendSentryException(Exception exception, Dictionary<string, string> details = null)
        {
            // Reports twice: an error-level event carrying the exception message and the tags,
            // then CaptureException with the exception itself. Here the model tag is named
            // Device_Model and is always added when details are given.
            try
            {
                var sentryEvent = new Sentry.SentryEvent();
                sentryEvent.Level = Sentry.SentryLevel.Error;
                sentryEvent.Message = new Sentry.SentryMessage() { Message = exception.Message };
                if (details != null)
                {
                    details.Add("DXMTool_Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    details.Add("Configuration_Mode", "Singular");
                    details.Add("Device_Model", (CurrentDeviceVM != null && CurrentDeviceVM.DeviceModelName != null) ? CurrentDeviceVM.DeviceModelName : "Unassigned");
                    Sentry.HasTagsExtensions.SetTags(sentryEvent, details);
                }
                Sentry.SentrySdk.CaptureEvent(sentryEvent);
                Sentry.SentrySdk.CaptureException(exception);
            }
            catch
            {
            }
        }

        private static void ReloadLastApplicationSettings()
        {
            // Copies saved settings into dxmComms, each only when valid: a connection type name
            // that parses, a comm port that exists right now, and an address that parses. The TCP
            // port falls back to 8844 when the saved value is 0.
            if (!string.IsNullOrWhiteSpace(Settings.Default.LastConnection) &&
                Enum.TryParse<Comms.ConnectionType>(Settings.Default.LastConnection, out var lastConn))
            {
                dxmComms.Connection = lastConn;
            }
            if (!string.IsNullOrWhiteSpace(Settings.Default.LastCommPort) && SerialPort.GetPortNames().Contains(Settings.Default.LastCommPort))
            {
                dxmComms.CommPort = Settings.Default.LastCommPort;
            }

            IPAddress lastIPAddress = new IPAddress(0);
            if (!string.IsNullOrWhiteSpace(Settings.Default.LastIPAddress) && IPAddress.TryParse(Settings.Default.LastIPAddress, out lastIPAddress))
            { 
                dxmComms.IPAddress = lastIPAddress.ToString();
            }

            if (Settings.Default.LastTCPPort != 0)
            {
                dxmComms.IPPort = Settings.Default.LastTCPPort;
            }
            else
            {
                dxmComms.IPPort = 8844;

            }
        }

        /// <summary>
        /// Ends the display period started by AddToAppWatcher or ShowMultipleStatusString; the
        /// timer stays stopped until one of them restarts it.
        /// </summary>
        private static void _statusTextUpdateTimer_Tick(object sender, EventArgs e)
        {
            StatusTextFadeOutIndicator = false;
            _statusTextUpdateTimer.Stop();
        }

        #endregion
        #region Events, Event Handling, And Other Necessesities
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name when this is called from a setter without an
        /// argument.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName]string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// WPF binds to static properties by listening for a public static event named
        /// StaticPropertyChanged with this handler type. The sender passed is null because there is
        /// no instance.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static void NotifyStaticPropertyChanged(string propertyName)
        {
            EventHandler<PropertyChangedEventArgs> handler = StaticPropertyChanged;
            if (handler != null)
            {
                handler(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The type of save status the configuration file is having
        /// </summary>
        [Flags]
        public enum ConfigFileState { Defaults = 0, Named = 1, UnSaved = 2}
        /// <summary>
        /// Current configuration file status
        /// </summary>
        public static ConfigFileState ConfigFileStatus
        {
            // Needs ConfigFile to be loaded. The flags combine, so a file with a saved path and
            // pending changes reads Named | UnSaved, which is 3, while an untouched default
            // configuration reads 0. NewFileAction, OpenFileAction and the upload check these
            // flags to decide whether to offer a save first.
            get
            {
                // Soft Clearing File
                ConfigFileState cfstate = ConfigFileState.Defaults;
                if (!string.IsNullOrWhiteSpace(ConfigFile.CurrentSaveFile))
                {
                    cfstate |= ConfigFileState.Named;
                }
                if (ConfigFile.IsChanged == FileStatus.Changed)
                {
                    cfstate |= ConfigFileState.UnSaved;
                }

                return cfstate;
            }
        }
        #endregion
        #region INotifyDataErrorInfo Interface


        /// <summary>
        /// Returns null for a blank or unknown name. ErrorCollection is static, so every instance
        /// and the static methods share one error table keyed by property name.
        /// </summary>
        public IEnumerable GetErrors(string prop)
        {
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop))
                return null;
            return ErrorCollection[prop];
        }

        /// <summary>
        /// Virtual; the base version always returns true, and derived view models can override it.
        /// </summary>
        public virtual bool HasErrors => true;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public static event EventHandler<DataErrorsChangedEventArgs> StaticErrorsChanged;

        /// <summary>
        /// Property name mapped to its messages, with errors listed before warnings. A key is
        /// removed once its last message is gone.
        /// </summary>
        protected static Dictionary<string, List<string>> ErrorCollection = new Dictionary<string, List<string>>();
                
        public void AddError(string prop, string errorMessage, bool isWarning)
        {
            // Duplicate messages are ignored. Warnings are appended and errors are inserted at the
            // front, so adding warning W and then error E gives [E, W]. ErrorsChanged is raised
            // with a null sender.
            if(!ErrorCollection.ContainsKey(prop))
            {
                ErrorCollection[prop] = new List<string>();
            }
            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                if (isWarning)
                {
                    ErrorCollection[prop].Add(errorMessage);
                }
                else
                {
                    ErrorCollection[prop].Insert(0, errorMessage);
                }
                
                RaiseErrorsChanged(prop);
            }
        }
        public void RemoveError(string prop, string errorMessage)
        {
            
            // Removing the last message also removes the key, so GetErrors returns null for that
            // property afterwards.
            if(ErrorCollection.ContainsKey(prop))
            {
                if (ErrorCollection[prop].Contains(errorMessage))
                {
                    ErrorCollection[prop].Remove(errorMessage);
                    if(ErrorCollection[prop].Count == 0)
                    {
                        ErrorCollection.Remove(prop);
                    }
                    RaiseErrorsChanged(prop);
                }
            }
            
        }
        public void RaiseErrorsChanged(string prop)
        {
            if(ErrorsChanged != null)
            {
                ErrorsChanged(null, new DataErrorsChangedEventArgs(prop));
            }
        }

        public static void AddStaticError(string prop, string errorMessage, bool isWarning)
        {
            // Static twin of AddError. It writes the same shared table but raises
            // StaticErrorsChanged instead of the instance event.
            if (!ErrorCollection.ContainsKey(prop))
            {
                ErrorCollection[prop] = new List<string>();
            }
            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                if (isWarning)
                {
                    ErrorCollection[prop].Add(errorMessage);
                }
                else
                {
                    ErrorCollection[prop].Insert(0, errorMessage);
                }

                RaiseStaticErrorsChanged(prop);
            }
        }
        public static void RemoveStaticError(string prop, string errorMessage)
        {

            // Static twin of RemoveError, with the same key removal when the last message is gone.
            if (ErrorCollection.ContainsKey(prop))
            {
                if (ErrorCollection[prop].Contains(errorMessage))
                {
                    ErrorCollection[prop].Remove(errorMessage);
                    if (ErrorCollection[prop].Count == 0)
                    {
                        ErrorCollection.Remove(prop);
                    }
                    RaiseStaticErrorsChanged(prop);
                }
            }

        }
        public static void RaiseStaticErrorsChanged(string prop)
        {
            if (StaticErrorsChanged != null)
            {
                StaticErrorsChanged(null, new DataErrorsChangedEventArgs(prop));
            }
        }
        #endregion
        #region Modify Multiple Register Members
        // Change state values
        public static ChangeState ModifyMultipleNameChange
        {
            // Whether Modify Multiple changes the registers' names. The matching value fields
            // further down hold the name that is applied.
            get { return _modifyMultipleNameChange; }
            set
            {
                _modifyMultipleNameChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleNameChange");
            }
        }
        public static ChangeState ModifyMultipleRegisterGroupChange
        {
            get { return _modifyMultipleRegisterGroupChange; }
            set
            {
                _modifyMultipleRegisterGroupChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleRegisterGroupChange");
            }
        }

        public static ChangeState ModifyMultipleConstantOrTimerChange
        {
            get { return _modifyMultipleConstantOrTimerChange; }
            set
            {
                _modifyMultipleConstantOrTimerChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleConstantOrTimerChange");
            }
        }

        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the units of the registers.
        /// </summary>
        public static ChangeState ModifyMultipleUnitsChange
        {
            get { return _modifyMultipleUnitsChange; }
            set
            {
                _modifyMultipleUnitsChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleUnitsChange");
            }
        }

        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the sign type of the registers.
        /// </summary>
        public static ChangeState ModifyMultipleSignChange
        {
            get { return _modifyMultipleSignChange; }
            set
            {
                _modifyMultipleSignChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleSignChange");
            }
        }
        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the scaling of the registers.
        /// </summary>
        public static ChangeState ModifyMultipleScalingChange
        {
            get { return _modifyMultipleScalingChange; }
            set
            {
                _modifyMultipleScalingChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleScalingChange");
            }
        }
        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the LCD permissions of the registers.
        /// </summary>
        public static ChangeState ModifyMultipleLCDChange
        {
            get { return _modifyMultipleLCDChange; }
            set
            {
                _modifyMultipleLCDChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleLCDChange");
            }
        }

        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the cloud settings of the registers.
        /// </summary>
        public static ChangeState ModifyMultipleCloudSettingsChange
        {
            get { return _modifyCloudSettingsChange; }
            set
            {
                _modifyCloudSettingsChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleCloudSettingsChange");
            }
        }
        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the SD card logging of the registers.
        /// </summary>
        public static ChangeState ModifyMultipleSDLoggingChange
        {
            get { return _modifyMultipleSDLoggingChange; }
            set
            {
                _modifyMultipleSDLoggingChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleSDLoggingChange");
            }
        }

        public static ChangeState ModifyMultipleProtocolIOChange
        {
            get { return _modifyMultipleProtocolIOChange; }
            set
            {
                _modifyMultipleProtocolIOChange = value;
                NotifyStaticPropertyChanged("ModifyMultipleProtocolIOChange");
            }
        }

        /// <summary>
        /// Whether Modify Multiple sets, defaults or leaves unchanged the Push MQTT setting of the registers.
        /// </summary>
        public ChangeState ModifyMultiplePushMQTTChange
        {
            get { return _modifyMultiplePushMQTTChange; }
            set
            {
                _modifyMultiplePushMQTTChange = value;
                NotifyPropertyChanged("ModifyMultiplePushMQTTChange");
            }
        }
        public ChangeState ModifyMultiplePushGroupMQTTChange
        {
            get { return _modifyMultiplePushGroupMQTTChange; }
            set
            {
                _modifyMultiplePushGroupMQTTChange = value;
                NotifyPropertyChanged("ModifyMultiplePushGroupMQTTChange");
            }
        }
        public ChangeState ModifyMultipleScaleOffsetMQTTChange
        {
            get { return _modifyMultipleScaleOffsetMQTTChange; }
            set
            {
                _modifyMultipleScaleOffsetMQTTChange = value;
                NotifyPropertyChanged("ModifyMultipleScaleOffsetMQTTChange");
            }
        }
        public ChangeState ModifyMultiplePublishOnChangeMQTTChange
        {
            get { return _modifyMultiplePublishOnChangeMQTTChange; }
            set
            {
                _modifyMultiplePublishOnChangeMQTTChange = value;
                NotifyPropertyChanged("ModifyMultiplePublishOnChangeMQTTChange");
            }
        }



        private static ChangeState _modifyMultipleNameChange;
        private static ChangeState _modifyMultipleRegisterGroupChange;
        private static ChangeState _modifyMultipleConstantOrTimerChange;
        private static ChangeState _modifyMultipleUnitsChange;
        private static ChangeState _modifyMultipleSignChange;
        private static ChangeState _modifyMultipleScalingChange;
        private static ChangeState _modifyMultipleLCDChange;
        private static ChangeState _modifyCloudSettingsChange;
        private static ChangeState _modifyMultipleSDLoggingChange;
        private static ChangeState _modifyMultipleProtocolIOChange;

        /// <summary>
        /// These four fields are static, but their properties are instance members that raise the
        /// instance PropertyChanged. The value is therefore shared by every instance, while only
        /// the instance whose setter ran raises a notification.
        /// </summary>
        private static ChangeState _modifyMultiplePushMQTTChange;
        private static ChangeState _modifyMultiplePushGroupMQTTChange;
        private static ChangeState _modifyMultipleScaleOffsetMQTTChange;
        private static ChangeState _modifyMultiplePublishOnChangeMQTTChange;
        // Name
        /// <summary>
        /// Name Modify Multiple gives the registers. Illegal characters add a validation error.
        /// </summary>
        public static string ModifyMultipleName
        {
            get { return _modifyMultipleName; }
            set
            {
                _modifyMultipleName = value;
                ModifyMultipleNameChanged(value);
                NotifyStaticPropertyChanged("ModifyMultipleName");
            }
        }
        public static bool ModifyMultipleIncrementName
        {
            get { return _modifyMultipleIncrementName; }
            set
            {
                _modifyMultipleIncrementName = value;
                NotifyStaticPropertyChanged("ModifyMultipleIncrementName");
            }
        }

        public static int ModifyMultipleNameIncrementStart
        {
            get { return _modifyMultipleNameIncrementStart; }
            set
            {
                _modifyMultipleNameIncrementStart = value;
                NotifyStaticPropertyChanged("ModifyMultipleNameIncrementStart");
            }
        }
        private static void ModifyMultipleNameChanged(string newValue)
        {
            // For each non-null value, the 'Invalid name' error is removed first and added again
            // only if the new text fails the character check, so at most one copy is held.
            // ModifyMultipleNameError tracks the same state for derived view models. A null value
            // leaves any earlier error in place.
            if(newValue != null)
            {
                if (ErrorCollection != null && ErrorCollection.Count > 0 && ErrorCollection.ContainsKey("ModifyMultipleName"))
                {
                    RemoveStaticError("ModifyMultipleName", NameError);
                    ModifyMultipleNameError = false;
                }

                if (!DXMConfigUtilities.LegalCharacters(newValue))
                {
                    AddStaticError("ModifyMultipleName", NameError, false);
                    ModifyMultipleNameError = true;
                }
            }
            
        }
        private static string _modifyMultipleName;
        private static bool _modifyMultipleIncrementName;
        private static int _modifyMultipleNameIncrementStart;

        // Tag
        public static string ModifyMultipleTag
        {
            get { return _modifyMultipleTag; }
            set
            {
                _modifyMultipleTag = value;
                ModifyMultipleTagChanged(value);
                NotifyStaticPropertyChanged("ModifyMultipleTag");
            }
        }
        private static void ModifyMultipleTagChanged(string newValue)
        {
            // Same validation as the name field, under the ModifyMultipleTag key and its own error
            // flag.
            if (newValue != null)
            {
                if (ErrorCollection != null && ErrorCollection.Count > 0 && ErrorCollection.ContainsKey("ModifyMultipleTag"))
                {
                    RemoveStaticError("ModifyMultipleTag", NameError);
                    ModifyMultipleTagError = false;
                }

                if (!DXMConfigUtilities.LegalCharacters(newValue))
                {
                    AddStaticError("ModifyMultipleTag", NameError, false);
                    ModifyMultipleTagError = true;
                }
            }
            
        }
        private static string _modifyMultipleTag;

        public static LocalRegister.ConstantOrCounter ModifyMultipleConstantOrCounterSelection
        {
            get { return _modifyMultipleConstantOrCounterSelection; }
            set
            {
                _modifyMultipleConstantOrCounterSelection = value;
                NotifyStaticPropertyChanged("ModifyMultipleConstantOrCounterSelection");
            }
        }

        public static LocalRegister.CounterValues ModifyMultipleSelectedCounterValue
        {
            get { return _modifyMultipleSelectedCounterValue; }
            set
            {
                _modifyMultipleSelectedCounterValue = value;
                NotifyStaticPropertyChanged("ModifyMultipleSelectedCounterValue");
            }
        }
        // Units
        /// <summary>
        /// Units Modify Multiple gives the registers. Illegal characters add a validation error.
        /// </summary>
        public static string ModifyMultipleUnits
        {
            get { return _modifyMultipleUnits; }
            set
            {
                _modifyMultipleUnits = value;
                ModifyMultipleUnitsChanged(value);
                NotifyStaticPropertyChanged("ModifyMultipleUnits");
            }
        }
        private static void ModifyMultipleUnitsChanged(string newValue)
        {
            // Same validation as the name field, under the ModifyMultipleUnits key and its own
            // error flag.
            if(newValue != null)
            {
                if (ErrorCollection != null && ErrorCollection.Count > 0 && ErrorCollection.ContainsKey("ModifyMultipleUnits"))
                {
                    RemoveStaticError("ModifyMultipleUnits", NameError);
                    ModifyMultipleUnitsError = false;
                }


                if (!DXMConfigUtilities.LegalCharacters(newValue))
                {
                    AddStaticError("ModifyMultipleUnits", NameError, false);
                    ModifyMultipleUnitsError = true;
                }
            }
            
        }
        private static string _modifyMultipleUnits;

        // Sign Selections
        /// <summary>
        /// Sign type index Modify Multiple gives the registers.
        /// </summary>
        public static int ModifyMultipleSignTypeIndex
        {
            get { return _modifyMultipleSignedIndex; }
            set
            {
                _modifyMultipleSignedIndex = value;
                NotifyStaticPropertyChanged("ModifyMultipleSignTypeIndex");
            }
        }
        private static int _modifyMultipleSignedIndex;

        // Scaling
        /// <summary>
        /// Scale operation Modify Multiple gives the registers, with ModifyMultipleScaleValue and ModifyMultipleScaleOffset.
        /// </summary>
        public static LocalRegister.ScaleOperation ModifyMultipleScaleOperation
        {
            get { return _modifyMultipleScaleOperation; }
            set
            {
                _modifyMultipleScaleOperation = value;
                NotifyStaticPropertyChanged("ModifyMultipleScaleOperation");
            }
        }
        public static double ModifyMultipleScaleValue
        {
            get { return _modifyMultipleScaleValue; }
            set
            {
                _modifyMultipleScaleValue = value;
                NotifyStaticPropertyChanged("ModifyMultipleScaleValue");
            }
        }
        public static double ModifyMultipleScaleOffset
        {
            get { return _modifyMultipleScaleOffset; }
            set
            {
                _modifyMultipleScaleOffset = value;
                NotifyStaticPropertyChanged("ModifyMultipleScaleOffset");
            }
        }

        // LCD Perms
        /// <summary>
        /// LCD permissions Modify Multiple gives the registers.
        /// </summary>
        public static LocalRegister.Perms ModifyMultipleLCDPerms
        {
            get { return _modifyMultipleLCDPerms; }
            set
            {
                _modifyMultipleLCDPerms = value;
                NotifyStaticPropertyChanged("ModifyMultipleLCDPerms");
            }
        }

        // Cloud Perms
        /// <summary>
        /// Cloud settings Modify Multiple gives the registers.
        /// </summary>
        public static LocalRegister.CyclicPushAndPerms ModifyMultipleCloudSettings
        {
            get { return _modifyMultipleCloudSettings; }
            set
            {
                _modifyMultipleCloudSettings = value;
                NotifyStaticPropertyChanged("ModifyMultipleCloudSettings");
            }
        }

        // SD Logging
        /// <summary>
        /// SD card logging setting Modify Multiple gives the registers.
        /// </summary>
        public static LocalRegister.LogValue ModifyMultipleLogValues
        {
            get { return _modifyMultipleLogValues; }
            set
            {
                _modifyMultipleLogValues = value;
                NotifyStaticPropertyChanged("ModifyMultipleLogValues");
            }
        }

        public static LocalRegister.ProtocolIO ModifyMultipleProtocolIO
        {
            get { return _modifyMultipleProtocolIO; }
            set
            {
                _modifyMultipleProtocolIO = value;
                NotifyStaticPropertyChanged("ModifyMultipleProtocolIO");
            }
        }

        /// <summary>
        /// Result message of the last Modify Multiple action. Setting it also restarts the status text timer, if any, with the long interval.
        /// </summary>
        public static string ModifyMultipleStatusString
        {
            get { return _modifyMultipleStatusString; }
            set
            {
                _modifyMultipleStatusString = value;
                NotifyStaticPropertyChanged("ModifyMultipleStatusString");
                ShowMultipleStatusString();
            }
        }

        public static void ShowMultipleStatusString()
        {
            // Like the display step of AddToAppWatcher, but it always uses the eight-second
            // interval and leaves the status text unchanged. It does nothing before the timer has
            // been created.
            if (_statusTextUpdateTimer != null)
            {
                _statusTextUpdateTimer.Stop();
                StatusTextFadeOutIndicator = false;
                _statusTextUpdateTimer.Interval = longTimeSpan;
                StatusTextFadeOutIndicator = true;
                _statusTextUpdateTimer.Start();
            }
        }
        /// <summary>
        /// Display times for the status timer: two seconds for ordinary messages, eight for Persist
        /// and Modify Multiple messages.
        /// </summary>
        protected static TimeSpan shortTimeSpan = new TimeSpan(0, 0, 2);
        protected static TimeSpan longTimeSpan = new TimeSpan(0, 0, 8);

        private static LocalRegister.CounterValues _modifyMultipleSelectedCounterValue;

        private static LocalRegister.ConstantOrCounter _modifyMultipleConstantOrCounterSelection;
        private static string _modifyMultipleStatusString;
        private static LocalRegister.ScaleOperation _modifyMultipleScaleOperation;
        private static double _modifyMultipleScaleValue;
        private static double _modifyMultipleScaleOffset;
        public static LocalRegister.Perms _modifyMultipleLCDPerms;
        private static LocalRegister.CyclicPushAndPerms _modifyMultipleCloudSettings;
        private static LocalRegister.LogValue _modifyMultipleLogValues;
        private static LocalRegister.ProtocolIO _modifyMultipleProtocolIO;
        /// <summary>
        /// Flags that mirror whether the 'Invalid name' error is currently present for the name,
        /// tag and units fields.
        /// </summary>
        protected static bool ModifyMultipleNameError = false;
        protected static bool ModifyMultipleTagError = false;
        protected static bool ModifyMultipleUnitsError = false;

        /// <summary>
        /// A single message text for the name, tag and units fields, so RemoveStaticError finds it
        /// again by value.
        /// </summary>
        private static string NameError
        {
            get { return "Invalid name"; }
        }
        #endregion
        #region Menu Bar Members
        /// <summary>
        /// Last boot-file path chosen for opening or downloading. The next download dialog starts
        /// from this name.
        /// </summary>
        protected static string BootFile
        {
            get; set;
        }        

        /// <summary>
        /// Page that wraps all SettingsVM controls, to enable linked tab order 
        /// between devices with different setting viewers
        /// </summary>
        public static int SettingsTabIndex
        {
            get
            {
                // Without a device view model, this reads 0 and writes are dropped but still
                // announced. Otherwise it reads and writes the 'Settings' entry of the view
                // model's SubTabIndices.
                if (CurrentDeviceVM == null)
                {
                    return 0;
                }
                return CurrentDeviceVM.SubTabIndices["Settings"];
            }
            set
            {
                if (CurrentDeviceVM != null)
                {
                    CurrentDeviceVM.SubTabIndices["Settings"] = value;
                }
                NotifyStaticPropertyChanged("SettingsTabIndex");
            }
        }

        protected void NewFileAction()
        {
            // Overload for commands; it always offers to save unsaved edits first.
            NewFileAction(true);
        }

        protected void NewFileAction(bool showUnsavedWarning)
        {
            // When there are unsaved edits and prompting is on, offers a save: to the current file
            // if it has a name, otherwise through Save As. If the save result is not Success, it
            // asks whether to discard the edits. It then clears ConfigFile, refreshes the register
            // views and log items, resets change tracking, and loads the stock file for a subtype
            // that has one. Passing false skips the save offer and discards the edits.
            bool dialogResult = true;
            if (ConfigFileStatus.HasFlag(ConfigFileState.UnSaved) && showUnsavedWarning)
            {
                if (ConfigFileStatus.HasFlag(ConfigFileState.Named))
                {
                    SaveAction(true);
                }
                else
                {
                    SaveAndAddFileNameAction(true);
                }

                if (SaveXMLResult != XMLSaveLoadResult.Success)
                {
                    dialogResult = (MessageBox.Show("Failed to save current configuration. Create new configuration anyway? (This will overwrite unsaved changes.)", "Failed File Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
                }
            }
            if (dialogResult)
            {
                ConfigFile.Clear();
                CurrentDeviceVM.RefreshAllRegisterViews(null);

                // vRegisters that are visible on home page need to be refreshed.  This is mostly TDM/control configurators.
                foreach (LogFileFix logItem in CurrentDeviceVM.LogFileFixDict.Values)
                {
                    logItem.FireAll();
                }

                ConfigFile.ResetChangedHandler();
                // Raising PushMethod and ProfinetEnabled makes the views bound to them read the
                // cleared configuration again.
                ConfigFile.ExternalCommsFile.OnPropertyChanged("PushMethod");
                CurrentDeviceVM.NotifyPropertyChanged("ProfinetEnabled");
                SaveFileName = string.Empty;

                // Dispatcher.Invoke runs the status update on the UI thread, directly when the
                // caller is already on that thread.
                Application.Current.Dispatcher.Invoke(() => AddToAppWatcher("Created new configuration", DisplayStatus.Success, AppwatcherDisplay.ShowOnMain));
                if (CurrentDeviceVM.DXMSubtype != DeviceVM.DXMSubtypeOption.None && CurrentDeviceVM.ActiveStockConfiguration != null)
                {
                    // The stock file is loaded by path into the cleared configuration, and
                    // UpdateDataStoresBasedOnRegisters runs only when that load succeeds.
                    if(LoadXMLHandleDeprecation(CurrentDeviceVM.ActiveStockConfiguration.ConfigFilePath, out string unusedModelName, new Progress<string>(x => ApplicationLog.Add(x))) == XMLSaveLoadResult.Success)
                    {
                        if (CurrentDeviceVM.ActiveStockConfiguration != null)
                        {
                            ConfigFile.UpdateDataStoresBasedOnRegisters();
                        }
                        SendSentryEvent($"Create new Xml file; Load stock Xml for DXM subtype: {CurrentDeviceVM.DXMSubtype.ToString()}");
                    }
                    else
                    {
                        SendSentryEvent($"Create new Xml file; Failed to load stock Xml for DXM subtype: {CurrentDeviceVM.DXMSubtype.ToString()}");
                    }
                }
                else
                {
                    SendSentryEvent("Create new Xml file");
                }
            }
        }
        protected void OpenFileAction(object obj)
        {
            // Command entry point. A non-null parameter is converted with Convert.ToBoolean to say
            // whether this is a boot file; null means an ordinary open.
            OpenFileAction(obj != null ? Convert.ToBoolean(obj) : false);
        }
        protected bool OpenFileAction(bool isBootFile = false, string pathAndFileName = "")
        {
            // Offers to save unsaved edits, as NewFileAction does. It then takes the given path or
            // asks for one with a dialog, loads it into ConfigFile and refreshes the device view.
            // It returns true only for Success or Success_OldConfigFormat, which
            // UploadBootFileFunc relies on before sending. A telemetry event with the rule counts
            // is sent on every path, including when the user cancels.
            bool openedFile = false;
            string sentryStatusMsg = "Successfully opened Xml file.";
            string sentryFilename = string.Empty;
            bool dialogResult = true;
            if (ConfigFileStatus.HasFlag(ConfigFileState.UnSaved))
            {
                if (ConfigFileStatus.HasFlag(ConfigFileState.Named))
                {
                    SaveAction(true);
                }
                else
                {
                    SaveAndAddFileNameAction(true);
                }
                if (SaveXMLResult != XMLSaveLoadResult.Success)
                {
                    dialogResult = (MessageBox.Show("Failed to save current configuration. Open file anyway? (This will overwrite unsaved changes.)", "Failed File Save", MessageBoxButton.YesNo) == MessageBoxResult.Yes);
                }
            }
            if (dialogResult)
            {
                if (string.IsNullOrEmpty(pathAndFileName))
                {
                    OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog()
                    {
                        DefaultExt = "*.xml",
                        Filter = "XML (*.xml)|*.xml",
                        Title = "Load configuration file"
                    };

                    // For boot files with a current file, the dialog is seeded with that file's
                    // path and name.
                    if (isBootFile && !string.IsNullOrWhiteSpace(SaveFileName) && !string.IsNullOrWhiteSpace(SaveFileFullPath))
                    {
                        dlg.InitialDirectory = Path.GetFullPath(SaveFileFullPath);
                        dlg.FileName = Path.GetFileName(SaveFileName);
                    }

                    // Show open file dialog box

                    if (dlg.ShowDialog() == true)
                    {
                        pathAndFileName = dlg.FileName;
                    }


                }

                if (!string.IsNullOrEmpty(pathAndFileName))
                {

                    sentryFilename = pathAndFileName;
                    if (isBootFile)
                    {
                        BootFile = pathAndFileName;
                    }

                    string deviceModelName = string.Empty;
                    // The file name, not the folder, must pass the filename character check.
                    // Otherwise nothing is loaded, the result is Fail, and a message explains why.
                    if (DXMConfigUtilities.LegalCharacters(System.IO.Path.GetFileName(pathAndFileName), DXMConfigUtilities.CharactersToCheck.FileName))
                    {
                        ApplicationLog.Add(string.Format("Opening: {0}, {1}", Path.GetFileName(pathAndFileName), DateTime.Now.ToString("MM/dd HH:mm:ss")));
                        // SaveXMLResult is shared with the save routines; here it holds the load
                        // result that drives the switch below.
                        SaveXMLResult = LoadXMLHandleDeprecation(pathAndFileName, out deviceModelName, new Progress<string>(x => ApplicationLog.Add(x)));

                        ConfigFile.ExternalCommsFile.OnPropertyChanged("PushMethod");
                        CurrentDeviceVM.NotifyPropertyChanged("ProfinetEnabled");
                        // After a load, the device view model rebuilds its register, weekly event
                        // and holiday command, and packet format state from the new ConfigFile.
                        // The device download paths repeat the same sequence.
                        CurrentDeviceVM.FileLoadedRegistersHandler();
                        CurrentDeviceVM.AssignWeeklyEventHolidayCommands(-1);
                        CurrentDeviceVM.PacketFormatChanged();

                        ConfigFile.ResetChangedHandler();
                    }
                    else
                    {
                        ApplicationLog.Add(string.Format("Invalid Filename: {0}", Path.GetFileName(pathAndFileName)));
                        SaveXMLResult = XMLSaveLoadResult.Fail;
                        MessageBox.Show("Invalid filename: Filename can only contain alphanumeric characters.", "Failed to Open File");
                    }
                    
                    string openfiletext         = "";
                    DisplayStatus openfilestatus= DisplayStatus.Info;
                    switch (SaveXMLResult)
                    {
                        case XMLSaveLoadResult.Success:
                        case XMLSaveLoadResult.Success_OldConfigFormat:
                            if (CurrentDeviceVM.ActiveStockConfiguration != null)
                            {
                                ConfigFile.UpdateDataStoresBasedOnRegisters();
                            }
                            // The name is cut from pathAndFileName at the last backslash of
                            // ConfigFile.CurrentSaveFile, so both strings are expected to hold the
                            // same path; for example, C:\cfg\a.xml gives a.xml.
                            SaveFileName        = pathAndFileName.Substring(ConfigFile.CurrentSaveFile.LastIndexOf('\\') + 1);
                            SaveFileFullPath    = pathAndFileName;
                            openfiletext        = "File loaded";
                            openfilestatus      = DisplayStatus.Success;
                            openedFile          = true;

                            NotifyStaticPropertyChanged("EIPInputs");
                            NotifyStaticPropertyChanged("EIPOutputs");

                            CurrentDeviceVM.SetupRegisterView();
                            if (ConfigFile.ExternalCommsFile.MainHTTPPush.EnabledPT != 0) // 0: no push type (Ethernet is 1, Cell 2)
                            {
                                // With a push type enabled, a view showing main tab 4 and settings
                                // sub-tab 2 is moved to sub-tab 3.
                                if (CurrentDeviceVM.MainTabIndex == 4 && SettingsTabIndex == 2)
                                {
                                    SettingsTabIndex = 3;
                                }
                            }
                            
                            if (SaveXMLResult == XMLSaveLoadResult.Success_OldConfigFormat)
                            {
                                // Accepting the upgrade calls SaveAction(false), which writes back
                                // to the path just loaded without asking again.
                                if (MessageBox.Show("The loaded configuration file was created using an older version of the DXM Configuration Software and its formatting is out of date." + Environment.NewLine + Environment.NewLine + "This file can be automatically upgraded to the latest format. Upgrade file?", "Old Configuration File Format", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {
                                    SaveAction(false);
                                }
                            }
                            break;
                        case XMLSaveLoadResult.Fail_DeviceModelMismatch:
                            openfiletext        = "DXM model mismatch";
                            openfilestatus      = DisplayStatus.Error;
                            string modelString  = CurrentDeviceVM.DeviceModelName;
                            // The mismatch message names the subtype's description when a subtype
                            // is set, and the model name otherwise.
                            if (CurrentDeviceVM.DXMSubtype != DeviceVM.DXMSubtypeOption.None)
                            {
                                modelString = CurrentDeviceVM.DXMSubtype.AsString(EnumFormat.Description);
                            }

                            MessageBox.Show("Error opening XML file: This file contains elements that are not compatible with " + modelString + " devices. To open it, select an appropriate device on the Model Selection screen.");
                            sentryStatusMsg = "DXM model mismatch. Selected model: " + CurrentDeviceVM.DeviceModelName + " XML model: " + deviceModelName;
                            break;
                        case XMLSaveLoadResult.Fail:
                        default:
                            openfiletext    = "Failed XML load";
                            openfilestatus  = DisplayStatus.Error;
                            sentryStatusMsg = "Failed to open XML file.";
                            break;
                    }

                    // vRegisters that are visible on home page need to be refreshed.  This is mostly TDM/control configurators.
                    foreach (var logItem in CurrentDeviceVM.LogFileFixDict.Values)
                    {
                        logItem.FireAll();
                    }

                    AddToAppWatcher(openfiletext, openfilestatus, AppwatcherDisplay.ShowOnMain);
                }
                else
                {
                    AddToAppWatcher("User cancelled XML selection", DisplayStatus.Info, AppwatcherDisplay.ShowOnMain);
                    sentryStatusMsg = "User cancelled XML selection.";
                }
            }

            // Needs CurrentDeviceVM and ConfigFile to be set. It counts the rule collections of
            // whatever configuration is current after the attempt.
            SendSentryEvent("Open Xml file",
                    new Dictionary<string, string>()
                    {
                        { "XmlFile_OpenStatus", sentryStatusMsg },
                        { "XmlFile_OpenFilename", sentryFilename },
                        { "DeviceVM_Type", CurrentDeviceVM.GetType().ToString() },
                        { "LocalRegistersInUse", CurrentDeviceVM.LocalRegistersInUse.Count.ToString()},
                        { "Threshold_Rules", ConfigFile.ActionRuleFile.ThresholdRules.Count.ToString()},
                        { "RegisterCopy_Rules", ConfigFile.ActionRuleFile.CopyRules.Count.ToString() },
                        { "MathLogic_Rules", ConfigFile.ActionRuleFile.MathLogicRules.Count.ToString() },
                        { "ControlLogic_Rules", ConfigFile.ActionRuleFile.ControlRules.Count.ToString() },
                        { "Trending_Rules", ConfigFile.ActionRuleFile.TrendRules.Count.ToString() },
                        { "Trackers_Rules", ConfigFile.ActionRuleFile.TrackerRules.Count.ToString() },
                        { "Decoder_Rules", ConfigFile.ActionRuleFile.DecoderRules.Count.ToString() },
                        { "RTU_Read_Rules", ConfigFile.RTUMapFile.ReadMaps.Count.ToString() },
                        { "RTU_Write_Rules", ConfigFile.RTUMapFile.WriteMaps.Count.ToString() },
                        { "ModbusTCP_Read_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count.ToString() },
                        { "ModbusTCP_Write_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count.ToString() },
                        { "CAN_Read_Rules", ConfigFile.RTUMapFile.J1939ReadRules.Count.ToString() },
                        { "CAN_Write_Rules", ConfigFile.RTUMapFile.J1939WriteRules.Count.ToString() }
                    });
            return openedFile;
        }

        /// <summary>
        /// Result of the most recent load or save. NewFileAction and OpenFileAction read it
        /// straight after calling SaveAction or SaveAndAddFileNameAction to decide whether to go
        /// on. The save methods set it to the enum's zero value first, so a declined save leaves
        /// that value rather than an older result.
        /// </summary>
        private static XMLSaveLoadResult SaveXMLResult
        { get; set; }

        protected static void SaveAndAddFileNameAction(object obj)
        {
            // Save As. A parameter of true asks 'Save changes?' first, false skips saving
            // entirely, and null or any other value goes straight to the dialog. The name must
            // pass the character check and the path must not lie inside the Resources folder;
            // otherwise the result is Fail and a message is shown. A failed save shows the last
            // application log line, or 'Failed XML save' when the log is empty.
            int intTemp = CurrentDeviceVM.MainTabIndex;
            CurrentDeviceVM.MainTabIndex = 0;
            CurrentDeviceVM.MainTabIndex = intTemp;
            CurrentDeviceVM.DeselectBlankNotifications();
            string sentryStatusMsg      = "Successfully saved Xml file.";
            string sentryFilename       = string.Empty;

            
            bool confirm = true;
            
            SaveXMLResult = 0;

            if (obj != null && obj is bool && (bool)obj)
            {
                confirm = MessageBox.Show(string.Format("Configuration file has unsaved changes.{0}{0}Save changes?", Environment.NewLine), "Configuration file has unsaved changes", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            }
            else if (obj is bool && !(bool)obj)
            {
                confirm = false;
            }

            if (confirm == true)
            {
                SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
                {
                    FileName            = !string.IsNullOrWhiteSpace(SaveFileName) ? SaveFileName : Path.GetFileName("DXMConfig.xml"),
                    DefaultExt          = "*.xml",
                    Filter              = "XML (*.xml)|*.xml",
                    Title               = "Save configuration file",
                    ValidateNames       = true,
                    CheckPathExists     = true
                };



                // Show save file dialog box
                bool? result = dlg.ShowDialog();
                string fileName             = dlg.FileName;

                if (result == true)
                {
                    sentryFilename = fileName;
                    Assembly theAssembly = Assembly.GetExecutingAssembly();
                    Tuple<string, Version> MainApplicationSentryInfo = new Tuple<string, Version>(theAssembly.GetName().Name, theAssembly.GetName().Version);

                    if (!DXMConfigUtilities.LegalCharacters(System.IO.Path.GetFileName(fileName), DXMConfigUtilities.CharactersToCheck.FileName))
                    {
                        SaveXMLResult = XMLSaveLoadResult.Fail;
                        MessageBox.Show("Invalid filename: Filename can only contain alphanumeric characters.", "Failed to Save File");
                    }
                    else if (PathContainsApplicationResourcesDirectory(fileName))
                    {
                        SaveXMLResult = XMLSaveLoadResult.Fail;
                        MessageBox.Show("Invalid file path: Cannot save within this application's stock configuration file directories.", "Failed to Save File");
                    }
                    else
                    {
                        SaveXMLResult = ConfigFile.SaveXML(fileName, MainApplicationSentryInfo, new Progress<string>(x => ApplicationLog.Add(x)));
                    }


                    string savefiletext         = "";
                    DisplayStatus savefilestatus= DisplayStatus.Info;
                    switch (SaveXMLResult)
                    {
                        case XMLSaveLoadResult.Success:
                            // Only a plain Success renames SaveFileName; on save,
                            // Success_OldConfigFormat is reported as an error.
                            SaveFileName = fileName.Substring(ConfigFile.CurrentSaveFile.LastIndexOf('\\') + 1);
                            savefiletext = "File saved";
                            savefilestatus = DisplayStatus.Success;
                            break;
                        case XMLSaveLoadResult.Success_OldConfigFormat:
                        case XMLSaveLoadResult.Fail_UnableToOpen:
                        case XMLSaveLoadResult.Fail_DeviceModelMismatch:
                        case XMLSaveLoadResult.Fail:
                        default:
                            if (ApplicationLog != null && ApplicationLog.Count > 0)
                            {
                                savefiletext = ApplicationLog.Last();
                            }
                            else
                            {
                                savefiletext = "Failed XML save";
                            }
                            savefilestatus  = DisplayStatus.Error;
                            sentryStatusMsg = "Failed to save Xml file.";
                            break;
                    }
                    AddToAppWatcher(savefiletext, savefilestatus, AppwatcherDisplay.ShowOnMain);

                    SendSentryEvent("Save As Xml file",
                    new Dictionary<string, string>()
                    {
                        { "XmlFile_SaveStatus", sentryStatusMsg },
                        { "XmlFile_SaveFilename", sentryFilename },
                        { "DeviceVM_Type", CurrentDeviceVM.GetType().ToString() },
                        { "LocalRegistersInUse", CurrentDeviceVM.LocalRegistersInUse.Count.ToString()},
                        { "Threshold_Rules", ConfigFile.ActionRuleFile.ThresholdRules.Count.ToString()},
                        { "RegisterCopy_Rules", ConfigFile.ActionRuleFile.CopyRules.Count.ToString() },
                        { "MathLogic_Rules", ConfigFile.ActionRuleFile.MathLogicRules.Count.ToString() },
                        { "ControlLogic_Rules", ConfigFile.ActionRuleFile.ControlRules.Count.ToString() },
                        { "Trending_Rules", ConfigFile.ActionRuleFile.TrendRules.Count.ToString() },
                        { "Trackers_Rules", ConfigFile.ActionRuleFile.TrackerRules.Count.ToString() },
                        { "RTU_Read_Rules", ConfigFile.RTUMapFile.ReadMaps.Count.ToString() },
                        { "RTU_Write_Rules", ConfigFile.RTUMapFile.WriteMaps.Count.ToString() },
                        { "ModbusTCP_Read_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count.ToString() },
                        { "ModbusTCP_Write_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count.ToString() },
                        { "CAN_Read_Rules", ConfigFile.RTUMapFile.J1939ReadRules.Count.ToString() },
                        { "CAN_Write_Rules", ConfigFile.RTUMapFile.J1939WriteRules.Count.ToString() }
                    });
                }
                
            }
        }
        protected static void SaveAction(object obj)
        {
            // Saves to ConfigFile.CurrentSaveFile, asking first when the parameter is true. A
            // configuration without a file name is passed to SaveAndAddFileNameAction(null), which
            // opens the dialog without asking, and this method then stops. A path inside the
            // Resources folder is refused with a message. Unlike Save As, this does not change
            // SaveFileName.
            int intTemp = CurrentDeviceVM.MainTabIndex;
            CurrentDeviceVM.MainTabIndex = 0;
            CurrentDeviceVM.MainTabIndex = intTemp;
            CurrentDeviceVM.DeselectBlankNotifications();
            string sentryStatusMsg  = "Successfully saved Xml file.";
            string sentryFilename   = string.Empty;
            bool confirm            = true;
            SaveXMLResult           = 0;

            if (obj != null && obj is bool && (bool)obj)
            {
                confirm = MessageBox.Show(string.Format("Configuration file has unsaved changes.{0}{0}Save changes?", Environment.NewLine), "Configuration file has unsaved changes", MessageBoxButton.YesNo) == MessageBoxResult.Yes;
            }

            string localSaveFile   = ConfigFile.CurrentSaveFile;
            if (string.IsNullOrWhiteSpace(ConfigFile.CurrentSaveFile))
            {
                SaveAndAddFileNameAction(null);
                confirm = false;
            }
            else if (confirm && PathContainsApplicationResourcesDirectory(localSaveFile))
            {
                confirm = false;
                MessageBox.Show("Invalid file path: Cannot save within this application's stock configuration file directories.", "Failed to Save File");
            }

            if (confirm == true)
            {
                sentryFilename = localSaveFile;
                Assembly theAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                Tuple<string, Version> MainApplicationSentryInfo = new Tuple<string, Version>(theAssembly.GetName().Name, theAssembly.GetName().Version);
                SaveXMLResult   = ConfigFile.SaveXML(localSaveFile, MainApplicationSentryInfo, new Progress<string>(x => ApplicationLog.Add(x)));

                string savefiletext         = "";
                DisplayStatus savefilestatus= DisplayStatus.Info;
                switch (SaveXMLResult)
                {
                    case XMLSaveLoadResult.Success:
                        savefiletext = "File saved";
                        savefilestatus = DisplayStatus.Success;
                        break;
                    case XMLSaveLoadResult.Success_OldConfigFormat:
                    case XMLSaveLoadResult.Fail_UnableToOpen:
                    case XMLSaveLoadResult.Fail_DeviceModelMismatch:
                    case XMLSaveLoadResult.Fail:
                    default:
                        if (ApplicationLog != null && ApplicationLog.Count > 0)
                        {
                            savefiletext    = ApplicationLog.Last();
                        }
                        else
                        {
                            savefiletext    = "Failed XML save";
                        }
                        savefilestatus      = DisplayStatus.Error;
                        sentryStatusMsg     = "Failed to save Xml file.";
                        break;
                }
                AddToAppWatcher(savefiletext, savefilestatus, AppwatcherDisplay.ShowOnMain);
                SendSentryEvent("Save Xml file",
                    new Dictionary<string, string>()
                    {
                        { "XmlFile_SaveStatus", sentryStatusMsg },
                        { "XmlFile_SaveFilename", sentryFilename },
                        { "DeviceVM_Type", CurrentDeviceVM.GetType().ToString() },
                        { "LocalRegistersInUse", CurrentDeviceVM.LocalRegistersInUse.Count.ToString()},
                        { "Threshold_Rules", ConfigFile.ActionRuleFile.ThresholdRules.Count.ToString()},
                        { "RegisterCopy_Rules", ConfigFile.ActionRuleFile.CopyRules.Count.ToString() },
                        { "MathLogic_Rules", ConfigFile.ActionRuleFile.MathLogicRules.Count.ToString() },
                        { "ControlLogic_Rules", ConfigFile.ActionRuleFile.ControlRules.Count.ToString() },
                        { "Trending_Rules", ConfigFile.ActionRuleFile.TrendRules.Count.ToString() },
                        { "Trackers_Rules", ConfigFile.ActionRuleFile.TrackerRules.Count.ToString() },
                        { "RTU_Read_Rules", ConfigFile.RTUMapFile.ReadMaps.Count.ToString() },
                        { "RTU_Write_Rules", ConfigFile.RTUMapFile.WriteMaps.Count.ToString() },
                        { "ModbusTCP_Read_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count.ToString() },
                        { "ModbusTCP_Write_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count.ToString() },
                        { "CAN_Read_Rules", ConfigFile.RTUMapFile.J1939ReadRules.Count.ToString() },
                        { "CAN_Write_Rules", ConfigFile.RTUMapFile.J1939WriteRules.Count.ToString() }
                    });
            }
        }

        private static bool PathContainsApplicationResourcesDirectory(string filepath)
        {
            // A case-sensitive substring test on the raw path text. Appending an empty string
            // turns a null path into an empty one before Contains is called. For example, with the
            // application in C:\App, C:\App\Resources\x.xml matches.
            if (!string.IsNullOrWhiteSpace(ApplicationResourcesRootPath)) 
            { 
                var filepathAdj = filepath + "";
                return filepathAdj.Contains(ApplicationResourcesRootPath); 
            }
            return false;

        }
        #endregion
        #region Main Application Supporting Members and Classes

        /// <summary>
        /// Fixed record of one discovered device for the scan list. The broadcast path fills the
        /// serial number and version from the reply text, and the ping path from the device query.
        /// </summary>
        public class DXMFoundViaTCP
        {
            public string SerialNumber { get; private set; }
            public string ModelNumber { get; private set; }
            public Version FirmwareVersion { get; private set; }
            public string FirmwareNumber { get; private set; }
            public IPAddress IPAddress { get; private set; }
            public string MAC { get; private set; }
            public DXMPrefix DeviceModel { get; private set; }

            public DXMFoundViaTCP(string _serialNumberIn, string _modelNumberIn, Version _firmwareVersionIn, string _firmwareNumberIn, IPAddress _ipAddressIn, string _macIn, DXMPrefix _deviceModelIn)
            {
                SerialNumber        = _serialNumberIn;
                ModelNumber         = _modelNumberIn;
                FirmwareVersion     = _firmwareVersionIn;
                FirmwareNumber      = _firmwareNumberIn;
                IPAddress           = _ipAddressIn;
                MAC                 = _macIn;
                DeviceModel         = _deviceModelIn;
            }

            
        }

        /// <summary>
        /// Success shows a green status light, Error a red one, and Info a silver one.
        /// </summary>
        public enum DisplayStatus { Success, Info, Error }
        /// <summary>
        /// Inform only logs the message. ShowOnMain also shows it on the main status line for two
        /// seconds, and Persist for eight.
        /// </summary>
        public enum AppwatcherDisplay {Inform, ShowOnMain, Persist }
        /// <summary>
        /// AsyncDeviceChangeAdminPassCommands handles Remove on its own and treats every other
        /// value as set-or-change.
        /// </summary>
        public enum DevicePassword
        {
            [Description("Set/Change admin password")]
            Set,
            [Description("Remove admin password")]
            Remove
        }

        /// <summary>
        /// Opens a traffic window bound to TheSource, first closing the window this command opened
        /// last time, so each command instance has at most one window open. CanExecute needs
        /// ClassOwner to be set, and _cleaningup makes it false while the old window is closing.
        /// </summary>
        public class WatcherCommand : ICommand
        {
            public string WatcherTitle { get; set; }
            public AsyncObservableCollection<String> TheSource { get; set; }
            protected ListenerWindow _theWatcher { get; set; }
            public static Window ClassOwner { get; set; }
            protected bool _cleaningup { get; set; }
            public WatcherCommand()
               { }
            public virtual void Execute(object parameter)
            {
                _cleaningup = true;
                CommandManager.InvalidateRequerySuggested();
                if (_theWatcher != null)
                { _theWatcher.Close(); }
                _cleaningup = false;
                _theWatcher = new ListenerWindow()
                {
                    Title = WatcherTitle,
                    Owner = ClassOwner
                };


                _theWatcher.DataContext = new ListenerWindowVM(null, null, null)
                {
                    TransactionLog = TheSource
                };
                _theWatcher.Show();
                CommandManager.InvalidateRequerySuggested();
            }

            public virtual bool CanExecute(object parameter)
            {
                return !_cleaningup && ClassOwner != null;
            }


            /// <summary>
            /// CanExecuteChanged forwards to CommandManager.RequerySuggested, so calling
            /// InvalidateRequerySuggested is how these commands ask WPF to check CanExecute again.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }
        }
        public class SerialWatcherCommand : WatcherCommand
        {
            /// <summary>
            /// Serial pass-through watcher. Execute opens the listener through SubscribeAction
            /// before showing the window, then gives UnsubscribeAction, SendCommand and the comms
            /// object to the window's view model. It is available only while ValidSerialConnection
            /// is true, which Connect sets after a successful serial connect.
            /// </summary>
            private bool _validSerialConnection;
            private Action SubscribeAction { get; set; }
            private Action UnsubscribeAction { get; set; }
            private Action<string> SendCommand { get; set; }
            private CommsLibNetX.Comms Comms { get; set; }
            public SerialWatcherCommand(Action<string> sendcmd, Action subscribe, Action unsubscribe, CommsLibNetX.Comms comms)
            {
                SubscribeAction         = subscribe;
                UnsubscribeAction       = unsubscribe;
                SendCommand             = sendcmd;
                Comms                   = comms;
            }

            public bool ValidSerialConnection
            {
                get { return _validSerialConnection; }
                set
                {
                    // Every change asks WPF to check CanExecute again, so the watcher button
                    // enables or disables right away.
                    _validSerialConnection = value;
                    CommandManager.InvalidateRequerySuggested();
                }
            }


            public override bool CanExecute(object parameter)
            {
                return _validSerialConnection && base.CanExecute(parameter);
            }
            public override void Execute(object parameter)
            {
                _cleaningup = true;
                CommandManager.InvalidateRequerySuggested();
                if (_theWatcher != null)
                { _theWatcher.Close(); }
                _cleaningup = false;
                SubscribeAction();
                _theWatcher = new ListenerWindow()
                {
                    Title = WatcherTitle,
                    Owner = ClassOwner
                };

                _theWatcher.DataContext = new ListenerWindowVM(UnsubscribeAction, SendCommand, Comms)
                {
                    TransactionLog = TheSource
                };
                _theWatcher.Show();
                CommandManager.InvalidateRequerySuggested();
            }

            public void Subscribe()
            {
                // Subscribe and Unsubscribe are used by RebootDevice and DownloadBootFileFunc to
                // reattach the listener after device work. Both do nothing when no action was
                // given.
                if (SubscribeAction != null)
                {
                    SubscribeAction();
                }
            }
            public void Unsubscribe()
            {
                if (UnsubscribeAction != null)
                {
                    UnsubscribeAction();
                }
            }
        }
        /// <summary>
        /// Device command that lets one operation run at a time across the app through the static
        /// Caller slot. Execute claims Caller, swaps the button or menu text to 'Click to cancel',
        /// runs the delegate, and restores everything in finally. Pressing the same command again
        /// while it runs calls CancellationAction instead. CanExecute is true only when Connected
        /// is set and either no command or this one holds Caller, so every other device command is
        /// greyed out meanwhile.
        /// </summary>
        public class AsyncDeviceCommand : ICommand
        {
            /// <summary>
            /// Static settings shared by all instances: CancellationAction is what a second press
            /// triggers, and Connected gates CanExecute. Connect and its failure paths set
            /// Connected.
            /// </summary>
            public static Action CancellationAction { get; set; }
            public static bool Connected { get; set; }
            public static bool CommsAvailable { get; set; }
            public Action SetupProgBar { get; set; }
            public Action CleanupProgBar { get; set; }

            protected Func<Task> _Delegate;
            /// <summary>
            /// A single slot shared by every subclass; null means no device command is running.
            /// </summary>
            protected static AsyncDeviceCommand Caller { get; set; } = null;

            public AsyncDeviceCommand(Func<Task> executDelegate)
            {
                _Delegate = executDelegate;
            }

            public virtual async void Execute(object param)
            {
                // A press while a different command holds Caller does nothing. When the parameter
                // is a Button or MenuItem, its content or header is saved and replaced, then
                // restored in finally.
                if (Caller == null)
                {
                    Caller = this;
                    CommandManager.InvalidateRequerySuggested();
                    Button tcast = null;
                    MenuItem titem = null;
                    string prevContent = string.Empty;
                    if (param != null && param is Button)
                    {
                        tcast = param as Button;
                        prevContent = tcast.Content.ToString();
                        tcast.Content = CancelVerbiage;
                    }
                    if (param != null && param is MenuItem)
                    {
                        titem = param as MenuItem;
                        prevContent = titem.Header.ToString();
                        titem.Header = CancelVerbiage;
                    }


                    SetupProgBar?.Invoke();
                    // A failed run leaves the command ready for the next call.
                    try
                    {
                        await _Delegate();
                    }
                    finally
                    {
                        CleanupProgBar?.Invoke();

                        if (tcast != null)
                        {
                            tcast.Content = prevContent;
                        }
                        else if (titem != null)
                        {
                            titem.Header = prevContent;
                        }
                        Caller = null;
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
                else if (Caller == this)
                {
                    // CancellationAction is invoked without a null check, so it must be set before
                    // any command can be pressed a second time.
                    CancellationAction();
                }
            }

            public virtual bool CanExecute(object param)
            {
                // Disconnected means false for every instance. When connected, the result is true
                // when no command is running or when this command is the one running, so its
                // cancel press stays available.
                bool theReturn = Connected;
                if (theReturn)
                {
                    if (Caller == null)
                    {
                        theReturn = true;
                    }
                    else if (Caller != null && (this == Caller))
                    {
                        theReturn = true;
                    }
                    else
                    {
                        theReturn = false;
                    }
                }

                return theReturn;
            }

            public event EventHandler CanExecuteChanged
            {
                add => CommandManager.RequerySuggested += value;
                remove => CommandManager.RequerySuggested -= value;
            }
        }
        public class AsyncDeviceChangeAdminPassCommands : AsyncDeviceCommand
        {
            /// <summary>
            /// Password flow: disables the view and reads the lock status. With Remove, it deletes
            /// the password only if the device is locked. With any other PassAction, it changes the
            /// password if locked and sets one if not. DeviceIsLocked is reset to false before the
            /// read, so it is true only when the lock-status delegate sets it.
            /// </summary>
            private Func<Task> DeletePass { get; set; }
            private Func<Task> ChangePass { get; set; }
            private Func<Task> SetPass { get; set; }
            private Func<Task> GetLockStatus { get; set; }
            private Action DisableView { get; set; }
            private Action EnableView { get; set; }
            private bool Proceed { get; set; } = true;

            public DevicePassword PassAction { get; set; }
            public bool DeviceIsLocked { get; set; } = false;
            public AsyncDeviceChangeAdminPassCommands(Func<Task> delete,
                Func<Task> change,
                Func<Task> set,
                Func <Task> getlockstatus,
                Action disable,
                Action enable)
                : base(null)
            {
                DeletePass = delete;
                ChangePass = change;
                SetPass = set;
                GetLockStatus = getlockstatus;
                DisableView = disable;
                EnableView = enable;
            }
            public override async void Execute(object param)
            {
                if (Caller == null)
                {
                    Caller = this;
                    CommandManager.InvalidateRequerySuggested();
                    DisableView();
                    Proceed = true;
                    DeviceIsLocked = false;
                    Button tcast = null;
                    string prevContent = string.Empty;
                    if (param != null && param is Button)
                    {
                        tcast = param as Button;
                        prevContent = tcast.Content.ToString();
                        tcast.Content = CancelVerbiage;
                    }

                    // A failed run leaves the command ready for the next call.
                    try
                    {
                        await GetLockStatus();


                        if (Proceed)
                        {
                            switch (PassAction)
                            {
                                case DevicePassword.Remove:
                                    if (DeviceIsLocked)
                                    {
                                        await DeletePass();
                                    }
                                    break;
                                default:
                                    if (DeviceIsLocked)
                                    {
                                        await ChangePass();
                                    }
                                    else
                                    {
                                        await SetPass();
                                    }
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        if (tcast != null)
                        {
                            tcast.Content = prevContent;
                        }
                        Caller = null;
                        EnableView();
                        CommandManager.InvalidateRequerySuggested();
                    }
                }
                else if (Caller == this)
                {
                    // A second press sets Proceed to false, so the password step is skipped once
                    // the status read returns, and it also calls CancellationAction.
                    Proceed = false;
                    CancellationAction();
                }
            }

        }
        public class AsyncDeviceConnectCommand : AsyncDeviceCommand
        {
            /// <summary>
            /// Same one-at-a-time rule as its base, but without the Connected requirement, so it
            /// can run while disconnected.
            /// </summary>
            public AsyncDeviceConnectCommand(Func<Task> theFunc)
                : base(theFunc)
            { }
            public override bool CanExecute(object param)
            {
                bool theReturn = true;
                if (Caller == null)
                {
                    theReturn = true;
                }
                else if (Caller != null && (this == Caller))
                {
                    theReturn = true;
                }
                else
                {
                    theReturn = false;
                }

                return theReturn;
            }
        }
        public class AsyncStopPollingCommand : AsyncDeviceCommand
        {
            /// <summary>
            /// Enabled only while it holds Caller, which AsyncStartPollingCommand hands to it after
            /// polling starts. Execute stops polling, tidies the progress bar and releases Caller;
            /// ClearPolling releases Caller without stopping anything.
            /// </summary>
            protected Action StopPolling { get; set; }
            public AsyncStopPollingCommand(Action stopPolling)
                : base(null)
            {
                StopPolling         = stopPolling;              
            }

            public override void Execute(object param)
            {

                    if (Caller == this)
                    {
                        Button tcast = null;
                        string prevContent = string.Empty;
                        if (param != null && param is Button)
                        {
                            tcast           = param as Button;
                            prevContent     = tcast.Content.ToString();
                            tcast.Content   = CancelVerbiage;
                        }

                        StopPolling();
                        CleanupProgBar?.Invoke();

                        if (tcast != null)
                        {
                            tcast.Content   = prevContent;
                        }
                        Caller = null;
                        CommandManager.InvalidateRequerySuggested();
                    }                              
            }

            public void ClearPolling()
            {
                if (Caller == this)
                {
                    Caller = null;
                    CommandManager.InvalidateRequerySuggested();
                }
            }
            public override bool CanExecute(object param)
            {
                // Disconnected, or not holding Caller, means disabled; this command is never the
                // first one to run.
                bool theReturn  = Connected;
                if (theReturn)
                {
                    if (Caller != null && (this == Caller))
                    {
                        theReturn = true;
                    }
                    else 
                    {
                        theReturn = false;
                    }
                }

                return theReturn;
            }
        }
        public class AsyncStartPollingCommand : AsyncDeviceCommand
        {
            /// <summary>
            /// Starts polling synchronously, then hands Caller to the stop command instead of
            /// releasing it. Until the stop command runs, every other device command stays disabled
            /// and the stop button is the one enabled. CanExecute is inherited from the base class.
            /// </summary>
            protected Action StartPollingAction { get; set; }
            protected AsyncStopPollingCommand StopPollingCommand { get; set; }
            public AsyncStartPollingCommand(Action startPolling, AsyncStopPollingCommand stopPollingCommand)
                : base(null)
            {
                StartPollingAction  = startPolling;
                StopPollingCommand  = stopPollingCommand;
            }
            public override void Execute(object param)
            {
                
                    if (Caller == null)
                    {
                        Caller = this;
                        CommandManager.InvalidateRequerySuggested();
                        string prevContent = string.Empty;
                        Button tcast = null;
                        if (param != null && param is Button)
                        {
                            tcast = param as Button;
                            prevContent = tcast.Content.ToString();
                            tcast.Content = CancelVerbiage;
                        }

                        SetupProgBar?.Invoke();
                        StartPollingAction();
                        if (tcast != null)
                        {
                            tcast.Content = prevContent;
                        }
                        Caller = StopPollingCommand;
                        CommandManager.InvalidateRequerySuggested();
                    }
                
            }
        }
        public class AsyncMHCommand : AsyncDeviceCommand
        {
            /// <summary>
            /// Sets DeviceVM.IOBoardConfigAvailable to false before the base Execute runs and back
            /// to true when base.Execute returns.
            /// </summary>
            public AsyncMHCommand(Func<Task> executDelegate)
           : base(executDelegate)
            { }            
            public override void Execute(object param)
            {
                //force the DeviceVM to flag the table as unavailable, eliminating command delays during visual updates
                DeviceVM.IOBoardConfigAvailable = false;
                base.Execute(param);
                DeviceVM.IOBoardConfigAvailable = true;
            }
        }
        public class AsyncReadWriteMHIOPointCommand : AsyncDeviceCommand
        {
            /// <summary>
            /// Reads or writes one I/O point through the static MHReadDelegate or MHWriteDelegate,
            /// chosen by the constructor's read flag. It holds Caller and keeps
            /// IOBoardConfigAvailable false during the await, then releases both. Both delegates
            /// must be set before any instance runs.
            /// </summary>
            public DX80_MH.IMultihopParameters PointToReadorWrite { get; private set;}
            private bool ReadCommand { get; set; }
            public static Func<DX80_MH.IMultihopParameters, Task> MHReadDelegate { get; set; }
            public static Func<DX80_MH.IMultihopParameters, Task> MHWriteDelegate { get; set; }

            public AsyncReadWriteMHIOPointCommand(DX80_MH.IMultihopParameters point, bool read)
                : base(null)
            {
                PointToReadorWrite = point;
                ReadCommand = read;
            }           

            public override async void Execute(object param)
            {
                if(Caller == null)
                {
                    //force the DeviceVM to flag the table as unavailable, eliminating command delays during visual updates
                    DeviceVM.IOBoardConfigAvailable = false;


                    Caller = this;
                    CommandManager.InvalidateRequerySuggested();
                    Button tcast = null;
                    MenuItem titem = null;
                    string prevContent = string.Empty;
                    if (param != null && param is Button)
                    {
                        tcast = param as Button;
                        prevContent = tcast.Content.ToString();
                        tcast.Content = CancelVerbiage;
                    }

                    if (ReadCommand)
                    {
                        await MHReadDelegate(PointToReadorWrite);
                    }
                    else
                    {
                        await MHWriteDelegate(PointToReadorWrite);
                    }


                    if (param != null && param is MenuItem)
                    {
                        titem = param as MenuItem;
                        prevContent = titem.Header.ToString();
                        titem.Header = CancelVerbiage;
                    }

                    if (tcast != null)
                    {
                        tcast.Content = prevContent;
                    }
                    else if (titem != null)
                    {
                        titem.Header = prevContent;
                    }
                    Caller = null;

                    DeviceVM.IOBoardConfigAvailable = true;
                    CommandManager.InvalidateRequerySuggested();
                }
                else if (Caller == this)
                {
                    CancellationAction();
                }

            }
        }
        public class AsyncWriteCounterPresetCommand : AsyncDeviceCommand
        {
            /// <summary>
            /// Writes a counter preset as two 16-bit words, high word first; for example, 70000
            /// gives high 1 and low 4464. Universal inputs use the universal preset register and
            /// value, other inputs the plain ones. The matching preset control is disabled during
            /// the write, and IsUniversal is passed as the delegate's last argument.
            /// </summary>
            private DX80_MH.Input TheInput { get; set; }
            private bool IsUniversal { get; set; }
            public static Func<ushort, ushort, ushort, bool, Task> PresetWriteDelegate { get; set; }
            public AsyncWriteCounterPresetCommand(DX80_MH.Input input, bool isuniversal)
                : base(null)
            {
                TheInput = input;
                IsUniversal = isuniversal;
            }
            public override async void Execute(object param)
            {
                if (Caller == null)
                {
                    //force the DeviceVM to flag the table as unavailable, eliminating command delays during visual updates
                    DeviceVM.IOBoardConfigAvailable = false;


                    Caller = this;
                    CommandManager.InvalidateRequerySuggested();
                    Button tcast = null;
                    MenuItem titem = null;
                    string prevContent = string.Empty;
                    if (param != null && param is Button)
                    {
                        tcast = param as Button;
                        prevContent = tcast.Content.ToString();
                        tcast.Content = CancelVerbiage;
                    }

                    if (IsUniversal)
                    {
                        TheInput.SendUniversalPresetControlEnabled = false;
                        ushort theAddress = TheInput.UniversalCounterPresetRegister;
                        ushort thevalhigh = (ushort)((TheInput.UniversalPresetCounterValue & 0xFFFF0000) >> 16);
                        ushort thevallow = (ushort)(TheInput.UniversalPresetCounterValue & 0xFFFF);
                        bool counteroneval = IsUniversal;
                        await PresetWriteDelegate(theAddress, thevalhigh, thevallow, counteroneval);
                        TheInput.SendUniversalPresetControlEnabled = true;
                    }
                    else
                    {
                        TheInput.PresetControlEnabled = false;
                        ushort theAddress = TheInput.CounterPresetRegister;
                        ushort thevalhigh = (ushort)((TheInput.CounterPresetValue & 0xFFFF0000) >> 16);
                        ushort thevallow = (ushort)(TheInput.CounterPresetValue & 0xFFFF);
                        bool counteroneval = IsUniversal;
                        await PresetWriteDelegate(theAddress, thevalhigh, thevallow, counteroneval);
                        TheInput.PresetControlEnabled = true;
                        
                    }


                    if (param != null && param is MenuItem)
                    {
                        titem = param as MenuItem;
                        prevContent = titem.Header.ToString();
                        titem.Header = CancelVerbiage;
                    }

                    if (tcast != null)
                    {
                        tcast.Content = prevContent;
                    }
                    else if (titem != null)
                    {
                        titem.Header = prevContent;
                    }
                    Caller = null;

                    DeviceVM.IOBoardConfigAvailable = true;
                    CommandManager.InvalidateRequerySuggested();
                }
                else if (Caller == this)
                {
                    CancellationAction();
                }
            }
        }

        #endregion


        #region Core Load Code
        protected async Task<bool> LoadConfigurationWithoutSaving(CancellationToken cancellationToken)
        {
            // Reads the configuration text from the connected device into ConfigFile without
            // writing a file. It offers to save unsaved edits, downloads with the caller's token
            // and the progress bar, loads the text, refreshes the device view and reports the
            // outcome. It returns true only when the text loaded. It disposes _AppwideTokenSource
            // after the download, so the caller must have created that source and passed in its
            // token.
            bool returnVal              = false;
            string sentryStatusMsg      = "Successfully downloaded DXM configuration without saving.";

            // Pending changes make this ask before saving; otherwise false is passed, which skips
            // saving.
            SaveAndAddFileNameAction(ConfigFileStatus.HasFlag(ConfigFileState.UnSaved));

            try
            {
                SetupDeterminateProgBar();
                string configString     = null;
                // configString is assigned on the worker thread and read only after the await
                // completes.
                var filesystemResult    = await Task.Run(() => _mainDevice.GetConfigurationFromDXM(out configString, cancellationToken, IntProgBarUpdater)); 
                CleanupDeterminateProgBar();
                _AppwideTokenSource.Dispose();

                if(filesystemResult == DXM.Device.FileSystemResult.Success && configString != null)
                {
                    // Loads from the downloaded text with an empty path, since nothing was written
                    // to disk.
                    var openfile                            = LoadXMLHandleDeprecation("", out string deviceModelName, new Progress<string>(x => ApplicationLog.Add(x)), false, null, configString);
                    ConfigFile.ExternalCommsFile.OnPropertyChanged("PushMethod");
                    CurrentDeviceVM.NotifyPropertyChanged("ProfinetEnabled");
                    CurrentDeviceVM.FileLoadedRegistersHandler();
                    CurrentDeviceVM.AssignWeeklyEventHolidayCommands(-1);
                    CurrentDeviceVM.PacketFormatChanged();

                    ConfigFile.ResetChangedHandler();

                    string openfiletext                     = "";
                    DisplayStatus openfilestatus            = DisplayStatus.Info;
                    switch (openfile)
                    {
                        case XMLSaveLoadResult.Success:
                        case XMLSaveLoadResult.Success_OldConfigFormat:
                            openfiletext        = "Loaded configuration from DXM.";
                            openfilestatus      = DisplayStatus.Success;
                            sentryStatusMsg     = "Successfully downloaded configuration file " + (openfile == XMLSaveLoadResult.Success ? "" : "using old format ") + "from DXM.";

                            CurrentDeviceVM.SetupRegisterView();

                            returnVal           = true;
                            break;
                        case XMLSaveLoadResult.Fail_DeviceModelMismatch:
                            openfiletext        = "DXM model mismatch";
                            openfilestatus      = DisplayStatus.Error;
                            string modelString  = CurrentDeviceVM.DeviceModelName;
                            if (CurrentDeviceVM.DXMSubtype != DeviceVM.DXMSubtypeOption.None)
                            {
                                modelString = CurrentDeviceVM.DXMSubtype.AsString(EnumFormat.Description);
                            }

                            MessageBox.Show("Error opening XML file: This file contains elements that are not compatible with " + modelString + " devices. To open it, select an appropriate device on the Model Selection screen.");
                            sentryStatusMsg = "DXM Model mismatch. Selected model: " + CurrentDeviceVM.DeviceModelName + " XML model: " + deviceModelName;
                            break;
                        case XMLSaveLoadResult.Fail:
                        default:
                            if (ApplicationLog != null && ApplicationLog.Count > 0)
                            {
                                openfiletext    = ApplicationLog.Last();
                            }
                            else
                            {
                                openfiletext    = "Failed configuration download";
                            }
                            openfilestatus      = DisplayStatus.Error;
                            sentryStatusMsg     = "Failed to load configuration from DXM.";
                            break;
                    }

                    // vRegisters that are visible on home page need to be refreshed.  This is mostly TDM/control configurators.
                    foreach (var logItem in CurrentDeviceVM.LogFileFixDict.Values)
                    {
                        logItem.FireAll();
                    }

                    AddToAppWatcher(openfiletext, openfilestatus, AppwatcherDisplay.ShowOnMain);
                }
                else if (filesystemResult == DXM.Device.FileSystemResult.FailDeviceLocked)
                {
                    //inform user of locked state
                    AddToAppWatcher("DXM filesystem is locked.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    sentryStatusMsg         = "DXM filesystem is locked.";
                }
                else if (filesystemResult == DXM.Device.FileSystemResult.FailSerialSetup)
                {
                    // Serial and USB report a serial-port error, every other type an Ethernet
                    // error, and the longer CommsSetupFailedVerbiage text appears in a dialog.
                    var errorMsg            = (CurrentConnectionType == ConnectionType.Serial || CurrentConnectionType == ConnectionType.USB) ? "Serial port" : "Ethernet connection";
                    MessageBox.Show(CommsSetupFailedVerbiage, errorMsg + " error");
                    AddToAppWatcher($"Failed to set up {errorMsg.ToLower()}.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    sentryStatusMsg         = "Failed to set up " + errorMsg.ToLower() + ".";
                }
                else
                {
                    AddToAppWatcher("Failed to download.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                    sentryStatusMsg         = "Failed to download DXM configuration.";
                }

                SendSentryEvent("Download config from device",
                new Dictionary<string, string>()
                {
                            { "DownloadConfig_NoSave_Status", sentryStatusMsg },
                });




            }
            catch (Exception ex)
            {
                SendSentryException(ex,
                    new Dictionary<string, string>()
                    {
                            { "ExcDetails", "Major error downloading configuration from device." },
                            { "DownloadConfig_NoSave_Status", sentryStatusMsg },
                    });
                AddToAppWatcher(ex.Message, DisplayStatus.Info, AppwatcherDisplay.Inform);
            }


            return returnVal;
        }
        protected static async Task DownloadBootFileFunc()
        {

            // Downloads the device's boot configuration to a file the user picks, then opens it.
            // GettingConfiguration stays true throughout, which makes CommsAvailable false.
            // Unsaved edits are offered for saving first, and cancelling the file dialog just ends
            // the method. After the download, the serial listener is subscribed again if it had
            // been running, and the file is loaded and reported the way OpenFileAction does.
            CurrentDeviceVM.GettingConfiguration = true;
            string sentryStatusMsg = "Successfully downloaded XML file.";
            string sentryFile = string.Empty;

            SaveAndAddFileNameAction((ConfigFileStatus.HasFlag(ConfigFileState.UnSaved) ? true : false));
            SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog()
            {
                DefaultExt = "*.xml",
                Filter = "XML (*.xml)|*.xml",
                Title = "Save configuration file"
            };

            if (!string.IsNullOrWhiteSpace(BootFile))
            {
                dlg.InitialDirectory = Path.GetFullPath(BootFile);
                dlg.FileName = Path.GetFileName(BootFile);
            }

            // Show save file dialog box

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    string Filename             = dlg.FileName;
                    sentryFile                  = Filename;
                    BootFile                    = Filename;
                    DXM.Device.FileSystemResult ret = DXM.Device.FileSystemResult.Success;
                    // The file name is checked before any device traffic; an illegal name becomes
                    // FailInvalidCharactersInName and is reported further down.
                    if (DXMConfigUtilities.LegalCharacters(System.IO.Path.GetFileName(Filename), DXMConfigUtilities.CharactersToCheck.FileName))
                    {
                        // PassThruRunning is read before the download so the listener can be
                        // subscribed again afterwards.
                        var restartListener     = dxmComms.PassThruRunning;
                        _AppwideTokenSource     = new CancellationTokenSource();
                        CancellationToken ct    = _AppwideTokenSource.Token;
                        SetupDeterminateProgBar();

                        ret                     = await Task.Run(() => _mainDevice.BootFileDownload(Filename, ct, IntProgBarUpdater));
                        CleanupDeterminateProgBar();
                        _AppwideTokenSource.Dispose();
                        if (restartListener)
                            ConfigureSerialWatcherCommand.Subscribe();
                    }
                    else
                    {
                        ret = DXM.Device.FileSystemResult.FailInvalidCharactersInName;
                        MessageBox.Show("Invalid filename: Filename can only contain alphanumeric characters.", "Failed to Get File");
                    }

                    if (ret == DXM.Device.FileSystemResult.Success)
                    {
                        // The downloaded file is loaded by path, as an ordinary open would load
                        // it.
                        var openfile                            = LoadXMLHandleDeprecation(Filename, out string deviceModelName, new Progress<string>(x => ApplicationLog.Add(x)));
                        ConfigFile.ExternalCommsFile.OnPropertyChanged("PushMethod");
                        CurrentDeviceVM.NotifyPropertyChanged("ProfinetEnabled");
                        CurrentDeviceVM.FileLoadedRegistersHandler();
                        CurrentDeviceVM.AssignWeeklyEventHolidayCommands(-1);
                        CurrentDeviceVM.PacketFormatChanged();

                        ConfigFile.ResetChangedHandler();

                        string openfiletext                     = "";
                        DisplayStatus openfilestatus            = DisplayStatus.Info;
                        switch (openfile)
                        {
                            case XMLSaveLoadResult.Success:
                            case XMLSaveLoadResult.Success_OldConfigFormat:
                                openfiletext                    = "File downloaded and opened: " + Path.GetFileName(dlg.FileName);
                                // A successful open also makes the downloaded file the current
                                // file name shown in the window.
                                SaveFileName                    = Path.GetFileName(dlg.FileName);
                                openfilestatus                  = DisplayStatus.Success;
                                sentryStatusMsg                 = "Successfully downloaded and opened XML file.";

                                CurrentDeviceVM.SetupRegisterView();

                                if (ConfigFile.ExternalCommsFile.MainHTTPPush.EnabledPT != 0) // 0: no push type (Ethernet is 1, Cell 2)
                                {
                                    if (CurrentDeviceVM.MainTabIndex == 4 && SettingsTabIndex == 2)
                                    {
                                        SettingsTabIndex = 3;
                                    }
                                }
                                if (openfile == XMLSaveLoadResult.Success_OldConfigFormat)
                                {
                                    if (MessageBox.Show("The loaded configuration file was created using an older version of the DXM Configuration Software and its formatting is out of date." + Environment.NewLine + Environment.NewLine + "This file can be automatically upgraded to the latest format. Upgrade file?", "Old Configuration File Format", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                    {
                                        SaveAction(false);
                                    }
                                }
                                break;
                            case XMLSaveLoadResult.Fail_DeviceModelMismatch:
                                openfiletext                    = "DXM model mismatch";
                                openfilestatus                  = DisplayStatus.Error;
                                string modelString              = CurrentDeviceVM.DeviceModelName;
                                if (CurrentDeviceVM.DXMSubtype != DeviceVM.DXMSubtypeOption.None)
                                {
                                    modelString = CurrentDeviceVM.DXMSubtype.AsString(EnumFormat.Description);
                                }

                                MessageBox.Show("Error opening XML file: This file contains elements that are not compatible with " + modelString + " devices. To open it, select an appropriate device on the Model Selection screen.");
                                sentryStatusMsg = "DXM model mismatch. Selected model: " + CurrentDeviceVM.DeviceModelName + " XML model: " + deviceModelName;
                                break;
                            case XMLSaveLoadResult.Fail:
                            default:
                                if (ApplicationLog != null && ApplicationLog.Count > 0)
                                {
                                    openfiletext                = ApplicationLog.Last();
                                }
                                else
                                {
                                    openfiletext                = "Failed XML load";
                                }
                                openfilestatus                  = DisplayStatus.Error;
                                sentryStatusMsg                 = "Failed to open XML file from device.";
                                break;
                        }

                        foreach (var logItem in CurrentDeviceVM.LogFileFixDict.Values)
                        {
                            logItem.FireAll();
                        }
                        
                        AddToAppWatcher(openfiletext, openfilestatus, AppwatcherDisplay.ShowOnMain);

                    }
                    else if (ret == DXM.Device.FileSystemResult.FailDeviceLocked)
                    {
                        AddToAppWatcher("Device filesystem is locked.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg         = "Device filesystem is locked.";
                    }
                    else if (ret == DXM.Device.FileSystemResult.FailInvalidCharactersInName)
                    {
                        AddToAppWatcher("Invalid Filename: " + Path.GetFileName(Filename), DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg         = "Invalid download filename: " + Path.GetFileName(Filename);
                    }
                    else if (ret == DXM.Device.FileSystemResult.FailSerialSetup)
                    {
                        var errorMsg            = (CurrentConnectionType == ConnectionType.Serial || CurrentConnectionType == ConnectionType.USB) ? "Serial port" : "Ethernet connection";
                        MessageBox.Show(CommsSetupFailedVerbiage, errorMsg + " error");
                        AddToAppWatcher($"Failed to set up {errorMsg.ToLower()}.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg         = "Failed to set up " + errorMsg.ToLower() + ".";
                    }
                    else
                    {
                        AddToAppWatcher("Failed to download.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg = "Failed to download device configuration.";
                    }

                    SendSentryEvent("Download config from device",
                    new Dictionary<string, string>()
                    {
                            { "DownloadConfig_Status", sentryStatusMsg },
                            { "DownloadConfig_Filename", sentryFile }
                    });

                }
                catch (Exception ex)
                {
                    SendSentryException(ex,
                        new Dictionary<string, string>()
                        {
                            { "ExcDetails", "Major error downloading bootfile from device." },
                            { "DownloadConfig_Status", sentryStatusMsg },
                            { "DownloadConfig_Filename", sentryFile }
                        });
                    AddToAppWatcher(ex.Message, DisplayStatus.Info, AppwatcherDisplay.Inform);
                }
            }
            CurrentDeviceVM.GettingConfiguration = false;
            
        }
        /// <summary>
        /// Upload the configuration settings to the connected DXM's filesystem. If the connected DXM can not accept this
        /// configuration, inform the user and reverse settings to make configuration file in line with the connected device.
        /// </summary>
        protected async Task UploadBootFileFunc()
        {
            // Command entry point for sending the current configuration. It switches the main tab
            // to 0 and back, clears blank notifications, and keeps ConfiguringDevice true around
            // the upload so CommsAvailable reads false meanwhile.
            int intTemp = CurrentDeviceVM.MainTabIndex;
            CurrentDeviceVM.MainTabIndex = 0;
            CurrentDeviceVM.MainTabIndex = intTemp;
            CurrentDeviceVM.DeselectBlankNotifications();
            CurrentDeviceVM.ConfiguringDevice = true;
            await UploadBootFileFunc(true);
            CurrentDeviceVM.ConfiguringDevice = false;
        }

        /// <summary>
        /// Upload the configuration settings to the connected DXM's filesystem. If the connected DXM can not accept this
        /// configuration, inform the user and reverse settings to make configuration file in line with the connected device.
        /// </summary>
        protected async Task UploadBootFileFunc(bool useConfigWithoutLoading, bool promptUnsavedChanges = true)
        {
            // With useConfigWithoutLoading, the current configuration is sent after saving unsaved
            // edits, or after the user agrees to overwrite the device with an untouched blank one.
            // Otherwise a file is opened first and sent only if it loads. The upload runs on a
            // worker with a fresh shared token, after the firmware and register-count checks.
            string sentryStatusMsg  = "Unknown error uploading config.";
            string sentryFile       = string.Empty;

            if (useConfigWithoutLoading)
            {
                if (ConfigFileStatus.HasFlag(ConfigFileState.UnSaved))
                {
                    // Files inside the Resources folder go through Save As, so a stock
                    // configuration is saved elsewhere before it is sent.
                    if (ConfigFileStatus.HasFlag(ConfigFileState.Named) && !PathContainsApplicationResourcesDirectory(ConfigFile.CurrentSaveFile))
                    {
                        SaveAction(promptUnsavedChanges);
                    }
                    else
                    {
                        SaveAndAddFileNameAction(promptUnsavedChanges);
                    }
                }
                else if (!ConfigFileStatus.HasFlag(ConfigFileState.Named) && MessageBox.Show("The active configuration within this software is currently blank. The configuration on the connected DXM will be overwritten, returning the DXM to its default state." + "\r\n\r\n" + "Proceed?","Send Blank Configuration?", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return; //break out of the send sequence
                }
            }
            // Because of short-circuit evaluation, OpenFileAction(true) runs only when
            // useConfigWithoutLoading is false.
            if (useConfigWithoutLoading || OpenFileAction(true))
            {
                _AppwideTokenSource         = new CancellationTokenSource();
                CancellationToken ct        = _AppwideTokenSource.Token;
                
                try
                {
                    // Filename is recorded for telemetry only; the upload itself sends
                    // ConfigFile.FileAsSchema(), not the file on disk.
                    string Filename         = ConfigFile.CurrentSaveFile;
                    sentryFile              = Filename;
                    string statusMsg        = string.Empty;
                    DisplayStatus status    = DisplayStatus.Error;
                    AddToAppWatcher("File parsed.", DisplayStatus.Info, AppwatcherDisplay.Inform);
                    SetupDeterminateProgBar();

                    // Firmware version and compatibility measures
                    // Test will be performed only for those devices that can return result. Default to success on all other device types.
                    DXMPrefix currentDevice     = ConfigFile.CurrentDeviceType;
                    Version deviceFWVersion     = new Version("0.0.0");
                    bool validUploadFile        = true;
                    // The target type starts as the configuration's own device type. It is
                    // replaced when the device's firmware number matches an entry in
                    // DXMPrefixFirmwareNums.
                    if (CurrentDeviceVM.ReadDeviceModelInformation)
                    {
                        var devFWInfo           = await Task.Run(() => _mainDevice.GetSerialModelFirmwareVersionAndPN(ct));
                        if (devFWInfo.Item5)
                        {
                            
                            deviceFWVersion         = devFWInfo.Item3;
                            int pn                  = 0;
                            // Letters are stripped before parsing, so 'X123' gives 123, and the
                            // model whose firmware number equals that value becomes currentDevice.
                            bool validpn            = int.TryParse(Regex.Replace(devFWInfo.Item4, "[A-Za-z]", ""), out pn);
                            var dxmfwprefix         = FirmwareNotification.DXMPrefixFirmwareNums.Keys.Cast<DXMPrefix>().Where(x => FirmwareNotification.DXMPrefixFirmwareNums[x] == pn);
                            if (validpn && dxmfwprefix != null && dxmfwprefix.ToList().Count != 0)
                            {
                                currentDevice       = dxmfwprefix.ToList().First();
                            }
                        }
                        AddToAppWatcher($"Device firmware version {deviceFWVersion.ToString()}", DisplayStatus.Info, AppwatcherDisplay.Inform);

                        // The firmware compatibility check runs only when EnableVersionCheck is
                        // on; the static constructor sets it to false.
                        if (EnableVersionCheck)
                            validUploadFile     = CompareFileToDeviceVersion(deviceFWVersion, currentDevice);
                    }
                    //Check for >64 registers with SE 4k or RE 32k devices
                    int localRegistersInUse     = ConfigFile.RegisterFile.LocalRegisters.Values.Cast<LocalRegisterPresenter>().Where(x => x.InUse).Count();
                    // A MaxRegistersInUse of -1 means no limit. For example, a limit of 64 with 70
                    // registers in use blocks the upload and explains how to clear registers.
                    if(CurrentDeviceVM.MaxRegistersInUse > -1 && localRegistersInUse > CurrentDeviceVM.MaxRegistersInUse)
                    {
                        validUploadFile     = false;
                        MessageBox.Show($"{Convert.ToString(currentDevice)} devices support a maximum of {CurrentDeviceVM.MaxRegistersInUse} configured registers; This configuration contains {localRegistersInUse} configured registers. Please clear excess registers on the Local Registers > Local Registers In Use screen, then re-attempt this upload.", "Too Many Registers Configured");
                    }

                    // The upload goes ahead when the model cannot report firmware or a non-zero
                    // version was read, the file checks passed, and nothing has been cancelled.
                    // Otherwise the else-if branches below report why it stopped.
                    if ((!CurrentDeviceVM.ReadDeviceModelInformation || deviceFWVersion > new Version("0.0.0")) && validUploadFile && !_AppwideTokenSource.IsCancellationRequested)
                    {
                        // MQTT settings only warn, without blocking, when the target model's view
                        // model says it lacks MQTT support.
                        if (ConfigFile.ExternalCommsFile.MainMQTT.InUse && TabControlDeviceVMs.ContainsKey(Convert.ToString(currentDevice)) && !TabControlDeviceVMs[Convert.ToString(currentDevice)].SupportsMQTT)
                        {
                            MessageBox.Show($"The current configuration contains MQTT parameters, which are not supported by {Convert.ToString(currentDevice)} devices. The configuration will be uploaded, however, MQTT parameters will be ignored by the connected DXM.", "MQTT Parameters Detected");
                        }


                        // BootFileUpload receives the schema text, the model's size limit, the
                        // token, the progress reporter, and a callback that logs its messages at
                        // Inform level. Item1 of the result is the file-system result and Item2
                        // whether the device rebooted.
                        var result              = await Task.Run(() => _mainDevice.BootFileUpload(ConfigFile.FileAsSchema(), CurrentDeviceVM.MaxConfigUploadBytes, ct, IntProgBarUpdater, (string message) => { AddToAppWatcher(message, DisplayStatus.Info, AppwatcherDisplay.Inform); }));

                        switch (result.Item1)
                        {
                            case DXM.Device.FileSystemResult.Success:
                                statusMsg       = "Boot file uploaded. ";
                                if (result.Item2)
                                {
                                    // After a successful reboot, models with a variable comms baud
                                    // rate switch the local link to the Modbus slave baud of the
                                    // uploaded configuration.
                                    if (CurrentDeviceVM.HasVariableCommsBaudRate)
                                    {
                                        dxmComms.BaudRate = (int)ConfigFile.ConfigurationManager.ModbusSlave.Baud;
                                    }
                                    statusMsg           += " Device rebooted.";
                                    status              = DisplayStatus.Success;
                                    sentryStatusMsg     = "Successfully uploaded config.";
                                }
                                else
                                {
                                    statusMsg           += " Device failed reboot.";
                                    status              = DisplayStatus.Error;
                                    sentryStatusMsg     = "Device failed to reboot.";
                                }


                                break;
                            case DXM.Device.FileSystemResult.FailDeviceLocked:
                                statusMsg               = "Failed boot file upload. Device is Locked.";
                                status                  = DisplayStatus.Error;
                                sentryStatusMsg         = "Device filesystem is locked.";
                                break;
                            case DXM.Device.FileSystemResult.FailLocalFileOpen:
                                statusMsg               = "Failed boot file upload. Unable to access local save space.";
                                status                  = DisplayStatus.Error;
                                sentryStatusMsg         = "Failed to access local save space.";
                                break;
                            case DXM.Device.FileSystemResult.FailInvalidFileLength:
                                statusMsg               = "Failed boot file upload. Invalid config file size.";
                                status                  = DisplayStatus.Error;
                                // The size dialog appears only for models that have a size limit,
                                // where MaxConfigUploadBytes is greater than -1.
                                if (CurrentDeviceVM.MaxConfigUploadBytes > -1)
                                {
                                    MessageBox.Show($"Configuration uploads for {Convert.ToString(currentDevice)} devices are limited by size. Please remove unneeded registers, action rules, or RTU Read/Write rules from this configuration, then re-attempt this upload.", "Configuration Upload Too Large");
                                }
                                sentryStatusMsg         = "Invalid config file size.";
                                break;
                            case DXM.Device.FileSystemResult.Cancelled:
                                // A cancelled upload closes the device-side file explicitly before
                                // reporting.
                                _mainDevice.FileClose();
                                statusMsg               = "Operation cancelled";
                                status                  = DisplayStatus.Error;
                                sentryStatusMsg         = "Upload operation was cancelled.";
                                break;
                            default:
                                statusMsg               = "Failed boot file upload.";
                                status                  = DisplayStatus.Error;
                                sentryStatusMsg         = "Failure on upload: " + Convert.ToString(result.Item1);
                                break;
                        }
                        
                        AddToAppWatcher(statusMsg, status, AppwatcherDisplay.ShowOnMain);
                    }
                    else if (deviceFWVersion.ToString() == "0.0.0")
                    {
                        AddToAppWatcher("Failed to read device firmware version", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg         = "Failed to read device FW version.";
                    }
                    else if (!validUploadFile)
                    {
                        AddToAppWatcher("Bootfile not compatible with device. ", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg         = "Bootfile incompatible with device.";
                    }
                    else if(_AppwideTokenSource.IsCancellationRequested)
                    {
                        AddToAppWatcher("User cancelled operation.", DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                        sentryStatusMsg         = "User cancelled upload";
                    }

                    SendSentryEvent("Upload config to device",
                    new Dictionary<string, string>()
                    {
                            { "UploadConfig_Status", sentryStatusMsg },
                            { "UploadConfig_Filename", sentryFile },
                            { "DeviceModel", CurrentDeviceVM.DeviceModelName },
                            { "DeviceVM_Type", CurrentDeviceVM.GetType().ToString() },
                            { "LocalRegistersInUse", CurrentDeviceVM.LocalRegistersInUse.Count.ToString()},
                            { "Threshold_Rules", ConfigFile.ActionRuleFile.ThresholdRules.Count.ToString()},
                            { "RegisterCopy_Rules", ConfigFile.ActionRuleFile.CopyRules.Count.ToString() },
                            { "MathLogic_Rules", ConfigFile.ActionRuleFile.MathLogicRules.Count.ToString() },
                            { "ControlLogic_Rules", ConfigFile.ActionRuleFile.ControlRules.Count.ToString() },
                            { "Trending_Rules", ConfigFile.ActionRuleFile.TrendRules.Count.ToString() },
                            { "Trackers_Rules", ConfigFile.ActionRuleFile.TrackerRules.Count.ToString() },
                            { "RTU_Read_Rules", ConfigFile.RTUMapFile.ReadMaps.Count.ToString() },
                            { "RTU_Write_Rules", ConfigFile.RTUMapFile.WriteMaps.Count.ToString() },
                            { "ModbusTCP_Read_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPReadRules.Count.ToString() },
                            { "ModbusTCP_Write_Rules", ConfigFile.RTUMapFile.ModbusTCPManager.ModbusTCPWriteRules.Count.ToString() },
                            { "CAN_Read_Rules", ConfigFile.RTUMapFile.J1939ReadRules.Count.ToString() },
                            { "CAN_Write_Rules", ConfigFile.RTUMapFile.J1939WriteRules.Count.ToString() }
                    });

                }
                catch (Exception ex)
                {
                    sentryStatusMsg = "Exception thrown uploading bootfile to device";
                    SendSentryException(ex,
                        new Dictionary<string, string>()
                        {
                            { "ExcDetails", "Error uploading bootfile to device." },
                            { "UploadConfig_Status", sentryStatusMsg },
                            { "UploadConfig_Filename", sentryFile }
                        });
                    AddToAppWatcher("ERROR: " + ex.Message, DisplayStatus.Error, AppwatcherDisplay.ShowOnMain);
                }
                // Runs after success, failure and caught exceptions alike, releasing the token
                // source and the progress bar.
                _AppwideTokenSource.Dispose();
                CleanupDeterminateProgBar();
            }
        }
        /// <summary>
        /// Compares the file to a determined value, or a device response, and warns the user if 
        /// configuration inconsistencies exist, and determines if those will cause system issues
        /// </summary>
        /// <param name="deviceFWVersion">FW version of the currennt device. If 0.0.0, ignore revision check</param>
        /// <param name="currentDevice">Enum identifier of the current device</param>
        /// <returns></returns>
        private bool CompareFileToDeviceVersion(Version deviceFWVersion, DXMPrefix currentDevice)
        {
            // Collects the configuration's minimum-firmware items and compares them with the
            // device version. Attribute items block the upload outright, while Element and Value
            // items only warn and let the user go on with OK. A passing result is then checked
            // against the items' device-part compatibility.
            var retval = false;
            List<IMinFirmwareVersion> MinFWVersionList = ConfigFile.MinFirmwareCollection;

            //decode old values into new format
            if(deviceFWVersion.Major == 0)
            {
                // Firmware with major version 0 is mapped to the newer numbering before comparing.
                // Above 0.6.02 becomes 2.1.2, above 0.3.65 up to 0.6.02 becomes 2.0.0, and exactly
                // 0.3.65 becomes 1.0.0; anything lower stays as read. For example, 0.5.0 is
                // compared as 2.0.0.
                Version v20p2 = new Version("0.6.02");
                Version v10 = new Version("0.3.65");
                if (deviceFWVersion > v20p2)
                {
                    deviceFWVersion = new Version("2.1.2");
                }
                else if (deviceFWVersion > v10)
                {
                    deviceFWVersion = new Version("2.0.0");
                }
                else if(deviceFWVersion == v10)
                {
                    deviceFWVersion = new Version("1.0.0");
                }
            }
            
            // Relevant items are those needing newer firmware than the device has. Items whose
            // reason is neither Attribute, Element nor Value count as relevant but reach the final
            // else, which passes.
            var relevantItems           = MinFWVersionList.Where(x => x.MinFirmwareVersion > deviceFWVersion);
            var complicatedBlockers     = relevantItems.Where(x => x.SourceOfConcern == FirmwareNotification.Reason.Attribute);
            var uiBlockers              = relevantItems.Where(x => x.SourceOfConcern == FirmwareNotification.Reason.Element || x.SourceOfConcern == FirmwareNotification.Reason.Value);


            if (relevantItems.ToList().Count == 0)
            {
                retval                  = true;
            }
            else if (complicatedBlockers.ToList().Count != 0)
            {
                StringBuilder sb        = new StringBuilder();
                sb.Append($"This file contains options that will prevent your device from properly booting.");
                sb.Append(Environment.NewLine + "The following attributes are not recognized by your device:");
                foreach(var item in complicatedBlockers)
                {
                    sb.Append(Environment.NewLine);
                    foreach(var message in item.Verbiage)
                        sb.Append("\t" + message);
                }
                _ = MessageBox.Show(sb.ToString(), "This file is not compatible with your device firmware", MessageBoxButton.OK);
                retval                  = false;
            }
            else if(uiBlockers.ToList().Count != 0)
            {
                StringBuilder sb        = new StringBuilder();
                sb.Append($"The following values are not recognized by your device");
                foreach (var item in uiBlockers)
                {
                    sb.Append(Environment.NewLine);
                    foreach (var message in item.Verbiage)
                        sb.Append("\t" + message);
                }
                retval                  = MessageBox.Show(sb.ToString() + "", "Some settings in this file will be ignored by your device. Proceed?", MessageBoxButton.OKCancel) == MessageBoxResult.OK;
            }
            else
            {
                retval                  = true;
            }


            if (retval)
            {
                // After passing, any item compatible with exactly one device type other than
                // currentDevice fails the whole check and a dialog says so. Items listing several
                // device types, or none, are not checked here.
                foreach (var item in MinFWVersionList)
                {
                    if(item.FWPartNumberCompatibility.Count() == 1 && !item.FWPartNumberCompatibility.Contains(currentDevice))
                    {
                        retval          = false;
                        break;
                    }
                }
                if(!retval)
                {
                    MessageBox.Show($"Configuration will not work on current device.", "Configuration file is incompatible with device", MessageBoxButton.OK);
                }

            }
            
            return retval;
        }

        public static XMLSaveLoadResult LoadXMLHandleDeprecation(string pathandfilename, IProgress<string> prog = null, bool IsScheduleUpdateFile = false, System.Xml.Linq.XDocument configDoc = null, string configString = null, List<Tuple<string, int>> inputAbstractions = null, List<Tuple<string, int>> outputAbstractions = null, int? storageAbstractionCount = null)
        {
            // Overload that discards the model name read from the file and forwards the path,
            // progress reporter, schedule flag, document and text.
            return LoadXMLHandleDeprecation(pathandfilename, out _, prog, IsScheduleUpdateFile, configDoc, configString, null, null, null);
        }
        public static XMLSaveLoadResult LoadXMLHandleDeprecation(string pathandfilename, out string xmlDeviceModelName, IProgress<string> prog = null, bool IsScheduleUpdateFile = false, System.Xml.Linq.XDocument configDoc = null, string configString = null, List<Tuple<string, int>> inputAbstractions = null, List<Tuple<string, int>> outputAbstractions = null, int? storageAbstractionCount = null)
        {
            // Loads through ConfigFile.LoadXML, which fills removedSettings with the settings it
            // dropped. If any were dropped, one dialog lists them, one per line. LoadXML's result
            // is returned unchanged.
            List<string> removedSettings = new List<string>();
            xmlDeviceModelName = string.Empty;
            XMLSaveLoadResult openfile = ConfigFile.LoadXML(pathandfilename, out xmlDeviceModelName, ref removedSettings, prog, IsScheduleUpdateFile, configDoc, configString, inputAbstractions, outputAbstractions, storageAbstractionCount);
            if (removedSettings.Count > 0)
            {
                string messagePre = "The loaded configuration file contains settings which are no longer supported on any DXM model. These settings, which are listed below, will be automatically removed if this file is re-saved or sent to a connected DXM." + "\r\n\r\n";
                string messageMiddle = String.Join(Environment.NewLine, removedSettings);
                MessageBox.Show(messagePre + messageMiddle, "Deprecated Settings Found");
            }
            return openfile;
        }
        #endregion
    }
}
