#nullable enable
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML;

/// <summary>
/// Represents the configuration and behavior of an RTU (Remote Terminal Unit) server, providing properties and methods
/// to manage serial port communication settings.
/// </summary>
/// <remarks>The <see cref="RTUServer"/> class includes properties for configuring serial communication parameters
/// such as baud rate, parity, data bits, stop bits, and flow control. It also supports change tracking through the
/// <see cref="INotifyPropertyChanged"/> interface and file change notifications via the <see cref="IFileChanged"/>
/// interface. Use this class to initialize and manage the settings for RTU communication in industrial or embedded
/// systems.</remarks>
public class RTUServer : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
{
    /// <summary>
    /// Unlike the bus and device, the server keeps no ValidUARTData flag, and its Timeout has no
    /// upper clamp.
    /// </summary>
    private uint _baud;
    private string _commType;
    private double _timeOut;
    private int _parity;
    private int _flowControl;
    private int _rate;
    private int _data;
    private int _stop;


    /// <summary>
    /// Initializes a new instance of the <see cref="RTUServer"/> class and resets its state.
    /// </summary>
    /// <remarks>This constructor calls the <see cref="Clear"/> method to initialize or reset the internal state
    /// of the <see cref="RTUServer"/> instance.</remarks>
    public RTUServer()
    {
        Clear();
    }

    /// <summary>
    /// Resets the communication settings to their default values.
    /// </summary>
    /// <remarks>This method sets all communication parameters, including baud rate, parity, flow control,  data
    /// bits, and stop bits, to their initial default states. Use this method to reinitialize the  communication
    /// configuration before starting a new session or resetting the connection.</remarks>
    public void Clear()
    {
        // The CommType setter accepts only "485" or "232", so the CommType assigned in Clear is
        // the first value the field receives.
        Baud = 19200;
        CommType = "485";
        // The setter stores 0 here, whereas the RTUBus and RTUDevice setters ignore a zero
        // timeout.
        Timeout = 0;
        Parity = 0;
        FlowControl = 0;
        Rate = 0;
        DataBits = 8;
        StopBits = 1;
    }

    #region Timeout

    /// <summary>
    /// Gets or sets the timeout value, in seconds, for this configuration.
    /// </summary>
    /// <remarks>The timeout value determines the maximum duration for this configuration to complete its
    /// operation before timing out. This operation supports timeout of 0</remarks>
    public double Timeout
    {
        get => _timeOut;
        set
        {
            // Non-positive and NaN values become 0. Positive values have no upper limit, so 900
            // stays 900.
            if (value > 0) //-V3063))
                _timeOut = value;
            else
                _timeOut = 0;
            // Two notifications are raised, so FileChanged fires twice per assignment.
            OnPropertyChanged();
            OnPropertyChanged(nameof(TimeOutTimeSpan));
        }
    }

    /// <summary>
    /// Represents the timeout duration as a <see cref="TimeSpan"/>, with support for getting and setting the value.
    /// </summary>
    /// <remarks>When setting the value, the timeout is automatically clamped to a minimum of 0 seconds. The value
    /// is rounded to the nearest millisecond.</remarks>
    public TimeSpan TimeOutTimeSpan
    {
        get
        {
            // Seconds times 10,000,000 gives ticks, so a timeout of 0 yields TimeSpan.Zero.
            var ms = 1_000d * 10_000d * Math.Max(0, _timeOut);
            return new TimeSpan((long)Math.Round(ms, 0, MidpointRounding.ToEven));
        }
        set
        {
            // There is only a floor, which turns negative spans into 0. No RTUBase.MaxPollInterval
            // cap applies here, unlike RTUBus and RTUDevice.
            var minSeconds = 0.0;
            var seconds = 0.0d;
            var tmpTimeSpan = value;

            seconds = tmpTimeSpan.TotalSeconds;
            if (seconds < minSeconds)
                seconds = minSeconds;

            // The value is rounded to milliseconds, so 0.0004 s becomes 0 and 1.23456 s becomes
            // 1.235.
            Timeout = Math.Round(seconds, 3, MidpointRounding.AwayFromZero);
        }
    }
    #endregion

    #region Rate

    /// <summary>
    /// Gets or sets the rate in milliseconds.
    /// </summary>
    /// <remarks>The stored rate is always 0, whatever value is assigned.</remarks>
    public int Rate
    {
        get => _rate;
        set
        {
            if (value >= 0)
                _rate = 0;
            else
                _rate = 0;
            OnPropertyChanged();
            OnPropertyChanged("RateTimeSpan");
        }
    }

    #endregion

    #region Baudrate

