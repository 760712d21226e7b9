#nullable enable
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML;

/// <summary>
/// Represents an RTU device and provides properties and methods for configuring its communication and operational
/// settings.
/// </summary>
/// <remarks>The <see cref="RTUDevice"/> class includes properties for managing communication parameters such as
/// baud rate, parity, data bits,  stop bits, and flow control, as well as settings for timeouts, unit identification,
/// and communication type. It supports change tracking through the <see cref="INotifyPropertyChanged"/> interface  and
/// allows for file change notifications via the <see cref="IFileChanged"/> interface.</remarks>
public class RTUDevice : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
{
    /// <summary>
    /// Backing fields change only through the setters. Unlike RTUBus, this class keeps no
    /// ValidUARTData flag, so Verbiage is fixed.
    /// </summary>
    private double _timeout;
    private uint _baud;
    private int _thisUnit;
    private int _parity;
    private string _commType;
    private double _rate;
    private int _flow;
    private int _data;
    private int _stop;

    /// <summary>
    /// Gets the list of supported communication types for RTU (Remote Terminal Unit) devices.
    /// </summary>
    /// <remarks>The list includes the following communication types: 
    /// <list type="bullet"> <item><description>"232" (RS-232)</description></item>
    /// <item><description>"485" (RS-485)</description></item>
    /// <item><description>"4" (RS-422)</description></item>
    /// </list></remarks>
    private static List<string> CommTypes { get; } = ["232", "485", "4"];

    /// <summary>
    /// Initializes a new instance of the <see cref="RTUDevice"/> class and resets its state.
    /// </summary>
    /// <remarks>This constructor calls the <see cref="Clear"/> method to reset any internal state or data
    /// associated with the <see cref="RTUDevice"/> instance.</remarks>
    public RTUDevice()
    {
        // No handler can be attached yet, so the notifications raised by Clear here reach no one.
        Clear();
    }

    /// <summary>
    /// Resets the communication settings to their default values.
    /// </summary>
    /// <remarks>Use this method to restore the communication parameters to their initial state, ensuring
    /// predictable behavior when reconfiguring the device.</remarks>
    public void Clear()
    {
        // No setting here depends on another, so the order is free. Each default is still
        // validated and notified through its setter.
        TimeOut = 5;
        Baud = 19200;
        ThisUnit = 0;
        Parity = 0;
        CommType = "485";
        RateDouble = 0.05;
        FlowControl = 0;
        DataBits = 8;
        StopBits = 1;
    }



    #region Verbiage

    #region TimeOut

    /// <summary>
    /// Gets or sets the timeout value, in seconds, for this configuration.
    /// </summary>
    /// <remarks>The setter ensures the timeout value is clamped between a minimum and maximum allowed value. The
    /// minimum timeout is 0.05 seconds, while the maximum timeout is 600 seconds.</remarks>
    public double TimeOut
    {
        get => _timeout;
        set
        {
            // The floor is a fixed 0.05 s, with no per-port case as in RTUBus. Zero, negative or
            // NaN values keep the old timeout; 0.01 stores 0.05 and 900 stores 600.
            if (value > 0)
            {
                if (value > 600)
                    _timeout = 600;
                else if (value >= 0.05)
                    _timeout = value;
                else
                    _timeout = 0.05;
            }
            // Two notifications are raised, so FileChanged fires twice per assignment.
            OnPropertyChanged();
            OnPropertyChanged(nameof(TimeOutTimeSpan));
        }
    }

    /// <summary>
    /// Represents the timeout duration as a <see cref="TimeSpan"/> object.
    /// </summary>
    /// <remarks>The setter ensures the timeout value is clamped to a valid range of 0 to
    /// <c>RTUBase.MaxPollInterval</c> seconds. If the provided value is less than 0, it is adjusted to 0. If it exceeds
    /// the maximum allowed interval, it is capped at <c>RTUBase.MaxPollInterval</c>.</remarks>
    public TimeSpan TimeOutTimeSpan
    {
        get
        {
            // Seconds times 10,000,000 gives ticks, so 5 s becomes 50,000,000 ticks.
            var ms = 1_000d * 10_000d * Math.Max(0, _timeout);
            return new TimeSpan((long)Math.Round(ms, 0, MidpointRounding.ToEven));
        }
        set
        {
            var maxSeconds = RTUBase.MaxPollInterval;
            // A floor of 0 sits below TimeOut's 0.05 s minimum. A zero span therefore leaves
            // TimeOut unchanged, and 0.02 s is raised to 0.05 s by the TimeOut setter.
            var minSeconds = 0.0;
            var seconds = 0.0d;
            var tmpTimeSpan = value;

            seconds = tmpTimeSpan.TotalSeconds;
            if (seconds > maxSeconds)
                seconds = maxSeconds;
            if (seconds < minSeconds)
                seconds = minSeconds;

            // The value is rounded to milliseconds before TimeOut applies its own clamp to 600 s;
            // 2.00049 s becomes 2.0 s.
            TimeOut = Math.Round(seconds, 3, MidpointRounding.AwayFromZero);
        }
    }
    #endregion

