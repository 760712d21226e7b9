/*
 * Models the settings of one log file as bindable properties, several of which are boolean views
 * that set or clear single bits of shared flag words. Setters validate, clamp or truncate input,
 * then raise PropertyChanged, which also raises FileChanged, so every edit marks the file as
 * modified. Register numbers are checked against, and recorded in, the static RegFile shared by
 * all instances; it must be assigned before any LogFile is built, because the constructor's Clear
 * already sets Reg and SendReg. Setting digits, logging flags or cyclic flags marks attributes for
 * emission, and the firmware members then report version 2.0.0 instead of 1.0.0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace DXMXML
{
    public class LogFile : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        /// <summary>
        /// Construction goes through Clear, so it touches RegFile and raises change events before
        /// any handler can be attached.
        /// </summary>
        public LogFile() => Clear();

        /// <summary>
        /// Raw EmailConditions value; bit 1 means email, 2 register, 4 daily and 8 size, and the
        /// Has* properties test these bits through EmailFlags.
        /// </summary>
        private EmailConditions _EmailTriggers = EmailConditions.SaveWhenFull;
        private CyclicFlags _Cyclic = CyclicFlags.None;
        private LogFlags _FlagsLog = LogFlags.None;
        /// <summary>
        /// Kept even when EmitDigitsAttribute is false, but Digits then reports 0 instead of this
        /// value.
        /// </summary>
        private int _Digits = 0;

        private int _dir;

        private string _eMail;

        private int _enabled;

        private string _end;

        private int _full;

        private TimeSpan _logRateTimeSpan;

        private string _message;

        private int _new;

        private string _prefix;

        private int _reg;

        private int _size;

        private string _subject;

        private TODFlags _timeStamp;

        /// <summary>
        /// Character cap shared by Subject, Message and EMail.
        /// </summary>
        private const int MAX_MESSAGE_SIZE = 100;

        public string LogFileName { get; set; }

        /// <summary>
        /// Clear resets every setting, but the order matters. Setting Digits and Cyclic switches
        /// their Emit flags on or off, so the Emit flags are reset afterwards. EmailTriggers runs
        /// last because its setter rewrites DailyArchive and, through it, Cyclic.
        /// </summary>
        public void Clear()
        {
            _dir = 1;
            EMail = string.Empty;
            Enabled = 0;
            End = "00:00:00";
            Full = 0;
            LogRateTimeSpan = new TimeSpan(0, 0, 0);
            Message = string.Empty;
            New = 0;
            Reg = 0;
            Size = 0;
            SendReg = 1;
            Subject = string.Empty;
            TimeOfDay = TODFlags.None;
            IsHTTPLog = false;

            Cyclic = CyclicFlags.None;
            // The field is written directly so that the FlagsLogging setter does not switch
            // EmitFlagsAttribute on. The two explicit notifications at the end of Clear make up
            // for the events this skips.
            _FlagsLog = LogFlags.None;
            Digits = 0;

            EmitDigitsAttribute = false;
            EmitFlagsAttribute = false;
            EmitCyclicAttribute = false;
            EmailTriggers = EmailConditions.SaveWhenFull;

            OnPropertyChanged("SuppressScalingAndOffset");
            OnPropertyChanged("RecordLogsInLocalTime");
        }


        /// <summary>
        /// Static, so every LogFile instance resolves Reg and SendReg against the same register
        /// file.
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }

        /// <summary>
        /// The Emit flags are set by this class's setters, while the matching Present flags are
        /// only read here. Any of the six being true raises MinFirmwareVersion.
        /// </summary>
        public bool EmitCyclicAttribute { get; set; } = false;
        public bool CyclicAttributePresent { get; set; } = false;
        public CyclicFlags Cyclic
        {
            get
            {
                return _Cyclic;
            }

            set
            {
                // Any non-None value marks the cyclic attribute for emission; assigning None
                // unmarks it. DailyArchive is the only bit defined.
                EmitCyclicAttribute = (value != CyclicFlags.None);
                _Cyclic = value;
                OnPropertyChanged("DailyArchive");
            }
        }

        public CyclicFlags CyclicSetOnly
        {
            // Writes the field only: EmitCyclicAttribute stays as it was and no change events are
            // raised.
            set { _Cyclic = value; }
        }

        [Flags]
        public enum CyclicFlags : uint
        {
            None = 0,
            DailyArchiveAndSend = 8,
        }

        public LogFlags FlagsLogging
        {
            get
            {
                return _FlagsLog;
            }

            // Any assignment, including None or an unchanged value, marks the flags attribute for
            // emission. Editing SuppressScalingAndOffset or the local/UTC switch therefore also
            // raises MinFirmwareVersion to 2.0.0.
            set
            {
                _FlagsLog = value;
                EmitFlagsAttribute = true;
                OnPropertyChanged("SuppressScalingAndOffset");
                OnPropertyChanged("RecordLogsInLocalTime");
                OnPropertyChanged("RecordLogsInUTCTime");
            }
        }

        [Flags]
        public enum LogFlags : uint
        {
            None = 0,
            SupressScalingAndOffset = 1,
            UseLocalTime = 2,
        }

        [Flags]
        public enum TODFlags : uint
        {
            None = 0,
            TimeStamp = 1,
            JSON = 2,
            XML = 4,
        }


        /// <summary>
        /// Boolean view of the UseLocalTime bit. The read-modify-write goes through FlagsLogging,
        /// so other bits are kept and EmitFlagsAttribute becomes true.
        /// </summary>
        public bool RecordLogsInLocalTime
        {
            get
            {
                return FlagsLogging.HasFlag(LogFlags.UseLocalTime);
            }

            set
            {
                if (value == true)
                {
                    FlagsLogging |= LogFlags.UseLocalTime;
                }
                else
                {
                    FlagsLogging &= ~(LogFlags.UseLocalTime);
                }
                OnPropertyChanged("RecordLogsInUTCTime");
                OnPropertyChanged("RecordLogsInLocalTime");
            }
        }

        /// <summary>
        /// There is no separate UTC bit. It is simply the negation of RecordLogsInLocalTime, so
        /// setting it true clears UseLocalTime.
        /// </summary>
        public bool RecordLogsInUTCTime
        {
            get
            {
                return !RecordLogsInLocalTime;
            }

            set => RecordLogsInLocalTime = !value;
        }


        public bool EmitDigitsAttribute { get; set; } = false;
        public bool DigitsAttributePresent { get; set; } = false;
        /// <summary>
        /// Only values 0 to 9 are stored; for example, 12 or -1 leaves _Digits unchanged but still
        /// raises the events. An accepted value, even 0, marks the digits attribute for emission.
        /// </summary>
        public int Digits
        {
            get
            {
                int result = 0;

                if (EmitDigitsAttribute) { result = _Digits; }

                return result;
            }
            set
            {
                if (value >= 0 && value <= 9)
                {
                    EmitDigitsAttribute = true;
                    _Digits = value;
                }
                OnPropertyChanged("Digits");
            }
        }

        public bool SendRegAttributePresent { get; set; } = false;

        public bool EmitFlagsAttribute { get; set; } = false;
        public bool FlagsAttributePresent { get; set; } = false;

        /// <summary>
        /// Boolean view of the SupressScalingAndOffset bit, written back through FlagsLogging so
        /// that other bits survive.
        /// </summary>
        public bool SuppressScalingAndOffset
        {
            get
            {
                return FlagsLogging.HasFlag(LogFlags.SupressScalingAndOffset);
            }

            set
            {
                if (value == true)
                {
                    FlagsLogging |= LogFlags.SupressScalingAndOffset;
                }
                else
                {
                    FlagsLogging &= ~(LogFlags.SupressScalingAndOffset);
                }

                OnPropertyChanged("SuppressScalingAndOffset");
            }
        }

        /// <summary>
        /// Boolean view of the DailyArchiveAndSend bit of Cyclic. Writing through the Cyclic setter
        /// recomputes EmitCyclicAttribute from the resulting value.
        /// </summary>
        public bool DailyArchive
        {
            get
            {
                return Cyclic.HasFlag(CyclicFlags.DailyArchiveAndSend);
            }

            set
            {
                if (value == true)
                {
                    Cyclic |= CyclicFlags.DailyArchiveAndSend;
                }
                else
                {
                    Cyclic &= ~(CyclicFlags.DailyArchiveAndSend);
                }

                OnPropertyChanged("DailyArchive");
            }
        }

        public bool IsHTTPLog { get; set; } = false;

        /// <summary>
        /// The value is normalised to 0 or 1; for example, 7 is stored as 1 and -3 as 0. This lets
        /// EnabledBool compare against 1.
        /// </summary>
        public int Enabled
        {
            get
            {
                return _enabled;
            }

            set
            {
                if (value > 0)
                {
                    _enabled = 1;
                }
                else
                {
                    _enabled = 0;
                }

                OnPropertyChanged("Enabled");
                OnPropertyChanged("EnabledBool");
            }
        }

        public bool EnabledBool
        {
            get
            {
                return Enabled == 1;
            }

            set
            {
                if (value)
                {
                    Enabled = 1;
                }
                else
                {
                    Enabled = 0;
                }
            }
        }

        /// <summary>
        /// Toggles only the TimeStamp bit of TimeOfDay, so the JSON and XML header bits are kept.
        /// </summary>
        public bool TimeStampBool
        {
            get
            {
                return (TimeOfDay.HasFlag(TODFlags.TimeStamp));
            }

            set
            {
                if (value)
                {
                    TimeOfDay |= TODFlags.TimeStamp;
                }
                else
                {
                    TimeOfDay &= ~(TODFlags.TimeStamp);
                }

                OnPropertyChanged(nameof(TimeStampBool));
            }
        }

        public enum LogHeaderDescription
        {
            Text,
            JSON,
            XML
        }

        /// <summary>
        /// JSON is tested first and XML second, so if both bits are set the result is XML. When
        /// neither is set, the result is Text.
        /// </summary>
        public LogHeaderDescription HeaderStyleDescription
        {
            get
            {
                LogHeaderDescription ret = LogHeaderDescription.Text;
                if (TimeOfDay.HasFlag(TODFlags.JSON))
                {
                    ret = LogHeaderDescription.JSON;
                }
                if (TimeOfDay.HasFlag(TODFlags.XML))
                {
                    ret = LogHeaderDescription.XML;
                }
                return ret;
            }
            set
            {
                // Both header bits are cleared before one is set, so at most one is stored; Text
                // leaves both clear. For example, TimeStamp|JSON (3) set to XML becomes
                // TimeStamp|XML (5).
                TimeOfDay &= ~(TODFlags.JSON);
                TimeOfDay &= ~(TODFlags.XML);

                switch (value)
                {
                    case LogHeaderDescription.JSON: TimeOfDay |= TODFlags.JSON; break;
                    case LogHeaderDescription.XML: TimeOfDay |= TODFlags.XML; break;
                }

                OnPropertyChanged("HeaderStyleDescription");
                OnPropertyChanged("HeaderStyle");
            }
        }

        /// <summary>
        /// The setter raises TimeStampBool and HeaderStyle but not HeaderStyleDescription, so
        /// editors of the bits directly get only those notifications.
        /// </summary>
        public TODFlags TimeOfDay
        {
            get
            {
                return _timeStamp;
            }

            set
            {
                _timeStamp = value;
                OnPropertyChanged(nameof(TimeStampBool));
                OnPropertyChanged("HeaderStyle");
            }
        }

        public string Prefix
        {
            get
            {
                return _prefix;
            }

            set
            {
                // A null value or ".txt" (ignoring case and surrounding spaces) leaves the prefix
                // unchanged, though the change event still fires.
                if ((value != null) && (value.Trim().ToLower() != ".txt"))
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.FileName))
                    {
                        throw new Exception("Log file prefix contains invalid characters.");
                    }

                    // The text is encoded and decoded with StringEncoding, then cut to
                    // LocalRegister.NAMELENGTH minus 4 characters.
                    var bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _prefix = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(LocalRegister.NAMELENGTH - 4).ToArray());
                }

                OnPropertyChanged("Prefix");
            }
        }

        public bool LogHasRate { get; set; } = false;

        public TimeSpan LogRateTimeSpan
        {
            get
            {
                return _logRateTimeSpan;
            }

            // Set IsHTTPLog before this property, since the check reads it at assignment time.
            set
            {
                // For HTTP logs, any rate shorter than HTTPPush.MaxLogGranularity is raised to
                // that value, unless it equals PushDisabledTimeSpan, which passes through.
                // Non-HTTP logs store the value unchanged.
                if (IsHTTPLog && (value != HTTPPush.PushDisabledTimeSpan) && (value < HTTPPush.MaxLogGranularity))
                {
                    _logRateTimeSpan = HTTPPush.MaxLogGranularity;
                }
                else
                {
                    _logRateTimeSpan = value;
                }

                OnPropertyChanged("LogRateTimeSpan");
            }
        }

        public string Subject
        {
            get
            {
                return _subject;
            }

            set
            {
                // Text that fails the standard character check throws. Accepted text is
                // round-tripped through StringEncoding and cut to MAX_MESSAGE_SIZE characters, so
                // 150 characters keep the first 100. Null becomes an empty string.
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Illegal characters in logfile subject.");
                    }

                    var bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _subject = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MAX_MESSAGE_SIZE).ToArray());
                }
                else
                {
                    _subject = string.Empty;
                }

                OnPropertyChanged("Subject");
            }
        }

        public string EMail
        {
            get
            {
                return _eMail;
            }

            set
            {
                // There is no character check here. Values of 100 characters or more are cut to
                // 100, and null leaves the previous address in place, unlike Subject and Message.
                if (value != null)
                {
                    if (value.Length >= MAX_MESSAGE_SIZE)
                    {
                        _eMail = value.Substring(0, MAX_MESSAGE_SIZE);
                    }
                    else
                    {
                        _eMail = value;
                    }
                }

                OnPropertyChanged("EMail");
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                // Same rules as Subject: illegal characters throw, the length is capped at
                // MAX_MESSAGE_SIZE, and null becomes empty.
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Illegal characters in logifle message.");
                    }

                    var bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _message = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MAX_MESSAGE_SIZE).ToArray());
                }
                else
                {
                    _message = string.Empty;
                }

                OnPropertyChanged("Message");
            }
        }
        /// <summary>
        /// Each value combines one save condition (8 size, 4 daily, 2 register) with the optional
        /// email bit 1. For example, EmailSaveDaily is 5.
        /// </summary>
        public enum EmailConditions : uint
        {
            [Description("Save when max file size reached")]
            SaveWhenFull = 8,
            [Description("Save daily")]
            SaveDaily = 4,
            [Description("Save when register is non-zero")]
            SaveRegister = 2,
            [Description("Email and save when max file size reached")]
            EmailWhenFull = (8 | 1),
            [Description("Email and save daily")]
            EmailSaveDaily = (4 | 1),
            [Description("Email and save when register is non-zero")]
            EmailSaveRegister = (2 | 1)
        };
        /// <summary>
        /// A private bit view of EmailConditions; casting _EmailTriggers to it lets each Has*
        /// property test a single bit.
        /// </summary>
        [Flags]
        private enum EmailFlags : uint { None = 0, Email = 1, Register = 2, Daily = 4, Size = 8 }

        public EmailConditions EmailTriggers
        {
            get
            {

                return _EmailTriggers;
            }
            set
            {
                _EmailTriggers = value;
                // Keeps DailyArchive in step with the daily bit. For example, EmailSaveDaily (5)
                // sets DailyArchive true, which sets bit 8 in Cyclic and marks the cyclic
                // attribute. SaveWhenFull (8) clears both.
                DailyArchive = (new EmailFlags[] { EmailFlags.Daily }).Cast<EmailFlags>().Any(x => ((EmailFlags)_EmailTriggers).HasFlag(x));

                OnPropertyChanged("EmailTriggers");
                OnPropertyChanged("HasEmailRegister");
                OnPropertyChanged("HasSize");
                OnPropertyChanged("HasDaily");
                OnPropertyChanged("HasEmail");
            }
        }

        /// <summary>
        /// True for SaveRegister (2) and EmailSaveRegister (3). Because it is part of the firmware
        /// test, choosing either one raises MinFirmwareVersion to 2.0.0.
        /// </summary>
        public bool HasEmailRegister
        {
            get
            {
                return (new EmailFlags[] { EmailFlags.Register }).Cast<EmailFlags>().Any(x => ((EmailFlags)_EmailTriggers).HasFlag(x));
            }

        }
        public bool HasSize
        {
            get
            {
                return (new EmailFlags[] { EmailFlags.Size }).Cast<EmailFlags>().Any(x => ((EmailFlags)_EmailTriggers).HasFlag(x));
            }
        }

        public bool HasEmail
        {
            get
            {
                return (new EmailFlags[] { EmailFlags.Email }).Cast<EmailFlags>().Any(x => ((EmailFlags)_EmailTriggers).HasFlag(x));
            }
        }

        public bool HasDaily
        {
            get
            {
                return (new EmailFlags[] { EmailFlags.Daily }).Cast<EmailFlags>().Any(x => ((EmailFlags)_EmailTriggers).HasFlag(x));
            }
        }

        public int Reg
        {
            get
            {
                return _reg;
            }

            // First removes this log from the UsedInLogFiles list of the current register,
            // checking local registers before virtual ones.
            set
            {
                if (RegFile.LocalRegSet.ContainsKey(_reg) && RegFile.LocalRegSet[_reg].UsedInLogFiles.Contains(this))
                {
                    RegFile.LocalRegSet[_reg].UsedInLogFiles.Remove(this);
                }
                else if (RegFile.VirtualRegisters.ContainsKey(_reg) && RegFile.VirtualRegisters[_reg].UsedInLogFiles.Contains(this))
                {
                    RegFile.VirtualRegisters[_reg].UsedInLogFiles.Remove(this);
                }

                // Zero or a negative value means no register. A positive value is stored only when
                // RegFile.InRange places it in a group; otherwise _reg keeps its earlier number.
                if (value <= 0)
                {
                    _reg = 0;
                }
                else if (RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    _reg = value;

                    // The new register records this log in its UsedInLogFiles list, which the
                    // removal step above undoes on the next change.
                    if (RegFile.LocalRegSet.ContainsKey(_reg))
                    {
                        RegFile.LocalRegSet[_reg].UsedInLogFiles.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(_reg))
                    {
                        RegFile.VirtualRegisters[_reg].UsedInLogFiles.Add(this);
                    }

                }

                OnPropertyChanged("Reg");
                OnPropertyChanged("ConditionalLoggingRegister");
            }
        }

        int _SendReg;
        public int SendReg
        {
            get
            {
                return _SendReg;
            }

            set
            {
                // Zero or a negative value falls back to register 1. An out-of-range positive
                // value leaves _SendReg as it was.
                if (value <= 0)
                {
                    _SendReg = 1; // send register defaults to local const 1
                }
                else if (RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    _SendReg = value;
                }

                OnPropertyChanged("SendReg");
                OnPropertyChanged("SendRegisterPresenter");
            }
        }

        /// <summary>
        /// Resolves Reg to a presenter, trying local registers and then virtual ones. If neither
        /// contains it, RegisterFile.NullRegister is returned.
        /// </summary>
        public LocalRegisterPresenter ConditionalLoggingRegister
        {
            get
            {
                LocalRegisterPresenter ConditionalLoggingRegister = RegisterFile.NullRegister;
                if ((RegFile.LocalRegSet != null) && RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    ConditionalLoggingRegister = RegFile.LocalRegSet[Reg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Reg))
                {
                    ConditionalLoggingRegister = RegFile.VirtualRegisters[Reg];
                }

                return ConditionalLoggingRegister;
            }
        }

        /// <summary>
        /// Same lookup as ConditionalLoggingRegister, applied to the send register.
        /// </summary>
        public LocalRegisterPresenter SendRegisterPresenter
        {
            get
            {
                LocalRegisterPresenter SendRegister = RegisterFile.NullRegister;
                if ((RegFile.LocalRegSet != null) && (RegFile.LocalRegSet.ContainsKey(_SendReg)))
                {
                    SendRegister = RegFile.LocalRegSet[_SendReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(_SendReg))
                {
                    SendRegister = RegFile.VirtualRegisters[_SendReg];
                }
                return SendRegister;
            }
        }

        /// <summary>
        /// Stored as given, without format checks; Clear sets "00:00:00".
        /// </summary>
        public string End
        {
            get
            {
                return _end;
            }

            set
            {
                _end = value;
                OnPropertyChanged("End");
            }
        }

        public int Size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
                OnPropertyChanged("Size");
            }
        }

        public int Full
        {
            get
            {
                return _full;
            }

            // Clamped to 0 to 254. For example, -5 gives 0, 200 stays 200, and 255 or 300 gives
            // 254.
            set
            {
                if (value <= 0)
                {
                    _full = 0;
                }
                else if (value < 255)
                {
                    _full = value;
                }
                else
                {
                    _full = 254;
                }

                OnPropertyChanged("Full");
            }
        }

        public int New
        {
            get
            {
                return _new;
            }

            set
            {
                _new = value;
                OnPropertyChanged("New");
            }
        }

        public int Dir
        {
            get
            {
                return _dir;
            }

            // Whatever value is passed, the stored value is 1.
            set
            {
                _dir = 1;
                OnPropertyChanged("Dir");
            }
        }

        /// <summary>
        /// Returns 2.0.0 if any emitted or present attribute flag is set, or if the triggers
        /// include the register bit; otherwise it returns 1.0.0. SourceOfConcern and Verbiage use
        /// the same eight-way test.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                Version ver = new("1.0.0");

                if (
                    EmitDigitsAttribute ||
                    DigitsAttributePresent ||
                    EmitFlagsAttribute ||
                    FlagsAttributePresent ||
                    EmitCyclicAttribute ||
                    CyclicAttributePresent ||
                    HasEmailRegister ||
                    SendRegAttributePresent)
                {
                    ver = new("2.0.0");
                }

                return ver;
            }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                FirmwareNotification.Reason src = FirmwareNotification.Reason.Value;
                if (
                     EmitDigitsAttribute ||
                     DigitsAttributePresent ||
                     EmitFlagsAttribute ||
                     FlagsAttributePresent ||
                     EmitCyclicAttribute ||
                     CyclicAttributePresent ||
                     HasEmailRegister ||
                     SendRegAttributePresent)
                {
                    src = FirmwareNotification.Reason.Attribute;
                }

                return src;
            }
        }

        public List<string> Verbiage
        {
            get
            {
                List<string> ret = [];
                // The negated form of the firmware test. Only when every flag is false is the 1.0
                // wording returned.
                if (!EmitDigitsAttribute &&
                    !DigitsAttributePresent &&
                    !EmitFlagsAttribute &&
                    !FlagsAttributePresent &&
                    !EmitCyclicAttribute &&
                    !CyclicAttributePresent &&
                    !HasEmailRegister &&
                    !SendRegAttributePresent)
                {
                    ret.Add("Logfiles supported since 1.0");
                }
                else
                {
                    // Names each attribute that is set, in the order Cyclic, Flags, Digits, Send
                    // register, followed by the 2.0 wording.
                    StringBuilder sb = new("Log files ");

                    if (EmitCyclicAttribute) sb.Append("Cyclic, ");
                    if (EmitFlagsAttribute) sb.Append("Flags, ");
                    if (EmitDigitsAttribute) sb.Append("Digits, ");
                    if (HasEmailRegister) sb.Append("Send register");
                    sb.Append(" supported since 2.0");

                    ret.Add(sb.ToString());
                }
                return ret;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every notification also raises FileChanged with null arguments. A setter that announces
        /// several names, such as EmailTriggers, therefore raises FileChanged once per name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }


        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A new list holding every DXMPrefix value is built on each read, so this log reports no
        /// part-number restriction.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> prefixList = [];
                prefixList.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return prefixList;
            }
        }
    }
}
