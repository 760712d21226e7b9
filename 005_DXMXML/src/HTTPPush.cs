using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Linq;

namespace DXMXML
{
    /// <summary>
    /// Manage the HTTP configuration
    /// </summary>
    public class HTTPPush : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        /// <summary>
        /// Support for specific push type isn't known at this time. It will be configured once 
        /// the cell module is detected.
        /// </summary>
        bool _cellModuleSupportsHTTPS;

        IPAddress _dns1;
        IPAddress _dns2;
        IPAddress _celldns1;
        IPAddress _celldns2;
        /// <summary>
        /// This one field backs every flag-based property. The Flags string reads and writes it as
        /// a whole.
        /// </summary>
        PushFlags _flags;
        string _host;
        Guid _ID_Guid;
        string _ID_String;
        string _page;
        int _vendor;
        string _hostHeader;
        ushort _port;
        string _commonName;
        TimeSpan _minPushInterval;

        /// <summary>
        /// XML element and attribute names
        /// </summary>
        protected static class XMLElements
        {
            /// <summary>HTTPPush Header element</summary>
            public static class Header
            {
                /// <summary>
                /// Header element root name
                /// </summary>
                public static string RootElement => "hdr";

                /// <summary>
                /// Header entry attribute name
                /// </summary>
                public static string EntryAttribute => "entry";
            }

            /// <summary>HTTPPush DNS element</summary>
            public static class DNS
            {
                /// <summary>
                /// DNS element root name
                /// </summary>
                public static string RootElement => "dns";

                /// <summary>
                /// Contains the IP address of the DNS
                /// </summary>
                public static string AddressAttribute => "address";
            }

            /// <summary>HTTPPush Cell DNS element</summary>
            public static class CDNS
            {
                /// <summary>
                /// Cellular DNS element root name
                /// </summary>
                public static string RootElement => "cdns";

                /// <summary>
                /// Contains the IP address of Cellular DNS
                /// </summary>
                public static string AddressAttribute => "address";
            }

            /// <summary>HTTPPush attributes</summary>
            public static class Push
            {
                /// <summary>
                /// Push element root name
                /// </summary>
                public static string RootElement => "push";

                /// <summary>
                /// Rets attribute name
                /// </summary>
                public static string RetsAttribute => "rets";

                /// <summary>
                /// Arch attribute name
                /// </summary>
                public static string ArchAttribute => "arch";

                /// <summary>
                /// GUID to indicate the DXM
                /// </summary>
                public static string IDAttribute => "id";

                /// <summary>
                /// Host IP or FQDN
                /// </summary>
                public static string HostAttribute => "host";

                /// <summary>
                /// Host header
                /// </summary>
                public static string HostHeaderAttribute => "hosthdr";

                /// <summary>
                /// Web service page
                /// </summary>
                public static string PageAttribute => "page";

                /// <summary>
                /// Enable
                /// </summary>
                public static string EnabledAttribute => "enabled";

                /// <summary>
                /// Interval 
                /// </summary>
                public static string IntervalAttribute => "interval";

                /// <summary>
                /// Various bit flags
                /// </summary>
                public static string FlagsAttribute => "flags";

                /// <summary>
                /// Destination vendor
                /// </summary>
                public static string VendorAttribute => "vendor";

                /// <summary>
                /// HTTP port
                /// </summary>
                public static string PortAttribute => "port";

                /// <summary>
                /// SSL Common Name
                /// </summary>
                public static string CertAttribute => "cert";

                /// <summary>
                /// Download port redirect
                /// </summary>
                public static string DownloadPortAttribute => "dlp";

                /// <summary>
                /// Enable monitoring of push failures and success
                /// </summary>
                public static string DebugAttribute => "debug";
            }
        }

        /// <summary>IDType enumeration</summary>
        public enum IDType
        {
            /// <summary>GUID (8-4-4-4-12 hex)</summary>
            [Description("GUID")]Guid = 0,

            /// <summary>Any ASCII characters except quotes, par, brackets, & and ?</summary>
            [Description("User defined text")]String = 1
        }

        /// <summary>DO NOT CHANGE. Any new values should be added to preserve backwards compatibility. Various information about the push.</summary>
        [Flags]
        public enum PushFlags : uint
        {
            /// <summary>
            /// None.
            /// </summary>
            None = 0x00000000,

            /// <summary>
            /// Indicates if latitude (2 decimal places) and longitude (3 decimal places) are pushed (POST only)
            /// </summary>
            Location = 1 << 0,

            /// <summary>
            /// Indicates if cell signal quality is pushed (POST only)
            /// </summary>
            IncludeCellQuality = 1 << 1,

            /// <summary>
            /// Indicates if the model number is pushed (POST only)
            /// </summary>
            IncludeModelNumber = 1 << 2,

            /// <summary>
            /// Indicates if the serial number is pushed (POST only)
            /// </summary>
            IncludeSerialNumber = 1 << 3,

            /// <summary>
            /// Indicates if the future pushes should use port 443 and HTTPS
            /// </summary>
            UseSSL = 1 << 4,

            /// <summary>
            /// Indicates if HTTP authentication should be used
            /// </summary>
            RequireAuth = 1 << 6,

            /// <summary>
            /// Indicates if attempts to push to AWS are logged in the HTTPPush log (DEBUG)
            /// </summary>
            SuppressFailureLog = 1 << 7,
            /// <summary>
            /// Include XML GUID base on 0 sample count HTTP push (used to support AWS SmartLink in 2.0)
            /// </summary>
            IncludeXMLGUIDonPush = 1 << 12,

            /// <summary>
            /// Use the device's scale and offset during HTTP push (true) or use raw value (false, default)
            /// </summary>
            ApplyScaleAndOffset = 1 << 13,
        }

        /// <summary>Push formats</summary>
        public enum PushFormat
        {
            Default,
            
            /// <summary>
            /// The value 1 is not defined here. The Vendor setter maps any number other than 2 to
            /// Default.
            /// </summary>
            JSON = 2
        };

