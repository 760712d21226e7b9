/*
 * Models one local register of a DXM configuration as a bindable object. Each setter normalizes
 * its input, stores it in a private field and raises PropertyChanged, which in turn raises
 * FileChanged unless the instance is a VirtualRegister. Several properties are views over shared
 * state. The SD log choice, push timing and offset-before-scale options are bits of one LogValue
 * field, the three MQTT switches are bits of IoT, and the web permission drives the CloudIO flag
 * that LogFiles reports as its HTTP bit. Integer and string setters parse into enums so file
 * values round-trip, and the firmware members derive a minimum version and reasons from the tag
 * and offset settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// ID 0 is treated as the empty 'None' register throughout: its Name, Tag and Units setters
    /// always store an empty string, and DataStoreName reports "None" for it.
    /// </summary>
    public class LocalRegister : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        /// <summary>
        /// Backing fields for Tag, the two group values and IoT; the remaining backing fields are
        /// declared after the PropertyChanged event.
        /// </summary>
        private string _Tag;
        private uint _groupDecimal;
        private uint _iotGroupDecimal;
        private IoTValue _iot;

        // default new register
        public static readonly int NAMELENGTH = MainFile.MAX_NAME_LENGTH;
        /// <summary>
        /// Shared instance with ID 0. Because its ID is 0, the Name, Tag and Units setters store
        /// empty strings whatever the initializer passes. Each initializer assignment goes through
        /// the normal setters and their notifications.
        /// </summary>
        public static LocalRegister DefaultRegister { get; } = new LocalRegister(0, "None")
        {
            LCDPerms = (int)Perms.None,
            WebPerms = (int)Perms.None,
            Signed = false,
            ServerTimeOut = 0.0,
            DefaultValue = 0.0,
            Units = "None",
            ScaleTypeEnum = ScaleOperation.None,
            ScaleValue = 0.0,
            ScaleOffset = 0.0,
            NumType = "",
            Counter = 0,
            ProtocolConvEnum = ProtocolIO.None,
            LogFiles = 0,
            Tag = string.Empty,
            GroupDecimal = 0,
            IoTGroupDecimal = 0,
            IoT = IoTValue.None
        };

        // instantiation
        public LocalRegister(int id, string name = "", bool isFloat = false)
        {
            // ID and IsFloat are assigned before Clear because Clear's setters read them: Name,
            // Tag and Units blank themselves when ID is 0, and Signed forces signed when IsFloat
            // is true.
            ID = id;
            IsFloat = isFloat;
            Clear();
            // Name is applied after Clear, which blanks it; for ID 0 this still yields an empty
            // name.
            Name = name;
        }

        /// <summary>
        /// Resets every editable setting through the public setters, so each assignment raises
        /// PropertyChanged and FileChanged. ID, IsFloat and TagAttributePresent are not touched.
        /// Counter = 0 ends as the 100 ms interval, and LogFiles = 0 clears the SD log, push and
        /// offset-before-scale bits and sets CloudIO to 0.
        /// </summary>
        public void Clear()
        {
            Name = "";
            LCDPerms = (int)Perms.None;
            WebPerms = (int)Perms.None;
            Signed = false;
            ServerTimeOut = 0.0;
            DefaultValue = 0.0;
            Units = "None";
            ScaleTypeEnum = ScaleOperation.None;
            ScaleValue = 0.0;
            ScaleOffset = 0.0;
            NumType = "";
            Counter = 0;
            ProtocolConvEnum = ProtocolIO.None;
            LogFiles = 0;
            Tag = string.Empty;
            GroupDecimal = 0;
            IoTGroupDecimal = 0;
            IoT = IoTValue.None;
        }

        /// <summary>
        /// Was a Tag attribute explicitly present in the parsed XML for this register?
        /// This lets us know that an empty tag is different from one which is missing entirely and defaults to empty.
        /// Empty tags are desirable configuration, and thus should be written back out, while
        /// missing tags should not, so that we don't unintentionally force higher firmmware versions
        /// if the user makes any other change.
        /// </summary>
        public bool TagAttributePresent { get; set; }


        // properties
        public string Name
        {
            get { return _name; }
            set
            {
                if (ID == 0)
                {
                    _name = string.Empty;  // zero is the 'None' register
                }
                else
                {
                    // Non-null input must pass the legal-character check or an exception is
                    // thrown; it is then round-tripped through DXMConfigUtilities.StringEncoding
                    // and cut to NAMELENGTH. Null stores an empty string.
                    if (value != null)
                    {
                        if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                            throw new Exception("Invalid characters in name.");

                        // The cut counts characters of the decoded string, unlike Units, which
                        // cuts the encoded bytes before decoding.
                        var b = DXMConfigUtilities.StringEncoding.GetBytes(value);
                        _name = new string(DXMConfigUtilities.StringEncoding.GetString(b).Take(NAMELENGTH).ToArray());
                    }
                    else
                        _name = string.Empty;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Name used for storage: "None" for register 0, otherwise the stored name, which may be
        /// empty.
        /// </summary>
        public string DataStoreName
        {
            get
            {
                if (ID == 0)
                    return "None";
                return _name;
            }
        }

        /// <summary>
        /// Same validation, round-trip and NAMELENGTH character cut as Name. A non-blank Tag raises
        /// MinFirmwareVersion to 2.0.0, and a blank or whitespace-only one does not count towards
        /// InUse.
        /// </summary>
        public string Tag
        {
            get { return _Tag; }
            set
            {
                if (ID == 0)
                {
                    _Tag = string.Empty;  // zero is the 'None' register
                }
                else
                {
                    if (value != null)
                    {
                        if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                            throw new Exception("Invalid characters in name.");

                        var b = DXMConfigUtilities.StringEncoding.GetBytes(value);
                        _Tag = new string(DXMConfigUtilities.StringEncoding.GetString(b).Take(NAMELENGTH).ToArray());
                    }
                    else
                        _Tag = string.Empty;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as given with no range check; a nonzero value makes InUse true.
        /// </summary>
        public uint GroupDecimal
        {
            get { return _groupDecimal; }
            set
            {
                _groupDecimal = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as given; unlike GroupDecimal it is not part of the InUse test.
        /// </summary>
        public uint IoTGroupDecimal
        {
            get { return _iotGroupDecimal; }
            set
            {
                _iotGroupDecimal = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also notifies the three MQTT switch properties, since each of them reads a single bit of
        /// this value.
        /// </summary>
        public IoTValue IoT
        {
            get { return _iot; }
            set
            {
                _iot = value;
                OnPropertyChanged();
                OnPropertyChanged("PushMQTT");
                OnPropertyChanged("ScaleOffsetMQTT");
                OnPropertyChanged("PublishOnChangeMQTT");
            }
        }

        /// <summary>
        /// Reads and edits only the Enabled bit and leaves the other bits as they are. The write
        /// goes through the IoT setter, which raises the related notifications as well. Example:
        /// IoT = 0b110 followed by PushMQTT = true gives 0b111.
        /// </summary>
        public bool PushMQTT
        {
            get
            {
                return (IoT & IoTValue.Enabled) > 0;
            }
            set
            {
                if (value)
                {
                    IoT |= IoTValue.Enabled;
                }
                else
                {
                    IoT &= ~IoTValue.Enabled;
                }
                OnPropertyChanged();
                OnPropertyChanged("IoT");
            }
        }

        /// <summary>
        /// Same pattern as PushMQTT on the UseScaleOffset bit (0b010).
        /// </summary>
        public bool ScaleOffsetMQTT
        {
            get
            {
                return (IoT & IoTValue.UseScaleOffset) > 0;
            }
            set
            {
                if (value)
                {
                    IoT |= IoTValue.UseScaleOffset;
                }
                else
                {
                    IoT &= ~IoTValue.UseScaleOffset;
                }
                OnPropertyChanged();
                OnPropertyChanged("IoT");
            }
        }

        /// <summary>
        /// Same pattern as PushMQTT on the PublishOnChange bit (0b100).
        /// </summary>
        public bool PublishOnChangeMQTT
        {
            get
            {
                return (IoT & IoTValue.PublishOnChange) > 0;
            }
            set
            {
                if (value)
                {
                    IoT |= IoTValue.PublishOnChange;
                }
                else
                {
                    IoT &= ~IoTValue.PublishOnChange;
                }
                OnPropertyChanged();
                OnPropertyChanged("IoT");
            }
        }

        /// <summary>
        /// Fixed at construction; 0 marks the 'None' register.
        /// </summary>
        public int ID { get; }

        /// <summary>
        /// Integer view of LCDPermsEnum, using the Perms values 0 to 3. The number is turned into
        /// text and parsed back as a Perms, so it passes through the enum setter and its Write
        /// rule. For example, 3 becomes Read_Write and 2 becomes None.
        /// </summary>
        public int LCDPerms
        {
            get { return (int)_LCDPerms; }
            set
            {
                Perms enumValue = Perms.None;
                if (Enum.TryParse<Perms>(value.ToString(CultureInfo.InvariantCulture.NumberFormat), out enumValue))
                {
                    LCDPermsEnum = enumValue;
                }
                else
                {
                    LCDPermsEnum = Perms.None;
                }
            }
        }

        public Perms LCDPermsEnum
        {
            get
            {
                return _LCDPerms;
            }
            set
            {
                // The LCD setting never keeps Write alone: Write is stored as None, so LCDPerms
                // set to 2 reads back 0. Read and Read_Write are kept.
                if (value == Perms.Write)
                {
                    value = Perms.None;
                }

                _LCDPerms = value;
                OnPropertyChanged();
                OnPropertyChanged("LCDPerms");
            }
        }

        /// <summary>
        /// Integer view of WebPermsEnum, parsed the same way as LCDPerms; here Write is kept.
        /// </summary>
        public int WebPerms
        {
            get { return (int)_webPerms; }
            set
            {
                Perms enumValue = Perms.None;
                if (Enum.TryParse<Perms>(value.ToString(CultureInfo.InvariantCulture.NumberFormat), out enumValue))
                {
                    WebPermsEnum = enumValue;
                }
                else
                {
                    WebPermsEnum = Perms.None;
                }
            }
        }

        public Perms WebPermsEnum
        {
            get
            {
                return _webPerms;
            }
            set
            {
                // Any web permission other than None turns CloudIO on, and None turns it off. This
                // overwrites a CloudIO value set earlier by the LogFiles setter, so whichever of
                // the two setters runs last decides whether LogFiles reports the HTTP bit.
                if (value == Perms.None)
                    CloudIO = 0;
                else
                    CloudIO = 1;
                _webPerms = value;
                OnPropertyChanged();
                OnPropertyChanged("WebPerms");
            }
        }

        /// <summary>
        /// Reports a single push mode taken from _currentLog. If both push bits are set,
        /// PushAtBootTime is reported because it is checked first.
        /// </summary>
        public LogValue CyclicPush
        {
            get
            {
                var returnVal = LogValue.None;

                if (_currentLog.HasFlag(LogValue.PushAtBootTime))
                {
                    returnVal = LogValue.PushAtBootTime;
                }
                else if (_currentLog.HasFlag(LogValue.PushAtUTCZero))
                {
                    returnVal = LogValue.PushAtUTCZero;
                }

                return returnVal;
            }

            set
            {
                // remove the flags and then set them per desired value
                _currentLog &= ~LogValue.PushAtBootTime;
                _currentLog &= ~LogValue.PushAtUTCZero;

                // Any value other than the two push modes, including None or a combined flag
                // value, leaves both push bits clear. The SD log and offset bits are untouched.
                if (value == LogValue.PushAtUTCZero)
                {
                    _currentLog |= LogValue.PushAtUTCZero;
                }
                else if (value == LogValue.PushAtBootTime)
                {
                    _currentLog |= LogValue.PushAtBootTime;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Consolidated method to set the webportal perms, the cyclic push, and the write from the cloud value <br/>
        /// Should be easier to maintain parity with the UI this way
        /// </summary>
        public CyclicPushAndPerms CloudSettings
        {
            // Combines WebPermsEnum and CyclicPush into one choice. Push modes are reported only
            // alongside Read or Read_Write; with Write alone any push bits are ignored and Write
            // is returned. Example: Read_Write with PushAtUTCZero gives PushAtUTCZero_Write.
            get
            {
                switch (WebPermsEnum)
                {
                    case Perms.Read:
                        switch (CyclicPush)
                        {
                            case LogValue.PushAtBootTime:
                                return CyclicPushAndPerms.PushAtBootTime;
                            case LogValue.PushAtUTCZero:
                                return CyclicPushAndPerms.PushAtUTCZero;
                            case LogValue.None:
                            default:
                                return CyclicPushAndPerms.Read;
                        }
                    case Perms.Write:
                        return CyclicPushAndPerms.Write;
                    case Perms.Read_Write:
                        switch (CyclicPush)
                        {
                            case LogValue.PushAtBootTime:
                                return CyclicPushAndPerms.PushAtBootTime_Write;
                            case LogValue.PushAtUTCZero:
                                return CyclicPushAndPerms.PushAtUTCZero_Write;
                            case LogValue.None:
                            default:
                                return CyclicPushAndPerms.Read_Write;
                        }
                    case Perms.None:
                    default:
                        return CyclicPushAndPerms.None;
                }

            }
            set
            {
                // Each choice sets WebPermsEnum before CyclicPush; the first also sets CloudIO,
                // and the second edits only the push bits. An undefined value changes nothing but
                // still raises the notification.
                switch (value)
                {
                    case CyclicPushAndPerms.None:
                        WebPermsEnum = Perms.None;
                        CyclicPush = LogValue.None;
                        break;
                    case CyclicPushAndPerms.Read:
                        WebPermsEnum = Perms.Read;
                        CyclicPush = LogValue.None;
                        break;
                    case CyclicPushAndPerms.Write:
                        WebPermsEnum = Perms.Write;
                        CyclicPush = LogValue.None;
                        break;
                    case CyclicPushAndPerms.Read_Write:
                        WebPermsEnum = Perms.Read_Write;
                        CyclicPush = LogValue.None;
                        break;
                    case CyclicPushAndPerms.PushAtBootTime:
                        WebPermsEnum = Perms.Read;
                        CyclicPush = LogValue.PushAtBootTime;
                        break;
                    case CyclicPushAndPerms.PushAtBootTime_Write:
                        WebPermsEnum = Perms.Read_Write;
                        CyclicPush = LogValue.PushAtBootTime;
                        break;
                    case CyclicPushAndPerms.PushAtUTCZero:
                        WebPermsEnum = Perms.Read;
                        CyclicPush = LogValue.PushAtUTCZero;
                        break;
                    case CyclicPushAndPerms.PushAtUTCZero_Write:
                        WebPermsEnum = Perms.Read_Write;
                        CyclicPush = LogValue.PushAtUTCZero;
                        break;
                    default:
                        break;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Float registers always report signed. For other registers the value comes from
        /// _signType, which SignTypeIndex also writes, so the two properties share one state and
        /// each setter notifies the other.
        /// </summary>
        public bool Signed
        {
            get
            {
                var returnVal = false;
                if (!IsFloat)
                {
                    returnVal = _signType == SignType.signed;
                }
                else
                {
                    returnVal = true;
                }
                return returnVal;
            }
            set
            {
                if (!IsFloat)
                {   // float numbers are always signed, everything else we respect the signed/unsigned state
                    _signType = value ? SignType.signed : SignType.unsigned;
                }
                else
                {
                    _signType = SignType.signed;
                }
                OnPropertyChanged();
                OnPropertyChanged("SignTypeIndex");
            }
        }

        /// <summary>
        /// Set only in the constructor; it decides whether Signed and SignTypeIndex can be changed.
        /// </summary>
        public bool IsFloat { get; private set; }

        public uint LogFiles
        {
            get
            {
                // no need to construct any new values, just return the current bits set. We don't ever fiddle with then, they're just what they are
                uint retVal = (uint)_currentLog;
                // The HTTP bit comes from CloudIO, not from _currentLog, so it follows
                // WebPermsEnum. Example: Log1 with a web permission of Read gives 0x1 | 0x8 = 0x9,
                // and adding PushAtBootTime gives 0x49.
                if (CloudIO != 0)
                {
                    retVal |= (uint)LogValue.HTTP;
                }
                return retVal;
            }
            // Splits a packed value back into the separate settings. Order matters here. SDLogFile
            // is assigned first because its setter replaces _currentLog and keeps only the HTTP
            // and offset-before-scale bits. Offset-before-scale and the push mode are then applied
            // on top.
            set
            {
                LogValue enumValue = LogValue.None;
                if (Enum.TryParse<LogValue>(value.ToString(CultureInfo.InvariantCulture.NumberFormat), out enumValue))
                {
                    if (enumValue != LogValue.None)
                    {
                        // don't want to remove previous bits unless you need to set SD log off (LogValue.None), in which case just do it
                        if (enumValue.HasFlag(LogValue.Log1))
                        {
                            SDLogFile = LogValue.Log1;
                        }
                        // SDLogFile holds one log choice, so when several Log bits are set the
                        // last check wins: 0x3 ends as Log2 and 0x5 as Log3. When no Log bit is
                        // present, the previous log choice stays, and so do the push bits unless
                        // the value names a push mode.
                        if (enumValue.HasFlag(LogValue.Log2))
                        {
                            SDLogFile = LogValue.Log2;
                        }
                        if (enumValue.HasFlag(LogValue.Log3))
                        {
                            SDLogFile = LogValue.Log3;
                        }
                    }
                    else
                    {
                        SDLogFile = LogValue.None;
                    }

                    // go ahead and assign these too
                    CloudIO = enumValue.HasFlag(LogValue.HTTP) ? 1 : 0;
                    ApplyOffsetBeforeScale = enumValue.HasFlag(LogValue.ApplyOffsetBeforeScale);

                    // If both push bits are set, PushAtUTCZero wins because it is applied last,
                    // while the CyclicPush getter prefers PushAtBootTime. Example: 0x49 gives
                    // Log1, CloudIO 1, no offset-before-scale and PushAtBootTime.
                    if (enumValue.HasFlag(LogValue.PushAtBootTime))
                    {
                        CyclicPush = LogValue.PushAtBootTime;
                    }
                    if (enumValue.HasFlag(LogValue.PushAtUTCZero))
                    {
                        CyclicPush = LogValue.PushAtUTCZero;
                    }
                }
                else
                {
                    // something is wrong so turn all the bits off
                    SDLogFile = LogValue.None;
                    CloudIO = 0;
                    ApplyOffsetBeforeScale = false;
                    CyclicPush = LogValue.None;
                }

                OnPropertyChanged();
                OnPropertyChanged("CyclicPush");
            }
        }

        /// <summary>
        /// Only the three Log bits of _currentLog.
        /// </summary>
        public LogValue SDLogFile
        {
            get { return _currentLog & (LogValue.Log1 | LogValue.Log2 | LogValue.Log3); }
            set
            {
                // keep the cloudIO and OffsetBeforeScale bits so we can add the new value
                var tempbits = _currentLog & (LogValue.HTTP | LogValue.ApplyOffsetBeforeScale);
                // The assigned value replaces _currentLog whole, so push bits are dropped and any
                // extra bits in the value are kept. Example: 0x61 (Log1, offset-before-scale,
                // PushAtBootTime) followed by SDLogFile = Log2 becomes 0x22.
                _currentLog = value;
                _currentLog |= tempbits;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Integer form of ProtocolConvEnum. It is reset to None before parsing, so a failed parse
        /// leaves None. Flag values combine: for example, 3 is EIP_Input | EIP_Output.
        /// </summary>
        public int ProtocolConv
        {
            get { return (int)_protocolConv; }
            set
            {
                ProtocolConvEnum = ProtocolIO.None;

                var enumValue = ProtocolIO.None;
                if (Enum.TryParse<ProtocolIO>(value.ToString(CultureInfo.InvariantCulture.NumberFormat), out enumValue))
                {
                    ProtocolConvEnum = enumValue;
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived type can override it; the setter notifies both the enum and the
        /// integer name.
        /// </summary>
        public virtual ProtocolIO ProtocolConvEnum
        {
            get
            {
                return _protocolConv;
            }
            set
            {
                _protocolConv = value;
                OnPropertyChanged("ProtocolConv");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Zero, negative values and NaN are all stored as 0, and a timeout of 0 makes DefaultValue
        /// read as 0.
        /// </summary>
        public double ServerTimeOut
        {
            get { return _serverTimeout; }
            set
            {
                if (value > 0.0)
                {
                    _serverTimeout = value;
                }
                else
                {
                    _serverTimeout = 0.0;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The stored default is kept but reads as 0 while the timeout is 0. Example: default 5
        /// with timeout 0 reads 0; setting the timeout to 30 makes it read 5 again without
        /// reassigning it.
        /// </summary>
        public double DefaultValue
        {
            get
            {
                var returnVal = _defaultValue;
                if (_serverTimeout <= 0)
                {
                    returnVal = 0;
                }
                return returnVal;
            }
            set
            {
                _defaultValue = value;
                OnPropertyChanged();
            }
        }

        public string Units
        {
            get { return _units; }
            set
            {
                if (ID == 0)
                    _units = string.Empty;
                else
                {
                    if (value != null)
                    {
                        if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                            throw new Exception("Invalid characters in name.");

                        // Unlike Name and Tag, the cut is made on the encoded bytes, keeping at
                        // most NAMELENGTH bytes before decoding. Any casing of "none" is
                        // normalized to "None", which InUse treats as unset.
                        var b = DXMConfigUtilities.StringEncoding.GetBytes(value);
                        var cut = b.Take(NAMELENGTH).ToArray();
                        _units = DXMConfigUtilities.StringEncoding.GetString(cut);
                        if (_units.ToLower() == "none")
                        {
                            _units = "None";
                        }
                    }
                    else
                        _units = string.Empty;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept as 0 or 1: any positive value becomes 1, and zero or negative becomes 0. It is
        /// written by WebPermsEnum and LogFiles and read by LogFiles and InUse.
        /// </summary>
        public int CloudIO
        {
            get
            {
                return _cloudIO;
            }
            set
            {
                if (value > 0)
                {
                    _cloudIO = 1;
                }
                else
                {
                    _cloudIO = 0;
                }
            }
        }

        /// <summary>
        /// True when any setting differs from its cleared state. That covers a name other than
        /// blank or "none", any permission, cloud or log bit, a scale type, a protocol conversion,
        /// units other than "none" in any casing, a non-blank tag, a nonzero timeout or group, or
        /// any IoT bit. Signedness counts only for non-float registers, since floats always report
        /// signed. DefaultValue, scale value and offset, counter and IoT group are not tested.
        /// </summary>
        public bool InUse
        {
            get
            {
                var returnVal = (Name != "" && Name.ToLower() != "none") ||
                                (LCDPerms != (int)Perms.None) ||
                                (WebPerms != (int)Perms.None) ||
                                (CloudIO != 0) ||
                                (LogFiles != 0) ||
                                (_scaleType != ScaleOperation.None) ||
                                (_protocolConv != ProtocolIO.None) ||
                                (Units.ToLower() != "none") ||
                                ((!string.IsNullOrWhiteSpace(_Tag))) ||
                                (_serverTimeout is not 0) ||
                                (GroupDecimal != 0) ||
                                (IoT is not IoTValue.None);
                if (!IsFloat && !returnVal)
                {
                    returnVal = returnVal || Signed;
                }
                return returnVal;
            }
        }

        /// <summary>
        /// Text form for the file: the member name in lowercase, such as "multiply" or "none". The
        /// setter resets to None and then parses case-insensitively, so "Multiply" works, while
        /// blank or unknown text leaves None.
        /// </summary>
        public string ScaleType
        {
            get { return _scaleType.ToString("G").ToLower(); }
            set
            {
                ScaleTypeEnum = ScaleOperation.None;
                ScaleOperation enumValue;
                if (!string.IsNullOrWhiteSpace(value))
                {

                    if (Enum.TryParse(value, true, out enumValue))
                    {
                        ScaleTypeEnum = enumValue;
                    }
                }
            }
        }

        public ScaleOperation ScaleTypeEnum
        {
            get
            {
                return _scaleType;
            }
            set
            {
                _scaleType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The stored value is kept while the scale type is None but reads as 0; choosing a type
        /// makes it visible again.
        /// </summary>
        public double ScaleValue
        {
            get
            {
                var returnVal = 0.0;
                if (_scaleType != ScaleOperation.None)
                {
                    returnVal = _scaleValue;
                }
                return returnVal;
            }
            set
            {
                _scaleValue = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same rule as ScaleValue: it reads as 0 while the scale type is None.
        /// </summary>
        public double ScaleOffset
        {
            get
            {
                var returnVal = 0.0;
                if (_scaleType != ScaleOperation.None)
                {
                    returnVal = _scaleOffset;
                }
                return returnVal;
            }
            set
            {
                _scaleOffset = value;
                OnPropertyChanged();
            }
        }

        public int SignTypeIndex
        {
            get
            {
                // 0 = unsigned, 1 = signed, 2 = 16 bit signed
                if (IsFloat)
                {
                    return 1;
                }
                else
                {
                    if (Signed)
                    {
                        // A signed register with NumType "int16" is the 16-bit case; any other
                        // NumType on a signed register reads as 1.
                        if (NumType == "int16")
                        {
                            return 2;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            set
            {
                // Float registers ignore the index: they stay signed and have NumType cleared.
                if (IsFloat)
                {
                    _signType = SignType.signed;
                    NumType = "";
                }
                else
                {
                    // Values other than 0, 1 and 2 change nothing, though both notifications are
                    // still raised.
                    switch (value)
                    {
                        case 0: // unsigned
                            _signType = SignType.unsigned;
                            NumType = "";
                            break;
                        case 1: // signed 32bit
                            _signType = SignType.signed;
                            NumType = "";
                            break;
                        case 2: // signed 16 bit
                            _signType = SignType.signed;
                            NumType = "int16";
                            break;
                    }
                }
                OnPropertyChanged();
                OnPropertyChanged("Signed");
            }
        }

        /// <summary>
        /// unfortunate semantic of the file that the entry only exists to contain type="int16"
        /// NumType is the string describing this entry, ignore numtype when exporting if it's not set to int16
        /// </summary>
        public string NumType
        {
            get
            {
                return _numType;
            }
            set
            {
                // Null is ignored and leaves the previous text; any other string is stored,
                // including strings other than "int16".
                if (value != null)
                {
                    _numType = value;
                }
            }
        }

        /// <summary>
        /// previously called freq
        /// </summary>
        public int Counter
        {
            get { return (int)_counter; }
            set
            {
                // The file value is an interval count: 1 selects 100 ms and 10 selects 1 second.
                // Zero, negative values and any other number fall back to 100 ms, so 5 reads back
                // as 1.
                if (value <= 0)
                {
                    _counter = CounterValues.onehundredms;
                }
                else
                {
                    switch (value)
                    {
                        case 1:
                            CounterEnum = CounterValues.onehundredms;
                            break;
                        case 10:
                            CounterEnum = CounterValues.onesecond;
                            break;
                        default:
                            CounterEnum = CounterValues.onehundredms;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Notifies Counter too, since Counter is its integer view.
        /// </summary>
        public CounterValues CounterEnum
        {
            get
            {
                return _counter;
            }
            set
            {
                _counter = value;
                OnPropertyChanged("Counter");
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A bit of _currentLog, so it is written to the file through LogFiles as 0x20 and is
        /// preserved by the SDLogFile setter. Turning it on raises MinFirmwareVersion to 2.0.0.
        /// </summary>
        public bool ApplyOffsetBeforeScale
        {
            get
            {
                return _currentLog.HasFlag(LogValue.ApplyOffsetBeforeScale);
            }
            set
            {
                if (value)
                {
                    _currentLog |= LogValue.ApplyOffsetBeforeScale;
                }
                else
                {
                    _currentLog &= ~LogValue.ApplyOffsetBeforeScale;
                }
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Computed on each read from the current tag and offset settings rather than stored.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                // Default to base config
                Version min = new Version("1.0.0");
                if (!string.IsNullOrWhiteSpace(Tag) || TagAttributePresent || ApplyOffsetBeforeScale)
                {
                    // If it has tags, explicit tag attribute or offset before scale, it's a v2.0.0 config
                    min = new Version("2.0.0");
                }
                return min;
            }
        }

        /// <summary>
        /// Attribute when a tag is set or was present in the file, otherwise Value;
        /// offset-before-scale on its own also yields Value.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                var source = FirmwareNotification.Reason.Value;
                if (!string.IsNullOrWhiteSpace(Tag) || TagAttributePresent)
                {
                    source = FirmwareNotification.Reason.Attribute;
                }
                // attribute and value respectively
                else if (ApplyOffsetBeforeScale)
                {
                    source = FirmwareNotification.Reason.Value;
                }
                return source;
            }
        }

        /// <summary>
        /// Lists every member of FirmwareNotification.DXMPrefix, so no model is excluded; a new
        /// list is built on each read.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var models = new List<FirmwareNotification.DXMPrefix>();
                models.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return models;
            }
        }

        /// <summary>
        /// Gives one line for the tag condition, either the tag line or the baseline line, plus a
        /// second line when offset-before-scale is on.
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                var returnVerbiage = new List<string>();
                if (!string.IsNullOrWhiteSpace(Tag) || TagAttributePresent)
                {
                    // If it has tags or explicit tag attribute,
                    // it's a v2.0.0 config
                    returnVerbiage.Add("Local register tag");
                }
                else
                {
                    returnVerbiage.Add("Local register since 1.0");
                }
                if (ApplyOffsetBeforeScale)
                {
                    returnVerbiage.Add("Offset before scale in 2.0 only");
                }
                return returnVerbiage;
            }
        }

        // property changed event keeps the views updated
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Backing fields for the remaining properties. The protected ones can be read by derived
        /// types directly, without going through the normalizing setters.
        /// </summary>
        protected string _name;
        private Perms _LCDPerms;
        private Perms _webPerms;
        private SignType _signType;
        protected double _serverTimeout;
        private double _defaultValue;
        protected string _units;
        /// <summary>
        /// The only source of the HTTP bit that LogFiles reports.
        /// </summary>
        private int _cloudIO;
        protected ScaleOperation _scaleType;
        private double _scaleValue;
        private double _scaleOffset;
        private string _numType;
        protected ProtocolIO _protocolConv;
        /// <summary>
        /// Packs the SD log choice, offset-before-scale and push timing into one value. CyclicPush,
        /// SDLogFile, ApplyOffsetBeforeScale and LogFiles each edit their own bits of it.
        /// </summary>
        private LogValue _currentLog;
        protected CounterValues _counter;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is given. Every
        /// notification also calls OnFileChanged with null event args, so any property change is
        /// reported as a file change.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }

        /// <summary>
        /// Bit flags combined in IoT, each carrying a Description text.
        /// </summary>
        [Flags]
        public enum IoTValue : byte
        {
            None = 0b000,
            [Description("Enabled")]
            Enabled = 0b001,
            [Description("Use Scale / Offset")]
            UseScaleOffset = 0b010,
            [Description("Publish on change")]
            PublishOnChange = 0b100
        }


        /// Without the flags set this LocalRegister is always just read/write response over html serial link
        [Flags]
        public enum LogValue : uint
        {
            /// <summary>
            /// Bit layout of the packed LogFiles value. Example: Log1 | HTTP | PushAtBootTime =
            /// 0x49.
            /// </summary>
            None = 0b0,

            [Description("Log 1")]
            Log1 = 0x1,

            /// No longer used, but still represented for parity in file writing
            [Description("Log 2")]
            Log2 = 0x2,

            /// No longer used
            [Description("Log 3")]
            Log3 = 0x4,

            /// <summary>
            /// LogFiles adds this bit whenever CloudIO is 1.
            /// </summary>
            HTTP = 0x8,

            ApplyOffsetBeforeScale = 0x20,
            /// <summary>
            /// Only one push bit is meant to be set at a time; CyclicPush prefers boot time when
            /// reading, and LogFiles prefers UTC zero when writing.
            /// </summary>
            PushAtBootTime = 0x40,
            PushAtUTCZero = 0x80
        }

        /// <summary>
        /// signed is 0, so it is also the field's default value before Clear runs.
        /// </summary>
        public enum SignType
        {
            signed = 0,
            unsigned
        }

        /// <summary>
        /// Values 0 to 3 match the integers used by LCDPerms and WebPerms.
        /// </summary>
        public enum Perms
        {
            [Description("None")]
            None = 0,
            [Description("Read")]
            Read,
            [Description("Write")]
            Write,
            [Description("Read/Write")]
            Read_Write
        }

        /// <summary>
        /// Flags, so both directions can be set at once as the value 3.
        /// </summary>
        [Flags]
        public enum ProtocolIO
        {
            None = 0,
            [Description("EIP Originator → DXM")]
            EIP_Input = 0x1,
            [Description("EIP DXM → Originator")]
            EIP_Output = 0x2
        }

        public enum ConstantOrCounter
        {
            [Description("None")]
            None = 0,
            [Description("Constant")]
            Constant = 1,
            [Description("Timer")]
            Counter = 2
        }

        /// Constant value is signaled to display by empty value of throttle
        public enum ResetOrCounterOrConstant
        {
            [Description("None")]
            None = 0,
            [Description("Reset")]
            Reset = 1,
        }

        /// <summary>
        /// The underlying values 1 and 10 are the integers that Counter reads and writes.
        /// </summary>
        public enum CounterValues
        {
            [Description("100 ms")]
            onehundredms = 1,
            [Description("1 second")]
            onesecond = 10,
        }

        /// <summary>
        /// Used to capture scale operations since the XML file uses text to 
        /// represent this. 
        /// </summary>
        public enum ScaleOperation
        {
            /// <summary>
            /// The lowercase member names are the text that ScaleType reads and writes; None is
            /// written as "none".
            /// </summary>
            None = 0,
            [Description("Add")]
            add = 1,
            [Description("Divide")]
            divide = 2,
            [Description("Subtract")]
            subtract = 3,
            [Description("Multiply")]
            multiply = 4,
            [Description("Modulo")]
            modulo = 5
        };

        /// <summary>
        /// Each member, numbered 0 to 7 in declaration order, is one pairing of web permission and
        /// push mode used by CloudSettings; no member pairs Write alone with a push mode.
        /// </summary>
        public enum CyclicPushAndPerms
        {
            [Description("None")]
            None,
            [Description("Read")]
            Read,
            [Description("Write")]
            Write,
            [Description("Read/Write")]
            Read_Write,
            [Description("PushAtBootTime")]
            PushAtBootTime,
            [Description("PushAtBootTime/Write")]
            PushAtBootTime_Write,
            [Description("PushAtUTCZero")]
            PushAtUTCZero,
            [Description("PushAtUTCZero/Write")]
            PushAtUTCZero_Write,

        }

        // file saved event
        public event EventHandler FileChanged;
        /// <summary>
        /// Called after every PropertyChanged notification. Instances that are a VirtualRegister
        /// never raise FileChanged, though they still raise PropertyChanged.
        /// </summary>
        public void OnFileChanged(EventArgs e)
        {
            if (this is VirtualRegister)
                return;
            FileChanged?.Invoke(this, e);
        }

    }
}
