/*
 * Defines a Modbus write rule that sends a span of local registers to a remote device, either
 * cyclically or when local register data changes. Its UI-facing properties shadow RTUBase members
 * with new. Each one clamps or reshapes its input, runs Validate to rebuild the error list and
 * raises PropertyChanged for every dependent property. Count holds 16-bit units, so a start
 * register in float range doubles counts on the way in and halves them on the way out. Each change
 * to the start register or count removes this rule from the registers' UsedInRTUWriteMaps lists
 * and adds it back for the new range.
 */
using System.ComponentModel;
using System.Globalization;

namespace DXMXML
{
    public class RTUWrite : RTUBase, IDXMConfigCleanUp
    {
        /// <summary>
        /// Collapses remote type and the single-write flag into one UI choice; coil and hold_reg
        /// are multi-write, the Single entries set SingleCoilWrite.
        /// </summary>
        public enum CompactRemoteType
        {
            [Description("Holding register")]
            hold_reg,
            [Description("Coil")]
            coil,
            [Description("Single register")]
            SingleRegister,
            [Description("Single coil")]
            SingleCoil,
        }
        private ushort _fill;

        /// <summary>
        /// Quiet times are in seconds; each prev field holds the value in place before the last
        /// accepted change and is read by ConditionedQuietValue.
        /// </summary>
        private double _maxQuiet;
        private double _prevMaxQuiet;
        private double _minQuiet;
        private double _prevMinQuiet;
        private int _delta;

        private RTUWriteFlags _flags;
        protected RTUWriteRuleType _ruleType;

        /// <summary>
        /// Stored as raw bits and exposed as uint through Flags; SingleCoilWrite backs
        /// UseSingleWrite for coils and registers alike.
        /// </summary>
        [Flags]
        public enum RTUWriteFlags : uint
        {
            None = 0U,
            SingleCoilWrite = 1U,
            ApplyOffsetBeforeScale = 2U,
        }
        public enum RTUWriteRuleType
        {
            [Description("Cyclical")]
            Polling,
            [Description("On Change of local register data")]
            Delta,
        }
        static readonly string ERRORMinquietGTMaxQuiet = "No faster value must be equal to or less than no slower value";

