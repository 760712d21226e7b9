/*
 * Holds the GPS setup: whether a GPS source is enabled, behavior flags, log and poll intervals,
 * and a Modbus address. Enabled gates the other getters; while it is 0 they report 0 or
 * "00:00:00", but the stored values survive and reappear when GPS is enabled again. Interval text
 * is parsed with the application output culture into TimeSpan properties that cap the span below
 * one day, and is read back as hh:mm:ss. Every change notification also raises FileChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DXMXML;

namespace DXMXML
{
    public class GPS : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor
        public GPS()
        {
            Clear();
        }
        public void Clear()
        {
            // Enabled is set first; while it is 0 the other getters return zero no matter what the
            // following lines store.
            Enabled = (int)GPSType.None;
            Flags = 0;
            LogRateTimeSpan = new TimeSpan(0);
            Addr = 1;
            PollTimeSpan = new TimeSpan(0);
        }
        #endregion
        #region Properties - GPS

        // enabled
        private GPSType _enabled;
        /// <summary>
        /// Enabled for GPS. 0=none, 1=enabled
        /// </summary>
        public int Enabled
        {
            // Collapses the three-value GPSType into 0 or 1, so either source, internal or
            // external, reports 1.
            get
            {
                int result = 0;
                switch (_enabled)
                {
                    case GPSType.None:
                        result = 0;
                        break;
                    case GPSType.Internal:
                    case GPSType.External:
                        result = 1;
                        break;

                    default:
                        result = 0;
                        break;
                }
                return result;
            }
            set
            {
                // Both 1 and 2 store GPSType.External, so Internal is never stored through this
                // setter; any other number, such as 5 or -1, turns GPS off.
                switch (value)
                {
                    case (int)GPSType.None:
                        _enabled = GPSType.None;
                        break;
                    case (int)GPSType.Internal:
                    case (int)GPSType.External:
                        _enabled = GPSType.External;
                        break;

                    default:
                        _enabled= GPSType.None;
                        break;
                }
                OnPropertyChanged(nameof(Enabled));
            }
        }

        // flags
        private uint _flags;
        /// <summary>
        /// Bitwise flags for GPS behavior
        /// </summary>
        public uint Flags
        {
            // Returns 0 while GPS is off but keeps _flags, so enabling GPS again brings back the
            // earlier flags.
            get { return Enabled == (int)GPSType.None ? 0 : _flags; }
            set
            {      
                _flags = value;
                OnPropertyChanged(nameof(Flags));
            }
        }

        // lograte
        private TimeSpan _logRate;
        /// <summary>
        /// How often to log position to datalogger
        /// </summary>
        public string LogRate
        {
            // The hh\:mm\:ss format shows only the hours component of the span, which is why
            // LogRateTimeSpan caps values below one day.
            get => Enabled == (int)GPSType.None ? "00:00:00" : _logRate.ToString("hh\\:mm\\:ss");
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    TimeSpan ts = new TimeSpan();
                    // Text that fails to parse is ignored without notification; "00:05:00" stores
                    // five minutes.
                    if (TimeSpan.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, out ts))
                    {
                        LogRateTimeSpan = ts;
                    }
                }
            }
        }

        // addr
        private int _addr;
        /// <summary>
        /// Address to use if using Modbus device to communicate with GPS.
        /// </summary>
        public int Addr
        {
            get => Enabled == (int)GPSType.None ? 0 : _addr;
            set
            {
                // Only 0 to 247 is accepted; an out-of-range value keeps the previous address yet
                // still notifies.
                var max = 247;
                if (value >= 0 && value <= max)
                {
                    _addr = value;
                }
                OnPropertyChanged(nameof(Addr));
            }
        }
  

        // poll
        private TimeSpan _poll;
        /// <summary>
        /// How often to poll for GPS data. Leave blank to get GPS as fast as possible.
        /// </summary>
        public string Poll
        {
            get => Enabled == (int)GPSType.None ? "00:00:00" : _poll.ToString("hh\\:mm\\:ss");
            set
            {
                // Unlike LogRate there is no blank check; TimeSpan.TryParse fails on null or empty
                // text, so those inputs leave the interval unchanged and raise nothing.
                TimeSpan ts = new TimeSpan();
                if (TimeSpan.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, out ts))
                {
                    PollTimeSpan = ts;
                }
            }
        }
        public TimeSpan LogRateTimeSpan
        {
            get { return _logRate; }
            set
            {
                // Spans of a day or more are capped at one tick under a day, so "1.02:00:00"
                // becomes 23:59:59.9999999 and reads back as "23:59:59"; without the cap, 26 hours
                // would be shown as "02:00:00".
                if (value.Ticks >= TimeSpan.TicksPerDay)
                {
                    _logRate = new TimeSpan(TimeSpan.TicksPerDay - 1);
                }
                else
                {
                    _logRate = value;
                }
                // Notifies only the LogRate name, not LogRateTimeSpan.
                OnPropertyChanged(nameof(LogRate));

            }
        }

        public TimeSpan PollTimeSpan
        {
            get { return _poll; }
            set
            {
                if (value.Ticks >= TimeSpan.TicksPerDay)
                {
                    _poll = new TimeSpan(TimeSpan.TicksPerDay - 1);
                }
                else
                {
                    _poll = value;
                }
                OnPropertyChanged(nameof(Poll));
            }
        }

        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every property notification is followed by FileChanged with null arguments.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }
        #endregion

        #region IFileChanged Implementation

        public event EventHandler FileChanged;
        /// <summary>
        /// Call when the file has changed
        /// </summary>
        /// <param name="e"></param>
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        #endregion

        #region IMinFirmwaveVersion Implementation

        public Version MinFirmwareVersion => new Version("1.0.0");

        public FirmwareNotification.Reason SourceOfConcern => (FirmwareNotification.Reason.Value);

        public List<string> Verbiage => new List<string>()
        {
            "GPS supported since 1.0"
        };

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> results = new List<FirmwareNotification.DXMPrefix>();
                // Adds every DXMPrefix value, so GPS is reported as compatible with all part
                // numbers.
                results.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                return results;
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// GPS source
        /// </summary>
        public enum GPSType : int
        {
            /// <summary>
            /// The numeric values match what the Enabled setter accepts, but that setter stores
            /// External for both 1 and 2.
            /// </summary>
            [Description("Default Lat/Lon")]
            None = 0,
            [Description("Internal GPS")]
            Internal = 1,
            [Description("External GPS")]
            External = 2
        }

        #endregion
    }
}
