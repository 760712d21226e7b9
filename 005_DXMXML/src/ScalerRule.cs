/*
 * Models one scaler rule that pairs a source register and its min/max range with a destination
 * register and its range, plus a name, a single-value mode and flags. Every setter of a register
 * number or range value removes the rule from the UsedInScalerRules lists of its current
 * registers, stores the value, then re-adds the rule. This keeps the registers in the static
 * RegFile aware of which rules reference them. RegFile must be assigned before construction,
 * because the constructor already runs these setters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DXMXML
{
    public class ScalerRule : UsesDataStoreBase, INotifyDataErrorInfo, IDXMConfigCleanUp, IMinFirmwareVersion, INotifyPropertyChanged, IFileChanged
    {
        protected Dictionary<string, List<string>> ErrorCollection;

        /// <summary>
        /// Construct a Scaler Rule object in known default state
        /// </summary>
        public ScalerRule()
        {
            // These defaults give source 1, destination 2 and both ranges 0 to 0, which InUse
            // accepts because the registers differ and each min equals its max.
            Name = "New scaler rule";
            ErrorCollection = new Dictionary<string, List<string>>();
            Mode = ScalerRuleMode.Default;
            SourceRegNum = 1;
            SourceMinValue = 0;
            SourceMaxValue = 0;
            DestinationRegNum = 2;
            DestinationMinValue = 0;
            DestinationMaxValue = 0;
            Flags = ScalerRuleFlags.None;
        }

        /// <summary>
        /// The Flags setter doesn't touch the usage lists, as no flag here turns a value into a
        /// register number.
        /// </summary>
        public enum ScalerRuleFlags : ushort
        {
            None = 0,
            DiagnosticRegs = 0x0020
        }

        public enum ScalerRuleMode : ushort
        {
            Default = 0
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

        private ScalerRuleMode _mode;
        public ScalerRuleMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Shared by all scaler rules and read on every register or range set, so it must be
        /// assigned first.
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }

        private int _sourceRegNum;
        public int SourceRegNum
        {
            get => _sourceRegNum;
            set
            {
                // Register numbers are plain ints here, so no null fallback is needed. The rule is
                // taken off the old register's list, and AntiCleanUp puts it on the new one's.
                ClearRegisterUsageLists();
                _sourceRegNum = value;

                OnPropertyChanged("SourceRegNum");

                AntiCleanUp();
            }
        }

        private double _sourceMinValue;
        public double SourceMinValue
        {
            get => _sourceMinValue;
            set
            {
                // Range values name no register, so this clear-and-add pass leaves the rule on the
                // same two registers. It also adds the rule to either of them that didn't list it
                // yet.
                ClearRegisterUsageLists();
                _sourceMinValue = value;

                OnPropertyChanged("SourceMinValue");

                AntiCleanUp();
            }
        }

        private double _sourceMaxValue;
        public double SourceMaxValue
        {
            get => _sourceMaxValue;
            set
            {
                ClearRegisterUsageLists();
                _sourceMaxValue = value;

                OnPropertyChanged("SourceMaxValue");

                AntiCleanUp();
            }
        }

        private int _destinationRegNum;
        public int DestinationRegNum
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

        private double _destinationMinValue;
        public double DestinationMinValue
        {
            get => _destinationMinValue;
            set
            {
                ClearRegisterUsageLists();
                _destinationMinValue = value;

                OnPropertyChanged("DestinationMinValue");

                AntiCleanUp();
            }
        }

        private double _destinationMaxValue;
        public double DestinationMaxValue
        {
            get => _destinationMaxValue;
            set
            {
                ClearRegisterUsageLists();
                _destinationMaxValue = value;

                OnPropertyChanged("DestinationMaxValue");

                AntiCleanUp();
            }
        }

        private ScalerRuleFlags _flags;
        public ScalerRuleFlags Flags
        {
            get => _flags;
            set
            {
                // Unlike the register and range setters, this runs no clear-and-add pass.
                _flags = value;
                OnPropertyChanged("Flags");
            }
        }

        /// <summary>
        /// True only when source and destination differ and neither range is reversed. For example,
        /// a source min of 10 with a max of 5 gives false, and so do source and destination both
        /// set to 3.
        /// </summary>
        public bool InUse { get => SourceRegNum != DestinationRegNum && SourceMinValue <= SourceMaxValue && DestinationMinValue <= DestinationMaxValue; }

        /// <summary>
        /// Apply Register Numbers of assigned data stores to this object
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            // Scaler rules don't map to data stores: both methods change nothing and return false.
            return false;
        }

        /// <summary>
        /// Apply assigned data store to this object
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            return false;
        }


        #region implements INotifyDataErrorInfo

        /// <summary>
        /// Returns null, not an empty list, for a blank or unknown property name.
        /// </summary>
        public IEnumerable GetErrors(string prop)
        {
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop))
                return null;
            return ErrorCollection[prop];
        }

        /// <summary>
        /// Errors depend on InUse alone; messages in ErrorCollection don't set HasErrors.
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

            // Duplicates are dropped without an ErrorsChanged event. Errors go to the front and
            // warnings to the back.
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
                // The last message takes its key with it, so GetErrors returns null for that
                // property afterwards.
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
            // Removes the rule only when the register exists and lists it, so a second call
            // changes nothing further.
            if (RegFile.LocalRegSet.ContainsKey(SourceRegNum))
            {
                if (RegFile.LocalRegSet[SourceRegNum].UsedInScalerRules.Contains(this))
                {
                    RegFile.LocalRegSet[SourceRegNum]?.UsedInScalerRules?.Remove(this);
                }
            }

            if (RegFile.LocalRegSet.ContainsKey(DestinationRegNum))
            {
                if (RegFile.LocalRegSet[DestinationRegNum].UsedInScalerRules.Contains(this))
                {
                    RegFile.LocalRegSet[DestinationRegNum]?.UsedInScalerRules?.Remove(this);
                }
            }
        }

        /// <summary>
        /// Applies anti-CleanUp procedure to this scaler rule object.
        /// </summary>
        public void AntiCleanUp()
        {
            // The Contains test stops the rule from being listed twice on one register, which
            // matters when source and destination are the same register.
            if (RegFile.LocalRegSet.ContainsKey(SourceRegNum))
            {
                if (!RegFile.LocalRegSet[SourceRegNum].UsedInScalerRules.Contains(this))
                {
                    RegFile.LocalRegSet[SourceRegNum].UsedInScalerRules.Add(this);
                }
            }

            if (RegFile.LocalRegSet.ContainsKey(DestinationRegNum))
            {
                if (!RegFile.LocalRegSet[DestinationRegNum].UsedInScalerRules.Contains(this))
                {
                    RegFile.LocalRegSet[DestinationRegNum].UsedInScalerRules.Add(this);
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
        /// List of Firmware part prefixes that have compatibility with scaler rules.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        { get => new List<FirmwareNotification.DXMPrefix>((IEnumerable<FirmwareNotification.DXMPrefix>)System.Enum.GetValues(typeof(FirmwareNotification.DXMPrefix))); }

        #endregion IMinFirmwareVersion
    }
}
