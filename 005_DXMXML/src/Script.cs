/*
 * Holds one script's settings: the startup script path and its enable state, serial port
 * parameters, TCP server, TCP client and UDP endpoints, option flags and a delay. Setters check or
 * clamp their input, then raise PropertyChanged, which in turn raises FileChanged. Each int-typed
 * wrapper and enum-typed wrapper forwards to a typed property, so callers can bind to either form.
 * The firmware-notification members read the flags and the effective Enabled value to report which
 * firmware the settings need.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DXMXML
{
  public class Script : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
  {
    /// <summary>
    /// Bit flags stored in Flag; MemoryUsage is bit 0, so it has the value 1.
    /// </summary>
    [Flags]
    public enum Flags : uint
    {
      None = 0,
      MemoryUsage = 1 << 0,
    }
    private uint _Baud;
    private bool _enabled;
    private string _path;
    private int _flow;
    private int _data;
    private int _stop;
    private int _parity;
        private bool _tcpServerEnabled;
    private IPAddress _tcpServerIPAddress;
    private ushort _tcpServerPort;
        private int _tcpClientEnabled;
    private IPAddress _tcpClientIPAddress;
    private ushort _tcpClientPort;
        private int _udpClientEnabled;
    private IPAddress _udpClientIPAddress;
    private ushort _udpClientPort;
    /// <summary>
    /// Raw flag bits. Any value other than None, together with Enabled reading 1, raises the
    /// required firmware to 2.1.7.
    /// </summary>
    private Flags flag;
    private uint _delay;

    public Script()
    {
      _tcpServerIPAddress = new IPAddress(0);
      _tcpClientIPAddress = new IPAddress(0);
      _udpClientIPAddress = new IPAddress(0);
      Clear();
    }

    /// <summary>
    /// Each assignment goes through its property setter, so each one raises PropertyChanged and
    /// FileChanged. The 8 data bits and 19200 baud are kept only if SerialPortValues lists them;
    /// otherwise the previous value stays, which is 0 on a new object.
    /// </summary>
    public void Clear()
    {
      Enabled = 0;
      Path = string.Empty;
      FlowControl = 0;
      DataBits = 8;
      StopBits = 1;
      Parity = 0;
      Baud = 19200;
      TCPServerEnabled = false;
      TCPServerIPAddress = new IPAddress(0);
      TCPServerPort = 1;
      TCPClientEnabled = false;
      TCPClientIPAddress = new IPAddress(0);
      TCPClientPort = 1;
      UDPEnabled = false;
      UDPIPAddress = new IPAddress(0);
      UDPPort = 1;
      Flag = Flags.None;
      Delay = 20000;
    }

    public Flags Flag
    {
      get => flag;
      // Notifies under the name EnableMemoryUsage, the only property derived from the bits; no
      // notification names Flag itself.
      set
      {
        flag = value;
        OnPropertyChanged("EnableMemoryUsage");
      }
    }

    public bool EnableMemoryUsage
    {
      get => Flag.HasFlag(Flags.MemoryUsage);
      set
      {
        // Goes through the Flag setter so the change is announced. Example: Flag None with value
        // true becomes MemoryUsage (1), and false clears only that bit.
        if (value) Flag |= Flags.MemoryUsage;
        else Flag &= ~Flags.MemoryUsage;
      }
    }

    /// <summary>
    /// Clamps to the ushort range with 1 as the floor: -5 gives 1, 70000 gives 65535, and 502 stays
    /// 502.
    /// </summary>
    public int UDPPortInt
    {
      get => UDPPort;
      set
      {
        if (value <= 0) UDPPort = 1;
        else if (value <= ushort.MaxValue) UDPPort = (ushort)value;
        else UDPPort = ushort.MaxValue;
      }
    }

    public ushort UDPPort
    {
      // Reports 1 while UDP is disabled, whatever port is stored; the stored port is kept and
      // reads back again once UDP is enabled.
      get => (UDPEnabled) ? _udpClientPort : (ushort)1;
      set
      {
        _udpClientPort = value;
        OnPropertyChanged("UDPPort");
      }
    }

    public int UDPEnabledInt
    {
      // Returns the raw field, which the UDPEnabled setter keeps at 0 or 1.
      get => _udpClientEnabled;
      set
      {
        // Any positive value enables; zero and negative values disable.
        if (value > 0) UDPEnabled = true;
        else UDPEnabled = false;
      }
    }

    public bool UDPEnabled
    {
      get => _udpClientEnabled == 1;
      set
      {
        if (value) _udpClientEnabled = 1;
        else  _udpClientEnabled = 0;
        OnPropertyChanged("UDPEnabled");
      }
    }

    public IPAddress UDPIPAddress
    {
      get => _udpClientIPAddress;
      set
      {
        _udpClientIPAddress = value;
        OnPropertyChanged("UDPIPAddress");
      }
    }

    /// <summary>
    /// Same clamping as UDPPortInt: values at or below 0 become 1, and values above 65535 become
    /// 65535.
    /// </summary>
    public int TCPClientPortInt
    {
      get => TCPClientPort;
      set
      {
        if (value <= 0) TCPClientPort = 1;
        else if (value <= ushort.MaxValue) TCPClientPort = (ushort)value;
        else TCPClientPort = ushort.MaxValue;
      }
    }
    public ushort TCPClientPort
    {
      get => _tcpClientPort;
      set
      {
        _tcpClientPort = value;
        OnPropertyChanged("TCPClientPort");
      }
    }

    public int TCPClientEnabledInt
    {
      get => _tcpClientEnabled;
      set
      {
        // Any positive value enables; zero and negative values disable.
        if (value > 0) TCPClientEnabled = true;
        else TCPClientEnabled = false;
      }
    }
    public bool TCPClientEnabled
    {
      get => _tcpClientEnabled == 1;
      set
      {
        if (value) _tcpClientEnabled = 1;
        else _tcpClientEnabled = 0;
        OnPropertyChanged("TCPClientEnabled");
      }
    }

    public IPAddress TCPClientIPAddress
    {
      get => _tcpClientIPAddress;
      set
      {
        _tcpClientIPAddress = value;
        OnPropertyChanged("TCPClientIPAddress");
      }
    }

    public int TCPServerPortInt
    {
      get => TCPServerPort;
      set
      {
        if (value <= 0) TCPServerPort = 1;
        else if (value <= ushort.MaxValue) TCPServerPort = (ushort)value;
        else TCPServerPort = ushort.MaxValue;
      }
    }

    public ushort TCPServerPort
    {
      get => _tcpServerPort;
      set
      {
        _tcpServerPort = value;
        OnPropertyChanged("TCPServerPort");
      }
    }
    public int TCPServerEnabledInt
    {
      // Unlike the UDP and TCP client wrappers, this derives 0 or 1 from the bool field instead of
      // returning a stored int.
      get => (TCPServerEnabled) ? 1 : 0;
      set
      {
        TCPServerEnabled = (value > 0);
      }
    }

    public bool TCPServerEnabled
    {
      get =>  _tcpServerEnabled;
      set
      {
        _tcpServerEnabled = value;
        OnPropertyChanged("TCPServerEnabled");
      }
    }

    public IPAddress TCPServerIPAddress
    {
      get => _tcpServerIPAddress;
      set
      {
        _tcpServerIPAddress = value;
        OnPropertyChanged("TCPServerIPAddress");
      }
    }

    /// <summary>
    /// Effective enable state: reads 1 only when the stored flag is set and Path is not blank. For
    /// example, setting Enabled = 1 with an empty Path still reads 0.
    /// </summary>
    public int Enabled
    {
      get
      {
        var b = (_enabled) ? 1 : 0;

        if (!string.IsNullOrWhiteSpace(Path)) return b;
        else return 0;
      }
      set
      {
        _enabled = (value > 0);
        OnPropertyChanged("Enabled");
        // RunAtStartupScript depends on the same state, so it is announced too.
        OnPropertyChanged("RunAtStartupScript");
      }
    }

    public string Path
    {
      get => _path;
      set
      {
        if (value != null)
        {
          // The trimmed value is checked first; a throw here leaves _path unchanged and raises no
          // notification.
          if(!DXMConfigUtilities.LegalCharacters(value.Trim(), DXMConfigUtilities.CharactersToCheck.FileName)) throw new Exception("Script file contains illegal characters.");

          // Length is measured on the untrimmed value, so surrounding spaces count against the
          // limit.
          if (value.Length <= LocalRegister.NAMELENGTH)
          {
            // Round-trips the trimmed text through StringEncoding, so _path holds only what that
            // encoding can represent.
            _path = DXMConfigUtilities.StringEncoding.GetString(DXMConfigUtilities.StringEncoding.GetBytes(value.Trim()));
          }
          else
          {
            throw new Exception($"Scriptfile length is too long.  Please reduce the file name to {MainFile.MAX_NAME_LENGTH} characters");
          }
        }
        else
        {
          // Null becomes an empty string, so _path is never set to null by this setter.
          _path = string.Empty;
        }
        OnPropertyChanged("Path");
        OnPropertyChanged("RunAtStartupScript");
      }
    }

    /// <summary>
    /// Combines path and enable state in one property. Its getter returns the stored path even when
    /// Enabled reads 0.
    /// </summary>
    public string RunAtStartupScript
    {
      get => _path;
      set
      {
        if (!string.IsNullOrWhiteSpace(value) && !string.IsNullOrEmpty(value))
        {
          // Path is set before Enabled, so if Path throws, the enable state is left unchanged.
          Path = value;
          Enabled = 1;
        }
        else
        {
          // A null, empty or whitespace value clears the path and disables the startup script.
          Path = string.Empty;
          Enabled = 0;
        }
        OnPropertyChanged("RunAtStartupScript");
      }
    }

    public SerialPortValues.DXMFlowControl EnumFlowControl
    {
      get => (SerialPortValues.DXMFlowControl)FlowControl;
      set
      {
        FlowControl = (int)value;
      }
    }

    public int FlowControl
    {
      get => _flow;
      set
      {
        // Keeps the value only if it equals one of the defined enum values; otherwise _flow is
        // unchanged, but both notifications are still raised.
        var comList = new List<int>( ( from SerialPortValues.DXMStopBits y in Enum.GetValues(typeof(SerialPortValues.DXMFlowControl)) where (int)y == value select (int)y ).ToList() );
        if (comList != null && comList.Count > 0) _flow = comList.ToList().First();
        OnPropertyChanged("FlowControl");
        OnPropertyChanged("EnumFlowControl");
      }
    }

    public int DataBits
    {
      get => _data;
      set
      {
        // Values missing from SerialPortValues.DataBits are ignored, yet the notification is still
        // sent.
        if (SerialPortValues.DataBits.Contains(value))
        {
          _data = value;
        }
        OnPropertyChanged("DataBits");
      }
    }

    public SerialPortValues.DXMStopBits EnumStopBits
    {
      get => (SerialPortValues.DXMStopBits)StopBits;
      set
      {
        StopBits = (int)value;
      }
    }

    public int StopBits
    {
      get => _stop;
      set
      {
        // A value is kept only if it matches a defined DXMStopBits value; an unmatched value
        // leaves _stop unchanged.
        var comList = new List<int>( ( from SerialPortValues.DXMStopBits y in Enum.GetValues(typeof(SerialPortValues.DXMStopBits)) where (int)y == value select (int)y ).ToList() );
        if (comList != null && comList.Count > 0) _stop = comList.ToList().First();
        OnPropertyChanged("StopBits");
        OnPropertyChanged("EnumStopBits");
      }
    }

    public SerialPortValues.DXMParity EnumParity
    {
      get => (SerialPortValues.DXMParity)Parity;
      set
      {
        Parity = (int)value;
      }
    }

    public int Parity
    {
      get => _parity;
      set
      {
        // Same matching rule against DXMParity; an unmatched value leaves _parity unchanged.
        var comList = new List<int>((from SerialPortValues.DXMParity y in Enum.GetValues(typeof(SerialPortValues.DXMParity)) where (int)y == value select (int)y).ToList());
        if (comList != null && comList.Count > 0) _parity = comList.ToList().First();
        OnPropertyChanged("Parity");
        OnPropertyChanged("EnumParity");
      }
    }

    public uint Baud
    {
      get => _Baud;
      set
      {
        // Only rates listed in SerialPortValues.BaudRates are stored; any other value keeps the
        // current rate.
        if (SerialPortValues.BaudRates.Contains(value))
        {
          _Baud = value;
        }
        OnPropertyChanged("Baud");
      }
    }

    public uint Delay
    {
      get => _delay;
      set
      {
        // No range check is applied; any uint is stored.
        _delay = value;
        OnPropertyChanged("Delay");
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Every notification also raises FileChanged with null arguments. As a result, any setter call
    /// marks the file changed, even one whose value was rejected.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string name = "")
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
      OnFileChanged(null);
    }

    public event EventHandler FileChanged;

    public void OnFileChanged(EventArgs e)
    {
      // The argument is passed through unchanged, so handlers receive null when this is reached
      // from OnPropertyChanged.
      FileChanged?.Invoke(this, e);
    }


    public Version MinFirmwareVersion
    {
      get
      {
        // 2.1.7 is needed only when a flag is set and Enabled reads 1, which also requires a
        // non-blank Path; otherwise 1.0.0.
        if (this.Flag !=  Flags.None && Enabled == 1) return new Version("2.1.7");
        return new Version("1.0.0");
      }
    }

    public FirmwareNotification.Reason SourceOfConcern
    {
      get
      {
        // Uses the same condition as MinFirmwareVersion, so both members change together.
        if (this.Flag != Flags.None && Enabled == 1) return FirmwareNotification.Reason.Attribute;
        return FirmwareNotification.Reason.Value;
      }
    }

    public List<string> Verbiage
    {
      get
      {
        // Uses the same condition again, so the message matches the reported version.
        if (this.Flag != Flags.None && Enabled == 1) return new List<string>() { "Flags supported in 2.1.7 and later" };
        return new List<string>() { "Script basic options supported since 1.0" };
      }
    }

    public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
    {
      get
      {
        // Builds a new list on each read, containing every DXMPrefix value, so the script is
        // marked compatible with all of them.
        List<FirmwareNotification.DXMPrefix> compatible = new List<FirmwareNotification.DXMPrefix>();
        compatible.AddRange(((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix))));
        return compatible;
      }
    }
  }
}
