/*
 * Wraps a local register for an editor, adding rules and display values on top of the stored
 * register settings. Setters keep related fields consistent: sign or type changes zero
 * out-of-range values, constant, counter and reset modes exclude one another, and changing the
 * protocol moves the register between the shared EIP input and output lists sorted by ID.
 * Per-feature collections record where the register is referenced; InUse and the counts read them.
 * Two static delegates keyed by register ID answer the nonvolatile and value-type-option
 * questions. VirtualRegister pins most settings to fixed values and ignores writes to them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;


namespace DXMXML
{
    /// <summary>
    /// Adds modes, reference tracking and change notification to LocalRegister. A register's kind
    /// (normal, reset or IOLink) is fixed at construction and decides which modes its setters
    /// accept.
    /// </summary>
    public class LocalRegisterPresenter : LocalRegister
    {
        /// <summary>
        /// Kind of register, stored in _regType by the constructor and read by IsResetRegister and
        /// IsIOLinkRegister.
        /// </summary>
        public enum RegisterIs
        {
            Normal=0,
            Reset,
            IOLink,
        }

        public static string DataStoreInUseVerbiage { get; } = "Yes";
        public static string DataStoreNotInUseVerbiage { get; } = "";

        private bool _isconstant;
        private double _constantValue=0;

        private bool _isCounter;
        private ConstantOrCounter _constOrCounter = ConstantOrCounter.None;

        /// <summary>
        /// Set only by the constructor, so a register cannot change kind later.
        /// </summary>
        private RegisterIs _regType;

        /// <summary>
        /// Reset period in minutes, kept between 0 and 1440 by the Reset setter.
        /// </summary>
        private int _Reset = 0;
        private ResetOrCounterOrConstant _ResetOrConstOrCounterState = ResetOrCounterOrConstant.None;
        /// <summary>
        /// Shared lists of display name and operation pairs for the scale picker. ScaleOperations
        /// hands out these instances, so callers must not change them.
        /// </summary>
        protected static readonly List<Tuple<string,ScaleOperation>> IntScaleOperations;
        protected static readonly List<Tuple<string, ScaleOperation>> FloatScaleOperations;

        /// <summary>
        /// Builds both scale lists once, in the order Enum.GetValues yields. Each display name is
        /// the enum name with its first letter upper-cased, for example modulo becomes "Modulo".
        /// Both lists share the same tuple objects. Modulo goes only into the integer list,
        /// matching the ScaleTypeEnum setter that refuses modulo for float registers.
        /// </summary>
        static LocalRegisterPresenter()
        {
            IntScaleOperations = new List<Tuple<string, ScaleOperation>>();
            FloatScaleOperations = new List<Tuple<string, ScaleOperation>>();
            
            foreach (ScaleOperation op in Enum.GetValues(typeof(ScaleOperation)))
            {
                Tuple<string, ScaleOperation> tup = new Tuple<string, ScaleOperation>(op.ToString().First().ToString().ToUpper() + op.ToString().Substring(1), op);
                IntScaleOperations.Add(tup);
                if (op != ScaleOperation.modulo)
                {
                    FloatScaleOperations.Add(tup);
                }
            }
        }

        /// <summary>
        /// Every UsedIn collection is created here, so InUse and the count properties can read them
        /// at once. All modes start off and the abstraction type starts at None.
        /// </summary>
        public LocalRegisterPresenter(int ID, string name = "", bool isFloat = false, RegisterIs regis = RegisterIs.Normal) : base(ID, name, isFloat)
        {
            UsedInRTUWriteMaps = new ObservableCollection<RTUWrite>();
            UsedInRTUReadMaps = new ObservableCollection<RTURead>();
            UsedInThresholds = new ObservableCollection<ThresholdPresenter>();
            UsedInCascade = new ObservableCollection<CascadePresenter>();
            UsedInCalculation = new ObservableCollection<CalculatePresenter>();
            UsedInOneTimeEvents = new ObservableCollection<OneTimeEventPresenter>();
            UsedInWeeklyEvents = new ObservableCollection<WeeklyEventPresenter>();
            UsedInTrendRules = new ObservableCollection<TrendRulePresenter>();
            UsedInDecoderRules = new ObservableCollection<DecoderPresenter>();
            UsedInDelayRules = new ObservableCollection<DelayRule>();
            UsedInScalerRules = new ObservableCollection<ScalerRule>();
            UsedInJ1939Read = new ObservableCollection<J1939Read>();
            UsedInJ1939Write = new ObservableCollection<J1939Write>();
            UsedInTrackerRules = new ObservableCollection<Tracker>();
            UsedInControlGateRules = new ObservableCollection<ControlGate>();
            UsedInModbusTCPReadRules = new ObservableCollection<ModbusTCP.ModbusTCPReadRule>();
            UsedInModbusTCPWriteRules = new ObservableCollection<ModbusTCP.ModbusTCPWriteRule>();
            UsedInLogFiles = new ObservableCollection<LogFile>();
            _regType = regis;
            _isconstant = false;
            _isCounter = false;
            _constOrCounter = ConstantOrCounter.None;
            _ResetOrConstOrCounterState = ResetOrCounterOrConstant.None;
            _constantValue = 0;
            _Reset = 0;
            AbstractionType = RegAbstractionType.None;
        }

        /// <summary>
        /// Shared lists that the ProtocolConvEnum setter keeps ordered by register ID. While a list
        /// is null, registers are neither added to it nor removed from it.
        /// </summary>
        public static ObservableCollection<LocalRegisterPresenter> EIPOutputs { get; set; }
        public static ObservableCollection<LocalRegisterPresenter> EIPInputs { get; set; }

        public override ProtocolIO ProtocolConvEnum
        {
            get
            {
                return _protocolConv;
            }
            // Removes the register from both EIP lists before storing the new value, so it is
            // never in both at once. It then inserts it where it belongs by ID. Example: inputs
            // with IDs 3 and 7 plus this register with ID 5 sort to 3, 5, 7, so it is inserted at
            // index 1. The sorted position only keeps the list in order if the list was already
            // sorted by ID.
            set
            {
                if (EIPOutputs != null && EIPOutputs.Contains(this))
                {
                    EIPOutputs.Remove(this);
                }
                if (EIPInputs != null && EIPInputs.Contains(this))
                {
                    EIPInputs.Remove(this);
                }
                _protocolConv = value;

                List<LocalRegisterPresenter> temp = new List<LocalRegisterPresenter>();
                switch (value)
                {
                    case ProtocolIO.EIP_Input:
                        {
                            if (EIPInputs != null)
                            {
                                if (!EIPInputs.Contains(this))
                                {
                                    temp.AddRange(EIPInputs);
                                    temp.Add(this);
                                    var i = temp.OrderBy(x => x.ID).ToList().IndexOf(this);
                                    EIPInputs.Insert(i, this);
                                }
                            }
                            break;
                        }
                    case ProtocolIO.EIP_Output:
                        {
                            if (EIPOutputs != null)
                            {
                                if (!EIPOutputs.Contains(this))
                                {
                                    temp.AddRange(EIPOutputs);
                                    temp.Add(this);
                                    var i = temp.OrderBy(x => x.ID).ToList().IndexOf(this);
                                    EIPOutputs.Insert(i, this);
                                }
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                // Both property names are raised so bindings to the text form and the enum form
                // refresh together.
                OnPropertyChanged("ProtocolConv");
                OnPropertyChanged("ProtocolConvEnum");
            }
        }

        /// <summary>
        /// True when any tracked collection has entries, when the register is a constant or a
        /// counter, when a reset register has a nonzero period, or when an abstraction type is set.
        /// Only if none of these hold does it fall back to base.InUse. For registers that are not
        /// reset registers, Reset returns -1, so the reset test lets them through unchanged.
        /// </summary>
        public bool InUse
        {
            get
            {
                if (UsedInCalculation == null || UsedInCalculation.Count == 0)
                {
                    if (UsedInRTUWriteMaps == null || UsedInRTUWriteMaps.Count == 0)
                    {
                        if (UsedInRTUReadMaps == null || UsedInRTUReadMaps.Count == 0)
                        {
                            if (UsedInThresholds == null || UsedInThresholds.Count == 0)
                            {
                                if (UsedInCascade == null || UsedInCascade.Count == 0)
                                {
                                    if (UsedInOneTimeEvents == null || UsedInOneTimeEvents.Count == 0)
                                    {
                                        if (UsedInWeeklyEvents == null || UsedInWeeklyEvents.Count == 0)
                                        {
                                            if (UsedInTrendRules == null || UsedInTrendRules.Count == 0)
                                            {
                                                if (UsedInDecoderRules == null || UsedInDecoderRules.Count == 0)
                                                {
                                                    if (UsedInDelayRules == null || UsedInDelayRules.Count == 0)
                                                    {
                                                        if (UsedInScalerRules == null || UsedInScalerRules.Count == 0)
                                                        {
                                                            if (UsedInJ1939Read == null || UsedInJ1939Read.Count == 0)
                                                            {
                                                                if (UsedInJ1939Write == null || UsedInJ1939Write.Count == 0)
                                                                {
                                                                    if (UsedInTrackerRules == null || UsedInTrackerRules.Count == 0)
                                                                    {
                                                                        if (UsedInControlGateRules == null || UsedInControlGateRules.Count == 0)
                                                                        {
                                                                            if (UsedInModbusTCPReadRules == null || UsedInModbusTCPReadRules.Count == 0)
                                                                            {
                                                                                if (UsedInModbusTCPWriteRules == null || UsedInModbusTCPWriteRules.Count == 0)
                                                                                {
                                                                                    if (!IsConstant && !IsCounter)
                                                                                    {
                                                                                        if (!IsResetRegister || Reset == 0)
                                                                                        {
                                                                                            if (AbstractionType == RegAbstractionType.None)
                                                                                            {
                                                                                                return base.InUse;
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
        }

        public bool IsNonvolatile
        {
            get
            {
                // Asks the externally set delegate about this ID. When no delegate is set, the
                // answer is false.
                return NonVolatileDelegate?.Invoke(ID) ?? false;
            }
        }
        internal static Func<int, bool> NonVolatileDelegate { get; set; }

        public bool IsResetRegister
        {
            get
            {
                return _regType == RegisterIs.Reset;
            }
        }

        public bool IsIOLinkRegister
        {
            get
            {
                return _regType == RegisterIs.IOLink;
            }
        }

        /// <summary>
        /// Reads -1 for registers that are not reset registers. Writes are ignored for those
        /// registers and for negative values. Values over 1440 minutes are clamped, so 2000 stores
        /// 1440. Change notifications fire in every case.
        /// </summary>
        public int Reset
        {
            get
            {
                if (!IsResetRegister)
                {
                    return -1;
                }
                return _Reset;
            }
            set
            {
                if (IsResetRegister)
                {
                    if (value >= 0)
                    {
                        if (value > 1440)
                        {
                            _Reset = 1440;
                        }
                        else
                        {
                            _Reset = value;
                        }
                    }
                }
                OnPropertyChanged("Reset");
                OnPropertyChanged("FormattedConstant");
                OnPropertyChanged("ResetTimeSpan");
            }
        }
        public TimeSpan ResetTimeSpan
        {
            get
            {
                if (IsResetRegister)
                {
                    // 10,000,000 ticks make one second, so this multiplies out to ticks per
                    // minute. Example: 90 minutes becomes a span of 1 hour 30 minutes.
                    return new TimeSpan(10000000L * 60L * _Reset);
                }
                return new TimeSpan(0);
            }
            set
            {
                // Fractional minutes are truncated, so 90.9 minutes stores 90. The value then goes
                // through the Reset setter's clamping and type check.
                Reset = (int)value.TotalMinutes;
            }
        }

        /// <summary>
        /// Index 0 means signed, and any other value means unsigned. After storing it, the setter
        /// zeroes a default or constant that no longer fits the new range. Example: a default of -3
        /// becomes 0 when switching to unsigned. The constant is checked only while IsConstant is
        /// set, because otherwise it already reads 0.
        /// </summary>
        public new int SignTypeIndex
        {
            get
            {
                return base.SignTypeIndex;
            }
            set
            {
                base.SignTypeIndex = value;

                if (value == 0)
                {//signed
                    if (DefaultValue > int.MaxValue || DefaultValue < int.MinValue)
                    {
                        DefaultValue = 0;
                    }
                    if (this.IsConstant)
                    {
                        if(ConstantValue > int.MaxValue || ConstantValue < int.MinValue)
                        {
                            this.ConstantValue = 0;
                        }
                    }
                }
                else
                {//unsigned

                    if (DefaultValue > uint.MaxValue || DefaultValue < 0)
                    {
                        DefaultValue = 0;
                    }
                    if(IsConstant)
                    {
                        if(ConstantValue > uint.MaxValue || ConstantValue<0)
                        {
                            ConstantValue = 0;
                        }
                    }
                }
                OnPropertyChanged("ConstantMinValue");
                OnPropertyChanged("ConstantMaxValue");
            }
        }

        /// <summary>
        /// Reads 0 unless counter mode is on. A positive value stores the period and turns counter
        /// mode on. Zero or a negative value turns counter mode off but leaves the stored base
        /// value as it was.
        /// </summary>
        public new int Counter
        {
            get
            {
                int retval = 0;
                if (IsCounter)
                {
                    retval = base.Counter;
                }
                return retval;
            }
            set
            {
                if (value > 0)
                {
                    base.Counter = value;
                    this.IsCounter = true;
                }
                else
                {
                    this.IsCounter = false;
                }
            }
        }

        public new ScaleOperation ScaleTypeEnum
        {
            get
            {
                return base.ScaleTypeEnum;
            }
            // Float registers cannot take modulo. Asking for it stores None instead, which keeps
            // the value among the float register's ScaleOperations choices.
            set
            {
                if (!IsFloat)
                {
                    base.ScaleTypeEnum = value;
                }
                else
                {
                    if (value != ScaleOperation.modulo)
                    {
                        base.ScaleTypeEnum = value;
                    }
                    else
                    {
                        base.ScaleTypeEnum = ScaleOperation.None;
                    }
                }
            }
        }
 
        public new string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Null is ignored, so the name can be blanked only with an empty string.
                if (value != null)
                {
                    base.Name = value;
                }
            }
        }

        public new double ScaleValue
        {
            // Reset registers report 0 for scaling, timeout and default, and "None" for units,
            // while the stored values stay untouched. Switching the kind would show those stored
            // values again, but the kind is fixed after construction.
            get
            {
                double retval = base.ScaleValue;
                if (this.IsResetRegister)
                {
                    retval = 0;
                }
                return retval;
            }
            set
            {
                base.ScaleValue = value;
            }
        }
        public new double ScaleOffset
        {
            get
            {
                double retval = base.ScaleOffset;
                if (this.IsResetRegister)
                {
                    retval = 0;
                }
                return retval;
            }
            set
            {
                base.ScaleOffset = value;
            }
        }
        public new double DefaultValue
        {
            get
            {
                double temp = base.DefaultValue;
                if (this.IsResetRegister)
                {
                    temp = 0;
                }
                return temp;
            }
            // Converts to the register's number type before storing. Convert rounds to the nearest
            // integer, with halves going to the even neighbour, so 2.5 stores 2 and 3.5 stores 4.
            // Convert throws OverflowException for values outside the target range, for example -1
            // on an unsigned register.
            set
            {
                if (IsFloat)
                {
                    base.DefaultValue = Convert.ToSingle(value);
                }
                else
                {
                    if (Signed)
                    {
                        base.DefaultValue = Convert.ToInt32(value);
                    }
                    else
                    {
                        base.DefaultValue = Convert.ToUInt32(value);
                    }
                }
            }
        }
        public new double ServerTimeOut
        {
            get
            {
                double retval = base.ServerTimeOut;
                if (this.IsResetRegister)
                {
                    retval = 0;
                }
                return (retval);
            }
            set
            {
                base.ServerTimeOut = value;
            }
        }

        public new string Units
        {
            get
            {
                string retval = base.Units;
                if (this.IsResetRegister)
                {
                    retval = "None";
                }
                return retval;
            }
            set
            {
                base.Units = value;
            }
        }

        /// <summary>
        /// Full reset: clears the reference lists and the name.
        /// </summary>
        public void Clear()
        {
            Clear(true, true);
        }

        /// <summary>
        /// Returns every setting to its empty state through the public setters, so the clamping and
        /// notifications above still apply. IsConstant is turned off before ConstantValue is
        /// written, and the constant setter only stores while IsConstant is on. Setting
        /// ProtocolConvEnum to None also removes the register from the shared EIP lists. When
        /// clearUsedInLists is false the reference collections are left as they are, so InUse can
        /// still report true.
        /// </summary>
        public void Clear( bool clearUsedInLists, bool clearName = true)
        {
            this.IsConstant = false;
            this.IsCounter = false;
            this.ConstantValue = 0;
            this.Units = "None";
            if (clearName)
            {
                this.Name = "";
            }
            this.LCDPerms = 0;
            this.WebPerms = 0;
            this.CloudSettings = CyclicPushAndPerms.None;
            this.Signed = false;
            this.ServerTimeOut = 0;
            this.DefaultValue = 0;
            this.CloudIO = 0;
            this.ScaleTypeEnum = ScaleOperation.None;
            this.ScaleValue = 0;
            this.ScaleOffset = 0;
            this.NumType = "";
            this.ProtocolConvEnum = ProtocolIO.None;
            this.LogFiles = 0;
            this.ConstOrCounter = ConstantOrCounter.None;
            this.Reset = 0;
            this.Tag = string.Empty;
            this.GroupDecimal = 0;
            this.IoTGroupDecimal = 0;
            this.IoT = IoTValue.None;
            if (clearUsedInLists)
            {
                this.UsedInRTUWriteMaps.Clear();
                this.UsedInRTUReadMaps.Clear();
                this.UsedInModbusTCPReadRules.Clear();
                this.UsedInModbusTCPWriteRules.Clear();
                this.UsedInThresholds.Clear();
                this.UsedInCascade.Clear();
                this.UsedInCalculation.Clear();
                this.UsedInOneTimeEvents.Clear();
                this.UsedInWeeklyEvents.Clear();
                this.UsedInTrendRules.Clear();
                this.UsedInDecoderRules.Clear();
                this.UsedInDelayRules.Clear();
                this.UsedInScalerRules.Clear();
                this.UsedInTrackerRules.Clear();
                this.UsedInControlGateRules.Clear();
                this.UsedInJ1939Read.Clear();
                this.UsedInJ1939Write.Clear();
            }
            this.AbstractionType = RegAbstractionType.None;
        }

        #region Options /Values
        /// <summary>
        /// Raising CounterValues and FormattedConstant keeps the counter choice and the summary
        /// text in step with this flag.
        /// </summary>
        public bool IsCounter
        {
            get
            {
                return _isCounter;
            }
            set
            {
                _isCounter = value;
                OnPropertyChanged("IsCounter");
                OnPropertyChanged("CounterValues");
                OnPropertyChanged("FormattedConstant");
            }
        }

        public new CounterValues CounterEnum
        {
            get
            {
                return base.CounterEnum;
            }
            set
            {
                base.CounterEnum = value;
                OnPropertyChanged("FormattedConstant");
            }
        }

        public ResetOrCounterOrConstant ResetOrConstOrCounter
        {
            get
            {
                return _ResetOrConstOrCounterState;
            }
            // Only reset registers act on this value; for other registers it is ignored, though
            // notifications still fire. Choosing Reset makes sure the period is at least 1 minute,
            // and any other choice sets it to 0. Either way, constant and counter modes are
            // cleared. The state is stored last because ConstOrCounterLogic overwrites it first.
            set
            {
                if (this.IsResetRegister)
                {
                    switch (value)
                    {
                        case ResetOrCounterOrConstant.Reset:
                            if (this.Reset == 0)
                            {
                                this.Reset = 1;
                            }
                            ConstOrCounterLogic(ConstantOrCounter.None);
                            break;
                        default:
                            this.Reset = 0;
                            ConstOrCounterLogic(ConstantOrCounter.None);
                            break;
                    }
                    _ResetOrConstOrCounterState = value;
                }
                OnPropertyChanged("ResetOrConstOrCounter");
                OnPropertyChanged("FormattedConstant");
                OnPropertyChanged("IsReset");
            }
        }

        /// <summary>
        /// Set from outside and keyed by register ID. While it is unset, SupportsValueTypeOptions
        /// is false and the constant and counter choices have no effect.
        /// </summary>
        internal static Func<int, bool> SupportsValueTypeOptionsDelegate { get; set; }

        public bool SupportsValueTypeOptions
        {
            get
            {
                return SupportsValueTypeOptionsDelegate?.Invoke(ID) ?? false;
            }
        }

        public ConstantOrCounter ConstOrCounter
        {
            get
            {
                return _constOrCounter;
            }
            set
            {
                ConstOrCounterLogic(value);
                OnPropertyChanged("ConstOrCounter");
            }
        }

        /// <summary>
        /// When value-type options are supported, it switches the constant and counter flags to
        /// match the choice and mirrors it into the reset, constant or counter state by numeric
        /// value. When they are not supported, only the two stored choices go back to None, and the
        /// IsConstant and IsCounter flags keep their current values.
        /// </summary>
        private void ConstOrCounterLogic( ConstantOrCounter value)
        {
            if (SupportsValueTypeOptions)
            {
                switch (value)
                {
                    case ConstantOrCounter.Constant:
                        this.IsConstant = true;
                        this.IsCounter = false;
                        break;
                    case ConstantOrCounter.Counter:
                        this.IsConstant = false;
                        this.IsCounter = true;
                        break;
                    default:
                        this.IsConstant = false;
                        this.IsCounter = false;
                        break;
                }
                _ResetOrConstOrCounterState = (ResetOrCounterOrConstant)value;
                _constOrCounter = value;
            }
            else
            {
                _ResetOrConstOrCounterState = ResetOrCounterOrConstant.None;
                _constOrCounter = ConstantOrCounter.None;
            }
            OnPropertyChanged("ResetOrConstOrCounter");
        }

        public bool IsConstant
        {
            get
            {
                return _isconstant;
            }
            set
            {
                _isconstant = value;
                OnPropertyChanged("IsConstant");
                OnPropertyChanged("ConstantValue");
                OnPropertyChanged("FormattedConstant");
            }
        }
        /// <summary>
        /// True only for a reset register whose chosen state is Reset. A nonzero period alone does
        /// not make this true.
        /// </summary>
        public bool IsReset
        {
            get
            {
                bool retval = IsResetRegister;
                if (retval)
                {
                    retval = _ResetOrConstOrCounterState == ResetOrCounterOrConstant.Reset;
                }
                return retval;
            }
        }
        /// <summary>
        /// Reads 0 unless constant mode is on. Writes are ignored unless constant mode is on, so
        /// IsConstant must be set before the value. Stored values are converted like DefaultValue,
        /// with the same rounding and overflow behaviour.
        /// </summary>
        public double ConstantValue
        {
            get
            {
                if (IsConstant)
                {
                    return _constantValue;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (IsConstant)
                {
                        if (IsFloat)
                        {
                            _constantValue = Convert.ToSingle(value);
                        }
                        else
                        {
                            if (Signed)
                            {
                                _constantValue = Convert.ToInt32(value);
                            }
                            else
                            {
                                _constantValue = Convert.ToUInt32(value);
                            }
                        }
                    OnPropertyChanged("ConstantValue");
                    OnPropertyChanged("FormattedConstant");
                }
            }
        }
        /// <summary>
        /// Builds the one-line summary shown for the register. Constant mode takes priority over
        /// counter mode, which takes priority over reset mode, and the text is empty when none
        /// applies. Float constants use seven decimals in invariant culture, so 1.5 shows as
        /// "Constant 1.5000000".
        /// </summary>
        public string FormattedConstant
        {
            get
            {
                System.Text.StringBuilder retval = new System.Text.StringBuilder();
                retval.Append("");
                if(IsConstant)
                {
                    retval.Append("Constant ");

                    if (IsFloat)
                    {
                        retval.Append(ConstantValue.ToString("F7",System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    }
                    else if (Signed)
                    {
                        retval.Append(Convert.ToInt32(ConstantValue).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    }
                    else
                    {
                        retval.Append(Convert.ToUInt32(ConstantValue).ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
                    }

                }
                else if(IsCounter)
                {
                    retval.Append("Timer with ");
                    switch (CounterEnum)
                    {
                        case CounterValues.onehundredms:
                            retval.Append("100 ms");
                            break;
                        case CounterValues.onesecond:
                            retval.Append("1 second");
                            break;
                        // Any unlisted counter setting is described as 100 ms, the same as the
                        // first case.
                        default:
                            retval.Append("100 ms");
                            break;
                    }
                    retval.Append(" increments");
                }
                else if(IsResetRegister && IsReset)
                {
                    retval.Append("Register that resets every (HH:mm) ");
                    // Example: 90 minutes shows as "01:30". The largest stored period, 1440
                    // minutes, is exactly one day with zero hours, so it shows as "24:00" rather
                    // than "00:00".
                    TimeSpan value = new TimeSpan(Reset * 10000000L * 60L);
                    if (value.Days > 0)
                    {
                        retval.Append((value.Days * 24).ToString());
                    }
                    else
                    {
                        retval.Append(value.Hours.ToString("d2"));
                    }
                    retval.Append(":");
                    retval.Append(value.Minutes.ToString("d2"));
                }
                return retval.ToString();
            }
        }
        /// <summary>
        /// Limits for the constant editor, based on the current number type. Unsigned registers
        /// start at 0, so these match the range checks in the SignTypeIndex setter.
        /// </summary>
        public double ConstantMinValue
        {
            get
            {
                if(IsFloat)
                {
                    return float.MinValue;
                }
                else if(Signed)
                {
                    return int.MinValue;
                }
                else
                {
                    return 0;
                }
            }
        }
        public double ConstantMaxValue
        {
            get
            {
                if (IsFloat)
                {
                    return float.MaxValue;
                }
                else if (Signed)
                {
                    return int.MaxValue;
                }
                else
                {
                    return uint.MaxValue;
                }
            }
        }

        /// <summary>
        /// Returns the shared static list itself, not a copy.
        /// </summary>
        public List<Tuple<string, ScaleOperation>> ScaleOperations
        {
            get
            {
                if (IsFloat)
                {
                    return FloatScaleOperations;
                }
                else
                {
                    return IntScaleOperations;
                }
            }
        }
        #endregion

        #region Used In Lists
        public ObservableCollection<RTUWrite> UsedInRTUWriteMaps { get; }
        public ObservableCollection<RTURead> UsedInRTUReadMaps { get; }

        public ObservableCollection<CascadePresenter> UsedInCascade { get; }
        public ObservableCollection<CalculatePresenter> UsedInCalculation { get; }
        public ObservableCollection<OneTimeEventPresenter> UsedInOneTimeEvents { get; }
        public ObservableCollection<ThresholdPresenter> UsedInThresholds { get; }
        public ObservableCollection<WeeklyEventPresenter> UsedInWeeklyEvents { get; }
        public ObservableCollection<TrendRulePresenter> UsedInTrendRules { get; }
        public ObservableCollection<DecoderPresenter> UsedInDecoderRules { get; }
        public ObservableCollection<DelayRule> UsedInDelayRules { get; }
        public ObservableCollection<ScalerRule> UsedInScalerRules { get; }

        public ObservableCollection<J1939Read> UsedInJ1939Read { get; }
        public ObservableCollection<J1939Write> UsedInJ1939Write { get; }
        public ObservableCollection<Tracker> UsedInTrackerRules { get; }
        public ObservableCollection<ControlGate> UsedInControlGateRules { get; }

        /// <summary>
        /// Covers only the rule-type collections. Map, event, J1939, Modbus TCP and log file
        /// references are not counted here.
        /// </summary>
        public bool IsUsedInActionRules
        {
            get
            {
                return
                UsedInThresholds.Count>0
            || UsedInCascade.Count>0
            || UsedInCalculation.Count>0
            || UsedInControlGateRules.Count>0
            || UsedInTrendRules.Count>0
            || UsedInTrackerRules.Count>0
            || UsedInDecoderRules.Count >0
            || UsedInDelayRules.Count>0
            || UsedInScalerRules.Count>0;
               
            }
        }

        public ObservableCollection<ModbusTCP.ModbusTCPWriteRule> UsedInModbusTCPWriteRules { get; }
        public ObservableCollection<ModbusTCP.ModbusTCPReadRule> UsedInModbusTCPReadRules { get; }
        public ObservableCollection<LogFile> UsedInLogFiles { get; }

        #endregion
        #region used in counts
        /// <summary>
        /// Adds up the references from the three read-side sources: RTU read maps, Modbus TCP read
        /// rules and J1939 reads.
        /// </summary>
        public int ReadMapCount
        {
            get
            {
                return UsedInRTUReadMaps.Count + UsedInModbusTCPReadRules.Count + UsedInJ1939Read.Count;
            }
        }
        /// <summary>
        /// Adds up the references from the three write-side sources: RTU write maps, Modbus TCP
        /// write rules and J1939 writes.
        /// </summary>
        public int WriteMapCount
        {
            get
            {
                return UsedInRTUWriteMaps.Count + UsedInModbusTCPWriteRules.Count + UsedInJ1939Write.Count;
            }
        }
        #endregion

        public enum RegAbstractionType
        {
            None = 0,
            Input = 1,//an input from somewhere
            Output = 2,//an output to somewhere
            Storage = 3,//something storage based
        }
        private RegAbstractionType _abstractionType;
        /// <summary>
        /// Any value other than None makes InUse report true for a LocalRegisterPresenter.
        /// </summary>
        public RegAbstractionType AbstractionType
        {
            get
            {
                return _abstractionType;
            }
            set
            {
                _abstractionType = value;
                OnPropertyChanged("AbstractionType");
            }
        }
    }

    /// <summary>
    /// A normal, integer register whose hidden members return fixed values and whose setters only
    /// raise change notifications. These new members apply only when the object is reached through
    /// a VirtualRegister reference. Code working through a LocalRegisterPresenter reference,
    /// including the inherited Clear, reaches the base members instead.
    /// </summary>
    public class VirtualRegister : LocalRegisterPresenter
    {
        public VirtualRegister(int id, string name) : base(id, name, false,RegisterIs.Normal)
        {

        }

        public new string Name
        {
            get
            {
                return base.Name;
            }
            // The incoming value is discarded, so the name given to the constructor is the one
            // that stays.
            set
            {
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Checks its own subset of collections, which includes log files, and returns false when
        /// all are empty or null. Unlike the base version, it never consults constant, counter,
        /// reset or abstraction state or base.InUse.
        /// </summary>
        public new bool InUse
        {
            get
            {
                if (UsedInCalculation == null || UsedInCalculation.Count == 0)
                {
                    if (UsedInRTUWriteMaps == null || UsedInRTUWriteMaps.Count == 0)
                    {
                        if (UsedInThresholds == null || UsedInThresholds.Count == 0)
                        {
                            if (UsedInCascade == null || UsedInCascade.Count == 0)
                            {
                                if (UsedInTrendRules == null || UsedInTrendRules.Count == 0)
                                {
                                    if (UsedInDecoderRules == null || UsedInDecoderRules.Count == 0)
                                    {
                                        if (UsedInDelayRules == null || UsedInDelayRules.Count == 0)
                                        {
                                            if (UsedInJ1939Write == null || UsedInJ1939Write.Count == 0)
                                            {
                                                if (UsedInTrackerRules == null || UsedInTrackerRules.Count == 0)
                                                {
                                                    if (UsedInControlGateRules == null || UsedInControlGateRules.Count == 0)
                                                    {
                                                        if (UsedInLogFiles == null || UsedInLogFiles.Count == 0)
                                                        {
                                                            if (UsedInModbusTCPWriteRules == null || UsedInModbusTCPWriteRules.Count == 0)
                                                            {
                                                                return false;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
                return true;
            }
        }
        public new string Units
        {
            get { return "None"; }
            set { OnPropertyChanged("Units"); }
        }
        public new int Counter
        {
            get
            {
                // Goes to LocalRegisterPresenter.Counter, so it still reads 0 unless counter mode
                // is on.
                return base.Counter;
            }
            set
            {
                OnPropertyChanged("Counter");
            }
        }
        public new ConstantOrCounter ConstOrCounter
        {
            get
            {
                return ConstantOrCounter.None;
            }
            set
            {
                OnPropertyChanged("ConstOrCounter");
            }
        }
        public new int SignedField
        {
            get
            {
                return 1;
            }
            set
            {
                OnPropertyChanged("SignedField");
            }
        }
        public new bool Signed
        {
            get
            {
                return true;
            }
            set
            {
                OnPropertyChanged("Signed");
            }
        }
        public new int CloudIO
        {
            get
            {
                return 0;
            }
            set
            {
                OnPropertyChanged("CloudIO");
            }
        }
        public new int LCDPerms
        {
            get
            {
                return 0;
            }
            set
            {
                OnPropertyChanged("LCDPerms");
                OnPropertyChanged("LCDPermsEnum");
            }
        }
        public new Perms LCDPermsEnum
        {
            get
            {
                return Perms.None;
            }
            set
            {
                OnPropertyChanged("LCDPerms");
                OnPropertyChanged("LCDPermsEnum");
            }
        }
        public new int WebPerms
        {
            get
            {
                return 0;
            }
            set
            {
                OnPropertyChanged("WebPerms");
                OnPropertyChanged("WebPermsEnum");
            }
        }
        public new Perms WebPermsEnum
        {
            get
            {
                return Perms.None;
            }
            set
            {
                OnPropertyChanged("WebPerms");
                OnPropertyChanged("WebPermsEnum");
            }
        }

        /// <summary>
        /// Always None, and the setter never touches the EIP lists. This holds only when accessed
        /// as a VirtualRegister.
        /// </summary>
        public new ProtocolIO ProtocolConvEnum
        {
            get
            {
                return ProtocolIO.None;
            }
            set
            {
                OnPropertyChanged("ProtocolConvEnum");
            }
        }

        public new int SDLogFile
        {
            get
            {
                return 0;
            }
            set
            {
                OnPropertyChanged("SDLogFile");
            }
        }

        /// <summary>
        /// Keeps the name, which the Name setter here could not restore anyway, but clears the
        /// reference lists.
        /// </summary>
        public new void Clear()
        {
            Clear(true, false);
        }

    }
}
