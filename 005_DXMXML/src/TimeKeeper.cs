/*
 * Holds one time-keeper entry: an enable state, an interval, a priority, a source name and an IP
 * address. Setters normalize their input or ignore invalid values without raising any error or
 * change notification. The firmware-notification members always report 1.0.0 for every DXMPrefix
 * value.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace DXMXML
{
  public class TimeKeeper : IMinFirmwareVersion
  {
    private int _enabled;
    private int _interval;
    private int _priority;
    private string _name;
    private IPAddress _address;

    public TimeKeeper()
    {
      // _name starts empty so that the Address getter, which calls ToLower on it, has a non-null
      // value before Name is ever set.
      _address = new IPAddress(0);
      _name = "";
      Clear();
    }

    /// <summary>
    /// Name is not reset here. Priority 0 is outside 1 to 3 and is ignored, so Priority keeps its
    /// previous value, which is 0 on a new object.
    /// </summary>
    public void Clear()
    {
      Enabled = 0;
      Interval = 0;
      Priority = 0;
      Address = "0.0.0.0";
    }

    public Version MinFirmwareVersion
    {
      get => new Version("1.0.0");
    }

    public FirmwareNotification.Reason SourceOfConcern
    {
      get => FirmwareNotification.Reason.Value;
    }
    public List<string> Verbiage
    {
      get => (new List<string>() { "Timekeepers supported since 1.0" });
    }

    public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
    {
      get
      {
        List<FirmwareNotification.DXMPrefix> compatible = new List<FirmwareNotification.DXMPrefix>();
        compatible.AddRange(((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix))));
        return compatible;
      }
    }

    public int Enabled
    {
      get => _enabled;
      set
      {
        // Normalized to 0 or 1; any positive value becomes 1.
        if (value > 0) _enabled = 1;
        else _enabled = 0;
      }
    }

    public int Interval
    {
      get => _interval;
      set
      {
        if (value > 0) _interval = value;
        else _interval = 0;
      }
    }

    public int Priority
    {
      get => _priority;
      set {
        // Only 1, 2 or 3 are accepted; any other value leaves the priority unchanged.
        if (value >= 1 && value <= 3)
        {
          _priority = value;
        }
      }
    }

    public string Name
    {
      get => _name;
      set
      {
        if (!string.IsNullOrWhiteSpace(value))
        {
          // Matched case-insensitively and stored in lowercase; for example, "Network" becomes
          // "network". Other names are ignored.
          if (value.ToLower() == "external" ||
               value.ToLower() == "internal" ||
               value.ToLower() == "network"
           )
          {
            _name = value.ToLower();
          }
        }
      }
    }

    public string Address
    {
      get
      {
        var s = "";
        // The address is reported only for the network source; any other name returns an empty
        // string, even though the address is still stored.
        if(_name.ToLower() == "network")
        {
          s = _address.ToString();
        }
        return s;
      }
      set
      {
        if (!string.IsNullOrWhiteSpace(value))
        {
          IPAddress address = new IPAddress(0);
          if (IPAddress.TryParse(value, out address))
          {
            _address = address;
          }
        }
      }
    }

    /// <summary>
    /// Reads and writes the field directly, without the parsing in Address and without the name
    /// check in its getter.
    /// </summary>
    public IPAddress AddressIP
    {
      get => _address;
      set => _address = value;
    }
  }
}
