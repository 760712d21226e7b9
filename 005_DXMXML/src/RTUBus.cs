#nullable enable
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML;

/// <summary>
/// Represents the configuration and behavior of an RTU bus, including serial communication settings,
/// timing parameters, and device-specific properties.
/// </summary>
/// <remarks>The <see cref="RTUBus"/> class provides properties and methods for managing RTU (Remote Terminal
/// Unit) bus communication. It supports configuration of serial port settings such as baud rate, parity, stop bits, and
/// flow control. The class also includes validation logic to ensure that communication settings conform to device
/// requirements. It implements <see cref="INotifyPropertyChanged"/>  to allow property change notifications and <see
/// cref="IFileChanged"/> to notify subscribers of file changes.</remarks>
public class RTUBus : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
{
    /// <summary>
    /// Backing fields are written only by the property setters below, so every stored value has
    /// passed the same clamp or membership check.
    /// </summary>
    private ushort _port;
    private string? _portName;
    private double _timeout;
    private uint _baud;
    private int _parity;
    private string _commType;
    private double _rate;
    private int _flow;
    private int _data;
    private int _stop;

    /// <summary>
    /// Gets the list of supported communication types for RTU (Remote Terminal Unit) devices.
    /// </summary>
    /// <remarks>
    /// The list includes the following communication types: 
    /// <list type="bullet">
    /// <item><description>"232" (RS-232)</description></item>
    /// <item><description>"485" (RS-485)</description></item>
    /// <item><description>"4" (RS-422)</description></item>
    /// </list>
    /// </remarks>
    public static List<string> CommTypes { get; } = ["232", "485", "4"];

