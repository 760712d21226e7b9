/*
 * Runs request and reply exchanges with devices over a serial port or a TCP link, and records the
 * traffic as text lines in CommsBuffer. Callers set the link through the properties or
 * ConfigureComms, then pass a list of messages to SynchronousTXRX. That call opens the link if
 * needed, picks SerialTX/SerialReceive or TcpTX/TcpRX as the send and receive steps, and lets TXRX
 * apply retries, waits and back-off to each message. DXMTransmitRecSync is a simpler loop over a
 * serial port or TCP link that must already be open. Each message object carries its own TX and RX
 * status: the send and receive steps write it, and TXRX reads it to choose the next step. A
 * separate pass-through part opens a serial or UDP listener, logs whatever arrives and sends typed
 * text.
 */
using System.Text;
using System.IO.Ports;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security.Cryptography;
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;

namespace CommsLibNetX
{
    /// <summary>
    /// Sends lists of ISynchronousComms over one serial port or one TCP link, with retries per message, and
    /// logs traffic to CommsBuffer. _PropLock is static, so every Comms instance shares one lock. A
    /// slow setter on one instance, such as the 150 ms close in PersistentComms, holds up property
    /// access on all of them.
    /// </summary>
    public class Comms : IBaseComms, ISerialMedia
    {
        //Class Constants
        #region Constants
        public const int SERIAL_TIMEOUT = 5000;
        private const int DXMBaseboardSLID = 200;
        private const int DXMLCDSLID = 201;
        /// <summary>
        /// Outcome of one try in TXRX. Proceed moves on to the next message, Repeat waits and tries
        /// again, and Stop gives up. None means no outcome was decided; after the tries run out, it
        /// ends the list like Stop does.
        /// </summary>
        public enum ConnectionAction { None = 0, Proceed = 1, Stop = 2, Repeat = 3 };
        /// <summary>
        /// The Connection setter keeps only None, Serial, TCP and TCPOverVPN, and stores None for
        /// any other value.
        /// </summary>
        public enum ConnectionType { None = 0, Serial = 1, TCP = 2, Auto = 3, TCPOverVPN = 4, USB = 5, RS485 = 6 };
        /// <summary>
        /// The Description strings give each value a text form; the numbers fix each value's
        /// position and are not used in the code shown here.
        /// </summary>
        public enum DXMErrors
        {
            [Description("QFULL")]
            QFULL = 0,
            [Description("IPC_PARAMS")]
            IPC_PARAMS = 1,
            [Description("TIME_OUT")]
            TIME_OUT = 2,
            [Description("UNSUPPORTED")]
            UNSUPPORTED = 3,
            [Description("BAD_COMMAND")]
            BAD_COMMAND = 4,
            [Description("BAD_SYNTAX")]
            BAD_SYNTAX = 5,
            [Description("BAD_DATA")]
            BAD_DATA = 6,
            [Description("NO_PAYLOAD")]
            NO_PAYLOAD = 7,
            [Description("PARAM_ERROR")]
            PARAM_ERROR = 8,
            [Description("BAD_SEQUENCE")]
            BAD_SEQUENCE = 9,
            [Description("FILE_ALREADY_OPEN")]
            FILE_ALREADY_OPEN = 10,
            [Description("NO_MEMORY")]
            NO_MEMORY = 11,
            [Description("INVALID_FILESIZE")]
            INVALID_FILESIZE = 12,
            [Description("NONE")]
            NONE = 13,
            [Description("SUCCESS")]
            SUCCESS = 14,
            [Description("NO_FILE")]
            NO_FILE = 15,
            [Description("NO_RESPONSE")]
            NO_RESPONSE = 16,
            [Description("OOM")]
            OOM = 17,
            [Description("TX_FAIL")]
            TXFAIL = 18,
            [Description("IPC_TIMEOUT")]
            IPC_TIME = 19,
        };
        /// <summary>
        /// Status values written into a message's TXStatus and RXStatus. TXRX treats RXStatus None
        /// as a complete reply, QFull and Timeout as reasons to wait and retry, and TXStatus
        /// Timeout as a send to repeat.
        /// </summary>
        public enum Errors { None, BadData, Timeout, TXFail, FailedToOpenPort, InvalidOperation, NoResponse, QFull, Success, FlashSaveFail, WirelessConfigError };

        /// <summary>
        /// Chooses how SerialTX writes a message (the TXMessage string or the TXMessageBin bytes)
        /// and how the serial readers store a reply.
        /// </summary>
        public enum PacketFormat { Binary, ASCII };
        /// <summary>
        /// TXRX tests HandleTimeouts only for LinearBackOff; every other value retries a reply
        /// timeout at once, with no wait.
        /// </summary>
        public enum TimeoutPolicy { LinearBackOff, None, DoubleTimeoutPolicy, TimeoutPerCommunication, TimeoutPerMessage };

        #endregion

        //Class Instance Members/Fields
        #region Instance Variables

        //Comm Port vars
        private string _commPort;
        
        /// <summary>
        /// Always one of 1200, 2400, 9600, 19200, 38400, 57600 or 115200, because the BaudRate
        /// setter rounds to these.
        /// </summary>
        private int _baudRate;
        /// <summary>
        /// Read and write limit in milliseconds, clamped by the Timeout setter to 1..900000.
        /// SerialRX and SerialDXM_RX also use it as their whole receive window.
        /// </summary>
        private int _timeOut;
        /// <summary>
        /// Extra receive limits used only by SerialDXM_RX2: the first is the wait for a reply to
        /// begin, the optional second replaces it once bytes are pending.
        /// </summary>
        private List<int> _rxTimeouts;
        private Parity _parity;
        private ConnectionType _connectionType;
        /// <summary>
        /// At least 1, because the Retries setter raises zero or negative values to 1; it is the
        /// number of tries per message, not the number of repeats.
        /// </summary>
        private int _retries;
        /// <summary>
        /// The link's serial port. It is replaced by a new object on each non-persistent
        /// SynchronousTXRX call and whenever persistence is switched on, so references to it must
        /// not be kept.
        /// </summary>
        private SerialPort _thePort;

        // TCP vars
        private System.Net.Sockets.TcpClient _tcpClient;
        /// <summary>
        /// Taken from _tcpClient once the connection succeeds; TcpTX writes to it and TcpDXM_RX
        /// reads from it.
        /// </summary>
        private NetworkStream _tcpStream;


        //Internal operation vars
        //determine retransmission behavior
        private TransmitFunction _SendData;
        /// <summary>
        /// SynchronousTXRX sets this and _SendData for the link type right before calling TXRX,
        /// which calls them through these delegates.
        /// </summary>
        private RecieveFunction _ReceiveData;

        //This flag dictates whether the 'Port' stays open
        private Boolean _Persistent;

        //Timer to keep track of microseond intervals as needed
        private Stopwatch _VPNTimer;
        /// <summary>
        /// Minimum quiet time in milliseconds after a serial reply before the next send
        /// (SleepIfNecessary), and the step for the wait after a send timeout in TXRX.
        /// </summary>
        private int _LineSilence;
        //Random generator for backoff
        private Random _BackOff;
        //Timer for detecting lack of response 
        //from device.
        private Stopwatch _RXProcesingTimer;
        #endregion

        //Class public members
        #region Public Members
        public bool IgnoreCancellation { get; set; }
        /// <summary>
        /// Checked before each try and between steps; a cancelled token also cuts short the waits
        /// that use its WaitHandle. IgnoreCancellation makes every such check pass, and it also
        /// turns those waits into full Thread.Sleep calls.
        /// </summary>
        public CancellationToken StopTraffic { get; set; }
        /// <summary>
        /// Host or address string given to TcpClient.ConnectAsync, with IPPort as the port. It is
        /// not locked, unlike most settings.
        /// </summary>
        public string IPAddress { get; set; }
        public int IPPort { get; set; }
        /// <summary>
        /// Stored as given, with no range check. The constructor sets 55 ms.
        /// </summary>
        public int LineSilence
        {
            get 
            {
                lock (_PropLock)
                {
                    return _LineSilence;
                }
            }
            set 
            {
                lock (_PropLock)
                {
                    _LineSilence = value;
                }
            }
        }
        public string CommPort
        {
            get 
            {
                lock (_PropLock)
                {
                    return _commPort;
                }
            }
            set 
            {
                lock (_PropLock)
                {
                    _commPort = value;
                }
            }
        }

        public int BaudRate
        {
            get 
            {
                lock (_PropLock)
                {
                    return _baudRate;
                }
            }
            set 
            {
                lock (_PropLock)
                {
                    // Rounds up to the next standard rate: 4800 becomes 9600, 20000 becomes 38400,
                    // and anything over 57600 becomes 115200. Zero and negative values fall
                    // through to the last branch and give 19200.
                    if (value > 0 && value <= 1200)
                        _baudRate = 1200;
                    else if (value > 1200 && value <= 2400)
                        _baudRate = 2400;
                    else if (value > 2400 && value <= 9600)
                        _baudRate = 9600;
                    else if (value > 9600 && value <= 19200)
                        _baudRate = 19200;
                    else if (value > 19200 && value <= 38400)
                        _baudRate = 38400;
                    else if (value > 38400 && value <= 57600)
                        _baudRate = 57600;
                    else if (value > 57600)
                        _baudRate = 115200;
                    else
                        _baudRate = 19200;
                }
            }
        }
        public Parity Parity
        {
            get 
            {
                lock (_PropLock)
                {
                    return _parity;
                }
            }
            set 
            {
                lock (_PropLock)
                {
                    _parity = value;
                }
            }
        }

