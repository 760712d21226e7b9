/*
 * Holds the network settings of a device configuration: Ethernet addressing, the choice of
 * cellular module, cellular connection timing, and backbone options. Each property validates or
 * clamps its input, then raises PropertyChanged and FileChanged. The constructor fills two lookup
 * tables and then calls Clear for defaults. Choosing a module through CellModuleName updates the
 * module bits in _cellEnab, APN, APNPass, HTTPPush.MinCellPushInterval and the UpdateHTTPS
 * callback. Several millisecond or second integers have TimeSpan views that substitute a default
 * for zero, and the firmware members turn the stored flags into a minimum version and messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using static DXMXML.FirmwareNotification;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

namespace DXMXML
{
    public class ServerParams : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Fields        
        /// <summary>
        /// Backing fields are written only through the properties below, except _cellEnab,
        /// _CSQBackOff, _CSRvwd and _CExch, which some members also change directly.
        /// </summary>
        private int _dhcp;
        private IPAddress _defAddr;
        private IPAddress _defGtwy;
        private IPAddress _defMask;
        private CellType _cellEnab;
        private IPAddress _cellFW;
        private IPAddress _cellFWMask;
        private String _apn;
        private String _apnPass;
        private int _he;
        private UInt32 _backboneMode;
        private UInt32 _backboneFlags;
        private IPAddress _backboneIPAddress;
        private IPAddress _backboneSubnetMask;
        private IPAddress _backboneGW;
        private int _sms;
        private int _LinkRet;
        private int _LinkDel;
        private int _CSQRetry;
        private int _CSQBackOff;
        private int _CSRvwd;
        private int _CExch;

        #region DPU 2
        private String _GPRSUsername;
        private String _GPRSPassword;
        private int _LinkMax;
        private CSFlagParameters _CSFlags;
        private int _CellModemKeepAlive;
        private int _CSRVE;

        #endregion DPU 2


        #region v55+
        /// <summary>
        /// Bit flags kept together in _cellEnab: ServerMode is toggled by UseCellServerMode, while
        /// HE910 and LTEModem are set by CellModuleName so that at most one of them is on.
        /// </summary>
        [Flags]
        public enum CellType
        {
            None = 0,
            ServerMode = (1 << 0),
            DO_NOT_USE = (1 << 1),    //This bit now means nothing.
            HE910 = (1 << 2),
            LTEModem = (1 << 3)
        }

        /// <summary>
        /// The numeric value round-trips through the CSFlags property as a UInt32.
        /// </summary>
        [Flags]
        public enum CSFlagParameters : uint
        {
            None = 0,               //!No Flags!
            SendPrecookedMessage = (1 << 0)
        }

        private int _ethernetFlags;
        /// <summary>
        /// Key is the module name. Item1 is its CellType bit, Item2 the string copied into APNPass,
        /// Item3 a list of strings, and Item4 the value written to HTTPPush.MinCellPushInterval.
        /// </summary>
        private Dictionary<String, Tuple<CellType, String, List<String>, TimeSpan>> _cellModuleOptions;
        private string _cellModuleName;

        /// <summary>
        /// Maps a display name to the integer stored in HE. HE and HEDescription use it to check
        /// values and to look names up in both directions.
        /// </summary>
        private Dictionary<String, int> _wirelessBackboneOptions;

        public ServerParams()
        {
            // Both tables must be set before Clear, because the CellModuleName and HE setters read
            // them.
            CellModuleOptions = new Dictionary<string, Tuple<CellType, String, List<String>, TimeSpan>> {
                {"SXI-CATM1VZW-001", new Tuple<CellType, String, List<String>, TimeSpan>(CellType.LTEModem, "vzwinternet", new List<String> { "", "vzwadmin", "vzwinternet", "vzwapp", "vzw800","vzwclass6"}, new TimeSpan(0,10,0)) },
                {"SXI-CATM1ATT-001", new Tuple<CellType, String, List<String>, TimeSpan>(CellType.HE910, "iot0119.com.attz", new List<String> { "", "ims", "sos", "attm2mglobal","",""},new TimeSpan(0,10,0)) },
                {"SXI-CATM1WW-001", new Tuple<CellType, String, List<String>, TimeSpan>(CellType.HE910, "m2m.tele2.com", new List<String> { "", "ims", "sos", "attm2mglobal","",""},new TimeSpan(0,10,0)) },
                {"SXI-LTE-001", new Tuple<CellType, String, List<String>, TimeSpan>(CellType.LTEModem, "vzwinternet", new List<String> { "", "vzwadmin", "vzwinternet", "vzwapp", "vzw800","vzwclass6"},new TimeSpan(0,5,0)) },
                {"SXI-GSM-001", new Tuple<CellType, String, List<String>, TimeSpan>(CellType.HE910, "em", new List<String> { "", "ims", "sos", "attm2mglobal","",""},new TimeSpan(0,5,0))} };
            WirelessBackboneOptions = new Dictionary<string, int> {
                {"None", 0 },
                { "Modbus",1 },
                {"Ethernet",2 } };

            // PropertyChanged, FileChanged and UpdateHTTPS have no subscribers yet at this point,
            // so the notifications raised by Clear go nowhere.
            Clear();
        }


        public void Clear()
        {
            DHCP = 1;//v44

            DefAddrIPAddress = new IPAddress(0);//v44
            DefGtwyIPAddress = new IPAddress(0);//v44
            DefMaskIPAddress = new IPAddress(new Byte[] { 255, 255, 255, 0 });//v44

            // APN and APNPass are emptied before CellModuleName is set. A blank APNPass lets the
            // module's Item2 default replace it, and APN is then set to "IP" for an HE910 or
            // LTEModem module.
            APN = "";
            APNPass = "";

            // _cellEnab is zeroed directly so that bits left from an earlier module or server mode
            // do not survive.
            _cellEnab = CellType.None;//v55

            UseCellServerMode = false;//v55
            // Picks whatever key FirstOrDefault returns from the table, which runs the full
            // module-selection logic in CellModuleName.
            CellModuleName = CellModuleOptions.Keys.FirstOrDefault();

            CellFWIP = new IPAddress(0);//v55
            CellFWMaskIP = new IPAddress(new Byte[] { 255, 255, 255, 0 });//v55

            HE = 0; //v55

            BackboneMode = 1;//v55
            BackboneFlags = 0;//v55

            BackboneIPAddress = new IPAddress(0);//v55
            BackboneSubnetMask = new IPAddress(0);//v55
            BackboneGW = new IPAddress(0);//v55

            SMS = 0;//v55

            EthernetFlags = 0; //v55

            LinkRet = 2;//v55
            LinkDel = 60000;//v55
            LinkMax = 120000; //v55
            CSQRetry = 0;//v55
            CSQBackOff = 0;//v55
            CExch = 0;//v55

            CSRvwd = 0;//v55

            // These setters mark GPRSUsernameSet and GPRSPasswordSet as true, so the flags must be
            // reset afterwards, below, or a cleared object would report 2.0 features.
            GPRSUsername = "";//v55
            GPRSPassword = "";//v55

            CSFlags = (uint)CSFlagParameters.None; //v55
            CellModemKeepAlive = 0;
            CloseServerAndEmitStatus = 0;

            GPRSUsernameSet = false;
            GPRSPasswordSet = false;
            GPRSPasswordPresent = false;
            GPRSUsernamePresent = false;
        }
        /// <summary>
        /// Name, CellType, APN
        /// </summary>
        public Dictionary<String, Tuple<CellType, String, List<String>, TimeSpan>> CellModuleOptions
        {
            get
            {
                return _cellModuleOptions;
            }
            set
            {
                _cellModuleOptions = value;
                OnPropertyChanged("CellModuleOptions");
            }
        }

        public String CellModuleName
        {
            get
            {
                return _cellModuleName;
            }
            set
            {
                // An unknown module name is ignored: nothing changes and no notification is
                // raised.
                if (CellModuleOptions.ContainsKey(value))
                {
                    _cellModuleName = value;
                    // APNPass is replaced only when it is blank or equals some module's Item2
                    // default. A custom value typed by the user therefore survives a change of
                    // module, while a value left from another module's default is swapped for the
                    // new one.
                    if (String.IsNullOrWhiteSpace(APNPass) ||
                        CellModuleOptions.Values.Cast<Tuple<CellType, String, List<String>, TimeSpan>>().Select(x => { return x.Item2; }).ToList().Contains(APNPass))
                    {
                        APNPass = CellModuleOptions[value].Item2;
                    }
                    bool httpsSupported = true;
                    // The switch keeps HE910 and LTEModem exclusive. A module whose Item1 is
                    // neither clears both bits, empties APN and reports HTTPS as unsupported.
                    switch (CellModuleOptions[value].Item1)
                    {
                        case CellType.HE910:
                            _cellEnab |= CellType.HE910;
                            _cellEnab &= ~CellType.LTEModem;
                            APN = "IP";
                            break;
                        case CellType.LTEModem:
                            _cellEnab &= ~CellType.HE910;
                            _cellEnab |= CellType.LTEModem;
                            APN = "IP";
                            break;
                        default:
                            _cellEnab &= ~CellType.HE910;
                            _cellEnab &= ~CellType.LTEModem;
                            APN = "";
                            httpsSupported = false;
                            break;
                    }

                    // Item4 is the module's minimum cell push interval, for example ten minutes
                    // for the first table entry and five for the last two.
                    HTTPPush.MinCellPushInterval = CellModuleOptions[value].Item4;
                    // Invoked only when a caller has assigned UpdateHTTPS, so nothing is invoked
                    // during construction.
                    UpdateHTTPS?.Invoke(httpsSupported);
                    OnPropertyChanged("CellModuleSupportsHTTPS");
                    OnPropertyChanged("CellModuleSupportsSMS");
                    OnPropertyChanged("CellModuleName");
                }
            }
        }

        public bool CellModuleSupportsHTTPS
        {
            get
            {
                // This reads the module bits, so it matches the httpsSupported value sent to
                // UpdateHTTPS for every shown module type.
                return _cellEnab.HasFlag(CellType.HE910) || _cellEnab.HasFlag(CellType.LTEModem);
            }
        }

        public bool CellModuleSupportsSMS
        {
            get
            {
                // True only for this one exact module key, whatever its CellType.
                return _cellModuleName == "SXI-LTE-001";
            }
        }
        #endregion

        #region DPU2 props


        protected Boolean MaintLoadedFromFile { get { return true; } }

        /// <summary>
        /// The ...Present flags are public and assigned from outside. The ...Set flags turn true
        /// when a non-null value is assigned. All four feed the firmware members at the end of the
        /// class.
        /// </summary>
        public bool GPRSUsernamePresent { get; set; }
        protected bool GPRSUsernameSet { get; set; }

        public String GPRSUsername
        {
            get
            {
                return _GPRSUsername;
            }
            set
            {
                // Null keeps the old value but still raises the change. Any other value is cut to
                // 30 characters and marks the username as set.
                if (value != null)
                {
                    _GPRSUsername = new String(value.Take(30).ToArray());
                    GPRSUsernameSet = true;
                }
                OnPropertyChanged("GPRSUsername");
            }
        }


        public bool GPRSPasswordPresent { get; set; }
        protected bool GPRSPasswordSet { get; set; }

        public String GPRSPassword
        {
            get
            {
                return _GPRSPassword;
            }
            set
            {
                // Same rule as GPRSUsername: null is ignored, longer input keeps its first 30
                // characters, and the password is marked as set.
                if (value != null)
                {
                    _GPRSPassword = new String(value.Take(30).ToArray());
                    GPRSPasswordSet = true;
                }
                OnPropertyChanged("GPRSPassword");
            }
        }




        public int LinkRet
        {
            get
            {
                return _LinkRet;
            }
            set
            {
                // Negative input keeps the previous value. The clamp then applies to whatever is
                // stored, so 15 becomes 10 and -1 leaves an existing value, capped at 10.
                if (value >= 0)
                {
                    _LinkRet = value;
                }
                if (_LinkRet > 10)
                {
                    _LinkRet = 10;
                }
                OnPropertyChanged("LinkRet");
            }
        }

        public int LinkDel
        {
            get
            {
                return _LinkDel;
            }
            set
            {
                // Negative input is ignored. Both the integer and the TimeSpan view are announced
                // because they share _LinkDel.
                if (value >= 0)
                {
                    _LinkDel = value;
                }
                OnPropertyChanged("LinkDel");
                OnPropertyChanged("LinkDelTimeSpan");
            }
        }

        public TimeSpan LinkDelTimeSpan
        {
            get
            {
                int val = 10000;//Default value is 10 seconds.
                // A stored value of zero reads as 10 seconds: LinkDel 0 gives 10000 ms, while
                // LinkDel 2500 gives 2.5 s.
                if (LinkDel > 0)
                {
                    val = _LinkDel;
                }
                return new TimeSpan(val * TimeSpan.TicksPerMillisecond);
            }
            set
            {
                // The sign is dropped and fractional milliseconds are cut, so 1.5 s and -1.5 s
                // both store 1500.
                LinkDel = (int)Math.Truncate(Math.Abs(value.TotalMilliseconds));
            }
        }

        public int LinkMax
        {
            get
            {
                return _LinkMax;
            }
            set
            {
                if (value >= 0)
                {
                    _LinkMax = value;
                }
                OnPropertyChanged("LinkMax");
                OnPropertyChanged("LinkMaxTimeSpan");
            }
        }

        public TimeSpan LinkMaxTimeSpan
        {
            get
            {
                int val = 15;//Default value is 15 milliseconds
                // Zero reads as 15 milliseconds. Clear stores 120000, which reads as 2 minutes.
                if (LinkMax > 0)
                {
                    val = _LinkMax;
                }
                return new TimeSpan(val * TimeSpan.TicksPerMillisecond);
            }
            set
            {
                // Same conversion as LinkDelTimeSpan: absolute value, truncated to whole
                // milliseconds.
                LinkMax = (int)Math.Truncate(Math.Abs(value.TotalMilliseconds));
            }
        }

        /// <summary>
        /// The cellular modem timeout.
        /// </summary>
        public int CSQRetry
        {
            get
            {
                // A stored 0 reads back as 5, so after Clear this getter returns 5 even though 0
                // was assigned.
                int val = 5;
                if (_CSQRetry > 0)
                {
                    val = _CSQRetry;  //Units are seconds
                }
                return val;
            }
            set
            {
                if (value >= 0)
                {
                    _CSQRetry = value;
                }
                OnPropertyChanged("CSQRetry");
            }
        }

        /// <summary>
        /// The backoff time in milliseconds
        /// </summary>
        public int CSQBackOff
        {
            get
            {
                return _CSQBackOff;
            }
            set
            {
                // Negative input is ignored. The TimeSpan view is announced too because it reads
                // the same field.
                if (value >= 0)
                {
                    _CSQBackOff = value;
                }
                OnPropertyChanged("CSQBackOff");
                OnPropertyChanged("CSQBackOffTimeSpan");
            }
        }

        /// <summary>
        /// The CSQR value as a TimeSpan.
        /// </summary>
        public TimeSpan CSQBackOffTimeSpan
        {
            get
            {
                int val = 10000;//Default value is 10 seconds.
                // Zero reads as 10 seconds, so after Clear CSQBackOff is 0 while
                // CSQBackOffTimeSpan is 10 s.
                if (_CSQBackOff > 0)
                {
                    val = _CSQBackOff;
                }
                return new TimeSpan(val * TimeSpan.TicksPerMillisecond);
            }
            set
            {
                // The value is written to the field directly with a floor of 2100 ms: 1 s stores
                // 2100 and 5 s stores 5000.
                _CSQBackOff = (int)Math.Max(Math.Truncate(Math.Abs(value.TotalMilliseconds)), 2100);
                OnPropertyChanged("CSQBackOffTimeSpan");
                OnPropertyChanged("CSQBackOff");
            }
        }

        /// <summary>
        /// The CSQR value.
        /// </summary>
        public int CSRvwd
        {
            get
            {
                return _CSRvwd;
            }
            set
            {
                // Values outside 0 to 600000 are ignored, yet the change is still raised.
                if (value >= 0 && value <= 600000)//600000 is 10 minutes
                {
                    _CSRvwd = value;
                }
                OnPropertyChanged("CSRvwd");
                OnPropertyChanged("CSRvwdTimeSpan");
            }
        }

        public UInt32 CSFlags
        {
            get
            {
                return (UInt32)_CSFlags;
            }
            set
            {
                CSFlagParameters tempFlags = CSFlagParameters.None;
                // The number is formatted as an invariant decimal string and parsed back into the
                // enum. The field is replaced and the change raised only when the parse succeeds.
                if (Enum.TryParse<CSFlagParameters>(value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat), out tempFlags))
                {
                    _CSFlags = tempFlags;
                    OnPropertyChanged("CSFlags");
                }
            }
        }

        public int CellModemKeepAlive
        {
            get
            {
                return _CellModemKeepAlive;
            }
            set
            {
                _CellModemKeepAlive = value;
                OnPropertyChanged("CellModemKeepAlive");
            }
        }

        /// <summary>
        /// In DXM 2.0 this represents the total time for a cell modem to connect even if 
        /// the cell modem is configured for the fastest setting.  This is only implemented in Server mode AND 
        /// is ignored if set to 0.  It sould be either 0 or greater than 100 milliseconds.  
        /// </summary>
        public int CloseServerAndEmitStatus
        {
            get
            {
                return _CSRVE;
            }
            set
            {
                // No range check is applied, and the TimeSpan view is announced alongside.
                _CSRVE = value;
                OnPropertyChanged("CloseServerAndEmitStatus");
                OnPropertyChanged("CloseServerAndEmitStatusTimeSpan");
            }
        }

        public TimeSpan CloseServerAndEmitStatusTimeSpan
        {
            get
            {
                return new TimeSpan(_CSRVE * TimeSpan.TicksPerMillisecond);
            }
            set
            {
                // Fractional milliseconds are cut. Convert.ToInt32 throws OverflowException when
                // the result falls outside the Int32 range.
                double val = Math.Truncate(value.TotalMilliseconds);
                CloseServerAndEmitStatus = Convert.ToInt32(val);
            }
        }

        /// <summary>
        /// The Cellular Modem exchange window value as a TimeSpan.
        /// </summary>
        public TimeSpan CSRvwdTimeSpan
        {
            get
            {
                int val = 10000;//Default value is 10 seconds.
                // Zero reads as 10 seconds. A stored 3000 reads as 3 s.
                if (_CSRvwd > 0)
                {
                    val = _CSRvwd;
                }
                return new TimeSpan(val * TimeSpan.TicksPerMillisecond);
            }
            set
            {
                // Writes the field directly as an absolute, truncated millisecond count.
                _CSRvwd = (int)Math.Truncate(Math.Abs(value.TotalMilliseconds));
                OnPropertyChanged("CSRvwdTimeSpan");
                OnPropertyChanged("CSRvwd");
            }
        }

        public int CExch
        {
            get
            {
                return _CExch;
            }
            set
            {
                // CExch is counted in seconds, unlike the millisecond properties around it. Values
                // outside 0 to 6000 are ignored.
                if (value >= 0 && value <= 6000)//6000seconds is 100 minutes
                {
                    _CExch = value;
                }
                OnPropertyChanged("CExch");
                OnPropertyChanged("CExchTimeSpan");
            }
        }

        public TimeSpan CExchTimeSpan
        {
            get
            {
                // Zero reads as 10 seconds. Here the stored number is already in seconds, so a
                // stored 30 reads as 30 s.
                int val = 10;//Default value is 10 seconds.
                if (_CExch > 0)
                {
                    val = _CExch;
                }
                return new TimeSpan(val * TimeSpan.TicksPerSecond);
            }
            set
            {
                // Stores whole seconds: 90.7 s becomes 90.
                _CExch = (int)Math.Truncate(Math.Abs(value.TotalSeconds));
                OnPropertyChanged("CExchTimeSpan");
                OnPropertyChanged("CExch");
            }
        }


        public String DefAddr
        {
            get
            {
                return _defAddr.ToString();
            }
            set
            {
                // Blank or unparsable text leaves the address unchanged and raises nothing. Valid
                // text also announces the IPAddress view.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IPAddress value2 = new IPAddress(0);
                    bool test = IPAddress.TryParse(value, out value2);
                    if (test)
                    {
                        _defAddr = value2;
                        OnPropertyChanged("DefAddr");
                        OnPropertyChanged("DefAddrIPAddress");
                    }
                }
            }
        }

        public String DefMask
        {
            get
            {
                return _defMask.ToString();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IPAddress value2 = new IPAddress(0);
                    bool test = IPAddress.TryParse(value, out value2);
                    if (test)
                    {
                        _defMask = value2;
                        OnPropertyChanged("DefMask");
                        OnPropertyChanged("DefMaskIPAddress");
                    }
                }
            }
        }

        public String DefGtwy
        {
            get
            {
                return _defGtwy.ToString();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IPAddress value2 = new IPAddress(0);
                    bool test = IPAddress.TryParse(value, out value2);
                    if (test)
                    {
                        _defGtwy = value2;
                        OnPropertyChanged("DefGtwy");
                        OnPropertyChanged("DefGtwyIPAddress");
                    }
                }
            }
        }

        public int DHCP
        {
            get
            {
                return _dhcp;
            }
            set
            {
                // Normalised to a 0/1 switch: 5 stores 1, while 0 and -3 store 0.
                if (value > 0)
                {
                    _dhcp = 1;
                }
                else
                {
                    _dhcp = 0;
                }
                OnPropertyChanged("DHCP");
            }
        }
        #endregion

        #region These properties are designed to be bound to by WPF/UWA with OneWayToSource/TwoWay modes...Ie to be used when only the IPAddress type is availabe.
        /// <summary>
        /// These setters store the given object as-is and announce both the string and the
        /// IPAddress property names.
        /// </summary>
        public IPAddress DefAddrIPAddress
        {
            get
            {
                return _defAddr;
            }
            set
            {
                _defAddr = value;
                OnPropertyChanged("DefAddr");
                OnPropertyChanged("DefAddrIPAddress");
            }
        }

        public IPAddress DefGtwyIPAddress
        {
            get
            {
                return _defGtwy;
            }
            set
            {
                _defGtwy = value;
                OnPropertyChanged("DefGtwy");
                OnPropertyChanged("DefGtwyIPAddress");
            }
        }

        public IPAddress DefMaskIPAddress
        {
            get
            {
                return _defMask;
            }
            set
            {
                _defMask = value;
                OnPropertyChanged("DefMask");
                OnPropertyChanged("DefMaskIPAddress");
            }
        }
        #endregion
        #endregion Fields

        #region v55+
        /// <summary>
        /// Callback set by the owner. CellModuleName calls it with whether the chosen module
        /// supports HTTPS.
        /// </summary>
        public Action<bool> UpdateHTTPS { get; set; }
        bool LTEModemInUse => _cellEnab.HasFlag(CellType.LTEModem);

        public bool UseCellServerMode
        {
            get
            {
                Boolean ret = _cellEnab.HasFlag(CellType.ServerMode);
                return ret;
            }
            set
            {
                // Only the ServerMode bit changes, and the module bits set by CellModuleName are
                // left alone.
                if (value == true)
                {
                    _cellEnab |= CellType.ServerMode;
                }
                else
                {
                    _cellEnab = _cellEnab & ~CellType.ServerMode;
                }
                OnPropertyChanged("UseCellServerMode");
            }
        }

        public string CellFW
        {
            get
            {
                return _cellFW.ToString();
            }
            set
            {
                // Blank text is ignored, but non-blank text that fails to parse resets the address
                // to 0.0.0.0. DefAddr keeps its old value in that case.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IPAddress value2 = new IPAddress(0);
                    bool test = IPAddress.TryParse(value, out value2);
                    if (test)
                    {
                        CellFWIP = value2;
                    }
                    else
                    {
                        CellFWIP = new IPAddress(0);
                    }
                }
            }
        }

        public string CellFWMask
        {
            get
            {
                return _cellFWMask.ToString();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    IPAddress value2 = new IPAddress(0);
                    bool test = IPAddress.TryParse(value, out value2);
                    if (test)
                    {
                        CellFWMaskIP = value2;
                    }
                    else
                    {
                        CellFWMaskIP = new IPAddress(0);
                    }
                }
            }
        }

        public string APN
        {
            get
            {
                return _apn;
            }
            set
            {
                // Null or text of 100 characters or more keeps the old APN, though the change is
                // still raised.
                if (value != null && value.Length < 100)
                {
                    _apn = value;
                }
                OnPropertyChanged("APN");
            }
        }

        public string APNPass
        {
            get
            {
                return _apnPass;
            }
            set
            {
                if (value != null && value.Length < 100)
                {
                    _apnPass = value;
                }
                OnPropertyChanged("APNPass");
            }
        }

        public IPAddress CellFWIP
        {
            get
            {
                return _cellFW;
            }
            set
            {
                _cellFW = value;
                OnPropertyChanged("CellFWIP");
            }
        }

        public IPAddress CellFWMaskIP
        {
            get
            {
                return _cellFWMask;
            }
            set
            {
                _cellFWMask = value;
                OnPropertyChanged("CellFWMaskIP");
            }
        }

        public Dictionary<String, int> WirelessBackboneOptions
        {
            get
            {
                return _wirelessBackboneOptions;
            }
            set
            {
                _wirelessBackboneOptions = value;
                OnPropertyChanged("WirelessBackboneOptions");
            }
        }

        public int HE
        {
            get
            {
                return _he;
            }
            set
            {
                // Only values found in WirelessBackboneOptions are kept, and anything else becomes
                // 0. With the default table, 2 stays 2 and 7 becomes 0.
                if (WirelessBackboneOptions.Values.Contains(value))
                {
                    _he = value;
                }
                else
                {
                    _he = 0;
                }
                OnPropertyChanged("HE");
                OnPropertyChanged("HEDescription");
            }
        }

        public string HEDescription
        {
            get
            {
                // Reverse lookup by value. It returns the first matching name, or "Unknown" when
                // HE holds a value absent from the table.
                foreach (KeyValuePair<string, int> option in WirelessBackboneOptions)
                {
                    if (option.Value == _he)
                    {
                        return option.Key;
                    }
                }
                return "Unknown";
            }
            set
            {
                // A known name sets HE through its setter. An unknown name falls back to the
                // table's first value, or to 0 for an empty table.
                if (WirelessBackboneOptions.Keys.Contains(value))
                {
                    HE = WirelessBackboneOptions[value];
                }
                else
                {
                    if (WirelessBackboneOptions.Values.Count > 0)
                    {
                        HE = WirelessBackboneOptions.Values.First();
                    }
                    else
                    {
                        HE = 0;
                    }
                }
            }
        }

        public uint BackboneMode
        {
            get
            {
                return _backboneMode;
            }
            set
            {
                _backboneMode = value;
                OnPropertyChanged("BackboneMode");
            }
        }

        public uint BackboneFlags
        {
            get
            {
                return _backboneFlags;
            }
            set
            {
                _backboneFlags = value;
                OnPropertyChanged("BackboneFlags");
            }
        }

        public IPAddress BackboneIPAddress
        {
            get
            {
                return _backboneIPAddress;
            }
            set
            {
                _backboneIPAddress = value;
                OnPropertyChanged("BackboneIPAddress");
            }
        }

        public IPAddress BackboneSubnetMask
        {
            get
            {
                return _backboneSubnetMask;
            }
            set
            {
                _backboneSubnetMask = value;
                OnPropertyChanged("BackboneSubnetMask");
            }
        }

        public IPAddress BackboneGW
        {
            get
            {
                return _backboneGW;
            }
            set
            {
                _backboneGW = value;
                OnPropertyChanged("BackboneGW");
            }
        }

        public int SMS
        {
            get
            {
                return _sms;
            }
            set
            {
                _sms = value;
                OnPropertyChanged("SMS");
            }
        }

        public int EthernetFlags
        {
            get
            {
                return _ethernetFlags;
            }
            set
            {
                _ethernetFlags = value;
                OnPropertyChanged("EthernetFlags");
            }
        }
        #endregion

        #region implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills the name when it is omitted, but the setters above pass names
        /// explicitly. FileChanged follows every notification.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            //Make sure to notify the system for any changed in the DeviceEntry
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            this.OnFileChanged(null);
        }
        #endregion

        #region Implement IFileChanged
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion

        #region Implement IMinFirmwareVersion
        public System.Version MinFirmwareVersion
        {
            get
            {
                System.Version ret = new Version("1.0.0");
                // MaintLoadedFromFile returns true, so this getter returns 2.0.0 in every case and
                // the other conditions do not affect the result.
                if (MaintLoadedFromFile || LTEModemInUse || GPRSPasswordPresent || GPRSPasswordSet || GPRSUsernameSet || GPRSUsernamePresent)
                {
                    ret = new System.Version("2.0.0");
                }
                return ret;
            }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                // GPRS username or password use outranks the element reason. Because
                // MaintLoadedFromFile is true, the Value reason is never reached.
                if (GPRSPasswordPresent || GPRSPasswordSet || GPRSUsernameSet || GPRSUsernamePresent)
                {
                    return FirmwareNotification.Reason.Attribute;
                }
                if (MaintLoadedFromFile)
                {
                    return FirmwareNotification.Reason.Element;
                }
                return FirmwareNotification.Reason.Value;
            }
        }

        public List<string> Verbiage
        {
            get
            {
                List<String> verb = new List<String>();
                // Since MaintLoadedFromFile is true, the network line is always added, so the list
                // is never empty and the 1.0 message is not reached.
                if (MaintLoadedFromFile)
                {
                    verb.Add("Settings->Network->Network Parameters ethernet and cell only supported in 2.0");
                }
                if (GPRSPasswordPresent || GPRSPasswordSet || GPRSUsernameSet || GPRSUsernamePresent)
                {
                    verb.Add("GPRSUsername and  GPRSPassword attributes only supported in 2.0.");
                }

                if (LTEModemInUse)
                {
                    verb.Add("LTE Modem only supported in 2.0.");
                }
                if (verb.Count == 0)
                {//We are in 1.0...
                    verb.Add("Fully supported since 1.0");
                }

                return verb;
            }
        }

        public List<DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                // Lists every DXMPrefix value, so no part number is excluded.
                List<DXMPrefix> ret = new List<DXMPrefix>();
                ret.AddRange(Enum.GetValues(typeof(DXMPrefix)) as DXMPrefix[]);
                return ret;
            }
        }
        #endregion
    }
}