        /// <summary>Possible types of HTTP Push</summary>
        public enum PushType
        {
            /// <summary>
            /// Ethernet
            /// </summary>
            Ethernet = 1,

            /// <summary>
            /// Cell
            /// </summary>
            Cell = 2
        }

        /// <summary>
        /// Well known port value for HTTPS
        /// </summary>
        public static ushort SSLPort => 443;

        /// <summary>
        /// Well known port value for AWS (currently deprecated). See [Cert] for acceptable value.
        /// </summary>
        /// <remarks>
        /// The firmware will disable AWS protocol when [Cert] isn't non-zero-length, length less than
        /// 65 characters, non-blank and no negative integer.
        /// </remarks>
        public static ushort AWSPort => 8443;

        static HTTPPush()
        {
            MinEthernetPushInterval = new TimeSpan(0, 1, 0);
            // The MinCellPushInterval setter re-validates the current interval against the rate
            // list while the type initializes. This works because the interval and the custom rate
            // still hold their zero defaults at this point.
            MinCellPushInterval = new TimeSpan(0, 10, 0);
            PushDisabledTimeSpan = new TimeSpan(0, 0, 0);
            CustomPushRateHTTP = new TimeSpan(0, 0, 0);
            MaxLogGranularity = new TimeSpan(0, 1, 0);
        }

        /// <summary>
        /// Create a push configuration with default values
        /// </summary>
        public HTTPPush()
        {
            // _flags is still None here, so the VendorAsEnum setter sets the port to 80.
            VendorAsEnum = PushFormat.Default;
            // The five slots must exist before any CustomHeaderN property or ClearCustomHeaders
            // runs. Clear overwrites slots but never adds them.
            _HeaderCollection = new List<string>(NUM_CUSTOM_HEADERS);
            for (int i = 0; i < NUM_CUSTOM_HEADERS; i++)
            {
                _HeaderCollection.Add(string.Empty);
            }
            // Clear overwrites this through EnabledPT, which sets the Ethernet minimum.
            _minPushInterval = PushDisabledTimeSpan;
            OnStaticPropertyChanged(nameof(AvailablePushRates));
            Clear();
        }