        public int Retries
        {
            get
            {
                lock (_PropLock)
                {
                    return _retries;
                }
            }
            set 
            {
                lock (_PropLock)
                {
                    // Zero or negative becomes 1, so every message gets at least one try.
                    if (value > 0)
                        _retries = value;
                    else
                        _retries = 1;
                }
            }
        }
        public ConnectionType Connection
        {
            get
            {
                lock (_PropLock)
                {
                    return _connectionType;
                }
            }
            set
            {
                lock (_PropLock)
                {
                    // The lock is re-entrant for the same thread, so calling PersistentComms from
                    // here, which takes _PropLock again, does not block.
                    if (_VPNTimer != null && _VPNTimer.IsRunning)
                    {
                        _VPNTimer.Stop();
                    }
                    // On conn change, set persistance to FALSE.
                    if (value != _connectionType && PersistentComms == true)
                        PersistentComms = false;
                    // Auto, USB and RS485, as well as undefined values, are stored as None, so
                    // later sends log "Connect to a device first!" or do nothing.
                    switch (value)
                    {
                        case (ConnectionType.None):
                        case (ConnectionType.Serial):
                        case (ConnectionType.TCP):
                        case (ConnectionType.TCPOverVPN):
                            _connectionType = value;
                            break;
                        default:
                            _connectionType = ConnectionType.None;
                            break;
                    }
                }
            }
        }

