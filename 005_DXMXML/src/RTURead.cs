/*
 * Holds one remote read map rule for a register configuration editor. RTUBase keeps the remote
 * side (port, unit id, remote register type, number and format, poll interval) and the local side
 * (first local register, count, event register), and raises property, error and file-changed
 * notifications on each set. RTURead adds a default value, a failure limit and flags, and tracks
 * which registers it touches. All local-register lookups go through the static RegFile, which
 * RTURead needs before it is constructed. RTURead setters remove the rule from each affected
 * register's UsedInRTUReadMaps list, change the value, add the rule back through AntiCleanUp, and
 * then rerun Validate to rebuild the errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
 
namespace DXMXML
{
    /// <summary>
    /// Shared base for rule types. It implements change notification and INotifyDataErrorInfo,
    /// keeping per-property error lists in ErrorCollection. Derived rules choose which local
    /// register kinds they accept through ValidDataStoreTypes, which starts empty here.
    /// </summary>
    public abstract class RTUBase : UsesDataStoreBase, INotifyPropertyChanged, INotifyDataErrorInfo, IMinFirmwareVersion, IFileChanged
    {
        
        /// <summary>
        /// These messages are stored in ErrorCollection and returned by GetErrors. AddError ignores
        /// a message that is already listed for the same property.
        /// </summary>
        protected static readonly string ERRORReadCountRemoteOutOfRange = "Reading non-existant remote registers";
        protected static readonly string ERRORCountRemoteOutOfRange = "Writing to non-existant remote registers";
        protected static readonly string ERRORCrossingBoundaries = "Crossing integer/float bondary is disallowed";
        protected static readonly string ERROROutOfLocalRegisterRange = "Out of local register range";

        /// <summary>
        /// The Description attributes hold display text. The string setters below parse enum member
        /// names such as "hold_reg" or "float", not these descriptions.
        /// </summary>
        public enum RemoteFormats { [Description("Integer")] Int, [Description("Float")] Float }
        public enum RemoteTypes { [Description("Holding register")] hold_reg, [Description("Coil")] coil, [Description("Input register")] in_reg, [Description("Discrete input")] disc_in }
        
        protected ushort _port;
        protected int _localReg;
        /// <summary>
        /// Kept as a number. The string Mask property and the numeric MaskVal property both read
        /// and write it.
        /// </summary>
        protected uint _mask;
        protected string _name;
        protected double _offset;
        protected RemoteFormats _remoteFormat;
        protected int _remoteRegister;
        protected RemoteTypes _remoteType;
        protected double _scale;
        /// <summary>
        /// Only ever 0 or 1 once it has been set through Swapped.
        /// </summary>
        protected int _swapped;
        protected int _unit;
        protected TimeSpan _pollTimeSpan;
        /// <summary>
        /// Number of remote registers the rule covers. For a float local register it counts two per
        /// local register, which is why several members halve it.
        /// </summary>
        protected int _count;
        /// <summary>
        /// Zero means there is no event register.
        /// </summary>
        protected int _eventReg;
        /// <summary>
        /// Keyed by property name. After RemoveAllErrors the lists stay in place but are empty.
        /// </summary>
        protected Dictionary<string, List<string>> ErrorCollection;

        public RTUBase()
        {
            // Falls back to 1 when RegFile has not been assigned yet.
            _localReg = RegFile != null ? RegFile.FirstIntRegister : 1;
            _mask = 0;
            _name = "None";
            _offset = 0;
            _remoteFormat = RemoteFormats.Int;
            _remoteRegister = 1;
            _remoteType = RemoteTypes.hold_reg;
            _scale = 0;
            _swapped = 0;
            _unit = 0;
            // This goes through the setter, so the 1-second default survives only if
            // MaxPollInterval is already at least 1. Otherwise the value is clamped to
            // MaxPollInterval seconds.
            PollTimeSpan = new TimeSpan(0, 0, 0, 1, 0);
            _count = 1;
            _eventReg = 0;
            ErrorCollection = new Dictionary<string, List<string>>();

            ushort defaultPort;
            // Port 5 is preferred when it is offered; otherwise the first offered port is used, or
            // 0 when there is no options list or it is empty.
            if (UARTPortOptions == null || UARTPortOptions.Count <= 0)
            {
                defaultPort = 0;
            }
            else
            {
                defaultPort = UARTPortOptions.Contains((ushort)5) ? (ushort)5 : UARTPortOptions[0];
            }
            Port = defaultPort;

            ValidDataStoreTypes = new List<LocalRegisterPresenter.RegAbstractionType>();
        }

        /// <summary>
        /// Upper bound that RTURead.Count clamps to.
        /// </summary>
        public static int MAX_REGS_PER_RULE { get { return 40; } }
        public static Func<ushort, double> GetMinimumPollRate { get; set; }
        /// <summary>
        /// Upper poll limit in seconds, applied by PollTimeSpan. It is static, so it applies to
        /// every rule.
        /// </summary>
        public static double MaxPollInterval { get; set; }
        /// <summary>
        /// Shared register file that every instance reads. It can only be assigned from inside this
        /// assembly.
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }

        private static List<ushort> _uartPortOptions;
        public static List<ushort> UARTPortOptions 
        {
            get
            {
                return _uartPortOptions;
            }
            set
            {
                _uartPortOptions = value;
                OnStaticPropertyChanged("UARTPortOptions");
            }
        }

        private static List<string> _uartPortDescriptions;
        public static List<string> UARTPortDescriptions
        {
            get
            {
                return _uartPortDescriptions;
            }
            set
            {
                _uartPortDescriptions = value;
                OnStaticPropertyChanged("UARTPortDescriptions");
            }
        }

        private string _portName;

        /// <summary>
        /// No range check is made; any ushort is stored.
        /// </summary>
        public ushort Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
                OnPropertyChanged("Port");
            }
        }
        
        public string PortName
        {
            get
            {
                return _portName;
            }
            set
            {
                _portName = value;
                OnPropertyChanged("PortName");
            }
        }

        public virtual int EventReg 
        { 
            get 
            { 
                return _eventReg; 
            } 
            set 
            {
                // Zero is always accepted as "none". Any other value must pass RegFile.InRange; a
                // rejected value leaves the old one in place, but the change event still fires so
                // bound views re-read it.
                if (value == 0 || RegFile.InRange(value, false, true) != 0)
                {
                    _eventReg = value;
                }
                OnPropertyChanged("EventReg");
            }
        } 


        //Backing field must be a uint for this property to be of type string
        public string Mask
        {
            get
            {
                // Written with the invariant culture, but parsed below with
                // DXMConfigUtilities.ApplicationOutputCulture.
                return _mask.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat);

            }
            set
            {
                uint tempMask = 0;
                // Empty, whitespace, negative or unparsable text resets the mask to 0 instead of
                // keeping the old value. For example, "abc" gives 0.
                if (!string.IsNullOrWhiteSpace(value) && uint.TryParse(value, System.Globalization.NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out tempMask))
                {
                    _mask = tempMask;
                }
                else
                {
                    _mask = 0;
                }
                
                OnPropertyChanged("Mask");
                // Both names are raised because they share one backing field.
                OnPropertyChanged("MaskVal");
            }
        }

        public uint MaskVal 
        {
            get
            {
                return _mask;
            }
            set
            {
                _mask = value;
                OnPropertyChanged("MaskVal");
                OnPropertyChanged("Mask");
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != null)
                {
                    // Illegal characters throw instead of being dropped, so callers that set this
                    // property see the exception.
                    if(!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                        throw new Exception("Invalid characters in name.");
                    // The text is round-tripped through DXMConfigUtilities.StringEncoding and then
                    // cut to LocalRegister.NAMELENGTH characters, so the stored name can be
                    // shorter than the input.
                    byte[] tempNameValidation = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _name = new string(DXMConfigUtilities.StringEncoding.GetString(tempNameValidation).Take(LocalRegister.NAMELENGTH).ToArray());
                }
                else
                {
                    // Null becomes an empty string, not the constructor's "None".
                    _name = string.Empty;
                }
                OnPropertyChanged("Name");
            }
        }

        public double Offset 
        {
            get 
            { 
                return _offset; 
            } 
            set
            {
                _offset = value;
                OnPropertyChanged("Offset");
            }
        }

        public int Unit 
        { 
            get
            {
                return _unit;
            } 
            set
            {
                // Accepts 0 to 0xF7 except 0xC7. Other values are ignored and the old unit stays,
                // though the change event still fires.
                if (value >= 0 && value <= 0xF7 && value != 0xC7 ) 
                {
                    _unit = value;
                }
                
                OnPropertyChanged("Unit");
            }
        }

        public int Swapped
        {
            get
            {
                return _swapped;
            }
            set
            {
                // Any positive value becomes 1; zero or a negative value becomes 0.
                if (value > 0)
                {
                    _swapped = 1;
                }
                else
                {
                    _swapped = 0;
                }
                OnPropertyChanged("Swapped");
            }
        }

        public double Scale 
        {
            get
            { 
                return _scale;
            } 
            set 
            {
                _scale = value;
                OnPropertyChanged("Scale");
            }
        }

        public string RemoteType
        {
            get
            {
                // The "g" format gives the member name, for example "coil".
                return _remoteType.ToString("g");
            }
            set
            {
                // Resetting first means blank or unparsable text leaves hold_reg rather than the
                // previous type.
                RemoteTypeEnum = RemoteTypes.hold_reg;
                RemoteTypes tempRemoteType;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Parsing ignores case, and Enum.TryParse also accepts numeric text, so "1"
                    // gives coil.
                    if (Enum.TryParse(value, true, out tempRemoteType))
                    {
                        RemoteTypeEnum = tempRemoteType;
                    }
                }
                OnPropertyChanged("RemoteType");
            }
        }
        
        public RemoteTypes RemoteTypeEnum
        {
            get
            {
                return _remoteType;
            }
            set
            {
                _remoteType = value;
                OnPropertyChanged("RemoteTypeEnum");
            }
        }

        public int RemoteRegister 
        {
            get
            { 
                return _remoteRegister;
            } 
            set 
            {
                // Values outside 1..65535 become 1 instead of being rejected.
                if (value >= 1 && value <= 65535) 
                {
                    _remoteRegister = value;
                }
                else
                {
                    _remoteRegister = 1;
                }

                // Clears the errors of every property, not just this one, before checking the
                // remote range against Count.
                RemoveAllErrors();
                if (_remoteRegister + Count > 65535)
                {
                    AddError("RemoteRegister", ERRORCountRemoteOutOfRange);
                }

                OnPropertyChanged("RemoteRegister");
                OnPropertyChanged("UpperRemoteRegister");
            }
        }

        public int UpperRemoteRegister
        {
            get
            {
                // Last remote register covered. For example, RemoteRegister 100 with Count 4 gives
                // 103.
                return _remoteRegister + Count - 1;
            }
        }

        public int LocalReg
        {
            get
            {
                return _localReg;
            }
            set
            {
                // Values that RegFile.InRange rejects fall back to 1.
                if (RegFile.InRange(value, false, true) != 0)
                {
                    _localReg = value;
                }
                else
                {
                    _localReg = 1;
                }

                // Passing LocalReg as the upper register leaves the counting loop empty, so Count
                // resets to 1. For a read rule this goes through RTURead.Count, so its even-count
                // rule, usage lists and validation apply.
                UpperLocalRegister = LocalReg;

                OnPropertyChanged("LocalReg");
                OnPropertyChanged("UpperDataStoreOptions");
            }
        }

        public int UpperLocalRegister
        {
            get
            {
                // Stays 0 when LocalReg is not a key of LocalRegSet.
                int upperLocalReg = 0;

                if (RegFile.LocalRegSet.ContainsKey(LocalReg))
                {
                    // Float rules pass half the remote count to RegisterAddition. A float start
                    // with Count 6 passes 3; an integer start with Count 6 passes 6.
                    if (RegFile.LocalRegSet[LocalReg].IsFloat)
                    {
                        RegFile.RegisterAddition(_localReg, _count / 2, out upperLocalReg, false);
                    }
                    else
                    {
                        RegFile.RegisterAddition(_localReg, _count, out upperLocalReg, false);
                    }
                }

                return upperLocalReg;
            }
            set
            {
                // Counts consecutive local register IDs after LocalReg, up to value, and stops at
                // the first missing ID. For example, LocalReg 10 and value 13 with only keys 10,
                // 11 and 12 give 3.
                int newCount = 1;

                if (RegFile.LocalRegSet.ContainsKey(LocalReg))
                {
                    for (int i = LocalReg + 1; i <= value; i++)//At least 1 count, so add not1 register at a time.
                    {
                        if (!RegFile.LocalRegSet.ContainsKey(i))
                        {
                            break;
                        }
                        newCount++;
                    }
                }

                // RTURead hides Count with new. A plain Count assignment here would therefore skip
                // RTURead's clamping, even-count rule, usage lists and validation.
                RTURead readRule = this as RTURead;
                if (readRule != null)
                {
                    readRule.Count = newCount;
                }
                else
                {
                    Count = newCount;
                }

                OnPropertyChanged("UpperLocalRegister");
            }
        }
        
        public List<LocalRegisterPresenter> UpperDataStoreOptions
        {
            get
            {
                // Candidates for the last register of the range are registers of an accepted kind
                // at or above LocalReg, sorted by ID.
                List<LocalRegisterPresenter> upperDataStoreOptions = RegFile.LocalRegSet.Values.Where(register => this.ValidDataStoreTypes.Contains(register.AbstractionType)
                    && ((register.ID >= LocalReg))).ToList();

                upperDataStoreOptions.Sort((reg1, reg2) => reg1.ID.CompareTo(reg2.ID));

                List<LocalRegisterPresenter> trimmedDataStoreOptions = new List<LocalRegisterPresenter>();

                // Keeps only the unbroken run from LocalReg: each next ID may be at most 1 above
                // the previous one, or 2 for a float. For example, LocalReg 100 with integer IDs
                // 100, 101 and 103 keeps 100 and 101, then stops at 103.
                int lastReg = LocalReg;
                foreach (var reg in upperDataStoreOptions)
                {
                    if(reg.ID - lastReg <= (reg.IsFloat ? 2 : 1))
                    {
                        trimmedDataStoreOptions.Add(reg);
                        lastReg = reg.ID;

                    }
                    else
                    {
                        break;
                    }
                }

                return trimmedDataStoreOptions;
            }
        }

        private List<LocalRegisterPresenter.RegAbstractionType> _validDataStoreTypes;
        /// <summary>
        /// Register kinds offered by UpperDataStoreOptions. The base constructor sets it empty, so
        /// nothing is offered until a derived class fills it.
        /// </summary>
        protected List<LocalRegisterPresenter.RegAbstractionType> ValidDataStoreTypes
        {
            get
            {
                return _validDataStoreTypes;
            }
            set
            {
                _validDataStoreTypes = value;
                OnPropertyChanged("ValidDataStoreTypes");
            }
        }

        public int Count 
        {
            // Stores any value as given. The Count that RTURead declares with new adds the limits.
            get
            {
                return _count; 
            }
             set 
            {
                _count = value;
                OnPropertyChanged("Count");
            } 
        }

        /// <summary>
        /// Number of local registers the rule spans. It is halved for a float start, and left as
        /// _count when LocalReg is not a key of LocalRegSet.
        /// </summary>
        private int FixedCount
        {
            get
            {
                int fixedCount = _count;

                if (RegFile.LocalRegSet.ContainsKey(LocalReg) && RegFile.LocalRegSet[LocalReg].IsFloat)
                {
                    fixedCount = _count / 2;
                }

                return fixedCount;
            }
        }


        public string RemoteFormat 
        {
            get
            { 
                // Lower-case member name, either "int" or "float".
                return _remoteFormat.ToString("g").ToLower();
            } 
            set 
            {
                // Same reset-then-parse pattern as RemoteType: blank or unknown text gives Int.
                _remoteFormat = RemoteFormats.Int;
                RemoteFormats tempFormat;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (Enum.TryParse(value, true, out tempFormat))
                    {
                        _remoteFormat = tempFormat;
                    }
                }
                OnPropertyChanged("RemoteFormat");
            } 
        }

        public  virtual double Poll
        {
            get
            {
                // Total seconds rounded to milliseconds, with halves rounded away from zero.
                return Math.Round(_pollTimeSpan.TotalSeconds, 3, MidpointRounding.AwayFromZero);
            }
        }

        public virtual TimeSpan PollTimeSpan
        {
            get
            {
                return _pollTimeSpan;
            }
            set 
            {
                // Rounds to whole milliseconds, rounding up when the leftover ticks reach half a
                // millisecond. For example, 1.2345 s is 12,345,000 ticks: 234 ms plus 5,000 ticks,
                // so it becomes 1.235 s.
                TimeSpan convertedTime = new TimeSpan(value.Days, value.Hours, value.Minutes, value.Seconds, value.Milliseconds + (value.Ticks % (1000 * 10) >= (1000 * 10 / 2) ? 1 : 0));
                // Below 10 ms the interval becomes 10 ms. Above MaxPollInterval it is clamped to
                // MaxPollInterval seconds.
                if (convertedTime.TotalSeconds >= 0.010)
                {
                    if (convertedTime.TotalSeconds <= MaxPollInterval)
                    {
                        _pollTimeSpan = convertedTime;
                    }
                    else if (convertedTime < TimeSpan.Zero)
                    {
                        _pollTimeSpan = TimeSpan.Zero;
                    }
                    else
                    {
                        _pollTimeSpan = new TimeSpan((long)(TimeSpan.TicksPerSecond * MaxPollInterval));
                    }
                }
                else
                {
                    _pollTimeSpan = new TimeSpan(0, 0, 0, 0, 10);
                }

                OnPropertyChanged("PollTimeSpan");
                OnPropertyChanged("Poll");
            }
        }

        public List<LocalRegisterPresenter> RegistersInUse
        {
            get
            {
                List<LocalRegisterPresenter> regsInUse = new List<LocalRegisterPresenter>();
                // Covered registers are looked up in LocalRegSet when LocalReg is a local
                // register, otherwise in VirtualRegisters. When LocalReg is in neither set, an
                // empty list is returned.
                if (RegFile.LocalRegSet.ContainsKey(LocalReg))
                {
                    List<int> usedIDs = new List<int>();
                    for(int count = 1; count < FixedCount+1; count++)
                    {
                        //Loop through count
                        int regInUse = 0;
                        RegFile.RegisterAddition(LocalReg, count, out regInUse, false);
                        // usedIDs keeps each register only once when RegisterAddition returns the
                        // same ID for different steps.
                        if (!usedIDs.Contains(regInUse))
                        {
                            regsInUse.Add(RegFile.LocalRegSet[regInUse]);
                            usedIDs.Add(regInUse);
                        }
                    }
                }
                else if(RegFile.VirtualRegisters.ContainsKey(LocalReg))
                {
                    List<int> usedIDs = new List<int>();
                    for (int count = 1; count < FixedCount + 1; count++)
                    {
                        //Loop through count
                        int regInUse = 0;
                        RegFile.RegisterAddition(LocalReg, count, out regInUse, false);
                        if (!usedIDs.Contains(regInUse))
                        {
                            regsInUse.Add(RegFile.VirtualRegisters[regInUse]);
                            usedIDs.Add(regInUse);
                        }
                    }
                }
                return regsInUse;
            }
        }

        protected void RemoveAllErrors()
        {
            // Lists are emptied but their keys kept, so GetErrors returns an empty list for those
            // properties afterwards. ErrorsChanged fires once for each key.
            foreach (string key in ErrorCollection.Keys.ToList())
            {
                ErrorCollection[key].Clear();
                RaiseErrorsChanged(key);
            }
            HasErrors = false;
        }

        #region Propety Update

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The default name comes from CallerMemberName, but the setters here pass names
        /// explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            // Every property change, including those raised while the constructor runs, also
            // raises FileChanged with null event args.
            OnFileChanged(null);
        }

        public static event System.EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        public static void OnStaticPropertyChanged(string propertyName)
        {
            var handler = StaticPropertyChanged;
            if (handler != null)
            {
                // The sender is null because the changed value is static and belongs to no
                // instance.
                handler(null, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event EventHandler FileChanged;

        public void OnFileChanged(EventArgs e)
        {
            if (FileChanged != null)
            {
                FileChanged(this, e);
            }
        }

        #endregion

        #region Error Update

        public System.Collections.IEnumerable GetErrors(string prop)
        {
            // Returns null for a blank or never-used property name.
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop))
            {
                return null;
            }
            else
            {
                return ErrorCollection[prop];
            }
        }
        public bool HasErrors { get; protected set; }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// AddError does not change HasErrors; callers set it. Errors go to the front of the list
        /// and warnings to the back, so errors come first. A message already present is not added
        /// again and raises nothing.
        /// </summary>
        protected void AddError(string prop, string errorMessage, bool isWarning = false)
        {
            if (!ErrorCollection.ContainsKey(prop))
            {
                ErrorCollection[prop] = new List<string>();
            }
            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                if (isWarning)
                {
                    ErrorCollection[prop].Add(errorMessage);
                }
                else
                {
                    ErrorCollection[prop].Insert(0, errorMessage);
                }
                RaiseErrorsChanged(prop);
            }

        }

        protected void RemoveError(string prop, string errorMessage)
        {
            if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
            {
                ErrorCollection[prop].Remove(errorMessage);
                // Unlike RemoveAllErrors, this removes the key once its list is empty.
                if (ErrorCollection[prop].Count == 0)
                {
                    ErrorCollection.Remove(prop);
                }
                RaiseErrorsChanged(prop);
            }
        }

        protected void RaiseErrorsChanged(string prop)
        {
            if (this.ErrorsChanged != null)
            {
                ErrorsChanged(this, new DataErrorsChangedEventArgs(prop));
            }
        }

        #endregion

        public virtual Version MinFirmwareVersion
        {
            get
            {
                // Rule types override these firmware members. The base reports 1.0.0 with a value
                // concern.
                return new Version("1.0.0");
            }
        }

        public virtual FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                return FirmwareNotification.Reason.Value;
            }
        }

        public virtual List<string> Verbiage
        {
            get
            {
                return new List<string> { "Read/write maps supported since 1.0" };
            }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                // Lists every DXMPrefix value, so every part number counts as compatible. A new
                // list is built on each read.
                var fwpncomp = new List<FirmwareNotification.DXMPrefix>();
                fwpncomp.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return fwpncomp;
            }
        }
    }

    /// <summary>
    /// Read rule. It hides Count, LocalReg and RemoteRegister to add validation, and records the
    /// registers it touches in their UsedInRTUReadMaps lists.
    /// </summary>
    public class RTURead : RTUBase, IDXMConfigCleanUp
    {
        [Flags]
        public enum RTUReadFlags : uint 
        {
            None = 0,
            /// <summary>
            /// Bit value 2; no flag uses bit 0.
            /// </summary>
            ApplyOffsetBeforeScale = 1 << 1
        }

        protected static readonly string ERROREventRegInRange = "Rule is overwriting event register";

        private double _default;
        private int _maxFail;
        private RTUReadFlags _flags;

        public uint Flags 
        {
            get
            {
                return (uint)_flags;
            }
            set
            {
                // Enum.TryParse accepts any numeric text in range, so any uint is stored as given,
                // including bits that RTUReadFlags does not name. For example, 2 turns
                // ApplyOffsetBeforeScale on.
                _flags = RTUReadFlags.None;
                RTUReadFlags tempFlags;
                if(Enum.TryParse((value.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat)), out tempFlags))
                {
                    _flags = tempFlags;
                }
                OnPropertyChanged("Flags");
                // ApplyOffsetBeforeScale reads the same bits, so it is raised too.
                OnPropertyChanged("ApplyOffsetBeforeScale");
            }
        }

        public bool ApplyOffsetBeforeScale
        {
            get
            {
                return _flags.HasFlag(RTUReadFlags.ApplyOffsetBeforeScale);
            }
            set 
            {
                // Sets or clears only this bit; all other bits in _flags are kept.
                if (value == true)
                {
                    _flags |= RTUReadFlags.ApplyOffsetBeforeScale;
                }
                else
                {
                    _flags &= ~RTUReadFlags.ApplyOffsetBeforeScale;
                }
                OnPropertyChanged("ApplyOffsetBeforeScale");
            }
        }

        public double Default
        {
            get 
            { 
                return _default;
            } 
            set 
            {
                _default = value;
                OnPropertyChanged("Default");
            }
        }

        public int MaxFail
        {
            get 
            { 
                return _maxFail;
            } 
            set 
            { 
                // Accepts 0..255; anything else becomes 0, not 255. For example, 300 gives 0.
                if (value >= 0 && value <= 0xff)
                {
                    _maxFail = value;
                }
                else
                {
                    _maxFail = 0;
                }

                OnPropertyChanged("MaxFail");
            }
        }

        public bool InUse
        {

            get
            {
                // Unit 0 passes the Unit setter but makes this false.
                return (RegFile.InRange(_localReg, false, false) != 0) 
                    && (_remoteRegister > 0 && _remoteRegister <= 0xffff)  
                    && (_unit >= 1 && _unit <= 0xf7);
            }
        }

        public override int EventReg
        {
            get
            {
                return base.EventReg;
            }
            set
            {
                // The old value must be read before base.EventReg changes it, so the rule can be
                // removed from the old register's usage list.
                int previousEventReg = base.EventReg;
                base.EventReg = value;

                if (RegFile.LocalRegSet.ContainsKey(previousEventReg))
                {
                    RegFile.LocalRegSet[previousEventReg].UsedInRTUReadMaps.Remove(this);
                }
                else if (RegFile.VirtualRegisters.ContainsKey(previousEventReg))
                {
                    RegFile.VirtualRegisters[previousEventReg].UsedInRTUReadMaps.Remove(this);
                }

                // Zero means no event register, so no list receives the rule.
                if (base.EventReg != 0)
                {
                    if (RegFile.LocalRegSet.ContainsKey(base.EventReg))
                    {
                        RegFile.LocalRegSet[base.EventReg].UsedInRTUReadMaps.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(base.EventReg))
                    {
                        RegFile.VirtualRegisters[base.EventReg].UsedInRTUReadMaps.Add(this);
                    }
                }



                // Revalidates because the new event register may fall inside the rule's local
                // range.
                Validate();
                OnPropertyChanged("EventRegRegisterPresenter");
            }
        }

        public LocalRegisterPresenter EventRegRegisterPresenter
        {
            get
            {
                // Returns RegisterFile.NullRegister when the event register is in neither
                // LocalRegSet nor VirtualRegisters.
                LocalRegisterPresenter eventReg = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(EventReg))
                {
                    eventReg = RegFile.LocalRegSet[EventReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(EventReg))
                {
                    eventReg = RegFile.VirtualRegisters[EventReg];
                }
                return eventReg;
            }
        }

        public new int Count
        {
            get
            {
                return base.Count;
            }
            set 
            {
                // Clamps to 1..MAX_REGS_PER_RULE before the float rule below is applied.
                if (value < 1)
                {
                    value = 1;
                }
                else if (value > MAX_REGS_PER_RULE)
                {
                    value = MAX_REGS_PER_RULE;
                }

                // Float local registers need an even remote count. An odd value moves in the
                // direction of the edit: with Count at 4, setting 5 gives 6; with Count at 6,
                // setting 5 gives 4. A LocalReg that is not a key of LocalRegSet is treated as
                // not float.
                if (RegFile.LocalRegSet.ContainsKey(LocalReg) && RegFile.LocalRegSet[LocalReg].IsFloat && value % 2 != 0)
                {
                    if(value >= base.Count)
                    {
                        value++; 
                    }
                    else
                    {
                        value--;
                    }

                    // Setting 1 on a float rule whose Count is 2 or more steps down to 0, which is
                    // then raised to 2. For example, Count 4 set to 1 gives 2.
                    if (value == 0)
                    {
                        value = 2;
                    }
                    else if (value > MAX_REGS_PER_RULE)
                    {
                        value = MAX_REGS_PER_RULE;
                    }
                }


                // Clearing must use the old Count, because RegistersInUse is computed from it.
                // Clearing after the change would leave the rule in the lists of registers it no
                // longer covers.
                ClearRegisterUsageLists();
               base.Count = value;
                // Re-adds the rule to the lists for the new range and the event register.
                AntiCleanUp();

                Validate();
                OnPropertyChanged("UpperLocalRegister");
                OnPropertyChanged("UpperRemoteRegister");
                OnPropertyChanged("RegistersInUse");
            }
        }

        public new int LocalReg
        {
            get
            {
                return base.LocalReg;
            }
            set
            {
                // Removes the rule from the old range's lists while LocalReg still holds its old
                // value.
                ClearRegisterUsageLists();
                // Out-of-range values are ignored here, so the old LocalReg stays. In-range values
                // pass to the base setter, which also resets Count through UpperLocalRegister.
                if(RegFile.InRange(value, false, false) != 0)
                {
                    base.LocalReg = value;
                }

                AntiCleanUp();
                // Reassigning Count runs the even-count rule again for the new start register,
                // which may be float when the old one was not.
                Count = Count;

                Validate();
            }
        }

        public new int RemoteRegister
        {
            get
            {
                return base.RemoteRegister;
            }
            set
            {
                // Validate then clears the errors the base setter recorded and rebuilds them,
                // reporting the remote range under Count.
                base.RemoteRegister = value;
                Validate();
            }
        }

        /// <summary>
        /// Same halving as FixedCount, but it indexes LocalRegSet directly, so it throws when
        /// LocalReg is not a key. Validate reads it only after the UpperLocalRegister key test
        /// passes.
        /// </summary>
        protected int RegisterCount
        {
            get
            {
                int regCount = _count;

                if (RegFile.LocalRegSet[LocalReg].IsFloat)
                {
                    regCount = _count / 2;
                }

                return regCount;
            }
        }
        

        public RTURead()
        {
            // Overrides the base default of 0 so that InUse can be true for a new rule.
            Unit = 1;

            _default = 0;
            _maxFail = 0;

            ValidDataStoreTypes = new List<LocalRegisterPresenter.RegAbstractionType>
            {
                LocalRegisterPresenter.RegAbstractionType.Input,
                LocalRegisterPresenter.RegAbstractionType.Storage
            };

            // When registers are loaded, the new rule is entered in the usage lists of its default
            // range. With no registers loaded, this step is skipped.
            if(RegFile.LocalRegSet.Keys.Count != 0)
            {
                ClearRegisterUsageLists();
                AntiCleanUp();
            }
        }


        public override bool AssignRegisterNumbersFromDataStores()
        {
            // The start register comes from the start data store, or 1 without one. The event
            // register comes from the end data store, or 0 for none. Both go through the
            // validating setters.
            LocalReg = this.DataStoreInStart?.LocalRegister?.ID ?? 1;
            EventReg = this.DataStoreInEnd?.LocalRegister?.ID ?? 0;

            // Re-syncs the usage lists after both values are in place.
            ClearRegisterUsageLists();
            AntiCleanUp();

            return true;
        }

        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            // Both checks run, so a register number that matches both LocalReg and EventReg sets
            // both data stores. The method always returns true.
            if(LocalReg == regNum)
            {
                this.DataStoreInStart = dataStore;
            }
            
            if(EventReg == regNum)
            {
                this.DataStoreInEnd = dataStore;
            }

            return true;
        }

        public void ClearRegisterUsageLists()
        {
            // Skipped entirely when either register set is missing.
            if(RegFile.LocalRegSet != null && RegFile.VirtualRegisters != null)
            {
                foreach(var reg in RegistersInUse)
                {
                    if(reg.UsedInRTUReadMaps.Contains(this))
                    {
                        reg.UsedInRTUReadMaps.Remove(this);
                    }
                }

                // The event register is handled separately because RegistersInUse covers only the
                // data range.
                if(RegFile.LocalRegSet.ContainsKey(EventReg) && RegFile.LocalRegSet[EventReg].UsedInRTUReadMaps.Contains(this))
                {
                    RegFile.LocalRegSet[EventReg].UsedInRTUReadMaps.Remove(this);
                }
                if (RegFile.VirtualRegisters.ContainsKey(EventReg) && RegFile.VirtualRegisters[EventReg].UsedInRTUReadMaps.Contains(this))
                {
                    RegFile.VirtualRegisters[EventReg].UsedInRTUReadMaps.Remove(this);
                }
            }
        }

        protected void Validate()
        {
            // Starts from an empty error set, so only the problems found in this run remain.
            RemoveAllErrors();

            // For example, with LocalReg 10 and UpperLocalRegister 12, an EventReg of 11 falls
            // inside the range and is flagged.
            if (base.EventReg >= LocalReg && base.EventReg <= UpperLocalRegister)
            {
                AddError("EventReg", ERROREventRegInRange);
                HasErrors = true;

                // Each failing check raises a change on the property it blames, so bound views
                // query GetErrors again.
                OnPropertyChanged("EventReg");
            }

            if (UpperRemoteRegister > 0xffff)
            {
                AddError("Count", ERRORReadCountRemoteOutOfRange);
                HasErrors = true;
                OnPropertyChanged("Count");
            }

            // Flags a range whose first and last local registers differ in IsFloat.
            if (RegFile.LocalRegSet.ContainsKey(UpperLocalRegister) && RegFile.LocalRegSet[LocalReg].IsFloat != RegFile.LocalRegSet[UpperLocalRegister].IsFloat)
            {
                AddError("LocalReg", ERRORCrossingBoundaries);
                HasErrors = true;
                OnPropertyChanged("LocalReg");
            }

            int tempReg = 0;
            // Fails when the computed last register is not a LocalRegSet key, such as 0 when
            // LocalReg is virtual, or when RegisterAddition reports failure.
            if (!RegFile.LocalRegSet.ContainsKey(UpperLocalRegister) || !RegFile.RegisterAddition(LocalReg, RegisterCount, out tempReg, false))
            {
                AddError("LocalReg", ERROROutOfLocalRegisterRange);
                HasErrors = true;
                OnPropertyChanged("LocalReg");
            }
        }

        public void AntiCleanUp()
        {
            // Only LocalRegSet is null-checked for the whole block; VirtualRegisters is checked
            // just before it is used.
            if (RegFile.LocalRegSet != null)
            {
                foreach (var reg in RegistersInUse)
                {
                    // Each add is guarded by Contains, so repeated calls leave at most one entry
                    // per register.
                    if (!reg.UsedInRTUReadMaps.Contains(this))
                    {
                        reg.UsedInRTUReadMaps.Add(this);
                    }
                }

                // VirtualRegisters is tried only when the LocalRegSet branch does not apply.
                if (RegFile.LocalRegSet.ContainsKey(EventReg) && !RegFile.LocalRegSet[EventReg].UsedInRTUReadMaps.Contains(this))
                {
                    RegFile.LocalRegSet[EventReg].UsedInRTUReadMaps.Add(this);
                }
                else if (RegFile.VirtualRegisters != null && RegFile.VirtualRegisters.ContainsKey(EventReg) && !RegFile.VirtualRegisters[EventReg].UsedInRTUReadMaps.Contains(this))
                {
                    RegFile.VirtualRegisters[EventReg].UsedInRTUReadMaps.Add(this);
                }
            }
        }

        public override Version MinFirmwareVersion
        {
            get
            {
                // ApplyOffsetBeforeScale needs firmware 2.0.0 and is reported as an attribute
                // concern. Without it, the rule reports the same values as the base.
                if (ApplyOffsetBeforeScale == true)
                {
                    return new Version("2.0.0");
                }
                return new Version("1.0.0");
            }
        }

        public override FirmwareNotification.Reason SourceOfConcern
        {
            get 
            {
                if (ApplyOffsetBeforeScale == true)
                {
                    return FirmwareNotification.Reason.Attribute;
                }
                return FirmwareNotification.Reason.Value;
            }
        }

        public override List<string> Verbiage
        {
            get
            {
                if (ApplyOffsetBeforeScale == true)
                {
                    return new List<string>() { "Apply offset before scale is 2.0 or higher" };
                }
                return new List<string> { "Read/write maps supported since 1.0" };
            }  
        }
    }


}