    /// <summary>
    /// Gets or sets the baud rate for serial communication.
    /// </summary>
    /// <remarks>The baud rate determines the speed of data transmission over the serial port. It must be one of
    /// the pre-defined values contained in <see cref="SerialPortValues.BaudRates"/>.</remarks>
    public uint Baud
    {
        get => _baud;
        set
        {
            // An unsupported rate keeps the old value, but the notification fires regardless.
            if (SerialPortValues.BaudRates.Contains(value))
                _baud = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region Parity

    /// <summary>
    /// Gets or sets the parity setting for the serial connection.
    /// </summary>
    /// <remarks>The parity setting determines the method used for error-checking during serial communication.
    /// Valid values are defined in the <see cref="SerialPortValues.DXMParity"/> enumeration, which includes options
    /// such as None, Odd, Even, Mark, and Space.</remarks>
    public SerialPortValues.DXMParity EnumParity
    {
        get => (SerialPortValues.DXMParity)_parity;
        set => Parity = (int)value;
    }

    /// <summary>
    /// Gets or sets the parity setting for the data transmission.
    /// </summary>
    /// <remarks>The parity setting determines the method used for error-checking during data transmission. It
    /// must match the parity configuration of the connected device to ensure proper communication. Valid values are
    /// defined in the <see cref="SerialPortValues.DXMParity"/> enumeration: <list type="bullet">
    /// <item><description><see cref="SerialPortValues.DXMParity.None"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMParity.Odd"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMParity.Even"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMParity.Mark"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMParity.Space"/></description></item>
    /// </list></remarks>
    public int Parity
    {
        get => _parity;
        set
        {
            // Only defined DXMParity values are stored. Any other value keeps the old parity and
            // still notifies.
            var tmp = Enum.GetValues(typeof(SerialPortValues.DXMParity)).Cast<SerialPortValues.DXMParity>().Where(y => (int)y == value).Select(y => (int)y);
            if (tmp != null && tmp.Count() > 0)
                _parity = tmp.First();
            OnPropertyChanged();
            OnPropertyChanged(nameof(EnumParity));
        }
    }
    #endregion

    #region Data Bits

    /// <summary>
    /// Gets or sets the number of data bits used in the communication.
    /// </summary>
    /// <remarks>The value must be one of the supported data bit values defined in  <see
    /// cref="SerialPortValues.DataBits"/>. If an unsupported value is provided, the property will not  be
    /// updated.</remarks>
    public int DataBits
    {
        get => _data;
        set
        {
            // An unsupported bit count keeps the old value.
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
    /// <remarks>The value is set based on the enumeration <see cref="SerialPortValues.DXMStopBits"/>. If an
    /// invalid value is provided, a default value of 1 is assigned.</remarks>
    public SerialPortValues.DXMStopBits EnumStopBits
    {
        get => (SerialPortValues.DXMStopBits)this.StopBits;
        set => this.StopBits = (int)value;
    }

    /// <summary>
    /// Gets or sets the number of stop bits used in communication.
    /// </summary>
    /// <remarks>The value is set based on the of the corresponding enums in
    /// <see cref="SerialPortValues.DXMStopBits"/>, which includes the following options: <list type="bullet">
    /// <item><description><see cref="SerialPortValues.DXMStopBits.One"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMStopBits.OnePointFive"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMStopBits.Two"/></description></item> </list></remarks>
    public int StopBits
    {
        get => _stop;
        set
        {
            // An undefined value resets to 1.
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

    #region Valid COMM TYPE

    /// <summary>
    /// Gets or sets the communication type for the device.
    /// </summary>
    /// <remarks>The communication type determines the protocol or medium used for communication with the device.
    /// Valid values are "485" and "232". Setting this property to an invalid value will result in no
    /// change.</remarks>
    public string CommType
    {
        get => _commType;
        set
        {
            // Null, whitespace and any other string leave CommType unchanged, including "4", which
            // RTUBus and RTUDevice accept. The notification is raised anyway.
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value == "485" || value == "232")
                    _commType = value;
            }
            OnPropertyChanged();
        }
    }
    #endregion

    #region Flow Control

    /// <summary>
    /// Gets or sets the flow control mechanism used for communication over the network.
    /// </summary>
    /// <remarks>Flow control is a mechanism to prevent data loss by managing the rate of data transmission
    /// between devices. Refer to <see cref="SerialPortValues.DXMFlowControl"/></remarks>
    public SerialPortValues.DXMFlowControl EnumFlowControl
    {
        get => (SerialPortValues.DXMFlowControl)this.FlowControl;
        set => this.FlowControl = (int)value;
    }

    /// <summary>
    /// Gets or sets the flow control mechanism used for communication.
    /// </summary>
    /// <remarks>Flow control is used to manage the rate of data transmission between devices to prevent data
    /// loss. The value must correspond to one of the valid <see cref="SerialPortValues.DXMFlowControl"/> options</remarks>
    public int FlowControl
    {
        get => _flowControl;
        set
        {
            var tmp = Enum.GetValues(typeof(SerialPortValues.DXMFlowControl)).Cast<SerialPortValues.DXMStopBits>().Where(y => (int)y == value).Select(y => (int)y);
            if (tmp.ToList() != null && tmp.ToList().Count != 0)
                _flowControl = tmp.First();
            OnPropertyChanged();
            OnPropertyChanged(nameof(EnumFlowControl));
        }
    }
    #endregion

    #region Logic and Events

    /// <inheritdoc />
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
        // FileChanged follows every PropertyChanged and always gets null event args.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        this.OnFileChanged(null);
    }

    /// <inheritdoc />
    public event EventHandler? FileChanged;

    /// <inheritdoc />
    public void OnFileChanged(EventArgs? e)
    {
        // Handlers receive null as the EventArgs; the ! only silences the nullable warning.
        FileChanged?.Invoke(this, e!);
    }
    #endregion

    /// <inheritdoc />
    public Version MinFirmwareVersion => new("1.0.0"); //Unknown

    /// <inheritdoc />
    public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Value;
    /// <inheritdoc />
    public List<string> Verbiage => ["RTU server supported since 1.0"];
    /// <inheritdoc />
    public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
    {
        get
        {
            var lst = new List<FirmwareNotification.DXMPrefix>();
            // Every DXMPrefix member is listed, as in RTUDevice. The cast relies on Enum.GetValues
            // returning a DXMPrefix[] at runtime.
            lst.AddRange((System.Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[])!);
            return lst;
        }
    }
}