    /// <summary>
    /// Initializes a new instance of the <see cref="RTUBus"/> class, configuring it with default serial communication
    /// settings.
    /// </summary>
    /// <remarks>The default configuration includes a baud rate of 19,200, typically used for standard RTU
    /// communication.</remarks>
    public RTUBus()
    {
        // Port is set before Clear because Clear assigns TimeOut, whose minimum depends on Port:
        // 0.0625 s on port 5, 0.05 s elsewhere.
        Port = 0;
        // The CommType setter never calls OnPropertyChanged, so this assignment raises no
        // notification and does not touch ValidUARTData.
        CommType = "4";
        // Clear runs last. Every setter it calls marks ValidUARTData true, and its final step sets
        // the flag back to false, so a new bus starts with no UART verbiage.
        Clear();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RTUBus"/> class with the specified port, communication type, and
    /// line silence update action.
    /// </summary>
    /// <remarks>This constructor allows for the configuration of an RTU bus with specific communication
    /// parameters. If the specified communication type is not supported, the default communication type is
    /// used.</remarks>
    /// <param name="port">The port number to be used for communication.</param>
    /// <param name="hardCodedCommType">The communication type to be used on the port. Defaults to "4".</param>
    /// <param name="updateLineSilence">An optional action to be invoked to update line silence behavior. Can be <see langword="null"/>.</param>
    public RTUBus(ushort port, string hardCodedCommType = "4", Action? updateLineSilence = null)
    {
        // Same order as the default constructor: Port comes first so that the TimeOut assigned in
        // Clear gets this port's minimum.
        Port = port;
        if (CommTypes.Contains(hardCodedCommType))
            CommType = hardCodedCommType;
        else
            CommType = "4";

        UpdateLineSilence = updateLineSilence;
        // Clear ends by resetting ValidUARTData to false, which undoes the flag set by the Port
        // assignment above and by Clear's own setters.
        Clear();
    }

    /// <summary>
    /// Resets the communication settings to their default values.
    /// </summary>
    /// <remarks>This method sets the following default values: <list type="bullet"> <item><description><c>TimeOut</c>
    /// is set to 5 seconds.</description></item> <item><description><c>Baud</c> rate is set to 19200.</description></item>
    /// <item><description><c>Parity</c> is set to 0 (none).</description></item>
    /// <item><description><c>RateDouble</c> is set to 0.05 seconds.</description></item>
    /// <item><description><c>FlowControl</c> is set to 0 (none).</description></item> <item><description><c>DataBits</c>
    /// is set to 8.</description></item> <item><description><c>StopBits</c> is set to 1.</description></item>
    /// <item><description><c>ValidUARTData</c> is set to <see langword="false"/>.</description></item> </list> <para> Use
    /// this method to restore the communication settings to their initial state. </para></remarks>
    public void Clear()
    {
        // Each default goes through its setter, so it is clamped and raises PropertyChanged and
        // FileChanged like any caller's change.
        TimeOut = 5;
        Baud = 19200;
        Parity = 0;
        RateDouble = 0.05;
        FlowControl = 0;
        DataBits = 8;
        StopBits = 1;
        // This must stay after the assignments above. Each of them sets ValidUARTData to true
        // through OnPropertyChanged, so moving this line earlier would leave a cleared bus flagged
        // as holding UART data.
        ValidUARTData = false;
    }

    #region Port

    /// <summary>
    /// Gets or sets the network port used for communication.
    /// </summary>
    public ushort Port
    {
        get => _port;
        set
        {
            // Changing Port does not re-clamp TimeOut. The port 5 minimum applies only at the next
            // TimeOut assignment.
            _port = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the name of the port.
    /// </summary>
    /// <remarks>If the port name is not explicitly set or is empty, the port number is returned as a string.</remarks>
    public string? PortName
    {
        get
        {
            // Null and empty names both fall back to the port number, so Port 3 with no name reads
            // as "3". A whitespace name has a nonzero length and is returned as given.
            if (_portName?.Length > 0)
                return _portName;
            return Convert.ToString(this.Port);
        }
        set
        {
            _portName = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Verbiage

    /// <summary>
    /// Gets or sets whether valid UART data is defined.
    /// </summary>
    /// <remarks>The properties of RTUBUS are only applicable to devices with UART ports.</remarks>
    internal bool ValidUARTData { get; set; }

    #region TimeOut

    /// <summary>
    /// Gets or sets the timeout value, in seconds, for this configuration.
    /// </summary>
    /// <remarks>The setter ensures the timeout value is clamped between a minimum and maximum allowed value. The
    /// minimum timeout is 0.0625 seconds for a specific port and 0.05 seconds for all others. The maximum timeout is 600
    /// seconds.</remarks>
    public double TimeOut
    {
        get => _timeout;
        set
        {
            // Port 5 has a higher floor than the other ports: 0.0625 s instead of 0.05 s.
            var minWait = Port == 5u ? 0.0625 : 0.05;

            // Zero, negative and NaN values leave the stored timeout unchanged, yet both
            // notifications below still fire.
            if (value > 0)
            {
                // Examples: 1000 stores 600, 0.02 stores the floor (0.05, or 0.0625 on port 5),
                // and 2.5 stores 2.5.
                if (value > 600)
                    _timeout = 600;
                else if (value >= minWait)
                    _timeout = value;
                else
                    _timeout = minWait;
            }
            // Two notifications are raised, so FileChanged fires twice per assignment.
            OnPropertyChanged();
            OnPropertyChanged(nameof(TimeOutTimeSpan));
        }
    }

    /// <summary>
    /// Represents the timeout duration as a <see cref="TimeSpan"/> object.
    /// </summary>
    /// <remarks>This property allows getting and setting the timeout duration in terms of a <see cref="TimeSpan"/>.
    /// The value is automatically clamped to a range of [0.05 (0.0625 on port 5), 600.0] seconds, ensuring it remains
    /// within the allowed bounds.</remarks>
    public TimeSpan TimeOutTimeSpan
    {
        get
        {
            // Seconds times 10,000,000 gives 100 ns TimeSpan ticks, so 0.05 s becomes 500,000
            // ticks. A stored value below zero reads as zero.
            var ms = 1_000d * 10_000d * Math.Max(0, _timeout);
            return new TimeSpan((long)Math.Round(ms, 0, MidpointRounding.ToEven));
        }
        set
        {
            // The span is capped here at RTUBase.MaxPollInterval and then at 600 s by the TimeOut
            // setter, so the lower of the two limits wins.
            var maxSeconds = RTUBase.MaxPollInterval;
            var minSeconds = Port == 5u ? 0.0625 : 0.05;
            var seconds = 0.0d;
            var tmpTimeSpan = value;

            seconds = tmpTimeSpan.TotalSeconds;
            if (seconds > maxSeconds)
                seconds = maxSeconds;
            // The floor is applied before rounding. On port 5, 0.01 s is raised to 0.0625 s and
            // then rounds to 0.063 s.
            if (seconds < minSeconds)
                seconds = minSeconds;

            // The value is rounded to whole milliseconds, with ties away from zero, before TimeOut
            // clamps it again; 1.23456 s becomes 1.235 s.
            TimeOut = Math.Round(seconds, 3, MidpointRounding.AwayFromZero);
        }
    }
    #endregion

    #region Baudrate
    /// <summary>
    /// Gets or sets the baud rate for serial communication.
    /// </summary>
    /// <remarks>The baud rate must be one of the pre-defined values contained in <see cref="SerialPortValues"/>.</remarks>
    public uint Baud
    {
        get => _baud;
        set
        {
            // A value outside SerialPortValues.BaudRates leaves the baud rate unchanged, but the
            // notification is raised either way.
            if (SerialPortValues.BaudRates.Contains(value))
                _baud = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region This Unit

    /// <summary>
    /// Always 255 for Server
    /// </summary>
    public int ThisUnit => 255;
    #endregion

    #region Parity

    /// <summary>
    /// Gets or sets the parity setting for the data communication.
    /// </summary>
    /// <remarks>The parity setting determines the error-checking method used during data transmission. It must
    /// match the parity configuration of the connected device to ensure proper communication.</remarks>
    public SerialPortValues.DXMParity EnumParity
    {
        get => (SerialPortValues.DXMParity)_parity;
        set => Parity = (int)value;
    }

    /// <summary>
    /// Gets or sets the parity setting for the data communication.
    /// </summary>
    /// <remarks>The parity value must correspond to one of the valid parity options defined  in the <see
    /// cref="SerialPortValues.DXMParity"/> enumeration.  For example: <list type="bullet"> <item><description><see
    /// cref="SerialPortValues.DXMParity.None"/>: No parity bit is used.</description></item>
    /// <item><description><see cref="SerialPortValues.DXMParity.Odd"/>: The parity bit ensures an odd number of 1s in
    /// the data.</description></item> <item><description><see cref="SerialPortValues.DXMParity.Even"/>: The parity bit
    /// ensures an even number of 1s in the data.</description></item> </list></remarks>
    public int Parity
    {
        get => _parity;
        set
        {
            // Only an integer equal to a defined DXMParity member is stored. Any other value
            // leaves the parity unchanged and still notifies.
            var tmp = Enum.GetValues(typeof(SerialPortValues.DXMParity)).Cast<SerialPortValues.DXMParity>().Where(y => (int)y == value).Select(y => (int)y);
            if (tmp != null && tmp.Count() > 0)
                _parity = tmp.First();
            OnPropertyChanged();
            OnPropertyChanged(nameof(EnumParity));
        }
    }
    #endregion

    #region Serial Port Type
    /// <summary>
    /// Gets or sets the communication type for the device.
    /// </summary>
    /// <remarks>The communication type determines the protocol or medium used for communication with the device.
    /// Supported values are defined in the <c>CommTypes</c> collection. If an invalid or unsupported value is provided,
    /// the communication type defaults to <c>"4"</c> (RS-422).</remarks>
    public string CommType
    {
        get => _commType;
        set
        {
            // Null, whitespace and unlisted strings fall back to "4". No notification is raised
            // here, so a CommType change never sets ValidUARTData or fires FileChanged.
            if (!string.IsNullOrWhiteSpace(value) && CommTypes.Contains(value))
            {
                _commType = value;
                return;
            }
            _commType = "4";
        }
    }
    #endregion


    #region Rate

    /// <summary>
    /// Gets or sets the rate in milliseconds.
    /// </summary>
    /// <remarks>The rate determines the time interval, in milliseconds, between successive data transmissions or
    /// polling intervals.</remarks>
    public int Rate
    {
        // Seconds are converted to milliseconds and truncated, so 0.0125 s reads as 12.
        get => (int)(_rate * 1_000);
        set
        {
            // Zero or negative milliseconds reset the rate to 0.05 s, and 250 stores 0.25 s. This
            // setter raises nothing itself; RateDouble reports RateDouble and RateTimeSpan.
            if (value > 0)
                RateDouble = value / 1_000.0;
            else
                RateDouble = 0.05;
        }
    }

    /// <summary>
    /// Gets or sets the action to be performed to update line silence behavior.
    /// </summary>
    /// <remarks>This property allows the caller to specify a custom delegate that is invoked to manage line
    /// silence settings. Ensure that the provided action does not throw exceptions that could interrupt the intended
    /// operation.</remarks>
    public Action? UpdateLineSilence { get; set; }

    /// <summary>
    /// Gets or sets a the rate value for this interval.
    /// </summary>
    public double RateDouble
    {
        get => _rate;
        set
        {
            // The range is 0.01 s to 6000 s, and zero, negative or NaN values keep the old rate.
            // At the 6000 s cap, Rate reads 6,000,000, which is within int range.
            if (value > 0)
            {
                if (value > 6_000)
                    _rate = 6000;
                else if (value >= 0.01)
                    _rate = value;
                else
                    _rate = 0.01;
            }
            OnPropertyChanged();
            OnPropertyChanged(nameof(RateTimeSpan));
        }
    }

    /// <summary>
    /// Gets or sets timespan for rate
    /// </summary>
    public TimeSpan RateTimeSpan
    {
        get
        {
            // This uses the same seconds-to-ticks conversion as TimeOutTimeSpan, but Math.Round
            // without a mode rounds ties to even.
            var ms = 1_000.0 * 10_000 * Math.Max(0, _rate);
            return new TimeSpan((long)Math.Round(ms, 0));
        }
        set
        {
            // The floor is 0, but RateDouble ignores non-positive input. A zero or negative span,
            // or one under 0.0005 s that rounds to 0, leaves the rate unchanged.
            var maxSeconds = RTUBase.MaxPollInterval;
            var minSeconds = 0.0;
            var seconds = 0.0d;
            var tmpTimeSpan = value;

            seconds = tmpTimeSpan.TotalSeconds;
            if (seconds > maxSeconds)
                seconds = maxSeconds;
            if (seconds < minSeconds)
                seconds = minSeconds;

            RateDouble = Math.Round(seconds, 3, MidpointRounding.AwayFromZero);
        }
    }

    #endregion

    #region Flow Control

    /// <summary>
    /// Gets or sets the flow control mechanism used for communication over the specified port.
    /// </summary>
    /// <remarks>Flow control is a mechanism to prevent data loss by managing the rate of data transmission between
    /// devices. This implementation supports hardware and software flow control mechanisms. Hardware flow control
    /// typically involves the use of RTS/CTS or DTR/DSR signals, while software flow control uses special characters
    /// such as XON and XOFF.</remarks>
    public SerialPortValues.DXMFlowControl EnumFlowControl
    {
        get => (SerialPortValues.DXMFlowControl)this.FlowControl;
        set => this.FlowControl = (int)value;
    }

    /// <summary>
    /// Gets or sets the flow control setting for the RTU bus.
    /// </summary>
    /// <remarks>Flow control is used to manage the flow of data between devices to prevent data loss or overflow.
    /// Refer to <see cref="EnumFlowControl"/>.</remarks>
    public int FlowControl
    {
        get => _flow;
        set
        {
            var tmp = Enum.GetValues(typeof(SerialPortValues.DXMFlowControl)).Cast<SerialPortValues.DXMStopBits>().Where(y => (int)y == value).Select(y => (int)y);
            if (tmp.ToList() != null && tmp.ToList().Count != 0)
                _flow = tmp.First(x => true);
            OnPropertyChanged();
            OnPropertyChanged(nameof(EnumFlowControl));
        }
    }
    #endregion

    #region Data Bits

    /// <summary>
    /// Gets or sets the number of data bits used in a character.
    /// </summary>
    /// <remarks>The value must be one of the supported data bit values defined in <see
    /// cref="SerialPortValues.DataBits"/>. If an unsupported value is provided, the property will not be
    /// updated.</remarks>
    public int DataBits
    {
        get => _data;
        set
        {
            // A bit count not in SerialPortValues.DataBits leaves DataBits unchanged, but the
            // notification still fires.
            if (SerialPortValues.DataBits.Contains(value))
                _data = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region Stop Bits

    /// <summary>
    /// Gets or sets the number of stop bits used in the current configuration.
    /// </summary>
    /// <remarks>Setting this property updates the associated stop bits value. If the provided value does not
    /// match any valid stop bits  defined in <see cref="SerialPortValues.DXMStopBits"/>, an default value is
    /// assigned.</remarks>
    public SerialPortValues.DXMStopBits EnumStopBits
    {
        get => (SerialPortValues.DXMStopBits)this.StopBits;
        set => this.StopBits = (int)value;
    }

    /// <summary>
    /// Gets or sets the number of stop bits used in communication.
    /// </summary>
    /// <remarks>The value must correspond to one of the valid stop bit options defined in <see
    /// cref="SerialPortValues.DXMStopBits"/>. For example: <list type="bullet"> <item><description><see
    /// cref="SerialPortValues.DXMStopBits.One"/></description></item> <item><description><see
    /// cref="SerialPortValues.DXMStopBits.OnePointFive"/></description></item> <item><description><see
    /// cref="SerialPortValues.DXMStopBits.Two"/></description></item> </list> Setting an invalid value assigns the
    /// default value of 1.</remarks>
    public int StopBits
    {
        get => _stop;
        set
        {
            // Unlike Parity and DataBits, an undefined value does not keep the old setting; it
            // resets to 1.
            var tmp = Enum.GetValues(typeof(SerialPortValues.DXMStopBits)).Cast<SerialPortValues.DXMStopBits>().Where(y => (int)y == value).Select(y => (int)y);
            if (tmp.ToList() != null && tmp.ToList().Count != 0)
                _stop = tmp.First();
            else
                _stop = 1;
            OnPropertyChanged();
            OnPropertyChanged(nameof(EnumStopBits));
        }
    }
    #endregion


    #endregion

    #region Events and Logic

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// API use only
    /// </summary>
    /// <remarks>
    /// <para><b>WARNING:</b> DO NOT USE THIS API!</para>
    /// </remarks> 
    /// <param name="name"></param>
    protected void OnPropertyChanged([CallerMemberName] string name = "")
    {
        // The flag is set before the events are raised, so handlers that read Verbiage or
        // FWPartNumberCompatibility already see the UART case.
        ValidUARTData = true;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        // FileChanged follows every PropertyChanged and always gets null event args.
        this.OnFileChanged(null);
    }

    /// <inheritdoc/>
    public event EventHandler? FileChanged;

    /// <inheritdoc/>
    public void OnFileChanged(EventArgs? e)
    {
        // Handlers receive null as the EventArgs; the ! only silences the nullable warning.
        FileChanged?.Invoke(this, e!);
    }
    #endregion

    /// <inheritdoc/>
    public Version MinFirmwareVersion => new("1.0.0");

    /// <inheritdoc/>
    public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Element;
    /// <inheritdoc/>
    public List<string> Verbiage
    {
        get
        {
            // The flag is false only after construction or Clear and before the next property
            // change; while it is false, the list is empty.
            if (!ValidUARTData)
                return [];
            return ["RTU bus values only valid for DXM700, DXM1200, DXM1200B2, DXM1200X2, DXMR904K, DXMR904M, DXMR90x, DXMR1108K, and R70ER devices."];
        }
    }

    /// <inheritdoc/>
    public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
    {
        get
        {
            // The list depends on ValidUARTData. Before any change it holds DXM100, DXM150,
            // DXM1000, DXM1500 and Unknown. Any property change switches it to the second list.
            if (!ValidUARTData)
                return new List<FirmwareNotification.DXMPrefix> { FirmwareNotification.DXMPrefix.DXM100, FirmwareNotification.DXMPrefix.DXM150, FirmwareNotification.DXMPrefix.DXM1000, FirmwareNotification.DXMPrefix.DXM1500, FirmwareNotification.DXMPrefix.Unknown };
            return
            [
                FirmwareNotification.DXMPrefix.DXM700,
                FirmwareNotification.DXMPrefix.DXM1200,
                FirmwareNotification.DXMPrefix.DXM1200B2,
                FirmwareNotification.DXMPrefix.DXM1200X2,
                FirmwareNotification.DXMPrefix.R70ER,
                FirmwareNotification.DXMPrefix.DXMR50,
                FirmwareNotification.DXMPrefix.DXMR50_1M,
                FirmwareNotification.DXMPrefix.DXMR50_2M,
                FirmwareNotification.DXMPrefix.DXMR904K,
                FirmwareNotification.DXMPrefix.DXMR904M,
                FirmwareNotification.DXMPrefix.DXMR90x,
                FirmwareNotification.DXMPrefix.DXMR1108K,
                FirmwareNotification.DXMPrefix.Unknown
            ];
        }
    }
}