        /// <summary>
        /// Setting this also raises MinFirmwareVersion from 1.0.0 to 2.0.0, and Verbiage follows
        /// it.
        /// </summary>
        public bool ApplyOffsetBeforeScale
        {
            get
            {
                return _flags.HasFlag(RTUWriteFlags.ApplyOffsetBeforeScale);
            }
            set
            {
                if (value)
                {
                    _flags |= RTUWriteFlags.ApplyOffsetBeforeScale;
                }
                else
                {
                    _flags &= ~RTUWriteFlags.ApplyOffsetBeforeScale;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Any code that assigns EventReg on a write rule throws, so callers must check the rule
        /// type first.
        /// </summary>
        public override int EventReg // UI should hide all event reg stuff for this rule type.
        {
            get
            {
                return -1;
            }
            set
            {
                throw new NotImplementedException("Write rules don't support event regs");
            }
        }

        public ushort Fill
        {
            get
            {
                return _fill;
            }
            set
            {
                _fill = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads -1 whenever the rule is not Delta, while the stored value is kept for a later
        /// switch back to Delta.
        /// </summary>
        public double MaxQuiet
        {
            get
            {
                if (RuleType != RTUWriteRuleType.Delta)
                {
                    return -1;
                }
                return _maxQuiet;
            }
            set
            {
                // Negative input is ignored, but Validate and the notifications still run so the
                // UI snaps back to the stored value.
                if (value >= 0)
                {
                    ConditionedQuietValue(value, ref _prevMaxQuiet, ref _maxQuiet);
                }
                Validate();
                OnPropertyChanged("MaxQuiet");
                OnPropertyChanged("MaxQuietTimeSpan");
            }
        }

        public TimeSpan MaxQuietTimeSpan
        {
            get
            {
                if (MaxQuiet < 0)
                {
                    return TimeSpan.Zero;
                }
                // A TimeSpan tick is 100 ns, so 10,000,000 ticks make a second; 1.5 s becomes
                // 15,000,000 ticks. The -1 of a non-Delta rule maps to TimeSpan.Zero.
                return new TimeSpan((long)Math.Round(10000000 * MaxQuiet));
            }
            set
            {
                // Rounds to milliseconds so TimeSpan input matches the 3-decimal rounding in
                // ConditionedQuietValue; 1.25049 s is stored as 1.25.
                MaxQuiet = Math.Round(value.TotalSeconds, 3, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Mirrors MaxQuiet: -1 outside Delta rules, negative input ignored, and every set
        /// revalidates because Validate compares the two quiet times.
        /// </summary>
        public double MinQuiet
        {
            get
            {
                if (RuleType != RTUWriteRuleType.Delta)
                {
                    return -1;
                }
                return _minQuiet;
            }
            set
            {
                if (value >= 0)
                {
                    ConditionedQuietValue(value, ref _prevMinQuiet, ref _minQuiet);
                }
                Validate();
                OnPropertyChanged("MinQuiet");
                OnPropertyChanged("MinQuietTimeSpan");
            }
        }

        public TimeSpan MinQuietTimeSpan
        {
            get
            {
                if (MinQuiet < 0)
                {
                    return TimeSpan.Zero;
                }
                return new TimeSpan((long)Math.Round(10000000 * MinQuiet));
            }
            set
            {
                MinQuiet = Math.Round(value.TotalSeconds, 3, MidpointRounding.AwayFromZero);
            }
        }

        public double Delta
        {
            get
            {
                if (RuleType != RTUWriteRuleType.Delta)
                {
                    return -1;
                }
                // Delta and DeltaVal share _delta, so each setter notifies both names.
                return Convert.ToDouble(_delta);
            }
            set
            {
                if (value >= 0)
                {
                    // Convert.ToInt32 rounds half to even, so 2.5 is stored as 2 and 3.5 as 4.
                    _delta = Convert.ToInt32(value);
                }
                OnPropertyChanged("Delta");
                OnPropertyChanged("DeltaVal");
            }
        }

        public int DeltaVal
        {
            get
            {
                if (RuleType != RTUWriteRuleType.Delta)
                {
                    return -1;
                }
                return _delta;
            }
            set
            {
                if (value >= 0)
                {
                    _delta = value;
                }
                OnPropertyChanged("DeltaVal");
                OnPropertyChanged("Delta");
            }
        }

        public new string RemoteType
        {
            get
            {
                // Re-derives the stored type on each read from RemoteTypeCompact: coil types stay
                // coil and anything else becomes hold_reg.
                _remoteType = (RemoteTypeCompact == CompactRemoteType.coil || RemoteTypeCompact == CompactRemoteType.SingleCoil) ? RemoteTypes.coil : RemoteTypes.hold_reg;
                return base.RemoteType;
            }
            set
            {
                base.RemoteType = value;
                // Discrete inputs and input registers are read-only in Modbus, so a write rule
                // replaces them with holding registers.
                if (_remoteType == RemoteTypes.disc_in || _remoteType == RemoteTypes.in_reg)
                {
                    _remoteType = RemoteTypes.hold_reg;
                }
                OnPropertyChanged();
                OnPropertyChanged("RemoteTypeCompact");
            }
        }

        /// <summary>
        /// UI property for the remote register for the operation
        /// </summary>
        /// Note: Overriding getters and setters, but must express property changes for the base properties
        public new int RemoteRegister
        {
            get
            {
                return base.RemoteRegister;
            }
            set
            {
                base.RemoteRegister = value;
                // Revalidates because UpperRemoteRegister, checked against 65535 in Validate,
                // depends on the start register.
                Validate();
            }
        }

        /// <summary>
        /// Indicates that the current settings are valid for proper use by the DXM
        /// </summary>
        public bool InUse
        {
            get
            {
                // Starts true only if both ends of the local span fall in the same register group.
                bool result = RTUBase.RegFile.InRange(LocalReg) == RTUBase.RegFile.InRange(UpperLocalRegister);

                RegisterFile.RegisterGroup group = RegisterFile.RegisterGroup.None;
                group = RTUBase.RegFile.InRange(LocalReg);
                bool tmpIO = (group == RegisterFile.RegisterGroup.IOLink);
                bool tmpFloat = (group == RegisterFile.RegisterGroup.Float);
                bool tmpInteger = (group == RegisterFile.RegisterGroup.Integer || group == RegisterFile.RegisterGroup.Integer2);
                bool tmpVirt = (group == RegisterFile.RegisterGroup.Virtual);

                result = result && Unit <= 247;
                result = result && Unit >= 0;
                result = result && UpperLocalRegister >= LocalReg;
                result = result && RTUBase.RegFile.InRange(UpperLocalRegister) == RTUBase.RegFile.InRange(LocalReg);
                // The four flags test distinct values of group, so at most one is true and the XOR
                // holds only when the group is IOLink, Float, Integer, Integer2 or Virtual.
                result = result && (tmpIO ^ tmpFloat ^ tmpInteger ^ tmpVirt);
                result = result && (UpperRemoteRegister >= RemoteRegister);

                int regResult = -1;
                // regResult is the local register reached by adding the remote span length to
                // LocalReg; RegisterAddition's own result also gates validity.
                result = result && RTUBase.RegFile.RegisterAddition(LocalReg, (UpperRemoteRegister - RemoteRegister + 1), out regResult);

                if (result && RuleType == RTUWriteRuleType.Delta)
                {
                    result = result && MaxQuiet >= MinQuiet;
                }

                //Remote type takes form when we get to the local side
                if (tmpInteger || tmpVirt)
                {
                    result = result && regResult == UpperLocalRegister;
                }
                else if (tmpFloat)
                {
                    // For floats the local end must sit 2 past UpperLocalRegister, and the remote
                    // span must be an even number of 16-bit registers.
                    result = result && regResult == (2 + UpperLocalRegister);
                    result = result && ((UpperRemoteRegister - RemoteRegister + 1) % 2 == 0);
                }

                return result;
            }
        }

        public uint Flags
        {
            get
            {
                return (uint)_flags;
            }
            set
            {
                // Resetting first means a failed parse leaves no bits set rather than the old
                // ones.
                _flags = RTUWriteFlags.None; //The cast below may fail, removing previous contents if invalid
                RTUWriteFlags tempFlags;
                // The number is turned into invariant-culture text and parsed back with
                // Enum.TryParse, so the result comes from TryParse alone.
                if (Enum.TryParse(value.ToString(CultureInfo.InvariantCulture.NumberFormat), out tempFlags))
                {
                    _flags = tempFlags;
                }
                OnPropertyChanged();
                // Both of these properties read bits from _flags, so they are refreshed with it.
                OnPropertyChanged("UseSingleWrite");
                OnPropertyChanged("ApplyOffsetBeforeScale");
            }
        }

        public RTUWriteRuleType RuleType //UI property in this case
        {
            get { return _ruleType; }
            set
            {
                _ruleType = value;
                // Delta, MinQuiet, MaxQuiet and Poll are refreshed because their getters depend on
                // the rule type; the stored values are not changed.
                Validate();
                OnPropertyChanged();
                OnPropertyChanged("Delta"); //Changing rule type clears these
                OnPropertyChanged("MinQuiet");
                OnPropertyChanged("MaxQuiet");
                OnPropertyChanged("Poll");
            }
        }

        public CompactRemoteType RemoteTypeCompact
        {
            get
            {
                // Any stored type other than coil falls to the default branch, so disc_in or
                // in_reg reads as a holding-register choice.
                CompactRemoteType result = CompactRemoteType.coil;

                switch (_remoteType)
                {

                    case RemoteTypes.coil:
                        result = UseSingleWrite ? CompactRemoteType.SingleCoil : CompactRemoteType.coil;
                        break;
                    default:
                        result = UseSingleWrite ? CompactRemoteType.SingleRegister : CompactRemoteType.hold_reg;
                        break;
                }
                return result;
            }

            set
            {
                switch (value)
                {
                    case CompactRemoteType.coil:
                        _remoteType = RemoteTypes.coil;
                        // UseSingleWrite is set through its property so the Single entries also
                        // force RegisterCount to 1.
                        UseSingleWrite = false;
                        break;
                    case CompactRemoteType.hold_reg:
                        _remoteType = RemoteTypes.hold_reg;
                        UseSingleWrite = false;
                        break;
                    case CompactRemoteType.SingleCoil:
                        _remoteType = RemoteTypes.coil;
                        UseSingleWrite = true;
                        break;
                    case CompactRemoteType.SingleRegister:
                        _remoteType = RemoteTypes.hold_reg;
                        UseSingleWrite = true;
                        break;
                    default:
                        _remoteType = RemoteTypes.hold_reg;
                        UseSingleWrite = false;
                        break;
                }
                OnPropertyChanged();
                OnPropertyChanged("RemoteType");
            }
        }

        public bool UseSingleWrite
        {
            get
            {
                return _flags.HasFlag(RTUWriteFlags.SingleCoilWrite);
            }
            set
            {
                if (value)
                {
                    // A single write covers one value; in float range this 1 is doubled, so Count
                    // becomes 2.
                    RegisterCount = 1;
                    // toggles bit on
                    _flags |= RTUWriteFlags.SingleCoilWrite;
                }
                else
                {
                    _flags &= ~RTUWriteFlags.SingleCoilWrite;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// UI property for the local register for the operation
        /// </summary>
        /// Note: Overriding getters and setters, but must express property changes for the base properties
        public new int LocalReg
        {
            get
            {
                return base.LocalReg;
            }
            set
            {
                // Usage links are removed before the start register changes and added back by
                // AntiCleanUp afterwards, so each register's UsedInRTUWriteMaps follows the new
                // range.
                ClearRegisterUsageLists();
                base.LocalReg = value;
                // Reapplies the count rules for the new register's group. Moving a Count of 2 onto
                // a float register passes 2 to RegisterCount, which stores Count 4 and then
                // reports 2.
                RegisterCount = Count;
                AntiCleanUp();
                Validate();
                OnPropertyChanged("RegistersInUse");
                OnPropertyChanged("UpperLocalRegister");
                OnPropertyChanged("RegisterCount");
            }
        }

        private bool InFloatRange
        {
            get
            {
                bool result = false;
                // False when LocalReg is not a key of LocalRegSet, so unknown registers are
                // treated as integer-sized.
                if (RTUBase.RegFile.LocalRegSet.ContainsKey(LocalReg) && RTUBase.RegFile.LocalRegSet[LocalReg].IsFloat)
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// UI property for the count of registers per poll
        /// </summary>
        /// Note: Overriding getters and setters, but must express property changes for the base properties
        public new int RegisterCount
        {
            get
            {
                int result = Count;
                if (InFloatRange)
                {
                    // In float range each value uses two 16-bit units, so a Count of 6 reads as 3.
                    result = result / 2;
                }
                return result;
            }
            set
            {
                // Input is clamped to 1..MAX_REGS_PER_RULE first, in values. In float range it is
                // then doubled into 16-bit units and clamped again.
                if (value > MAX_REGS_PER_RULE)
                {
                    value = MAX_REGS_PER_RULE;
                }
                if (value < 1)
                {
                    value = 1;
                }

                if (InFloatRange)
                {
                    value = value * 2;
                    if (value > MAX_REGS_PER_RULE)
                        value = MAX_REGS_PER_RULE;
                    // After doubling, the value is odd only when the clamp made it so. It then
                    // moves up one when at or above the current Count and down one when below.
                    if (value % 2 != 0)
                    {
                        if (value > Count || value == Count)
                        {
                            value++;
                        }
                        else if (value < Count)
                        {
                            value--;
                        }

                        // this would only happen for values 0,1, or 127. In which case we have reached a limit and
                        //  must increment by 2. So that we don't count by 1 reverting to 0 and back to 2 as endless.
                        if (value == 0)
                        {
                            value = 2;
                        }
                    }
                }
                // Same detach, store, reattach and revalidate order as the LocalReg setter, so
                // usage lists match the new span.
                ClearRegisterUsageLists();
                Count = value;
                AntiCleanUp();
                Validate();
                OnPropertyChanged();
                OnPropertyChanged("UpperRemoteRegister");
                OnPropertyChanged("UpperLocalRegister");
                OnPropertyChanged("RegistersInUse");
            }
        }

        /// <summary>
        /// UI property for the local register
        /// </summary>
        /// Note: Overriding getters and setters, but must express property changes for the base properties
        public new int UpperLocalRegister
        {
            get
            {
                int result = 0;
                // Uses the backing fields directly; in float range it adds half of _count, so with
                // _count 4 it adds 2 to the start register.
                if (InFloatRange)
                {
                    RTUBase.RegFile.RegisterAddition(_localReg, (_count / 2), out result);
                }

                else
                {
                    RTUBase.RegFile.RegisterAddition(_localReg, _count, out result);
                }
                return result;
            }
            set
            {
                base.UpperLocalRegister = value;
            }
        }
        private void Validate()
        {
            // All errors are cleared and rebuilt from scratch on each call, so any problem that
            // has been corrected drops out.
            RemoveAllErrors();

            // 65535 is the highest 16-bit Modbus address, so a span running past it is flagged on
            // RegisterCount.
            if (UpperRemoteRegister > 65535)
            {
                AddError("RegisterCount", ERRORReadCountRemoteOutOfRange, false);
                HasErrors = true;
                OnPropertyChanged("RegisterCount");
            }

            if (RTUBase.RegFile.InRange(LocalReg) != RTUBase.RegFile.InRange(UpperLocalRegister))
            {
                AddError("LocalReg", ERRORCrossingBoundaries, false);
                HasErrors = true;
                OnPropertyChanged("LocalReg");
            }

            else if (RTUBase.RegFile.InRange(UpperLocalRegister) == RegisterFile.RegisterGroup.None)
            {
                AddError("LocalReg", ERROROutOfLocalRegisterRange, false);
                HasErrors = true;
                OnPropertyChanged("LocalReg");
            }

            //max must be >= min
            if (RuleType == RTUWriteRuleType.Delta && MaxQuiet < MinQuiet)
            {
                AddError("MaxQuietTimeSpan", ERRORMinquietGTMaxQuiet, false);
                HasErrors = true;
                OnPropertyChanged("MaxQuietTimeSpan");
            }
        }

        private void ConditionedQuietValue(double newvalue, ref double prevValue, ref double currentValue)
        {
            // Values are rounded to 3 decimals before comparing so stored times stay at
            // millisecond precision.
            if (newvalue < 0)
            {
                newvalue = 0;
            }
            newvalue = Math.Round(newvalue, 3, MidpointRounding.AwayFromZero);//make sure it is consistent for later comparisons
            prevValue = Math.Round(prevValue, 3, MidpointRounding.AwayFromZero);
            currentValue = Math.Round(currentValue, 3, MidpointRounding.AwayFromZero);
            // Values below 0.01 snap to 0 when at or below the previous value and to 0.01
            // otherwise. From current 0.5 with previous 0.4, setting 0.005 gives 0; from current 0
            // with previous 0, setting 0.005 gives 0.01.
            if (newvalue < 0.01)
            {
                if (newvalue <= prevValue)
                {
                    prevValue = currentValue;
                    currentValue = 0;
                }
                else
                {
                    prevValue = currentValue;
                    currentValue = 0.01;
                }
            }
            else
            {
                // At 0.01 or more the value is kept but capped at MaxPollInterval, and the old
                // current value becomes the previous value.
                prevValue = currentValue;
                if (newvalue <= MaxPollInterval)
                {
                    currentValue = newvalue;
                }
                else
                {
                    currentValue = MaxPollInterval;
                }
            }
        }

        public RTUWrite() : base()
        {
            // Backing fields are zeroed before the setters run because ConditionedQuietValue reads
            // the current and previous values.
            _maxQuiet = 0;
            _minQuiet = 0;
            _prevMinQuiet = 0;
            _prevMaxQuiet = 0;
            Fill = 0;
            MaxQuiet = 0;
            MinQuiet = 0;
            Delta = 0;
            Flags = 0;
            Swapped = 0;
            RuleType = RTUWriteRuleType.Delta;
            RemoteTypeCompact = CompactRemoteType.hold_reg;
            // Write rules take their local data only from storage or output data stores.
            ValidDataStoreTypes = new List<LocalRegisterPresenter.RegAbstractionType>() { LocalRegisterPresenter.RegAbstractionType.Storage, LocalRegisterPresenter.RegAbstractionType.Output };

            // Usage lists are only linked when the shared register file already holds registers.
            if (RegFile.LocalRegSet.Keys.Count > 0)
            {
                ClearRegisterUsageLists();
                AntiCleanUp();
            }
        }

        /// <summary>
        /// Updates local register numbers based on linked RTUDataStores
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            // Falls back to register 1 when there is no linked start data store or it has no local
            // register. The LocalReg setter has already relinked usage, so the second pass only
            // repeats that.
            LocalReg = DataStoreInStart?.LocalRegister?.ID ?? 1;

            ClearRegisterUsageLists();
            AntiCleanUp();

            return true;
        }

        /// <summary>
        /// Assigns RTUDataStores to RTU objects based on register number
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            // Only the start register links a data store; the result is true whether or not it
            // matched.
            if (LocalReg == regNum)
                DataStoreInStart = dataStore;

            return true;
        }
        /// <summary>
        /// Removes this rule from the UsedInRTUWriteMaps list of each register in RegistersInUse.
        /// Registers that don't list this rule are left unchanged.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            foreach (var reg in RegistersInUse)
            {
                if (reg.UsedInRTUWriteMaps.Contains(this))
                {
                    reg.UsedInRTUWriteMaps.Remove(this);
                }
            }
        }
        public override Version MinFirmwareVersion
        {
            get
            {
                return ApplyOffsetBeforeScale ? new Version("2.0.0") : new Version("1.0.0");
            }
        }

        public override FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Value;

        public override List<string> Verbiage
        {
            get
            {
                return ApplyOffsetBeforeScale ? ["Apply offset before scale is 2.0 or higher"] : ["Read/write maps supported since 1.0"];
            }
        }
        /// <summary>
        /// Pairs with ClearRegisterUsageLists; the Contains check stops a register from listing the
        /// same rule twice when this runs repeatedly.
        /// </summary>
        public void AntiCleanUp()
        {
            foreach (var reg in RegistersInUse)
            {
                if (!reg.UsedInRTUWriteMaps.Contains(this))
                {
                    reg.UsedInRTUWriteMaps.Add(this);
                }
            }
        }
    }
}