        public Boolean PersistentComms
        {
            get
            {
                lock (_PropLock)
                {
                    return _Persistent;
                }
            }
            set 
            {
                lock (_PropLock)
                {
                    // Setting the value the property already has does nothing, so turning
                    // persistence on twice does not reopen the port.
                    if(value != _Persistent) // State has changed
                    {
                        if (value == true)
                        {
                            switch (Connection)
                            {
                                case (ConnectionType.Serial):
                                    {
                                        // A fresh SerialPort is created so the settings are
                                        // applied to a closed object; a port left open before is
                                        // closed first. _Persistent becomes true only if the port
                                        // opened.
                                        _thePort?.Dispose();
                                        _thePort = new();
                                        // if the init fails, don't change value of _Persistent, and don't alter comms
                                        SetupSerialPort();
                                        // SetupSerialPort logs failures instead of throwing, so
                                        // the open state is the only sign of success. On failure
                                        // _Persistent stays false and _thePort keeps the unopened
                                        // object.
                                        if (_thePort.IsOpen)
                                        {
                                            _Persistent = value;
                                        }
                                        break;
                                    }
                                case (ConnectionType.TCP): 
                                    {
                                        // Kept as asked: the device models read it back before a
                                        // file transfer. The link still opens for each exchange.
                                        _Persistent = value;
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            switch (Connection)
                            {
                                case (ConnectionType.Serial):
                                    {
                                        // A port already closed is skipped, and a Close call on it
                                        // cannot throw here.
                                        if (_thePort != null && _thePort.IsOpen)
                                        {
                                            AddToCommsBuffer(String.Format("Closing " + _commPort));
                                            _thePort.Close();
                                            _thePort.Dispose();
                                            // Holds the shared lock for 150 ms after the close, so
                                            // every Comms instance waits on its properties
                                            // meanwhile.
                                            Thread.Sleep(150);
                                        }
                                        _Persistent = value;    // Set following any comms closure to catch exceptions from closing an unopen port.
                                                                // If port wasn't open, we may still wish to switch to non-persistent comms - and TX will re-open a port.
                                        break;
                                    }
                                case (ConnectionType.TCP):
                                    {
                                        _Persistent = value;
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
        }
        public int Timeout
        {
            get 
            {
                lock (_PropLock)
                {
                    return _timeOut;
                }
            }
            set
            {
                lock (_PropLock)
                {
                    // Example: 0 becomes 1 and 1,000,000 becomes 900000. The TCP limits take the
                    // new value only at the next SetupTCPConn.
                    if (value < 1)
                        _timeOut = 1;
                    else if (value > 900000)
                        _timeOut = 900000;
                    else
                        _timeOut = value;
                    // Only an open persistent serial port is updated at once; a non-persistent
                    // port gets the value at its next SetupSerialPort.
                    if (PersistentComms == true)
                    {
                        if ((Connection == ConnectionType.Serial) && (_thePort != null))
                        {
                            _thePort.ReadTimeout = _timeOut;
                            _thePort.WriteTimeout = _timeOut;
                        }
                    }
                }
            }
        }
        public TimeoutPolicy HandleTimeouts { get; set; }

        public AsyncObservableCollection<string> CommsBuffer { get; set; }

        /// <summary>
        /// Not locked, unlike most settings. SerialDXM_RX2 reads index 0 when the list has any
        /// entries, and index 1 when it has more than one.
        /// </summary>
        public List<int> RXTimeouts
        {
            get
            {
                return _rxTimeouts;
            }
            set 
            {
                _rxTimeouts = value;
            }
        }

        uint ISerialMedia.BaudRate
        {
            // Always a non-negative standard rate, so the cast keeps the value.
            get { return (uint)BaudRate; }
            set
            {
                // The int setter rounds first, so a value such as 10000 reaches the port as 19200.
                BaudRate = (int)value;
                // An open port takes the new rate at once, as Timeout does.
                if (_thePort != null && _thePort.IsOpen)
                    _thePort.BaudRate = BaudRate;
            }
        }

        /// <summary>
        /// MultiDrop is the ninth-bit addressing of a multi-drop line, sent as mark parity.
        /// Unknown leaves the parity as it is.
        /// </summary>
        ParityWrapper ISerialMedia.Parity
        {
            get
            {
                // Odd and Space have no wrapper value and come back as Unknown.
                switch (Parity)
                {
                    case Parity.None: return ParityWrapper.None;
                    case Parity.Even: return ParityWrapper.EvenParity;
                    case Parity.Mark: return ParityWrapper.MultiDrop;
                    default: return ParityWrapper.Unknown;
                }
            }
            set
            {
                // Any other wrapper value, Unknown included, leaves Parity as it was; the open
                // port below is then given the unchanged value.
                if (value == ParityWrapper.None)
                    Parity = Parity.None;
                else if (value == ParityWrapper.EvenParity)
                    Parity = Parity.Even;
                else if (value == ParityWrapper.MultiDrop)
                    Parity = Parity.Mark;
                // A closed port gets the new parity only when SetupSerialPort next runs.
                if (_thePort != null && _thePort.IsOpen)
                    _thePort.Parity = Parity;
            }
        }

        #endregion

        /// <summary>
        /// Initializes instances of serial and tcp communication interfaces.
        /// </summary>
        public Comms()
        {
            // Defaults: serial link, 19200 baud, no parity, a 5000 ms timeout, 4 tries and 55 ms
            // line silence, with persistence off. HandleTimeouts keeps its default value
            // LinearBackOff, the first enum member.
            CommsBuffer = new();
            UDPBuffer = new();
            _commPort = "";
            _baudRate = 19200;
            _parity = Parity.None;
            _connectionType = ConnectionType.Serial;
            _timeOut = SERIAL_TIMEOUT;
            _retries = 4;
            _Persistent = false;
            _VPNTimer = new();
            _RXProcesingTimer = new();
            LineSilence = 55;
            _BackOff = new();
            IgnoreCancellation = false;
            IPAddress = "";
            IPPort = 0;
        }

        #region CONFIG COMMS
        /// <summary>
        /// Same as ConfigureComms, plus the TCP address and port.
        /// </summary>
        public void ConfigureCommsWEth(
            TimeoutPolicy handleTimeouts,
            int lineSil,
            string commport,
            ConnectionType con,
            int retries,
            int baud,
            List<int> timeouts,
            Parity parity,
            CancellationToken token,
            string ipAddr,
            int ipPort)
        {
            HandleTimeouts = handleTimeouts;
            LineSilence = lineSil;
            CommPort = commport;
            // Setting Connection here can close an open persistent serial port when the type
            // changes, before the port settings below are stored.
            Connection = con;
            Retries = retries;
            BaudRate = baud;
            // The first timeout becomes Timeout and the rest become RXTimeouts. Example: {5000,
            // 30000, 2000} gives Timeout 5000 and RXTimeouts {30000, 2000}. An empty list throws
            // at this index.
            Timeout = timeouts[0];
            // A new list is made on each call, so limits from an earlier call never remain.
            RXTimeouts = new();
            Parity = parity;
            StopTraffic = token;
            IPAddress = ipAddr;
            IPPort = ipPort;
            if (timeouts.Count > 1)
            {
                for (int c = 1; c < timeouts.Count; c++)
                {
                    RXTimeouts.Add(timeouts[c]);
                }
            }
        }
        /// <summary>
        /// Stores every setting through its property, so the rounding and clamping rules of
        /// BaudRate, Retries, Timeout and Connection all apply.
        /// </summary>
        public void ConfigureComms(
            TimeoutPolicy handleTimeouts,
            int lineSil,
            string commport,
            ConnectionType con,
            int retries,
            int baud,
            List<int> timeouts,
            Parity parity,
            CancellationToken token)
        {
            HandleTimeouts = handleTimeouts;
            LineSilence = lineSil;
            CommPort = commport;
            Connection = con;
            Retries = retries;
            BaudRate = baud;
            // Example: {3000} gives Timeout 3000 and an empty RXTimeouts, so SerialDXM_RX2 then
            // waits with Timeout alone.
            Timeout = timeouts[0];
            RXTimeouts = new();
            Parity = parity;
            StopTraffic = token;
            if (timeouts.Count > 1)
            {
                for (int c = 1; c < timeouts.Count; c++)
                {
                    RXTimeouts.Add(timeouts[c]);
                }
            }
        }
        #endregion

        #region COMMS FUNCTIONS
        /// <summary>
        /// Both steps report only through the message's TXStatus and RXStatus, which TXRX reads
        /// after each call.
        /// </summary>
        private delegate void TransmitFunction(ISynchronousComms themessage);
        private delegate void RecieveFunction(ISynchronousComms themessage);

        /// <summary>
        /// On serial, CommPort must be listed by GetPortNames and the port must already be open;
        /// nothing is opened here. Each serial message is tried up to Retries times, with no wait
        /// between tries, until RXStatus is Success, or until it is sent when it expects no reply.
        /// Each TCP message gets one send and one read,
        /// and SetupConnection(TCP) must have run first. A cancellation ends the current message's
        /// tries, and each remaining message then stops at its first check.
        /// </summary>
        public void DXMTransmitRecSync(IEnumerable<ISynchronousComms> messageList, int delayTime)
        {
            // A serial port name the system does not list fails this test and matches no later
            // branch, so the call then does nothing and logs nothing.
            if ((_connectionType == ConnectionType.Serial) && (SerialPort.GetPortNames().Contains(_commPort)))
            {
                if (_thePort != null && _thePort.IsOpen)
                {
                    foreach (ISynchronousComms message in messageList)
                    {
                        Boolean messageOK = false;

                        // The loop ends early once messageOK is set; with Retries 4, a message
                        // whose reply never succeeds is sent four times in a row.
                        for (int c = 0; c < _retries && !messageOK; c++)
                        {
                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            if (!IgnoreCancellation)
                            {
                                if (StopTraffic.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                            // SerialTX discards anything waiting in the port's buffers first, so
                            // bytes left from an earlier try are not taken as this reply.
                            SerialTX(message);
                            // SerialDXM_RX2 reports a stable reply as Success, which is the test
                            // used here; TXRX's None convention does not apply in this method.
                            if (message.TXStatus == Errors.Success && message.ExpectsResponse)
                            {
                                SerialDXM_RX2(message, delayTime);
                                if (message.RXStatus == Errors.Success)
                                    messageOK = true;
                            }
                            else if (message.TXStatus == Errors.Success)
                                messageOK = true;
                            Debug.WriteLine("Modbus DXMTransmitRecSync took: {0}ms for sending {1}", sw.ElapsedMilliseconds, message.TXMessage);
                            sw.Stop();
                            sw = null;
                        }
                    }
                }
                else
                {
                    AddToCommsBuffer("Serial port closed");
                }
            }
            else if (_connectionType == ConnectionType.TCP)
            {
                // No connection is made here; a disconnected or absent client skips the whole list
                // without a log line.
                if (_tcpClient != null && _tcpClient.Connected)
                {
                    foreach (ISynchronousComms message in messageList)
                    {
                        if (!IgnoreCancellation)
                        {
                            if (StopTraffic.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                        // A failed send or a timed-out read is not retried on TCP; the loop goes
                        // on to the next message.
                        TcpTX(message);
                        if (message.TXStatus == Errors.Success && message.ExpectsResponse)
                        {
                            TcpDXM_RX(message);
                        }
                    }
                }
            }
            else if (_connectionType == ConnectionType.None)
            {
                AddToCommsBuffer("Not connected to a device yet.");
            }
        }

        /// <summary>
        /// Uses whatever StopTraffic token is already stored.
        /// </summary>
        public void SyncTXRX(IEnumerable<ISynchronousComms> messageList)
        {
            SynchronousTXRX(messageList);
        }
        /// <summary>
        /// Polls the serial port every 5 ms while waiting for the reply to stop growing.
        /// </summary>
        public void SyncTXRX_DXM(IEnumerable<ISynchronousComms> messageList)
        {
            DXMTransmitRecSync(messageList, 5);
        }

        /// <summary>
        /// Opens the link if needed, picks the send and receive steps for the link type, then hands
        /// the list to TXRX.
        /// </summary>
        public void SynchronousTXRX(IEnumerable<ISynchronousComms> messageList, CancellationToken? ct = null)
        {
            // The passed token replaces StopTraffic for this call and for every later call that
            // passes none.
            if (ct.HasValue)
                StopTraffic = ct.Value;
            if ((_connectionType == ConnectionType.Serial) && (SerialPort.GetPortNames().Contains(_commPort)))
            {
                _SendData = SerialTX;
                _ReceiveData = SerialReceive;
                // Without persistence the port is opened for this call only, and the using block
                // disposes it when the call ends.
                if (PersistentComms != true)
                {
                    // The field itself receives the new port, so SetupSerialPort configures this
                    // object. After the block the field still refers to the disposed port until
                    // something replaces it.
                    using (_thePort = new() )
                    {
                        SetupSerialPort();
                        if (_thePort != null && _thePort.IsOpen)
                        {
                            TXRX(messageList);
                            AddToCommsBuffer(String.Format("Closing " + _commPort));
                        }
                        else AddToCommsBuffer("Failed to open serial port");
                    }  // Local scope _thePort (was serial port object)
                }
                else
                {
                    // With persistence nothing is opened here; a persistent port that has closed
                    // makes the call log and send nothing.
                    if (_thePort != null && _thePort.IsOpen)
                    {
                        TXRX(messageList);
                    }
                    else
                    {
                        AddToCommsBuffer("Serial port closed");
                    }
                }
            }
            else if (_connectionType == ConnectionType.TCP || _connectionType == ConnectionType.TCPOverVPN)
            {
                // Opened for this call and closed afterwards; TCP never becomes persistent.
                _SendData = TcpTX;
                _ReceiveData = TcpRX;
                // Stays false when the connect attempt throws, so the failure line below is also
                // logged.
                bool connected = false;
                try
                {
                    connected = SetupConnection(_connectionType);
                }
                catch (Exception ex)
                {
                    // A refused connection comes out of SetupTCPConn as an exception.
                    AddToCommsBuffer((ex.InnerException ?? ex).Message);
                }
                if (connected)
                    TXRX(messageList);
                else
                    AddToCommsBuffer(String.Format("Failed to connect to {0} on port {1}", IPAddress, IPPort));
                // Runs whether or not the connect succeeded, so the next call starts with no
                // client.
                DisposeTcpConn();
            }
            else if (_connectionType == ConnectionType.None)
            {
                AddToCommsBuffer("Connect to a device first!");
            }
        }

        #endregion

        #region Connection Management
        /// <summary>
        /// Every status, TX and RX line of the class goes through here, and each line also goes to
        /// the debug output.
        /// </summary>
        public void AddToCommsBuffer(string str)
        {
            CommsBuffer.Add(str);
            Debug.WriteLine(str);
        }
        /// <summary>
        /// For Serial the result is true even when the port failed to open, so callers must check
        /// the port itself. None and other types only set Connection and return true.
        /// </summary>
        public Boolean SetupConnection(ConnectionType curType)
        {
            Boolean connectionStatus = true;
            // Going through the Connection setter can end persistence when the type changes.
            Connection = curType;
            if (curType == ConnectionType.Serial)
                SetupSerialPort();
            else if (curType == ConnectionType.TCP || curType == ConnectionType.TCPOverVPN)
                connectionStatus = SetupTCPConn();
            else { }
            return connectionStatus;
        }
        public void DisposeConnection()
        {
            if (Connection == ConnectionType.Serial)
                DisposeSerialPort();
            else
                DisposeTcpConn();
        }
        /// <summary>
        /// Does nothing and returns true when a client already exists, so a stale client is reused
        /// until DisposeTcpConn clears it.
        /// </summary>
        private Boolean SetupTCPConn()
        {
            Boolean setupStatus = true;
            if (_tcpClient == null)
            {
                _tcpClient = new TcpClient();
                // A 1000 ms receive limit applies until the connect succeeds; after that Timeout
                // replaces it on the client and the stream.
                _tcpClient.ReceiveTimeout = 1000;
                // Connecting is limited to 1 s, and on timeout the client is disposed and nulled
                // so the next call starts afresh. A failure within that second comes out of Wait
                // as an AggregateException rather than a false result; the client is dropped first.
                bool connected;
                try
                {
                    // Wait returns false on a timeout without cancelling the connect, and the
                    // client is then closed below.
                    connected = _tcpClient.ConnectAsync(IPAddress, IPPort).Wait(1000);
                }
                catch
                {
                    _tcpClient.Dispose();
                    _tcpClient = null;
                    throw;
                }
                if (connected)
                {
                    // Example: with Timeout 5000, a read that gets nothing for 5 s fails in
                    // TcpDXM_RX with an IOException.
                    _tcpClient.ReceiveTimeout = Timeout;
                    _tcpClient.SendTimeout = Timeout;
                    _tcpStream = _tcpClient.GetStream();
                    _tcpStream.ReadTimeout = Timeout;
                    _tcpStream.WriteTimeout = Timeout;
                    AddToCommsBuffer(String.Format("Connected to {0} on port {1}",IPAddress,IPPort));
                }
                else
                {
                    _tcpClient.Close();
                    _tcpClient.Dispose();
                    _tcpClient = null;
                    setupStatus = false;
                }
            }
            return setupStatus;
        }
        /// <summary>
        /// Uses the current property values. Failures, such as a missing port or a port already
        /// open, are logged and not thrown.
        /// </summary>
        private void SetupSerialPort()
        {
            try
            {
                if (_thePort == null)
                {
                    _thePort = new();
                }
                // Setting PortName on a port that is already open throws, and the catch below
                // turns that into a log line.
                _thePort.PortName = CommPort;
                _thePort.BaudRate = BaudRate;
                _thePort.Parity = Parity;
                _thePort.ReadTimeout = Timeout;
                _thePort.WriteTimeout = Timeout;
                // The listener gives the port up to the exchange; the caller reopens it after.
                if (PassThruRunning && _listenerPort.PortName == CommPort)
                    CloseSerialListener();
                // Runs after the listener has let go of the same port, because one serial port can
                // be opened by only one object at a time.
                _thePort.Open();
                AddToCommsBuffer(String.Format("Opened " + CommPort));
            }
            catch (Exception ex)
            {
                AddToCommsBuffer(ex.Message);
            }
        }
        /// <summary>
        /// The field keeps the closed object; the next persistent or non-persistent setup replaces
        /// it with a new one.
        /// </summary>
        public void DisposeSerialPort()
        {
            if (_thePort != null)
            {
                _thePort.Close();
                _thePort.Dispose();
                AddToCommsBuffer(String.Format("Closed " + CommPort));
            }
        }

        /// <summary>
        /// Setting the field to null lets the next SetupTCPConn create and connect a fresh client.
        /// </summary>
        public void DisposeTcpConn()
        {
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
                AddToCommsBuffer(String.Format("Closed IP: " + IPAddress + ":" +  IPPort.ToString()));
            }
        }
        #endregion

        #region Listener (pass-through)
        /// <summary>
        /// Kept apart from _thePort: the listener has its own SerialPort, with a DataReceived
        /// handler.
        /// </summary>
        private SerialPort _listenerPort;
        private string _listenerPortName = "";

        /// <summary>
        /// Status lines of the UDP side (discovery, factory reset over UDP).
        /// </summary>
        public AsyncObservableCollection<string> UDPBuffer { get; set; }

        /// <summary>
        /// True while a listener is open and passes its traffic in: the serial one (into
        /// CommsBuffer) or the UDP one (into UDPBuffer).
        /// </summary>
        public bool PassThruRunning
        {
            // Either listener is enough. A UDP client counts as running from creation until
            // CloseUDPListener, even if it has stopped receiving.
            get { return (_listenerPort != null && _listenerPort.IsOpen) || _udpListener != null; }
        }

        /// <summary>
        /// Typed text can go out now: over the open listener, or over the serial link, which
        /// SendListenerTraffic then opens as the listener.
        /// </summary>
        public bool ListenerOpenForArbitraryComms
        {
            get { return PassThruRunning || Connection == ConnectionType.Serial; }
        }

        /// <summary>
        /// The serial port the listener opens (OpenSerialListener). Setting it only names the port,
        /// so several links may name the one the user picked before any of them opens it.
        /// </summary>
        public string SerialListenerPort
        {
            get { return _listenerPortName; }
            set { _listenerPortName = value ?? ""; }
        }

        /// <summary>
        /// Opens SerialListenerPort as the listener, with the link's baud rate and parity; what
        /// arrives on it goes to CommsBuffer. A port the system does not list is not opened.
        /// </summary>
        public void OpenSerialListener()
        {
            CloseSerialListener();
            // Closing first means that calling this twice leaves one listener. A name that is not
            // listed returns before anything is opened.
            if (!SerialPort.GetPortNames().Contains(_listenerPortName))
            {
                AddToCommsBuffer("Listener: no port " + _listenerPortName);
                return;
            }
            try
            {
                // The link's own port is given up to the listener.
                if (_thePort != null && _thePort.IsOpen && _thePort.PortName == _listenerPortName)
                    PersistentComms = false;
                // Only name, baud rate and parity are copied from the link; the other serial
                // settings use the SerialPort defaults, such as 8 data bits and one stop bit.
                _listenerPort = new SerialPort(_listenerPortName, BaudRate, Parity);
                // Subscribed before Open so that no bytes arriving right after opening are missed
                // by the handler.
                _listenerPort.DataReceived += ListenerDataReceived;
                _listenerPort.Open();
                AddToCommsBuffer("Listening on " + _listenerPortName);
            }
            catch (Exception ex)
            {
                AddToCommsBuffer(ex.Message);
                // Clears a half-made listener so PassThruRunning does not report it.
                CloseSerialListener();
            }
        }

        public void CloseSerialListener()
        {
            if (_listenerPort != null)
            {
                // Unsubscribed before the close, so no handler call runs against a port being
                // disposed.
                _listenerPort.DataReceived -= ListenerDataReceived;
                if (_listenerPort.IsOpen)
                {
                    _listenerPort.Close();
                    AddToCommsBuffer("Listener closed " + _listenerPort.PortName);
                }
                _listenerPort.Dispose();
                _listenerPort = null;
            }
        }

        /// <summary>
        /// Sends typed text, with a carriage return, to the device over the listener. On a serial
        /// link with no listener open, the link's port is opened as the listener first, so the
        /// answer shows in CommsBuffer.
        /// </summary>
        public void SendListenerTraffic(string text)
        {
            // Takes over the link's own port. OpenSerialListener turns off the link's persistence
            // if that port is open, so later SynchronousTXRX calls must reopen it.
            if (!PassThruRunning && Connection == ConnectionType.Serial)
            {
                SerialListenerPort = CommPort;
                OpenSerialListener();
            }
            if (!PassThruRunning)
            {
                AddToCommsBuffer("Listener not open, not sent: " + text);
                return;
            }
            try
            {
                // When both listeners are open, the serial one takes the text and the UDP one gets
                // nothing.
                if (_listenerPort != null && _listenerPort.IsOpen)
                {
                    _listenerPort.Write(text + "\r");
                    AddToCommsBuffer(DateTime.Now.ToString("HH:mm:ss.fff") + " TX: " + text);
                }
                else
                {
                    // Example: "SET 1" goes out as six ASCII bytes, the last being the carriage
                    // return.
                    byte[] datagram = Encoding.ASCII.GetBytes(text + "\r");
                    _udpListener.Send(datagram, datagram.Length, _udpListenerPeer);
                    UDPBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " TX: " + text);
                }
            }
            catch (Exception ex)
            {
                AddToCommsBuffer(ex.Message);
            }
        }

        /// <summary>
        /// The UDP listener and the address filter used by UDPListen, with the peer that
        /// SendListenerTraffic sends to.
        /// </summary>
        private UdpClient _udpListener;
        private System.Net.IPAddress _udpListenerDevice;
        private IPEndPoint _udpListenerPeer;

        /// <summary>
        /// Opens the UDP listener (the IP watcher): it takes the port, and what the device at address
        /// sends to it (any sender for 0.0.0.0) goes to UDPBuffer. Text sent through
        /// SendListenerTraffic goes to the device: to where it last sent from, else to address and
        /// port. False, with the reason in UDPBuffer, when the port can't be had.
        /// </summary>
        public Task<bool> OpenUDPListener(string address, int port)
        {
            // Closing first ends the receive loop of any earlier listener, because its pending
            // ReceiveAsync fails on dispose.
            CloseUDPListener();
            try
            {
                // A bad address string throws here, so the listener is not created and the call
                // returns false.
                _udpListenerDevice = System.Net.IPAddress.Parse(address);
                _udpListenerPeer = new IPEndPoint(_udpListenerDevice, port);
                // Binds the local port on all local addresses. A port already in use throws, which
                // gives the false result.
                _udpListener = new UdpClient(port);
                UDPBuffer.Add("Listening on UDP port " + port);
                // Runs without being awaited; it stops on its own once the client is disposed.
                _ = UDPListen(_udpListener);
                // The work is synchronous, so the task is already complete when returned.
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                UDPBuffer.Add(ex.Message);
                return Task.FromResult(false);
            }
        }

        public void CloseUDPListener()
        {
            if (_udpListener != null)
            {
                // Disposing makes the receive loop's pending ReceiveAsync throw, which ends that
                // loop.
                _udpListener.Dispose();
                _udpListener = null;
                UDPBuffer.Add("UDP listener closed");
            }
        }

        /// <summary>
        /// Loops on one client until a receive throws. It is handed the client, so a later reopen
        /// does not change which client this loop reads.
        /// </summary>
        private async Task UDPListen(UdpClient listener)
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await listener.ReceiveAsync();
                }
                catch (Exception)
                {
                    // Closed.
                    return;
                }
                if (_udpListenerDevice.Equals(System.Net.IPAddress.Any) || received.RemoteEndPoint.Address.Equals(_udpListenerDevice))
                {
                    // Replies then go to the port the device last sent from, rather than the one
                    // given to OpenUDPListener.
                    _udpListenerPeer = received.RemoteEndPoint;
                    UDPBuffer.Add(DateTime.Now.ToString("HH:mm:ss.fff") + " RX: " + Encoding.ASCII.GetString(received.Buffer));
                }
            }
        }

        /// <summary>
        /// SerialPort raises DataReceived on a thread of its own, so this adds to CommsBuffer from
        /// outside the caller's thread.
        /// </summary>
        private void ListenerDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = (SerialPort)sender;
            try
            {
                // Takes whatever is buffered now, decoded with the port's encoding. One device
                // reply may come through several calls, each logged as its own RX line.
                string text = port.ReadExisting();
                if (text.Length > 0)
                    AddToCommsBuffer(DateTime.Now.ToString("HH:mm:ss.fff") + " RX: " + text);
            }
            catch (Exception ex)
            {
                AddToCommsBuffer(ex.Message);
            }
        }
        #endregion

        #region Algorithms to handle the actual transactions

        /// <summary>
        /// Runs each message through up to Retries tries, using the send and receive steps chosen
        /// by SynchronousTXRX. The statuses left on the message decide whether it is retried,
        /// waited on or given up. A message that ends with any action but Proceed stops the rest of
        /// the list.
        /// </summary>
        void TXRX(IEnumerable<ISynchronousComms> messageList)
        {
            Boolean exitCondition = false;
            int linBackOff_C;

            foreach (ISynchronousComms currentMessage in messageList)
            {
                linBackOff_C = 0;
                ConnectionAction currentAction = ConnectionAction.None;

                // A QFULL reply or a reply timeout leaves currentAction as it was, so the loop
                // simply tries again. Each of those waits still uses up one of the Retries tries.
                for (int c = 0; c < Retries; c++)
                {
                    if (!IgnoreCancellation)
                    {
                        if (StopTraffic.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    // The send step always writes TXStatus, so the check below sees this try's
                    // result rather than an earlier one.
                    _SendData(currentMessage);
                    if (currentMessage.TXStatus == Errors.Success)
                    {
                        AddToCommsBuffer(DateTime.Now.ToString("HH:mm:ss.fff") + " TX: " + currentMessage.TXMessage);
                        // A message that expects no reply leaves RXStatus at None and stops trying
                        // at once.
                        if (currentMessage.ExpectsResponse == false)
                        {
                            currentMessage.RXStatus = Errors.None;
                            break;
                        }
                        if (!IgnoreCancellation)
                        {
                            if (StopTraffic.IsCancellationRequested)
                            {
                                break;
                            }
                        }
                        //start timing how long we've been waiting to respond
                        if(_RXProcesingTimer.IsRunning)
                            _RXProcesingTimer.Stop();
                        // Reset before the receive and started after it, so SleepIfNecessary
                        // measures the time since the reply was taken.
                        _RXProcesingTimer.Reset();
                        _ReceiveData(currentMessage);
                        AddToCommsBuffer(DateTime.Now.ToString("HH:mm:ss.fff") + " RX: " + currentMessage.RXMessage);
                        _RXProcesingTimer.Start();
                        // None from the receive step means a complete reply; the wrappers
                        // SerialReceive and TcpRX turn their own success values into None.
                        if (currentMessage.RXStatus == Errors.None)
                        {
                            currentAction = ConnectionAction.Proceed;
                        }
                        else if (currentMessage.RXStatus == Errors.QFull)
                        {
                            if (!IgnoreCancellation)
                            {
                                if (StopTraffic.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                            // A full queue is always waited out for SERIAL_TIMEOUT, 5 s, whatever
                            // the timeout policy is.
                            int timeBetweenRetries = SERIAL_TIMEOUT;
                            AddToCommsBuffer(String.Format("QFULL - sleep for {0}s", timeBetweenRetries / 1000.0));
                            if (!StopTraffic.IsCancellationRequested && !IgnoreCancellation)
                                StopTraffic.WaitHandle.WaitOne(timeBetweenRetries);
                            else
                                Thread.Sleep(timeBetweenRetries);
                            // Both statuses are cleared so the next try starts fresh.
                            currentMessage.RXStatus = Errors.None;
                            currentMessage.TXStatus = Errors.None;
                        }
                        else if (currentMessage.RXStatus == Errors.Timeout)
                        {
                            
                            // linBackOff_C counts waits for this message only, because it is reset
                            // to 0 at the start of each message.
                            if (HandleTimeouts == TimeoutPolicy.LinearBackOff)
                            {
                                int timeBetweenRetries = SERIAL_TIMEOUT;
                                switch (linBackOff_C)
                                {

                                    case (1):
                                        timeBetweenRetries = timeBetweenRetries * (_BackOff.Next(1) == 1 ? 1 : 2);
                                        break;
                                    // The first reply timeout of a message always waits 1.5 s.
                                    case (0):
                                        timeBetweenRetries = 1500;
                                        break;
                                    // From the third wait on, the time is SERIAL_TIMEOUT times
                                    // Random.Next(count), a whole number below count. At count 3
                                    // the wait is 0, 5000 or 10000 ms.
                                    default:
                                        timeBetweenRetries = timeBetweenRetries * (_BackOff.Next(linBackOff_C));
                                        break;
                                }
                                if (!IgnoreCancellation)
                                {
                                    if (StopTraffic.IsCancellationRequested)
                                    {
                                        break;
                                    }
                                }
                                AddToCommsBuffer(String.Format("Timeout, sleeping {0}s", timeBetweenRetries / 1000.0));
                                // Waiting on the token's handle ends the sleep early if the token
                                // is cancelled meanwhile; with IgnoreCancellation the full time is
                                // slept.
                                if (!StopTraffic.IsCancellationRequested && !IgnoreCancellation)
                                    StopTraffic.WaitHandle.WaitOne(timeBetweenRetries);
                                else
                                    Thread.Sleep(timeBetweenRetries);
                                linBackOff_C++;
                                currentMessage.RXStatus = Errors.None;
                                currentMessage.TXStatus = Errors.None;
                            }
                            else
                            {
                                // Without LinearBackOff, a receive timeout is retried at once with
                                // no wait. RXStatus keeps Timeout, so a message that is never answered
                                // ends with it (the next try sets it afresh).
                                currentMessage.TXStatus = Errors.None;
                                AddToCommsBuffer("Timeout");
                            }
                        }
                    }
                    else// Send Failure
                    {
                        // A send timeout is the only send failure that is retried; every other
                        // failed TXStatus, including one never set to Success, leads to Stop.
                        if (currentMessage.TXStatus == Errors.Timeout)
                        {
                            //Make sure our buffer's cleared in case the num of bytes we got back
                            //don't match the num we expect...
                            _thePort.DiscardOutBuffer();
                            linBackOff_C++;
                            if (!IgnoreCancellation)
                            {
                                if (StopTraffic.IsCancellationRequested)
                                {
                                    break;
                                }
                            }
                            // The counter was raised just before, so with LineSilence 55 the first
                            // send timeout waits (2+1)×55 = 165 ms and the second 220 ms. Earlier
                            // reply timeouts of the same message also raise the counter.
                            int timeBetweenRetries = (2 + linBackOff_C) * LineSilence;
                            AddToCommsBuffer(String.Format("TX Fail sleeping: {0}s", timeBetweenRetries / 1000.0));
                            if (!StopTraffic.IsCancellationRequested && !IgnoreCancellation)
                                StopTraffic.WaitHandle.WaitOne(timeBetweenRetries);
                            else
                                Thread.Sleep(timeBetweenRetries);
                            currentAction = ConnectionAction.Repeat;
                        }
                        else //BadData
                        {
                            currentAction = ConnectionAction.Stop;
                        }
                    }
                    if (!IgnoreCancellation)
                    {
                        if (StopTraffic.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                    // Success is set only after the line-silence wait, so RXStatus Success marks a
                    // message that is finished.
                    if (currentAction == ConnectionAction.Proceed)
                    {
                        SleepIfNecessary(currentMessage);
                        currentMessage.RXStatus = Errors.Success;
                        break;
                    }
                    else if (currentAction == ConnectionAction.Repeat)
                    {
                        SleepIfNecessary(currentMessage);
                    }
                    else if (currentAction == ConnectionAction.Stop)
                    {
                        break;
                    }
                }
                // Only Proceed lets the list go on. None, Stop and Repeat end the whole list, so
                // when one message runs out of tries, no later message is sent.
                switch (currentAction)
                {
                    case (ConnectionAction.None):
                    case (ConnectionAction.Stop):
                    case (ConnectionAction.Repeat):
                        exitCondition = true;//exit if max retries reached and still failing
                        break;
                    default:
                        break;
                }
                if (exitCondition)
                {
                    break;
                }
                if (!IgnoreCancellation)
                {
                    if (StopTraffic.IsCancellationRequested)
                    {
                        break;
                    }
                }
            }//end foreach message
        }

        // Sleeps thread 'If necessary' - comms may be supended until previous
        // tranmsissions are disacknowledged.
        void SleepIfNecessary(ISynchronousComms currentMessage)
        {
            // Stopping the timer fixes the elapsed time measured since the reply was taken in
            // TXRX.
            _RXProcesingTimer.Stop();
            // Serial specific conditional - current line silence must be met
            // For new messages to be transmitted.
            if (Connection == ConnectionType.Serial)
            {
                // A repeat after a send timeout has TXStatus Timeout and skips this wait; it
                // already waited in TXRX.
                if (currentMessage.TXStatus == Errors.Success)
                {
                    if (_RXProcesingTimer.ElapsedMilliseconds < LineSilence)
                    {
                        // Example with LineSilence 55: 10 ms elapsed gives 45 ms; 40 ms elapsed
                        // gives 15, raised to 25 below; 60 ms elapsed skips the wait.
                        int timeToSleep = LineSilence - (int)_RXProcesingTimer.ElapsedMilliseconds;

                        // If the timer reports less than the line silence, theres still 
                        // the possibility we'll recieve data 'before' 1S silence is met 
                        // (Response started in the first ms of our 1S waiting period)
                        if (timeToSleep < 25) 
                            timeToSleep = 25;
                        if (!StopTraffic.IsCancellationRequested && !IgnoreCancellation)
                            StopTraffic.WaitHandle.WaitOne(timeToSleep);
                        else
                            Thread.Sleep(timeToSleep);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the message to the open port and records the result in TXStatus.
        /// </summary>
        void SerialTX(ISynchronousComms theMessage)
        {
            #region TX
            Errors txError = Errors.None;
            // A closed port leaves TXStatus at None, which TXRX handles as a failure to stop on.
            if (_thePort.IsOpen)
            {
                try
                {
                    // Stale incoming bytes are dropped so they cannot be read as the reply to this
                    // message.
                    if (_thePort.BytesToRead > 0)
                    {
                        _thePort.DiscardInBuffer();
                    }
                    if (_thePort.BytesToWrite > 0)
                    {
                        _thePort.DiscardOutBuffer();
                    }
                    String txDebug;
                    switch (theMessage.MessageFormat)
                    {
                        case (PacketFormat.ASCII):
                            {
                                // Only the log line drops the trailing carriage returns; the port
                                // is sent TXMessage unchanged, carriage returns included.
                                string txMess = theMessage.TXMessage.TrimEnd("\r".ToCharArray());
                                txDebug = String.Format("Entering SerialTX. Sending: {0}, at {1}:{2}", (object)txMess, DateTime.Now.Second, (object)DateTime.Now.Millisecond);

                                Debug.WriteLine(txDebug);
                                AddToCommsBuffer(txDebug);

                                _thePort.Write(theMessage.TXMessage);
                                break;
                            }
                        // Any format other than ASCII is sent as TXMessageBin.
                        case (PacketFormat.Binary):
                        default:
                            {
                                //convert TXbin to a string for debugging...
                                StringBuilder txBinStr = new StringBuilder();
                                // Each byte becomes two lower-case hex digits, so {0x01, 0xAB} is
                                // logged as "01ab".
                                foreach(var b in theMessage.TXMessageBin)
                                {
                                    txBinStr.AppendFormat("{0:x2}", b);
                                }
                                txDebug = String.Format("Entering SerialTX. Sending: {0}, at {1}:{2}", txBinStr.ToString(), DateTime.Now.Second, DateTime.Now.Millisecond);

                                Debug.WriteLine(txDebug);
                                AddToCommsBuffer(txDebug);

                                _thePort.Write(theMessage.TXMessageBin.ToArray(), 0, theMessage.TXMessageBin.Count);
                                break;
                            }
                    }// end switch

                    // Success means the write returned, not that the device took the message.
                    txError = Errors.Success;

                }
                catch (TimeoutException)
                {
                    txError = Errors.Timeout;
                    AddToCommsBuffer("TX Timeout");
                }
                catch (InvalidOperationException)
                {
                    txError = Errors.TXFail;
                    AddToCommsBuffer("TX Port isn't open");
                }
                catch
                {
                    txError = Errors.BadData;
                    AddToCommsBuffer("TX Fail");
                }
            }//end if port is open
            #endregion
            theMessage.TXStatus = txError;
        }

        /// <summary>
        /// Reads one framed bus reply: the frame's length comes from its header, and the read ends
        /// when exactly that many bytes have arrived. On success it leaves RXStatus at None, the
        /// value TXRX takes as a complete reply.
        /// </summary>
        void SerialRX(ISynchronousComms theMessage)
        {

            theMessage.RXStatus = Errors.None;
            if (_thePort.IsOpen && !StopTraffic.IsCancellationRequested)
            {

                #region Stream Ver.
                int bytesToRead = 0;
                int totalBytesExpected = 0;
                int currentBytesRead = 0;
                bool rxComplete = false;
                // A fresh list for each try, so a reply never adds to one from an earlier try.
                theMessage.RXMessageBin = new List<byte>();
                Stopwatch sw = new Stopwatch();
                sw = Stopwatch.StartNew();
                Debug.WriteLine("Entering SerialRX timeout loop. Elapsed time: {0}; Timeout: {1}", sw.ElapsedMilliseconds, _timeOut);
                Debug.WriteLine("1. Bytes to read: {0}, Previous Byte Count: {1},   Elapsed Time: {2}",
                    _thePort.BytesToRead, bytesToRead, sw.ElapsedMilliseconds);
                // Polls about every 2 ms. _timeOut is read directly, so the whole reply must
                // arrive within Timeout of entering this loop.
                while (sw.ElapsedMilliseconds < _timeOut && !StopTraffic.IsCancellationRequested)
                {

                    Debug.WriteLine("2. Bytes to read: {0}, Previous Byte Count: {1}, Total Bytes Expected: {2}, Total Bytes read: {3},   Elapsed Time: {4}",
                        _thePort.BytesToRead, bytesToRead, totalBytesExpected, currentBytesRead, sw.ElapsedMilliseconds);

                    try
                    {
                        // Reads only what is already buffered, so the frame is put together over
                        // several passes.
                        bytesToRead = _thePort.BytesToRead;
                        if (bytesToRead > 0)
                        {
                            var rxIn = new byte[bytesToRead];
                            int bytesRead = _thePort.Read(rxIn, 0, bytesToRead);

                            Debug.WriteLine("3. Bytes read: {0}, Elapsed Time: {1}",
                                bytesToRead, sw.ElapsedMilliseconds);

                            // The exception thrown below is not caught in this method, so it
                            // leaves SerialRX and TXRX.
                            if (bytesRead != bytesToRead)
                            {
                                Exception rxed = new Exception("Port read failed to read all bytes.");
                                Debug.WriteLine("Exception. Read only {0} bytes when bytes to read was: {1}, Elapsed Time: {2}",
                                bytesRead, bytesToRead, sw.ElapsedMilliseconds);
                                throw rxed;
                            }
                            currentBytesRead += bytesRead;
                            bytesToRead = 0;

                            // RXMessageBin starts empty for each try, so indexes 3 and 4 point
                            // into this reply.
                            theMessage.RXMessageBin.AddRange(rxIn);
                            //once we're at at least 5bytes, Check for complete packet
                            if ((!theMessage.LegacyMessage && currentBytesRead >= 5) ||
                                ( theMessage.LegacyMessage && currentBytesRead >= 4))
                            {
                                // The expected size is fixed once, from the first bytes, and not
                                // read again for this reply.
                                if (totalBytesExpected == 0)
                                {
                                    if(!theMessage.LegacyMessage)
                                    {
                                        // Byte 3 is the low byte and byte 4 the high byte.
                                        // Example: 0x0A and 0x00 give a 10-byte payload, so 17
                                        // bytes are expected.
                                        int payloadSize = theMessage.RXMessageBin[4] << 8 | theMessage.RXMessageBin[3];
                                        totalBytesExpected = payloadSize + 7; //4b header + 2b ? + 1b CRC
                                    }
                                    if (theMessage.LegacyMessage)
                                    {
                                        // Example for a legacy frame: byte 3 of 10 means 16 bytes
                                        // in total.
                                        int payloadSize = theMessage.RXMessageBin[3]; 
                                        totalBytesExpected = payloadSize + 6;
                                    }

                                }
                                // have we reached total expected bytes?
                                if(currentBytesRead == totalBytesExpected)
                                {
                                    rxComplete = true;
                                    theMessage.RXStatus = Errors.None;
                                    // Reports one step for each complete frame, when a reporter is
                                    // set.
                                    ExtendedBannerBus.ProgressReporter?.Report(1);
                                    string debugStr = string.Format("RX: {0}, at {1}:{2}", theMessage.RXMessage, System.DateTime.Now.Second, System.DateTime.Now.Millisecond);
                                    Debug.WriteLine(debugStr);
                                    AddToCommsBuffer(debugStr);
                                    break;
                                }
                            }

                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The port was closed during the read. The loop ends, and the reply is
                        // marked as a timeout below.
                        bytesToRead = 0;
                        break;
                    }
                    Debug.WriteLine("Sleeping between checks for more bytes to read.");
                    Thread.Sleep(2);
                }

                // Any reply that is not complete, whether short, too long or cut off by
                // cancellation, ends here as Timeout.
                if (!rxComplete)
                {
                    Debug.WriteLine("Timed Out! Elapsed time: {0}; Timeout: {1}", sw.ElapsedMilliseconds, _timeOut);
                    RXMessageUpdate(theMessage, "Timeout");
                    theMessage.RXStatus = Errors.Timeout;
                }

                #endregion

            }
            else
            {

                // With IgnoreCancellation, a cancelled token is logged as a closed port.
                if (!IgnoreCancellation && StopTraffic.IsCancellationRequested)
                {
                    AddToCommsBuffer("Operation cancelled");
                    RXMessageUpdate(theMessage, "InvalidOperation");
                    theMessage.RXStatus = Errors.InvalidOperation;
                }
                else
                {
                    AddToCommsBuffer("Failed to recieve, port is closed.");
                    RXMessageUpdate(theMessage, "PortClosed");
                    theMessage.RXStatus = Errors.FailedToOpenPort;
                }
            }
        }

        /// <summary>
        /// Takes a reply once the number of buffered bytes has stopped changing, limited to
        /// Timeout. It works like SerialDXM_RX2 but has only the one limit.
        /// </summary>
        void SerialDXM_RX(ISynchronousComms theMessage, int delayTime)
        {
            theMessage.RXStatus = Errors.None;
            if (_thePort.IsOpen && !StopTraffic.IsCancellationRequested)
            {
                #region Stream Ver.
                int txDelay = delayTime;
                Boolean messageRead = false;
                Boolean twoConsecZero = false;
                // Holds the last three buffered-byte counts, filled in turn by rCIndex.
                int[] readCount = new int[3];
                int rCIndex = 0;//index for this array
                Stopwatch sw = new Stopwatch();
                sw = Stopwatch.StartNew();
                Debug.WriteLine("Entering SerialDXM_RX timeout loop. Elapsed time: {0}; Timeout: {1}", sw.ElapsedMilliseconds, _timeOut);
                Debug.WriteLine("1. Bytes to read: {0}, Elapsed Time: {1}",
                    _thePort.BytesToRead, sw.ElapsedMilliseconds);

                while (sw.ElapsedMilliseconds < _timeOut && !StopTraffic.IsCancellationRequested && !messageRead)
                {
                    int prevCountIndex = (rCIndex - 1) < 0 ? 2 : (rCIndex - 1); //index for the previous count

                    Debug.WriteLine("2. Bytes to read: {0}, Previous Byte Count: {1}, Elapsed Time: {2}",
                        _thePort.BytesToRead, readCount[prevCountIndex], sw.ElapsedMilliseconds);

                    try
                    {
                        // Example with delayTime 5: counts of 8, 8, 8 on three polls in a row make
                        // all three entries equal, so the reply is read on the third poll, about
                        // 10 ms after it stopped growing.
                        readCount[rCIndex] = _thePort.BytesToRead; //read the number of current bytes available
                        rCIndex = (rCIndex + 1) % 3;
                        twoConsecZero = true;
                        for (int x = 1; x < readCount.Length; x++)
                        {
                            if (readCount[0] != readCount[x])
                            {
                                twoConsecZero = false;
                            }
                        }

                        // All three counts must match and be above zero; the zeros left in the
                        // array at the start keep a reply from being taken before three polls have
                        // seen it.
                        if (twoConsecZero && readCount[0] > 0)
                        {
                            var rxIn = new byte[readCount[0]];
                            int bytesRead = _thePort.Read(rxIn, 0, readCount[0]);

                            Debug.WriteLine("3. Bytes read: {0}, Elapsed Time: {1}",
                                readCount[0], sw.ElapsedMilliseconds);

                            if (bytesRead != readCount[0])
                            {
                                Exception rxed = new Exception("Port read failed to read all bytes.");
                                Debug.WriteLine("Exception. Read only {0} bytes when bytes to read was: {1}, Elapsed Time: {2}",
                                bytesRead, readCount[0], sw.ElapsedMilliseconds);
                                theMessage.RXStatus = Errors.BadData;
                                throw rxed;
                            }

                            messageRead = true;
                            theMessage.RXStatus = Errors.Success;
                            // Example: "#OK\r\n" is stored as "OK". Binary replies are stored as
                            // received.
                            char[] trimMeta = new char[] { '#', '\n', '\r', ' ' };
                            if (theMessage.MessageFormat == PacketFormat.ASCII)
                                theMessage.RXMessage = System.Text.Encoding.ASCII.GetString(rxIn).TrimEnd(trimMeta).TrimStart(trimMeta);
                            else
                                theMessage.RXMessageBin = new List<byte>(rxIn);
                            AddToCommsBuffer("Leaving SerialDXM_RX. Received: " + theMessage.RXMessage);
                            break;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                    Debug.WriteLine("Sleeping between checks for more bytes to read.");
                    Thread.Sleep(txDelay);
                }

                if (!messageRead)
                {
                    Debug.WriteLine("Timed Out! Elapsed time: {0}; Timeout: {1}", sw.ElapsedMilliseconds, _timeOut);
                    RXMessageUpdate(theMessage, "Timeout");
                    theMessage.RXStatus = Errors.Timeout;
                }
                else
                {
                    Debug.WriteLine("Read Complete!  Elapsed time: {0}", sw.ElapsedMilliseconds);
                }
                #endregion
            }
            else
            {
                if (!IgnoreCancellation && StopTraffic.IsCancellationRequested)
                {
                    AddToCommsBuffer("Operation cancelled");
                    RXMessageUpdate(theMessage, "InvalidOperation");
                    theMessage.RXStatus = Errors.InvalidOperation;
                }
                else
                {
                    AddToCommsBuffer("Failed to recieve, port is closed.");
                    RXMessageUpdate(theMessage, "PortClosed");
                    theMessage.RXStatus = Errors.FailedToOpenPort;
                }
            }
        }
        /// <summary>
        /// Reads a reply once the number of buffered bytes has stopped changing. Unlike
        /// SerialDXM_RX it can wait longer for the first byte than for the rest, using RXTimeouts.
        /// Success, not None, marks a reply here.
        /// </summary>
        void SerialDXM_RX2(ISynchronousComms theMessage, int delayTime)
        {
            theMessage.RXStatus = Errors.None;
            if (_thePort.IsOpen && !StopTraffic.IsCancellationRequested)
            {
                #region Stream Ver.
                int txDelay = delayTime;
                Boolean messageRead = false;
                Boolean twoConsecZero = false;
                int[] readCount = new int[3];
                int rCIndex = 0;//index for this array
                int prevCountIndex;//index for the previous readCount

                Boolean primaryTimeout = false;//flag for support for 2 timeouts (Initializing vs Running)
                // Timeout is the limit when RXTimeouts is null or empty.
                int curTimeout = Timeout;//Primary timeout

                // With RXTimeouts {30000, 2000}, the loop waits up to 30 s. After any sleep that
                // leaves bytes pending, the limit becomes 2000 ms, still counted from when this
                // method started.
                if (RXTimeouts != null && RXTimeouts.Count > 0)//Is CBit init or running?
                {
                    primaryTimeout = true;
                    curTimeout = RXTimeouts[0];//CBit Init
                }

                Stopwatch sw = new Stopwatch();
                sw = Stopwatch.StartNew();
                Debug.WriteLine("Entering SerialDXM_RX timeout loop. Elapsed time: {0}; Timeout: {1}", sw.ElapsedMilliseconds, _timeOut);
                Debug.WriteLine("1. Bytes to read: {0}, Elapsed Time: {1}",
                    _thePort.BytesToRead, sw.ElapsedMilliseconds);

                // The loop also ends when a read is done or the token is cancelled, even with
                // IgnoreCancellation set.
                while (sw.ElapsedMilliseconds < curTimeout && !StopTraffic.IsCancellationRequested && !messageRead)
                {
                    prevCountIndex = (rCIndex - 1) < 0 ? 2 : (rCIndex - 1); //index for the previous count

                    Debug.WriteLine("2. Bytes to read: {0}, Previous Byte Count: {1}, Elapsed Time: {2}",
                        _thePort.BytesToRead, readCount[prevCountIndex], sw.ElapsedMilliseconds);

                    try
                    {
                        // Three equal counts above zero on three polls in a row mean the line has
                        // gone quiet.
                        readCount[rCIndex] = _thePort.BytesToRead; //read the number of current bytes available
                        rCIndex = (rCIndex + 1) % 3;
                        twoConsecZero = true;
                        for (int x = 1; x < readCount.Length; x++)
                        {
                            if (readCount[0] != readCount[x])
                            {
                                twoConsecZero = false;
                            }
                        }

                        // Example: counts of 12, 12, 12 read all 12 bytes at once; counts of 12,
                        // 20, 20 wait for one more poll.
                        if (twoConsecZero && readCount[0] > 0)
                        {
                            var rxIn = new byte[readCount[0]];
                            int bytesRead = _thePort.Read(rxIn, 0, readCount[0]);

                            Debug.WriteLine("3. Bytes read: {0}, Elapsed Time: {1}",
                                readCount[0], sw.ElapsedMilliseconds);

                            if (bytesRead != readCount[0])
                            {
                                Exception rxed = new Exception("Port read failed to read all bytes.");
                                Debug.WriteLine("Exception. Read only {0} bytes when bytes to read was: {1}, Elapsed Time: {2}",
                                bytesRead, readCount[0], sw.ElapsedMilliseconds);
                                theMessage.RXStatus = Errors.BadData;
                                throw rxed;
                            }

                            messageRead = true;
                            theMessage.RXStatus = Errors.Success;
                            char[] trimMeta = new char[] { '#', '\n', '\r', ' ' };
                            // Trims '#', line feeds, carriage returns and spaces at both ends of
                            // an ASCII reply; binary replies are stored as received.
                            if (theMessage.MessageFormat == PacketFormat.ASCII)
                                theMessage.RXMessage = System.Text.Encoding.ASCII.GetString(rxIn).TrimEnd(trimMeta).TrimStart(trimMeta);
                            else
                                theMessage.RXMessageBin = new List<byte>(rxIn);
                            AddToCommsBuffer("Leaving SerialDXM_RX. Received: " + theMessage.RXMessage);
                            break;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }
                    Debug.WriteLine("Sleeping between checks for more bytes to read." + txDelay + "ms");
                    Thread.Sleep(txDelay);
                    // Only a second limit in RXTimeouts lets the limit change; with one entry the
                    // first limit holds for the whole reply.
                    if (_thePort.BytesToRead > 0 && primaryTimeout == true && RXTimeouts.Count > 1)//Incomplete/Broken message 
                        curTimeout = RXTimeouts[1];//switch to Runtime timeout
                }

                if (!messageRead)
                {
                    Debug.WriteLine("Timed Out! Elapsed time: {0}; Timeout: {1}", sw.ElapsedMilliseconds, curTimeout);
                    RXMessageUpdate(theMessage, "Timeout");
                    theMessage.RXStatus = Errors.Timeout;
                }
                else
                {
                    Debug.WriteLine("Read Complete!  Elapsed time: {0}", sw.ElapsedMilliseconds);
                }
                #endregion
            }
            else
            {
                if (!IgnoreCancellation && StopTraffic.IsCancellationRequested)
                {
                    AddToCommsBuffer("Operation cancelled");
                    RXMessageUpdate(theMessage, "InvalidOperation");
                    theMessage.RXStatus = Errors.InvalidOperation;
                }
                else
                {
                    AddToCommsBuffer("Failed to recieve, port is closed.");
                    RXMessageUpdate(theMessage, "PortClosed");
                    theMessage.RXStatus = Errors.FailedToOpenPort;
                }
            }
        }

        /// <summary>
        /// Sends TXMessage as ASCII text on the TCP stream, whatever the message format, and
        /// records the result in TXStatus.
        /// </summary>
        void TcpTX(ISynchronousComms theMessage)
        {
            #region TX
            Errors txError = Errors.None;
            // _tcpClient must not be null here; SynchronousTXRX and DXMTransmitRecSync call this
            // only after a connection has been made.
            if (_tcpClient.Connected)
            {
                try
                {
                    // Characters outside ASCII become '?' in the bytes sent.
                    byte[] data = System.Text.Encoding.ASCII.GetBytes(theMessage.TXMessage);
                    _tcpStream.Write(data, 0, data.Length);
                    StringBuilder debug = new StringBuilder();
                    debug.Append(String.Format("{0}:{1}:{2} Sent: ", DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond));
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Byte 13, the carriage return, is logged as 'r', so "GET\r" shows as
                        // "GETr".
                        char character = (char)(data[i] == 13 ? 114 : data[i]);
                        debug.Append(character.ToString());
                    }
                    debug.Append(":");
                    Debug.WriteLine(debug.ToString());
                    AddToCommsBuffer(debug.ToString());

                    txError = Errors.Success;

                }
                catch (TimeoutException)
                {
                    txError = Errors.Timeout;
                    AddToCommsBuffer("TCPTX Write Timeout");
                }
                catch (InvalidOperationException)
                {
                    txError = Errors.TXFail;
                    AddToCommsBuffer("TCPTX Port isn't open");
                }
                catch (Exception)
                {
                    txError = Errors.BadData;
                    AddToCommsBuffer("TCPTX Fail");
                }
            }
            else
            {
                AddToCommsBuffer("TCP TX Not connected yet.");
                txError = Errors.TXFail;
            }
            #endregion
            theMessage.TXStatus = txError;
        }

        /// <summary>
        /// One Read takes whatever has arrived, up to the client's receive buffer size, so a reply
        /// split across packets may come in parts. RXStatus is Success after a read and None after
        /// a read error.
        /// </summary>
        void TcpDXM_RX(ISynchronousComms theMessage)
        {
            theMessage.RXStatus = Errors.Success;
            #region Stream Ver.
            int read=0;
            // The buffer is as large as the socket's receive buffer, so one read can hold a whole
            // reply of that size.
            Byte[] data = new byte[_tcpClient.ReceiveBufferSize];
            string resp;
            try
            {

                // Returns 0 once the remote side has closed, which gives an empty reply with
                // RXStatus Success.
                read = _tcpStream.Read(data, 0, _tcpClient.ReceiveBufferSize);
            }
            catch(System.Net.Sockets.SocketException ex)
            {
                if((ex.InnerException ?? ex).ToString().Contains("timeout"))
                {
                    //this is ok output TIME so the stub knows how to respond
                    string stubRespForTimeout = "TIME";
                    data = System.Text.Encoding.ASCII.GetBytes(stubRespForTimeout);
                }
                theMessage.RXStatus = Errors.None;
            }
            catch(System.IO.IOException)
            {
                // A read timeout on NetworkStream comes out as an IOException; the reply becomes
                // the 4-character text "TIME", which TcpRX then turns into Timeout.
                string stubRespForTimeout = "TIME";
                data = System.Text.Encoding.ASCII.GetBytes(stubRespForTimeout);
                read = stubRespForTimeout.Length;
                theMessage.RXStatus = Errors.None; 
            }
            // Only the bytes actually read are kept; the rest of the buffer is ignored.
            resp = System.Text.Encoding.ASCII.GetString(data).Substring(0,read);
            Debug.WriteLine(String.Format("{0}:{1}:{2} Received: {3}",DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, resp));
            AddToCommsBuffer(String.Format("{0}:{1}:{2} Received: {3}", DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, resp));
            theMessage.RXMessage = resp;
            #endregion
        }

        /// <summary>
        /// SerialRX frames a reply by the bus header's length field, so it takes the bus frames.
        /// Text and Modbus replies carry no such field: they are taken once the line stops
        /// growing (SerialDXM_RX2), whose Success is TXRX's None (a framed reply).
        /// </summary>
        void SerialReceive(ISynchronousComms theMessage)
        {
            // Any other message type, Modbus and text included, goes to the quiet-line reader with
            // a 5 ms poll.
            if (theMessage is ExtendedBannerBus)
            {
                SerialRX(theMessage);
            }
            else
            {
                SerialDXM_RX2(theMessage, 5);
                if (theMessage.RXStatus == Errors.Success)
                    theMessage.RXStatus = Errors.None;
            }
        }

        /// <summary>
        /// TcpDXM_RX reports a reply as Success and a read timeout as None, while TXRX takes None
        /// as a framed reply and Timeout as a try to repeat. A status the message set from its
        /// reply (QFull...) stays.
        /// </summary>
        void TcpRX(ISynchronousComms theMessage)
        {
            // A Success reply becomes None, and a read error becomes Timeout, so TXRX retries it.
            TcpDXM_RX(theMessage);
            if (theMessage.RXStatus == Errors.Success)
                theMessage.RXStatus = Errors.None;
            else if (theMessage.RXStatus == Errors.None)
                theMessage.RXStatus = Errors.Timeout;
        }

        /// <summary>
        /// Binary messages keep their RXMessage unchanged, so for them only RXStatus shows the
        /// failure.
        /// </summary>
        void RXMessageUpdate(ISynchronousComms Message, string statusString)
        {
            if (Message.MessageFormat == PacketFormat.ASCII)
            {
                Message.RXMessage = statusString;
            }
        }

        #endregion

        //mutex object to be shared between instances
        private static object _PropLock = new object();


    }
}