        /// <summary>
        /// Push intervals that can be selected for the current push type
        /// </summary>
        public static List<Tuple<TimeSpan, string>> AvailablePushRates
        {
            get
            {
                // A new list is built on every read. Callers can modify it without affecting later
                // reads.
                var rates = new List<Tuple<TimeSpan, string>>
                {
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 0, 0), "None"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 1, 0), "1 minute"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 2, 0), "2 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 3, 0), "3 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 4, 0), "4 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 5, 0), "5 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 10, 0), "10 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 15, 0), "15 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 20, 0), "20 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 25, 0), "25 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 30, 0), "30 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(0, 45, 0), "45 minutes"),
                    new Tuple<TimeSpan, string>(new TimeSpan(1, 0, 0), "1 hour"),
                    new Tuple<TimeSpan, string>(new TimeSpan(1, 30, 0), "1.5 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(2, 0, 0), "2 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(2, 30, 0), "2.5 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(3, 0, 0), "3 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(3, 30, 0), "3.5 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(4, 0, 0), "4 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(5, 0, 0), "5 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(6, 0, 0), "6 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(7, 0, 0), "7 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(8, 0, 0), "8 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(12, 0, 0), "12 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(16, 0, 0), "16 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(20, 0, 0), "20 hours"),
                    new Tuple<TimeSpan, string>(new TimeSpan(23, 59, 59), "24 hours")
                };

                // _pushType is static, so the offered rates follow the push type last set on any
                // instance.
                if (_pushType == PushType.Cell)
                {
                    // Cell keeps None plus rates of at least MinCellPushInterval, which is 10
                    // minutes by default.
                    rates = rates.Where(x => x.Item1 == PushDisabledTimeSpan || x.Item1 >= MinCellPushInterval).ToList();
                }

                // The custom rate is appended after the standard entries. A custom rate equal to a
                // listed one appears twice.
                if (CustomPushRateHTTP > PushDisabledTimeSpan)
                {
                    rates.Add(new Tuple<TimeSpan, string>(CustomPushRateHTTP, "Custom (" + CustomPushRateHTTP.ToString("hh\\:mm\\:ss") + ")"));
                }

                return rates;
            }
        }

        /// <summary>
        /// Restore the default configuration
        /// </summary>
        public void Clear()
        {
            // HTTPS support is unknown until UpdateCellModule is called, so a cleared config
            // offers HTTPS over Ethernet only.
            _cellModuleSupportsHTTPS = false;
            // All flag bits are zeroed first. The flag setters below then only set or clear their
            // own bit.
            _flags = PushFlags.None;
            // This default is on, so a cleared config reports a minimum firmware of 2.0.0.
            IncludeXMLGUIDonFirstPush = true;
            Port = 80;
            Cert = "";
            DNS1IP = new IPAddress(0L);
            DNS2IP = new IPAddress(0L);
            CellDNS1IP = new IPAddress(0L);
            CellDNS2IP = new IPAddress(0L);
            // Goes through Enabled, which re-validates the shared interval and sets the Ethernet
            // minimum.
            EnabledPT = PushType.Ethernet;
            Host = "push.datagateway.example";
            HostHdr = "";
            ID_String = string.Empty;
            IDGuid = default;
            CurrentID = IDType.Guid;
            CustomPushRateHTTP = new TimeSpan(0, 0, 0);
            // This resets the static interval, which is shared with every other instance.
            IntervalTimeSpan = PushDisabledTimeSpan;
            OnStaticPropertyChanged(nameof(AvailablePushRates));
            Page = "/push.aspx";
            Vendor = "0";
            PushApplyScaleAndOffset = false;
            OnPropertyChanged(nameof(PushLocation));
            PushSerialNumber = true;
            OnPropertyChanged(nameof(UseHTTPS));
            OnPropertyChanged(nameof(RequireAuth));
            // The backing fields are nulled directly because the setters cannot store null.
            // Afterwards EmitArch and EmitRets are false, and the reads fall back to 10 archive
            // attempts and 5 retries.
            _Arch = null;
            _Ret = null;
            ArchPresent = false;
            RetsPresent = false;
            Debug = false;
            OnPropertyChanged(nameof(NumberOfEthernetRetriesPerInterval));
            OnPropertyChanged(nameof(NumberOfArchivalPostRetries));
            OnStaticPropertyChanged(nameof(SampleCount));
            ClearCustomHeaders();
            OnPropertyChanged(nameof(HTTPSAvailable));
            IncludeCellQuality = false;
            IncludeModelNumber = false;
            SuppressFailureLog = false;
        }

        /// <summary>
        /// Number of DNS elements
        /// </summary>
        public static int NUM_DNS_ELEMENTS => 2;

        /// <summary>
        /// Number of cell DNS elements
        /// </summary>
        public static int NUM_CELL_DNS_ELEMENTS => 2;

        /// <summary>
        /// Shortest push interval allowed over Ethernet
        /// </summary>
        static TimeSpan MinEthernetPushInterval { get; set; }

        /// <summary>
        /// Shortest push interval allowed over cell
        /// </summary>
        public static TimeSpan MinCellPushInterval
        {
            get => _minCellPushInterval;
            set
            {
                // Reassigning the current interval snaps it to the largest offered rate below it if
                // it is no longer offered under the new cell minimum.
                _minCellPushInterval = value;
                IntervalTimeSpan = _intervalTimeSpan;
                OnStaticPropertyChanged(nameof(AvailablePushRates));
                OnStaticPropertyChanged(nameof(MinCellPushInterval));
            }
        }

        /// <summary>
        /// Interval value that indicates push is disabled
        /// </summary>
        public static TimeSpan PushDisabledTimeSpan { get; private set; }

        /// <summary>
        /// User defined push interval (not part of the standard list)
        /// </summary>
        public static TimeSpan CustomPushRateHTTP { get; set; }

        /// <summary>
        /// Smallest log rate allowed when pushing
        /// </summary>
        public static TimeSpan MaxLogGranularity { get; private set; }

        #region Properties

        /// <summary>Internal tracking variable for [ID] property</summary>
        IDType _CurrentID;

        /// <summary>Internal tracking variable for [IDGuid] and [ID_String] properties</summary>
        public IDType CurrentID
        {
            get => _CurrentID;
            set
            {
                _CurrentID = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets the dns1.
        /// </summary>
        /// <value>
        /// The dns1.
        /// </value>
        public IPAddress DNS1IP
        {
            get => _dns1;
            set
            {
                _dns1 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the DNS2.
        /// </summary>
        /// <value>
        /// The DNS2.
        /// </value>
        public IPAddress DNS2IP
        {
            get => _dns2;
            set
            {
                _dns2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the cell dns1.
        /// </summary>
        /// <value>
        /// The cell dns1.
        /// </value>
        public IPAddress CellDNS1IP
        {
            get => _celldns1;
            set
            {
                _celldns1 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the cell dns2.
        /// </summary>
        /// <value>
        /// The cell dns2.
        /// </value>
        public IPAddress CellDNS2IP {
            get => _celldns2;
            set
            {
                _celldns2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Device identifier sent with the push, either a GUID or user defined text
        /// </summary>
        public string ID
        {
            get
            {
                // The text ID is returned only when CurrentID is String. Otherwise the GUID is
                // given in "D" form: 36 lowercase hex characters with hyphens.
                if (CurrentID == IDType.String)
                    return _ID_String;
                return _ID_Guid.ToString("D");
            }
            set
            {
                // Both forms are reset first. Text that is neither a "D" GUID nor made of legal
                // characters leaves an empty GUID in place.
                _ID_Guid = default;
                _ID_String = string.Empty;
                CurrentID = IDType.Guid;

                // Only the hyphenated 8-4-4-4-12 form is read as a GUID. Braced or bare-hex GUIDs
                // fall through and are stored as text when their characters are legal.
                if (!string.IsNullOrWhiteSpace(value) && Guid.TryParseExact(value, "D", out Guid guid))
                {
                    IDGuid = guid;
                    return;
                }

                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                {
                    ID_String = value;
                }
            }
        }

        /// <summary>
        /// Device identifier as a GUID
        /// </summary>
        public Guid IDGuid
        {
            get => _ID_Guid;
            set
            {
                _ID_Guid = value;
                CurrentID = IDType.Guid;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Device identifier as user defined text
        /// </summary>
        public string ID_String
        {
            get => _ID_String;
            set
            {
                // Rejected text keeps the old value and ID type, but the change event is still
                // raised.
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                {
                    _ID_String = value;
                    CurrentID = IDType.String;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Host IP or FQDN
        /// </summary>
        public string Host
        {
            get => _host;
            set
            {
                if (value != null)
                    _host = value.Trim();
                else
                    _host = string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Web service page
        /// </summary>
        public string Page
        {
            get => _page;
            set
            {
                if (value != null)
                    _page = value.Trim();
                else
                    _page = string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the device is configured to push data through cell radio or Ethernet
        /// </summary>
        static PushType _pushType;

        /// <summary>Indicates if the device is configured to push data through cell radio or Ethernet</summary>
        public int Enabled
        {
            get => (int)_pushType;
            set
            {
                // Any value other than 1 or 2 falls back to Ethernet. The stored type is static
                // and shared by all instances.
                switch (value)
                {
                    case (int)PushType.Ethernet:
                        _pushType = PushType.Ethernet;
                        _minPushInterval = MinEthernetPushInterval;
                        break;

                    case (int)PushType.Cell:
                        _pushType = PushType.Cell;
                        _minPushInterval = MinCellPushInterval;
                        break;

                    default:
                        _pushType = PushType.Ethernet;
                        _minPushInterval = MinEthernetPushInterval;
                        break;
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(EnabledPT));
                OnPropertyChanged(nameof(EthernetPush));
                OnPropertyChanged(nameof(HTTPSAvailable));

                OnStaticPropertyChanged(nameof(AvailablePushRates));

                // After a change of push type, an interval not offered for the new type is set to
                // the first offered rate below it. Because the disabled entry comes first, it ends
                // up as None. Example: a 5 minute interval after switching to Cell
                // becomes None.
                var validIntervals = from x in AvailablePushRates.Cast<Tuple<TimeSpan, string>>() select x.Item1;
                if (!validIntervals.Contains(IntervalTimeSpan))
                {
                    // This sets the static property, so the change is visible to every instance.
                    IntervalTimeSpan = (from TimeSpan x in validIntervals.Cast<TimeSpan>() where x < IntervalTimeSpan select x).First();
                }
            }
        }

        /// <summary>Check if the established push type is Ethernet</summary>
        public bool EthernetPush => _pushType == PushType.Ethernet;

        /// <summary>Gets or sets the established push type</summary>
        public PushType EnabledPT
        {
            get => _pushType;
            set
            {
                // Convert.ToInt32 yields the enum's number (1 or 2), so Enabled's switch maps it
                // back.
                Enabled = Convert.ToInt32(value);
                // Switching to a push type without HTTPS support clears the SSL flag. UseHTTPS
                // then also resets the port to 80.
                if (UseHTTPS)
                    UseHTTPS = HTTPSAvailable; //ensure consistency in AWS and HTTPS usage
            }
        }

        /// <summary>Total number of samples based on: sample rate and interval - which is limited since the scratch pad memory is dedicated to this purpose</summary>
        public static int MaxSampleCount
        {
            // This is the whole minutes of the interval, with a minimum of 1. Example: 1.5 hours
            // gives 90, 23:59:59 gives 1439, and 90 s gives 1.
            get
            {
                var tmp = ((int)_intervalTimeSpan.TotalMinutes);
                return tmp == 0 ? 1 : tmp;
            }
        }

        /// <summary>
        /// Indicates the amount of time that elapses between HTTP posts
        /// </summary>
        /// <returns>Valid time span</returns>
        static TimeSpan _intervalTimeSpan;

        /// <summary>Indicates the amount of time that elapses between HTTP posts</summary>
        public static TimeSpan IntervalTimeSpan
        {
            get
            {
                return _intervalTimeSpan;
            }
            set
            {
                // The interval is static, so every HTTPPush instance shares it. Which values are
                // valid depends on the static push type and custom rate.
                var validIntervals = from x in AvailablePushRates.Cast<Tuple<TimeSpan, string>>() select x.Item1;
                if (validIntervals.Contains(value))
                {
                    _intervalTimeSpan = value;
                }
                else
                {
                    // An unlisted value snaps to the largest offered rate below it, for example
                    // 7 minutes becomes 5 minutes. If value is not above zero, nothing matches
                    // and Max() throws.
                    _intervalTimeSpan = (from TimeSpan x in validIntervals.Cast<TimeSpan>() where x < value select x).Max();
                }

                // A disabled push also zeroes the log rate, which keeps SampleCount at 1.
                if (_intervalTimeSpan == PushDisabledTimeSpan)
                {
                    LogRateTimeSpan = PushDisabledTimeSpan;
                    OnStaticPropertyChanged(nameof(SampleCount));
                }

                OnStaticPropertyChanged(nameof(MaxSampleCount));
                OnStaticPropertyChanged(nameof(IntervalTimeSpan));
            }
        }

        /// <summary>
        /// Total number of samples based on: sample rate and interval - which is limited since the scratch pad memory is dedicated to this purpose
        /// </summary>
        /// <value>
        /// The sample count.
        /// </value>
        public static int SampleCount
        {
            get
            {
                var count = 1;

                // Despite the names, both values are ticks, taken from whole seconds only. A 90.7
                // s span becomes 90 * 10,000,000 ticks.
                var logInSeconds = (long)LogRateTimeSpan.TotalSeconds * TimeSpan.TicksPerSecond;
                var pushInSeconds = (long)IntervalTimeSpan.TotalSeconds * TimeSpan.TicksPerSecond;

                // A zero log rate, which includes having no HTTPLog, always reports one sample.
                if (logInSeconds > 0)
                {
                    // This is a long division of tick counts, so the quotient is already truncated
                    // before Math.Round sees it. Example: 600 s / 70 s gives 8, not 8.57 rounded
                    // to 9.
                    var sampleCount = Math.Round((double)(pushInSeconds / logInSeconds));

                    if (Math.Floor(sampleCount) < 0.0)
                    {
                        count = 1;
                    }
                    else
                    {
                        // The count is capped at the whole minutes of the interval. Example: a 10
                        // minute interval with a 30 s log rate gives 20, which is capped to 10.
                        if (Math.Ceiling(sampleCount) > MaxSampleCount)
                        {
                            count = MaxSampleCount;
                        }
                        else
                        {
                            count = Convert.ToInt32(sampleCount);
                        }
                    }
                }

                return count;
            }
            set
            {
                // The value is in ticks, not seconds. It starts as the push interval, and an even
                // share of it becomes the log rate.
                long sampleRateInSeconds = (long)IntervalTimeSpan.TotalSeconds * TimeSpan.TicksPerSecond;
                if (value > 1)
                {
                    // Example: a 1 hour interval with 120 samples gives 30 s. That is raised to
                    // the floor below.
                    sampleRateInSeconds /= value;
                    // 600,000,000 ticks is 60 seconds, the same as MaxLogGranularity. The log rate
                    // never drops below one minute through this setter.
                    if (sampleRateInSeconds < 600000000)
                    {
                        sampleRateInSeconds = 600000000;
                    }
                }
                else
                {
                    // A count of 0, 1 or any negative number turns logging off with a zero log
                    // rate.
                    sampleRateInSeconds = 0;
                }
                // The log rate is only written when it differs, so an unchanged value does not
                // raise its change events again.
                if (LogRateTimeSpan != new TimeSpan(sampleRateInSeconds))
                {
                    LogRateTimeSpan = new TimeSpan(sampleRateInSeconds);
                }
            }
        }

        /// <summary>
        /// Log rate of the HTTP log file (zero when no log file is assigned)
        /// </summary>
        public static TimeSpan LogRateTimeSpan
        {
            // With no HTTPLog assigned, the rate reads as zero. Writes are dropped, but change
            // events are still raised.
            get
            {
                TimeSpan rate = default;
                if (HTTPLog != null)
                {
                    rate = HTTPLog.LogRateTimeSpan;
                }
                return rate;
            }
            set
            {
                if (HTTPLog != null)
                {
                    HTTPLog.LogRateTimeSpan = value;
                }
                OnStaticPropertyChanged(nameof(LogRateTimeSpan));
                OnStaticPropertyChanged(nameof(SampleCount));
            }
        }

        /// <summary>
        /// Log file used for HTTP push
        /// </summary>
        public static LogFile HTTPLog { get; set; }

        /// <summary>
        /// Number of Ethernet retries per interval
        /// </summary>
        int? _Ret;

        /// <summary>
        /// Gets or sets the number of ethernet retries.
        /// </summary>
        /// <value>
        /// The number of ethernet retries.
        /// </value>
        public int NumberOfEthernetRetriesPerInterval
        {
            // Unset reads as 5. Any accepted write makes EmitRets true, which raises
            // MinFirmwareVersion to 2.0.0.
            get => _Ret.GetValueOrDefault(5);
            set
            {
                // Negative values are ignored, but the change event is still raised.
                if (value >= 0)
                    _Ret = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [RetsPresent].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [rets present]; otherwise, <c>false</c>.
        /// </value>
        public bool RetsPresent { get; set; }

        /// <summary>
        /// Gets a value indicating whether [emit rets].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [emit rets]; otherwise, <c>false</c>.
        /// </value>
        public bool EmitRets => _Ret.HasValue;


        /// <summary>
        /// Archival post retry attempts (0-indexed)
        /// </summary>
        int? _Arch;

        /// <summary>
        /// Gets or sets the number of archival post retries.
        /// </summary>
        /// <value>
        /// The number of archival post retries.
        /// </value>
        public int NumberOfArchivalPostRetries
        {
            // The stored value is 0-based and the exposed one is 1-based. A missing value reads as
            // 10.
            get => _Arch.GetValueOrDefault(9) + 1; //9 is internal value ("10") external is 1-indexed
            private set
            {
                if (value >= 0)
                {
                    if (value > 10000)
                        value = 10000; //set an upper cap anyway.  Firmware set at 32bits
                    // Example: 10 is stored as 9. 0 would become -1 and is raised to 0, so it
                    // reads back as 1. Values above 10000 are stored as 9999. A negative value is
                    // ignored.
                    _Arch = value - 1;
                    if (_Arch < 0)
                        _Arch = 0; //sanity check, but should not be needed
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether [emit arch].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [emit arch]; otherwise, <c>false</c>.
        /// </value>
        public bool EmitArch => _Arch.HasValue; 

        /// <summary>
        /// Gets the archive value.
        /// </summary>
        /// <value>
        /// The arch.
        /// </value>
        public int Arch => _Arch.GetValueOrDefault(9);

        /// <summary>
        /// Gets or sets a value indicating whether [arch present].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [arch present]; otherwise, <c>false</c>.
        /// </value>
        public bool ArchPresent { get; set; }

        /// <summary>
        /// push Download port - default 80 (zero'ed out for push only)
        /// </summary>
        ushort? _DownloadPort;

        /// <summary>
        /// push Download port - default 80 (zero'ed out for push only)
        /// </summary>
        public int DownloadPort
        {
            get => _DownloadPort.GetValueOrDefault(80);
            set
            {
                // Values outside 1..65535 are ignored rather than clamped, so unlike Port, 0 does
                // not become 80 here.
                if ((value >= 1) && (value <= 65535))
                {
                    _DownloadPort = (ushort)value;
                }
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Enable/Disable monitoring of push failures and success
        /// </summary>
        int _Debug;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="HTTPPush"/> is debug.
        /// </summary>
        /// <value>
        ///   <c>true</c> if debug; otherwise, <c>false</c>.
        /// </value>
        public bool Debug
        {
            get { return _Debug == 1; }
            set
            {
                if (value)
                    _Debug = 1;
                else
                    _Debug = 0;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the first 0-sample push should include the primary XML document GUID (as an element with that GUID value)
        /// </summary>
        /// <returns>true if the GUID should be sent; false otherwise</returns>
        public bool IncludeXMLGUIDonFirstPush
        {
            get => _flags.HasFlag(PushFlags.IncludeXMLGUIDonPush);
            set
            {
                if (value)
                {
                    _flags |= PushFlags.IncludeXMLGUIDonPush;
                }
                else //remove
                {
                    _flags &= ~PushFlags.IncludeXMLGUIDonPush;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Push flags as an unsigned integer string
        /// </summary>
        public string Flags
        {
            // Written as a decimal number with invariant culture, for example 8 for
            // IncludeSerialNumber alone.
            get => ((uint)_flags).ToString(CultureInfo.InvariantCulture.NumberFormat);
            set
            {
                // A string that does not parse clears every flag.
                _flags = PushFlags.None;
                // Enum.TryParse accepts decimal numbers as well as flag names. Numeric values keep
                // undefined bits, and these round-trip through the getter. Example: "4112" is 16 +
                // 4096, which is UseSSL plus IncludeXMLGUIDonPush.
                if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value, out PushFlags parsedFlags))
                {
                    _flags = parsedFlags;
                    // A set SSL bit forces port 443 here, whatever the vendor.
                    if (UseHTTPS)
                        Port = SSLPort;
                }
                OnPropertyChanged(nameof(PushLocation));
                OnPropertyChanged(nameof(PushSerialNumber));
                OnPropertyChanged(nameof(UseHTTPS));
                OnPropertyChanged(nameof(RequireAuth));
                OnPropertyChanged(nameof(IncludeXMLGUIDonFirstPush));
                OnPropertyChanged(nameof(PushApplyScaleAndOffset));
                OnPropertyChanged(nameof(IncludeCellQuality));
                OnPropertyChanged(nameof(IncludeModelNumber));
                OnPropertyChanged(nameof(SuppressFailureLog));
            }
        }

        /// <summary>
        /// Indicates if HTTP authentication should be used
        /// </summary>
        public bool RequireAuth
        {
            get => _flags.HasFlag(PushFlags.RequireAuth);
            set
            {
                if (value)
                    _flags |= PushFlags.RequireAuth;
                else
                    _flags &= ~PushFlags.RequireAuth;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Destination vendor as a number string
        /// </summary>
        public string Vendor
        {
            get => _vendor.ToString("d", DXMConfigUtilities.ApplicationOutputCulture.NumberFormat);
            set
            {
                // Unlike VendorAsEnum, this setter does not change the port.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // int.Parse throws on text that is not a whole number or is out of range. Null
                    // or blank text leaves the vendor unchanged.
                    switch (int.Parse(value, NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat))
                    {
                        // Only 2 (JSON) is kept. Any other number is stored as Default (0).
                        case (int)PushFormat.JSON:
                            _vendor = (int)PushFormat.JSON;
                            break;

                        default:
                            _vendor = (int)PushFormat.Default;
                            break;
                    }
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(VendorAsEnum));
            }
        }

        /// <summary>
        /// Destination vendor as a push format
        /// </summary>
        public PushFormat VendorAsEnum
        {
            get => (PushFormat)_vendor;
            set
            {
                _vendor = (int)value;
                // The port follows the vendor and HTTPS choice: 8443 for HTTPS with JSON, 443 for
                // other HTTPS, and 80 without HTTPS. Any custom port is overwritten.
                if (UseHTTPS)
                    Port = value == PushFormat.JSON ? AWSPort : SSLPort;
                else
                    Port = 80;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Vendor));
            }
        }

        /// <summary>
        /// Use the device's scale and offset during HTTP push
        /// </summary>
        public bool PushApplyScaleAndOffset
        {
            get => _flags.HasFlag(PushFlags.ApplyScaleAndOffset);
            set
            {
                if (value)
                    _flags |= PushFlags.ApplyScaleAndOffset;
                else
                    _flags &= ~PushFlags.ApplyScaleAndOffset;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Host header
        /// </summary>
        public string HostHdr
        {
            get => _hostHeader;
            set
            {
                if (value != null)
                    _hostHeader = value.Trim();
                else
                    _hostHeader = string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the location is pushed
        /// </summary>
        public bool PushLocation
        {
            get => _flags.HasFlag(PushFlags.Location);
            set
            {
                if (value)
                    _flags |= PushFlags.Location;
                else
                    _flags &= ~PushFlags.Location;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the serial number is pushed
        /// </summary>
        public bool PushSerialNumber
        {
            get => _flags.HasFlag(PushFlags.IncludeSerialNumber);
            set
            {
                if (value)
                    _flags |= PushFlags.IncludeSerialNumber;
                else
                    _flags &= ~PushFlags.IncludeSerialNumber;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// HTTP port (0 is replaced by 80)
        /// </summary>
        public int Port
        {
            get => Convert.ToInt32(_port);
            set
            {
                // The port is clamped to 0..65535, and 0 then becomes 80. Example: -5 gives 80,
                // and 70000 gives 65535.
                if (value > 65535)
                    value = 65535;
                if (value < 0)
                    value = 0;

                if (ushort.TryParse(value.ToString(), NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out ushort port))
                    _port = port == 0 ? (ushort)80 : port;
                else
                    _port = 80;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// SSL Common Name (up to 100 characters)
        /// </summary>
        public string Cert
        {
            get => _commonName;
            set
            {
                // Whitespace-only input is stored as empty. Longer input is cut to its first 100
                // characters.
                if (!string.IsNullOrWhiteSpace(value))
                    _commonName = new string(value.Take(100).ToArray());
                else
                    _commonName = string.Empty;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if pushes use HTTPS
        /// </summary>
        public bool UseHTTPS
        {
            get => _flags.HasFlag(PushFlags.UseSSL);
            set
            {
                if (value)
                {
                    _flags |= PushFlags.UseSSL;
                    // Turning HTTPS on or off always overwrites the port.
                    Port = VendorAsEnum == PushFormat.JSON ? AWSPort : SSLPort;
                }
                else
                {
                    _flags &= ~PushFlags.UseSSL;
                    Port = 80;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if HTTPS can be used with the current push type
        /// </summary>
        public bool HTTPSAvailable => EnabledPT == PushType.Ethernet || _cellModuleSupportsHTTPS;

        /// <summary>
        /// Indicates if cell signal quality is pushed
        /// </summary>
        public bool IncludeCellQuality
        {
            get => _flags.HasFlag(PushFlags.IncludeCellQuality);
            set
            {
                if (value)
                    _flags |= PushFlags.IncludeCellQuality;
                else
                    _flags &= ~PushFlags.IncludeCellQuality;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if the model number is pushed
        /// </summary>
        public bool IncludeModelNumber
        {
            get => _flags.HasFlag(PushFlags.IncludeModelNumber);
            set
            {
                if (value)
                    _flags |= PushFlags.IncludeModelNumber;
                else
                    _flags &= ~PushFlags.IncludeModelNumber;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Indicates if push failures are kept out of the log
        /// </summary>
        public bool SuppressFailureLog
        {
            get => _flags.HasFlag(PushFlags.SuppressFailureLog);
            set
            {
                if (value)
                    _flags |= PushFlags.SuppressFailureLog;
                else
                    _flags &= ~PushFlags.SuppressFailureLog;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Update the HTTPS support of the detected cell module
        /// </summary>
        public void UpdateCellModule(bool _cellModuleSupportsHTTPSIn)
        {
            _cellModuleSupportsHTTPS = _cellModuleSupportsHTTPSIn;
            // When the cell module cannot do HTTPS while cell push is selected, HTTPS is dropped
            // and the port goes back to 80.
            if (!HTTPSAvailable && UseHTTPS)
                UseHTTPS = false;
            OnPropertyChanged(nameof(HTTPSAvailable));
        }

        /// <summary>
        /// Bring the HTTP log rate in line with the push interval
        /// </summary>
        public void CorrectHTTPLogRate()
        {
            // The order matters. A disabled push forces logging off. A non-zero rate below one
            // minute is raised to MaxLogGranularity. A rate longer than the interval is cut to the
            // interval. The divisibility step then runs on the adjusted value.
            if (IntervalTimeSpan == PushDisabledTimeSpan)
            {
                LogRateTimeSpan = PushDisabledTimeSpan;
            }
            else if (LogRateTimeSpan < MaxLogGranularity && LogRateTimeSpan != PushDisabledTimeSpan)
            {
                LogRateTimeSpan = MaxLogGranularity;
            }
            else if (LogRateTimeSpan > IntervalTimeSpan)
            {
                LogRateTimeSpan = IntervalTimeSpan;
            }

            if (IntervalTimeSpan != PushDisabledTimeSpan && LogRateTimeSpan != PushDisabledTimeSpan)
            {
                // Runs only when both spans are non-zero. A non-zero log rate can only come from
                // an assigned HTTPLog, so reading HTTPLog directly in this block does not meet a
                // null log. A non-zero remainder means the interval is not a whole number of log
                // periods.
                Math.DivRem(IntervalTimeSpan.Ticks, LogRateTimeSpan.Ticks, out long remainder);
                if (remainder != 0L)
                {
                    // Example: a 10 minute interval with a 3 minute log rate leaves a remainder.
                    // Then 600 / 180 = 3.33 is cut to a divisor of 3, and the new log rate is
                    // 10:00 / 3 = 3:20, which fits the interval exactly three times.
                    double intervalSeconds = Math.Truncate(IntervalTimeSpan.TotalSeconds);
                    double logSeconds = Math.Truncate(HTTPLog.LogRateTimeSpan.TotalSeconds);
                    int divisor = (int)(intervalSeconds / logSeconds);
                    LogRateTimeSpan = new TimeSpan(IntervalTimeSpan.Ticks / divisor);
                }
            }
            OnStaticPropertyChanged(nameof(SampleCount));
        }

        /// <summary>
        /// Clear the custom header collection
        /// </summary>
        public void ClearCustomHeaders()
        {
            // Only existing slots are blanked, so the collection keeps its five entries.
            for (int i = 0; i < _HeaderCollection.Count; i++)
            {
                _HeaderCollection[i] = string.Empty;
                OnPropertyChanged($"CustomHeader{i + 1}");
            }
        }
        /// <summary>
        /// Access an element of the header collection
        /// </summary>
        /// <value>
        /// The header collection
        /// </value>
        /// <remarks>The collection has [NUM_CUSTOM_HEADERS] values</remarks>
        public string CustomHeader1 { get => _HeaderCollection[0]; set {
                //sanity check input
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.HTTPHeader))
                {
                    // Legal text is cut to 100 characters. Rejected text keeps the old value, but
                    // the event still fires.
                    _HeaderCollection[0] = new string(value.Take(100).ToArray());
                }
                OnPropertyChanged(); }}
        /// <summary>
        /// Access an element of the header collection
        /// </summary>
        /// <value>
        /// The header collection
        /// </value>
        /// <remarks>The collection has [NUM_CUSTOM_HEADERS] values</remarks>
        public string CustomHeader2 { get => _HeaderCollection[1]; set {
                //sanity check input
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.HTTPHeader))
                {
                    _HeaderCollection[1] = new string(value.Take(100).ToArray());
                }
                OnPropertyChanged(); } }
        /// <summary>
        /// Access an element of the header collection
        /// </summary>
        /// <value>
        /// The header collection
        /// </value>
        /// <remarks>The collection has [NUM_CUSTOM_HEADERS] values</remarks>
        public string CustomHeader3
        {
            get => _HeaderCollection[2]; set {
                //sanity check input
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.HTTPHeader))
                {
                    _HeaderCollection[2] = new string(value.Take(100).ToArray());
                }
                OnPropertyChanged(); }
        }
        /// <summary>
        /// Access an element of the header collection
        /// </summary>
        /// <value>
        /// The header collection
        /// </value>
        /// <remarks>The collection has [NUM_CUSTOM_HEADERS] values</remarks>
        public string CustomHeader4 { get => _HeaderCollection[3]; set {
                //sanity check input
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.HTTPHeader))
                {
                    _HeaderCollection[3] = new string(value.Take(100).ToArray());
                }
                OnPropertyChanged(); } }
        /// <summary>
        /// Access an element of the header collection
        /// </summary>
        /// <value>
        /// The header collection
        /// </value>
        /// <remarks>The collection has [NUM_CUSTOM_HEADERS] values</remarks>
        public string CustomHeader5 { get => _HeaderCollection[4]; set {
                //sanity check input
                if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.HTTPHeader))
                {
                    _HeaderCollection[4] = new string(value.Take(100).ToArray());
                }
                OnPropertyChanged(); } }

        /// <summary>
        /// Provide list of valid (non-blank) headers
        /// </summary>
        public List<string> CustomHeadersInUse => _HeaderCollection.Where(x => x != string.Empty).ToList();

        /// <summary>
        /// Gets the number CUSTOM headers.
        /// </summary>
        /// <value>
        /// The number CUSTOM headers.
        /// </value>
        public static int NUM_CUSTOM_HEADERS => 5;

        /// <summary>
        /// Gets or sets the header collection.
        /// </summary>
        /// <value>
        /// The header collection.
        /// </value>
        public List<string> _HeaderCollection;

        /// <summary>
        /// An IEnumerable that encapsulates the underlying XElements for Push Headers
        /// </summary>
        /// <returns>A new IENumerable containing the underlying XElements for Headers or null if no custom header is in use</returns>
        IEnumerable<XElement> XElementHeader
        {
            get
            {
                List<XElement> c = new List<XElement>();

                // Null, not an empty sequence, means no header is in use, so callers must check
                // for null before counting.
                if (CustomHeadersInUse.Count == 0)
                {
                    c = null;
                }
                else
                {
                    // Blank slots are skipped, so header order is kept but slot positions are not.
                    // Headers in slots 1 and 4 are written as two consecutive elements.
                    foreach (var h in CustomHeadersInUse)
                    {
                        c.Add(new XElement(XMLElements.Header.RootElement,
                            new XAttribute(XMLElements.Header.EntryAttribute, h)));
                    }
                }
                return c;
            }
            set
            {
                if (value != null)
                {
                    // Only "hdr" elements with a non-blank "entry" attribute count. Values are
                    // stored as read, without the 100-character limit or the character check of
                    // the CustomHeaderN setters.
                    var customHeaders = from x in value where (x.Name == XMLElements.Header.RootElement) && x.HasAttributes && (x.Attribute(XMLElements.Header.EntryAttribute) != null) && !string.IsNullOrWhiteSpace(x.Attribute(XMLElements.Header.EntryAttribute).Value) select x.Attribute(XMLElements.Header.EntryAttribute).Value;
                    int i = 0;
                    // Slots fill from the first one, with at most five headers. Slots past the
                    // last loaded header keep their previous contents.
                    foreach (var header in customHeaders.Take(NUM_CUSTOM_HEADERS))
                    {
                        _HeaderCollection[i] = header;
                        OnPropertyChanged($"CustomHeader{i + 1}");
                        ++i;
                    }
                }
            }
        }


        static TimeSpan _minCellPushInterval;


        #endregion

        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise [PropertyChanged] and mark the file as changed
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Every instance property change also raises FileChanged with null arguments, so
            // handlers must accept null. Static properties raise only StaticPropertyChanged.
            OnFileChanged(null);
        }

        /// <summary>
        /// Occurs when a static property value changes
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// Raise [StaticPropertyChanged]
        /// </summary>
        public static void OnStaticPropertyChanged(string propertyName)
        {
            // The sender is null because the event belongs to the type, not to an instance.
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Occurs when the configuration changes
        /// </summary>
        public event EventHandler FileChanged;

        /// <summary>
        /// Raise [FileChanged]
        /// </summary>
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Lowest firmware version that supports the current settings
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                var version = new Version("1.0.0");
                bool cellDNSInUse = CellDNS1IP.ToString() != "0.0.0.0" || CellDNS2IP.ToString() != "0.0.0.0";
                bool archInUse = ArchPresent || EmitArch;
                bool retsInUse = EmitRets || RetsPresent;
                // The GUID flag is on after Clear, so a default config already reports 2.0.0.
                if (cellDNSInUse || archInUse || retsInUse || (XElementHeader != null && XElementHeader.Count() > 0) || IncludeXMLGUIDonFirstPush)
                {
                    version = new Version("2.0.0");
                }
                return version;
            }
        }

        /// <summary>
        /// Kind of setting that raises the firmware requirement
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                var reason = FirmwareNotification.Reason.Value;
                bool cellDNSInUse = CellDNS1IP.ToString() != "0.0.0.0" || CellDNS2IP.ToString() != "0.0.0.0";
                bool archInUse = ArchPresent || EmitArch;
                bool retsInUse = EmitRets || RetsPresent;
                if (cellDNSInUse || (XElementHeader != null && XElementHeader.Count() > 0))
                {
                    reason = FirmwareNotification.Reason.Element;
                }
                // Checked last, so a retry or archive setting overrides the Element reason. When
                // neither check applies, Value is returned.
                if (retsInUse || archInUse)
                {
                    reason = FirmwareNotification.Reason.Attribute;
                }
                return reason;
            }
        }

        /// <summary>
        /// Descriptions of the firmware requirements of the current settings
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                bool cellDNSInUse = CellDNS1IP.ToString() != "0.0.0.0" || CellDNS2IP.ToString() != "0.0.0.0";
                bool archInUse = ArchPresent || EmitArch;
                bool retsInUse = EmitRets || RetsPresent;
                var messages = new List<string>();

                if (XElementHeader != null && XElementHeader.Count() > 0)
                {
                    messages.Add("Custom HTTP headers supported in 2.0 and later");
                }
                if (IncludeXMLGUIDonFirstPush)
                {
                    messages.Add("Include GUID on first push supported in 2.0 and later");
                }

                // The cell DNS message is shown only when no retry or archive setting is in use.
                // The 1.0 message appears only when none of cell DNS, retries or archive applies,
                // and it can appear alongside the header and GUID messages. Example: a cleared
                // config yields the GUID message and the 1.0 message.
                if (cellDNSInUse && !(archInUse || retsInUse))
                {
                    messages.Add("Cell DNS entries supported since 2.0");
                }
                else if (archInUse || retsInUse)
                {
                    if (archInUse)
                    {
                        messages.Add("Limited post archive attempts supported since 2.1");
                    }
                    if (retsInUse)
                    {
                        messages.Add("Ethernet push retries during push interval supported since 2.0");
                    }
                }
                else
                {
                    messages.Add("HTTP push supported since 1.0");
                }
                return messages;
            }
        }

        /// <summary>
        /// Part number prefixes the settings are compatible with
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var prefixes = new List<FirmwareNotification.DXMPrefix>();
                // Every defined prefix is listed, so these settings restrict no part number.
                prefixes.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return prefixes;
            }
        }
    }
}