    #region Baudrate

    /// <summary>
    /// Gets or sets the baud rate for serial communication.
    /// </summary>
    /// <remarks>The baud rate must be one of the predefined supported values defined in  <see
    /// cref="SerialPortValues.BaudRates"/>. If an invalid value is provided, the property will not  be updated.</remarks>
    public uint Baud
    {
        get => _baud;
        set
        {
            // An unsupported rate keeps the old value, but the notification still fires.
            if (SerialPortValues.BaudRates.Contains(value))
                _baud = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region RS485 This unit

    /// <summary>
    /// Gets or sets the identifier for this unit. Setter ensures value is between 0 and 247! (invalid settings are set to 0).
    /// </summary>
    public int ThisUnit
    {
        get => _thisUnit;
        set
        {
            // Unit addresses run from 0 to 247. An out-of-range value such as 248 or -1 resets to
            // 0 rather than keeping the old unit.
            if (0 <= value && value <= 247)
                _thisUnit = value;
            else
                _thisUnit = 0;

            OnPropertyChanged();

        }
    }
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
    /// <remarks>The parity setting specifies the parity checking algorithm used for error detection.  Valid
    /// values are defined in the <see cref="SerialPortValues.DXMParity"/> enumeration: <list type="bullet">
    /// <item><description><see cref="SerialPortValues.DXMParity.None"/>: No parity bit is used.</description></item>
    /// <item><description><see cref="SerialPortValues.DXMParity.Odd"/>: The parity bit ensures an odd number of 1s in
    /// the data.</description></item> <item><description><see cref="SerialPortValues.DXMParity.Even"/>: The parity bit
    /// ensures an even number of 1s in the data.</description></item> </list></remarks>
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
    /// <summary>
    /// Copies the configuration values from the specified <paramref name="rTUDevice"/> to the current instance.
    /// </summary>
    /// <remarks>This method performs a shallow copy of the properties from the specified device to the current
    /// instance. It does not create deep copies of any nested objects.</remarks>
    /// <param name="rTUDevice">The source device whose configuration values will be copied. Cannot be <see langword="null"/>.</param>
    public void ShallowCopy(RTUDevice rTUDevice)
    {
        // Each value goes through this instance's setter, so it is re-validated and raises its own
        // notifications. A null source throws NullReferenceException here.
        Baud = rTUDevice.Baud;
        CommType = rTUDevice.CommType;
        DataBits = rTUDevice.DataBits;
        FlowControl = rTUDevice.FlowControl;
        Parity = rTUDevice.Parity;
        StopBits = rTUDevice.StopBits;
        // Rate carries whole milliseconds, so a source rate of 0.0125 s arrives as 0.012 s.
        Rate = rTUDevice.Rate;
        ThisUnit = rTUDevice.ThisUnit;
        TimeOut = rTUDevice.TimeOut;
    }
    #endregion

    #region Serial Port Type
    /// <summary>
    /// Gets or sets the communication type for the device.
    /// </summary>
    /// <remarks>The communication type determines the protocol or medium used for communication with the device.
    /// Supported values are defined in the <see cref="CommTypes"/> collection. If an invalid or unsupported value is
    /// provided, the communication type defaults to <c>"485"</c>.</remarks>
    public string CommType
    {
        get => _commType;
        set
        {
            // Null, whitespace and unlisted strings fall back to "485", not the "4" that RTUBus
            // uses. A notification is raised either way.
            if (!string.IsNullOrWhiteSpace(value) && CommTypes.Contains(value))
            {
                _commType = value;
            }
            else
                _commType = "485";
            OnPropertyChanged();
        }
    }
    #endregion

    #region Rate

    /// <summary>
    /// Gets or sets the rate in milliseconds.
    /// </summary>
    /// <remarks>The <see cref="Rate"/> property represents the rate in milliseconds. When setting this property,
    /// the value is internally converted to a floating-point representation.</remarks>
    public int Rate
    {
        // The value is truncated to whole milliseconds, so 0.0125 s reads as 12.
        get => (int)(_rate * 1_000);
        set
        {
            // Non-positive input resets the rate to 0.05 s. Positive input passes through
            // RateDouble's clamp, so 5 ms is raised to 0.01 s.
            if (value > 0)
                RateDouble = value / 1_000.0;
            else
                RateDouble = 0.05;
        }
    }

    /// <summary>
    /// Gets or sets the action to be performed to update line silence behavior.
    /// </summary>
    /// <remarks>This property allows the caller to specify a custom delegate that will be invoked to manage line
    /// silence behavior. Use this property to customize how line silence is updated in the application.</remarks>
    public Action? UpdateLineSilence { get; set; }

    /// <summary>
    /// Gets or sets a the rate value for this interval.
    /// </summary>
    /// <remarks>The value must be greater than 0. If the value is less than 0.01, it will be adjusted to 0.01.
    /// If it exceeds 6,000, it will be adjusted to 6,000.</remarks>
    public double RateDouble
    {
        get => _rate;
        set
        {
            // The range is 0.01 s to 6000 s, and non-positive or NaN values keep the old rate.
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
            // Math.Round without a mode rounds ties to even.
            var ms = 1_000.0 * 10_000 * Math.Max(0, _rate);
            return new TimeSpan((long)Math.Round(ms, 0));
        }
        set
        {
            var maxSeconds = RTUBase.MaxPollInterval;
            // A zero span, or one under 0.0005 s that rounds to 0, reaches RateDouble as 0 and
            // leaves the rate unchanged.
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
    /// devices. This property supports hardware and software flow control methods such as RTS/CTS, DTR/DSR, and
    /// XON/XOFF.</remarks>
    public SerialPortValues.DXMFlowControl EnumFlowControl
    {
        get => (SerialPortValues.DXMFlowControl)this.FlowControl;
        set => this.FlowControl = (int)value;
    }

    /// <summary>
    /// Gets or sets the flow control setting for the connection.
    /// </summary>
    /// <remarks>Flow control is used to manage the flow of data between devices to prevent data loss or
    /// overflow.</remarks>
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
    /// <remarks>This property specifies how many bits are used to represent a single character of data. The value
    /// must be one of the supported data bit values defined in  <see cref="SerialPortValues.DataBits"/>; otherwise, the
    /// assignment will be ignored.</remarks>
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
    /// <remarks>Setting this property updates the underlying stop bits configuration. If the provided value does
    /// not match any valid stop bit setting <i>(listed below)</i>, a default  value of 1 is assigned.</remarks>
    public SerialPortValues.DXMStopBits EnumStopBits
    {
        get => (SerialPortValues.DXMStopBits)this.StopBits;
        set => this.StopBits = (int)value;
    }

    /// <summary>
    /// Gets or sets the number of stop bits used in communication.
    /// </summary>
    /// <remarks>The value must be one of the valid stop bit settings defined in <see
    /// cref="SerialPortValues.DXMStopBits"/>. For example, the following values are valid: <list type="bullet">
    /// <item><description><see cref="SerialPortValues.DXMStopBits.One"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMStopBits.OnePointFive"/></description></item>
    /// <item><description><see cref="SerialPortValues.DXMStopBits.Two"/></description></item> </list> Setting an
    /// invalid value assigns the default value of 1.</remarks>
    public int StopBits
    {
        get => _stop;
        set
        {
            // An undefined value resets to 1 instead of keeping the old setting.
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
        // Unlike RTUBus, no ValidUARTData flag is set here.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        // FileChanged follows every PropertyChanged and always gets null event args.
        this.OnFileChanged(null);
    }

    /// <inheritdoc/>
    public event EventHandler? FileChanged;
    /// <inheritdoc/>
    public void OnFileChanged(EventArgs? e)
    {
        FileChanged?.Invoke(this, e!);
    }
    #endregion

    /// <inheritdoc/>
    public Version MinFirmwareVersion => new("1.0.0"); //Unknown
    /// <inheritdoc/>
    public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Value;
    /// <inheritdoc/>
    public List<string> Verbiage => ["RTU device supported since 1.0"];
    /// <inheritdoc/>
    public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
    {
        get
        {
            var lst = new List<FirmwareNotification.DXMPrefix>();
            // Every DXMPrefix member is listed, Unknown included, so the device settings are
            // reported for all models.
            lst.AddRange((System.Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as IEnumerable<FirmwareNotification.DXMPrefix>)!);
            return lst;
        }
    }
}
