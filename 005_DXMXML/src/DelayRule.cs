/*
 * Models one delay rule that links a source register to a destination register. A mode chooses
 * which of on time, off time and totalizer count apply, and flags say which of those values, and
 * the destination value, hold register numbers instead of literals. Every setter that can change
 * which registers the rule touches first calls ClearRegisterUsageLists under the old values, then
 * stores the new value, then calls AntiCleanUp, so the UsedInDelayRules lists in the static
 * RegFile follow the rule's current references. RegFile must be assigned before any rule is built,
 * because the constructor already runs these setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DXMXML
{
    public class DelayRule : UsesDataStoreBase, INotifyDataErrorInfo, IDXMConfigCleanUp, IMinFirmwareVersion, INotifyPropertyChanged, IFileChanged
    {
        /// <summary>
        /// Maps a property name to its messages; AddError keeps errors ahead of warnings in each
        /// list, and RemoveError drops the key once its list is empty.
        /// </summary>
        protected Dictionary<string, List<string>> ErrorCollection;

        /// <summary>
        /// Construct a Delay Rule object in known default state
        /// </summary>
        public DelayRule()
        {
            // Every register-related setter below reaches into RegFile, so it must already be set.
            // SourceRegNum starts as null, which the first cleanup pass treats as register 0
            // through ?? 0.
            Name = "New delay rule";
            ErrorCollection = new Dictionary<string, List<string>>();
            Mode = DelayRuleMode.Disabled;

            // Default registers are 1 and 2, as 0 is a reserved register
            SourceRegNum = 1;
            DestinationRegNum = 2;
            // Flags is still None here, so this 1 is taken as a literal value and not recorded as
            // a register reference.
            DestinationValue = 1;

            // Runs one more clear-and-register pass; with no flag set, only the source and
            // destination registers are recorded.
            Flags = DelayRuleFlags.None;
        }

        /// <summary>
        /// Has no setter, so the Mode setter raises its change notice along with the other derived
        /// mode properties.
        /// </summary>
        public bool ModeUsesOnTime
        { get =>
            new DelayRuleMode[] { DelayRuleMode.OnOff_Delay, DelayRuleMode.On_Delay, DelayRuleMode.On_OneShot, DelayRuleMode.PulseStretch_On,
                                  DelayRuleMode.All }.Contains(Mode); }

        public bool ModeUsesOffTime
        { get =>
            new DelayRuleMode[] { DelayRuleMode.OnOff_Delay, DelayRuleMode.Off_Delay, DelayRuleMode.Off_OneShot, DelayRuleMode.PulseStretch_Off,
                                  DelayRuleMode.All }.Contains(Mode); }

        public bool ModeUsesTotalizerCount
        { get =>
            new DelayRuleMode[] { DelayRuleMode.Totalizer_On, DelayRuleMode.Totalizer_Off,
                                  DelayRuleMode.All }.Contains(Mode); }

        /// <summary>
        /// Drives IsExpanded: the Mode setter expands the rule when the chosen mode has any on
        /// time, off time or totalizer setting. For example, Off_Delay expands it and Disabled
        /// collapses it.
        /// </summary>
        public bool ModeSpecificSettingsInUse
        { get => ModeUsesOnTime || ModeUsesOffTime || ModeUsesTotalizerCount; }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // Raises the change notice on every set, even when the value is unchanged.
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }


        /// <summary>
        /// Bit flags that may be combined, where a set bit means the matching value holds a
        /// register number. For example, 3 (OnTimeIsRegNum | OffTimeIsRegNum) makes both OnTime and
        /// OffTime register numbers, and the cleanup methods then record this rule on those
        /// registers too.
        /// </summary>
        public enum DelayRuleFlags : ushort
        {
            None = 0,
            OnTimeIsRegNum = 1,
            OffTimeIsRegNum = 2,
            TotalizerCountIsRegNum = 4,
            DestinationValueIsRegNum = 8
        }

        /// <summary>
        /// All is never stored, because the Mode setter turns it into Disabled.
        /// </summary>
        public enum DelayRuleMode : ushort
        {
            Disabled = 0,
            OnOff_Delay = 1,
            On_Delay = 2,
            Off_Delay = 3,
            On_OneShot = 4,
            Off_OneShot = 5,
            PulseStretch_On = 6,
            PulseStretch_Off = 7,
            Totalizer_On = 8,
            Totalizer_Off = 9,
            All = 100
        }

        private int? _delayRuleID;
        public int? DelayRuleID 
        {
            get => _delayRuleID;
            set
            {
                _delayRuleID = value;
                OnPropertyChanged("DelayRuleID");
            }
        }

        private string _name;
        public string Name 
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private DelayRuleMode _mode;
        public DelayRuleMode Mode
        {
            get => _mode;
            set
            {
                // All becomes Disabled. IsExpanded is then recomputed from the new mode, and
                // change notices go out for the four derived properties.
                _mode = value == DelayRuleMode.All ? DelayRuleMode.Disabled : value;
                IsExpanded = ModeSpecificSettingsInUse;
                OnPropertyChanged("Mode");
                OnPropertyChanged("ModeUsesOnTime");
                OnPropertyChanged("ModeUsesOffTime");
                OnPropertyChanged("ModeUsesTotalizerCount");
                OnPropertyChanged("ModeSpecificSettingsInUse");
            }
        }

        /// <summary>
        /// Shared by every delay rule and dereferenced on every register-related set, so it has to
        /// be assigned before the first rule is constructed or changed.
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }

        private int? _sourceRegNum;
        public int? SourceRegNum
        {
            get => _sourceRegNum;
            set
            {
                // Removes this rule from the registers named by the old values before the value is
                // replaced, and AntiCleanUp then adds it under the new ones. For example, moving
                // SourceRegNum from 5 to 7 drops the rule from register 5's list and adds it to
                // register 7's, unless DestinationRegNum is still 5, in which case the rule is
                // re-added to register 5.
                ClearRegisterUsageLists();
                _sourceRegNum = value;

                OnPropertyChanged("SourceRegNum");

                AntiCleanUp();
            }
        }

        private int? _destinationRegNum;
        public int? DestinationRegNum
        {
            get => _destinationRegNum;
            set
            {
                ClearRegisterUsageLists();
                _destinationRegNum = value;

                OnPropertyChanged("DestinationRegNum");

                AntiCleanUp();
            }
        }

        private float? _destinationValue;
        public float? DestinationValue
        {
            get => _destinationValue;
            set
            {
                ClearRegisterUsageLists();
                _destinationValue = value;

                OnPropertyChanged("DestinationValue");

                AntiCleanUp();
            }
        }

        private uint _onTime;
        /// <summary>
        /// ms the input must remain ON, or the regNum whose value will be used for the delay.
        /// </summary>
        public uint OnTime
        {
            get => _onTime;
            set
            {
                // While OnTimeIsRegNum is set, the old value is a register number, so the rule
                // leaves that register's list before the value changes.
                ClearRegisterUsageLists();
                _onTime = value;

                OnPropertyChanged("OnTime");

                AntiCleanUp();
            }
        }

        private uint _offTime;
        /// <summary>
        /// ms the input must remain OFF, or the regNum whose value will be used for the delay.
        /// </summary>
        public uint OffTime
        {
            get => _offTime;
            set
            {
                ClearRegisterUsageLists();
                _offTime = value;

                OnPropertyChanged("OffTime");

                AntiCleanUp();
            }
        }

        private uint _totalizerCount;
        /// <summary>
        /// Count for the totalizer modes, or the regNum whose value will be used for the count.
        /// </summary>
        public uint TotalizerCount
        {
            get => _totalizerCount;
            set
            {
                ClearRegisterUsageLists();
                _totalizerCount = value;

                OnPropertyChanged("TotalizerCount");

                AntiCleanUp();
            }
        }

        private DelayRuleFlags _flags;
        public DelayRuleFlags Flags
        {
            get => _flags;
            set
            {
                // Usage lists are cleared under the old flags and rebuilt under the new ones, so
                // the values they reinterpret are recorded against the right registers.
                ClearRegisterUsageLists();
                _flags = value;
                OnPropertyChanged("Flags");

                AntiCleanUp();
            }
        }

        /// <summary>
        /// A rule counts as in use in every mode except Disabled; HasErrors reports the opposite.
        /// </summary>
        public bool InUse { get => Mode != DelayRuleMode.Disabled; }

        /// <summary>
        /// Apply Register Numbers of assigned data stores to this object
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            // Falls back to registers 1 and 2 when no data store or local register is assigned.
            // Going through the setters keeps the usage lists in step.
            SourceRegNum = DataStoreInStart?.LocalRegister?.ID ?? 1;
            DestinationRegNum = DataStoreOutStart?.LocalRegister?.ID ?? 2;

            return true;
        }

        /// <summary>
        /// Apply assigned data store to this object
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            // The two checks are independent, so when source and destination share regNum, the
            // same data store is bound to both ends. The method returns true in every case.
            if (SourceRegNum == regNum) DataStoreInStart = dataStore;
            if (DestinationRegNum == regNum) DataStoreOutStart = dataStore;

            return true;
        }


        #region implements INotifyDataErrorInfo

        public IEnumerable GetErrors(string prop)
        {
            // Returns null, not an empty list, for a blank or unknown property name.
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop))
                return null;
            return ErrorCollection[prop];
        }

        /// <summary>
        /// Ties the error state to the mode alone: a Disabled rule reports errors even when
        /// ErrorCollection is empty.
        /// </summary>
        public bool HasErrors { get => !InUse; }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        #endregion

        #region Display of errors

        protected void AddError(string prop, string errorMessage, bool isWarning = false)
        {
            if (!ErrorCollection.ContainsKey(prop))
            {
                ErrorCollection[prop] = new List<string>();
            }

            // A duplicate message is ignored without raising ErrorsChanged. Errors go to the front
            // of the list and warnings to the back, so errors are listed first.
            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                if (isWarning)
                    ErrorCollection[prop].Add(errorMessage);
                else
                    ErrorCollection[prop].Insert(0, errorMessage);

                RaiseErrorsChanged(prop);
            }
        }

        protected void RemoveError(string prop, string errorMessage)
        {
            if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
            {
                ErrorCollection[prop].Remove(errorMessage);
                // Removing the last message removes the key, so GetErrors then returns null for
                // that property.
                if (ErrorCollection[prop].Count == 0)
                {
                    ErrorCollection.Remove(prop);
                }
                RaiseErrorsChanged(prop);
            }
        }

        protected void RaiseErrorsChanged(string prop)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(prop));
        }
        #endregion display of errors

        #region CleanUp

        /// <summary>
        /// verify the input registers and output registers are not in any of the output register lists
        /// they wont get saved.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            // A null register number is looked up as 0, and the ContainsKey test skips any number
            // the register file doesn't hold.
            if (RegFile.LocalRegSet.ContainsKey(SourceRegNum ?? 0))
            {
                if (RegFile.LocalRegSet[SourceRegNum ?? 0].UsedInDelayRules.Contains(this))
                {
                    RegFile.LocalRegSet[SourceRegNum ?? 0]?.UsedInDelayRules?.Remove(this);
                }
            }

            if (RegFile.LocalRegSet.ContainsKey(DestinationRegNum ?? 0))
            {
                if (RegFile.LocalRegSet[DestinationRegNum ?? 0].UsedInDelayRules.Contains(this))
                {
                    RegFile.LocalRegSet[DestinationRegNum ?? 0]?.UsedInDelayRules?.Remove(this);
                }
            }

            // Each value is read as a register number only while its flag is set. Convert.ToInt32
            // throws OverflowException for a uint above int.MaxValue.
            if (Flags.HasFlag(DelayRuleFlags.OnTimeIsRegNum) && RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(OnTime)) && RegFile.LocalRegSet[Convert.ToInt32(OnTime)].UsedInDelayRules.Contains(this))
            {
                RegFile.LocalRegSet[Convert.ToInt32(OnTime)]?.UsedInDelayRules?.Remove(this);
            }

            if (Flags.HasFlag(DelayRuleFlags.OffTimeIsRegNum) && RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(OffTime)) && RegFile.LocalRegSet[Convert.ToInt32(OffTime)].UsedInDelayRules.Contains(this))
            {
                RegFile.LocalRegSet[Convert.ToInt32(OffTime)]?.UsedInDelayRules?.Remove(this);
            }

            if (Flags.HasFlag(DelayRuleFlags.TotalizerCountIsRegNum) && RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(TotalizerCount)) && RegFile.LocalRegSet[Convert.ToInt32(TotalizerCount)].UsedInDelayRules.Contains(this))
            {
                RegFile.LocalRegSet[Convert.ToInt32(TotalizerCount)]?.UsedInDelayRules?.Remove(this);
            }

            if (Flags.HasFlag(DelayRuleFlags.DestinationValueIsRegNum))
            {
                // Convert.ToInt32 on a float rounds to the nearest integer with ties to even, so a
                // DestinationValue of 3.7 names register 4 and 2.5 names register 2. A null value
                // maps to 0.
                if (RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(DestinationValue ?? 0)))
                {
                    if (RegFile.LocalRegSet[Convert.ToInt32(DestinationValue ?? 0)].UsedInDelayRules.Contains(this))
                    {
                        RegFile.LocalRegSet[Convert.ToInt32(DestinationValue ?? 0)]?.UsedInDelayRules?.Remove(this);
                    }
                }
            }
        }

        /// <summary>
        /// Applies anti-CleanUp procedure to this delay rule object.
        /// </summary>
        public void AntiCleanUp()
        {
            // Mirrors ClearRegisterUsageLists for the current values. The Contains test before
            // each Add keeps a register from listing this rule twice, for example when source and
            // destination are the same register.
            if (RegFile.LocalRegSet.ContainsKey(SourceRegNum ?? 0))
            {
                if (!RegFile.LocalRegSet[SourceRegNum ?? 0].UsedInDelayRules.Contains(this))
                {
                    RegFile.LocalRegSet[SourceRegNum ?? 0].UsedInDelayRules.Add(this);
                }
            }

            if (RegFile.LocalRegSet.ContainsKey(DestinationRegNum ?? 0))
            {
                if (!RegFile.LocalRegSet[DestinationRegNum ?? 0].UsedInDelayRules.Contains(this))
                {
                    RegFile.LocalRegSet[DestinationRegNum ?? 0].UsedInDelayRules.Add(this);
                }
            }

            if (Flags.HasFlag(DelayRuleFlags.OnTimeIsRegNum) && RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(OnTime)) && !RegFile.LocalRegSet[Convert.ToInt32(OnTime)].UsedInDelayRules.Contains(this))
            {
                RegFile.LocalRegSet[Convert.ToInt32(OnTime)].UsedInDelayRules.Add(this);
            }

            if (Flags.HasFlag(DelayRuleFlags.OffTimeIsRegNum) && RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(OffTime)) && !RegFile.LocalRegSet[Convert.ToInt32(OffTime)].UsedInDelayRules.Contains(this))
            {
                RegFile.LocalRegSet[Convert.ToInt32(OffTime)].UsedInDelayRules.Add(this);
            }

            if (Flags.HasFlag(DelayRuleFlags.TotalizerCountIsRegNum) && RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(TotalizerCount)) && !RegFile.LocalRegSet[Convert.ToInt32(TotalizerCount)].UsedInDelayRules.Contains(this))
            {
                RegFile.LocalRegSet[Convert.ToInt32(TotalizerCount)].UsedInDelayRules.Add(this);
            }

            if (Flags.HasFlag(DelayRuleFlags.DestinationValueIsRegNum))
            {
                if (RegFile.LocalRegSet.ContainsKey(Convert.ToInt32(DestinationValue ?? 0)))
                {
                    if (!RegFile.LocalRegSet[Convert.ToInt32(DestinationValue ?? 0)].UsedInDelayRules.Contains(this))
                    {
                        RegFile.LocalRegSet[Convert.ToInt32(DestinationValue ?? 0)].UsedInDelayRules.Add(this);
                    }
                }
            }
        }

        #endregion CleanUp

        #region IMinFirmwareVersion

        /// <summary>
        /// earliest firmware supporting this parameter
        /// </summary>
        public System.Version MinFirmwareVersion { get => new System.Version("2.0.0"); }

        /// <summary>
        /// Reason for the firmware mismatch
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern { get => FirmwareNotification.Reason.Value; }

        public List<string> Verbiage { get => new List<string> { "Delay rules supported since 2.0" }; }

        /// <summary>
        /// List of Firmware part prefixes that have compatibility with delay rules.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        { get => new List<FirmwareNotification.DXMPrefix>((IEnumerable<FirmwareNotification.DXMPrefix>)System.Enum.GetValues(typeof(FirmwareNotification.DXMPrefix))); }

        #endregion IMinFirmwareVersion
    }
}
