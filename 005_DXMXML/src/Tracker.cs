/*
 * Holds one tracker's settings: a track register, a result register, a counting mode and a name.
 * It keeps them consistent with the shared static RegFile. Each register setter removes the
 * tracker from the usage lists of the registers it currently names. It then stores the new number
 * only if RegFile reports it in range, reruns validation into ErrorCollection for
 * INotifyDataErrorInfo, and adds itself back to the usage lists of the current registers. RegFile
 * must be assigned before any instance is built, because the constructor goes through these
 * setters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;


namespace DXMXML
{
    public class Tracker : UsesDataStoreBase, INotifyDataErrorInfo, IDXMConfigCleanUp, IMinFirmwareVersion, INotifyPropertyChanged, IFileChanged
    {
        /// <summary>
        /// The Description texts become the display strings in ModeCollection. Values start at 1,
        /// so a default CountingMode of 0 matches no entry and TupleMode falls back to the first
        /// one.
        /// </summary>
        public enum CountingMode 
        {
            [Description("Rising edge")]
            CountRisingEdge = 1,
            [Description("On time in ms")]
            OnTime          = 2,
            [Description("Off time in ms")]
            OffTime         = 3,
        }

        int     _TrackRegister;
        int     _ResultRegister;
        string          _Name;
        [Flags]
        public enum TrackerFlags : uint
        {
            None = 0,
            WriteProtectResult = 1
        }   // 31 bits available for other flags if needed in the future


        private TrackerFlags  flags;
        CountingMode _Mode;

        #region data error handling stuff

        /// <summary>
        /// AddError skips a message already present under the same property, so each of these texts
        /// appears at most once per property name.
        /// </summary>
        protected static readonly string RegistersMustBeDifferent = "Result and Track registers must be different";
        protected static readonly string InvalidRegister = "Invalid register number";

        /// <summary>
        /// Maps a property name to its messages, with errors placed before warnings. Validate
        /// empties the lists but keeps the keys, so GetErrors can return an empty list for a
        /// property that was validated earlier.
        /// </summary>
        protected Dictionary<string, List<string>> ErrorCollection = new Dictionary<string, List<string>>();

        #endregion

        /// <summary>
        /// The fields are set directly first so that the setter calls inside Clear look up
        /// registers 1 and 2 in the usage lists, not registers 0.
        /// </summary>
        public Tracker()
        {
            _TrackRegister = 1;
            _ResultRegister = 2;
            Flags = TrackerFlags.None;
            Mode = CountingMode.CountRisingEdge;
            Clear();
        }

        /// <summary>
        /// Resets through the setters so usage lists and validation follow. If ResultRegister was
        /// 1, setting TrackRegister to 1 first briefly flags equal registers. ResultRegister = 2
        /// then revalidates cleanly, and HasErrors is forced false at the end whatever validation
        /// found.
        /// </summary>
        public void Clear()
        {
            Name = "New tracker";
            TrackRegister = 1;
            ResultRegister = 2;
            Mode = CountingMode.CountRisingEdge;
            HasErrors = false;
        }

        /// <summary>
        /// Member names match the register property names. ToString("g") turns them into
        /// ErrorCollection keys, e.g. TrackRegister becomes "TrackRegister", so bound views find
        /// the messages.
        /// </summary>
        enum PropertyToValidate { TrackRegister, ResultRegister, Mode}

        /// <summary>
        /// Error Handling....No exceptions allowed
        /// </summary>
        private void Validate(PropertyToValidate theProp)
        {
            // Every call starts from no errors for any property, so HasErrors reflects only the
            // latest validation. The equality test below still looks at both registers.
            ClearAllErrors();
            HasErrors = false;


            #region Mandatory register check

            // The equality error is filed under whichever property is being set. Setting
            // TrackRegister to 2 while ResultRegister is 2 puts it under "TrackRegister", and the
            // range check is then skipped.
            if(_TrackRegister == _ResultRegister)
            {
                HasErrors = true;
                AddError(theProp.ToString("g"), RegistersMustBeDifferent, false);
            }

            #endregion

            #region Register numbers must be in range

            // Only the register being set is range-checked, and only when no error was already
            // found.
            if(!HasErrors && theProp == PropertyToValidate.TrackRegister)
            {
                if(RegFile.InRange(_TrackRegister) == RegisterFile.RegisterGroup.None)
                {
                    HasErrors = true;
                    AddError(theProp.ToString("g"), InvalidRegister, false);
                }
            }

            if (!HasErrors && theProp == PropertyToValidate.ResultRegister)
            {
                if (RegFile.InRange(_ResultRegister) == RegisterFile.RegisterGroup.None)
                {
                    HasErrors = true;
                    AddError(theProp.ToString("g"), InvalidRegister, false);
                }
            }
            #endregion
        }


        /// <summary>
        /// Shared by every Tracker and used by all register setters, presenters and usage-list
        /// methods. Those members dereference it without a null check.
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }

        /// <summary>
        /// Adds this tracker to the UsedInTrackerRules list of each current register, skipping
        /// lists that already contain it. The track register is checked in both the local and
        /// virtual sets, the result register only in the local set. This mirrors
        /// ClearRegisterUsageLists.
        /// </summary>
        private void AntiCleanup()
        {
            if(RegFile.LocalRegSet.ContainsKey(_TrackRegister))
            {
                if (!RegFile.LocalRegSet[_TrackRegister].UsedInTrackerRules.Contains(this))
                {
                    RegFile.LocalRegSet[_TrackRegister].UsedInTrackerRules.Add(this);
                }
            }

            if(RegFile.VirtualRegisters.ContainsKey(_TrackRegister))
            {
                if (!RegFile.VirtualRegisters[_TrackRegister].UsedInTrackerRules.Contains(this))
                {
                    RegFile.VirtualRegisters[_TrackRegister].UsedInTrackerRules.Add(this);
                }
            }

            if(RegFile.LocalRegSet.ContainsKey(_ResultRegister))
            {
                if (!RegFile.LocalRegSet[_ResultRegister].UsedInTrackerRules.Contains(this))
                {
                    RegFile.LocalRegSet[_ResultRegister].UsedInTrackerRules.Add(this);
                }
            }
        }


        /// <summary>
        /// Only the message lists are emptied; the dictionary keys stay. It raises PropertyChanged
        /// for both register properties rather than ErrorsChanged.
        /// </summary>
        protected void ClearAllErrors()
        {
            foreach (var prop in ErrorCollection.Keys)
            {
                if (ErrorCollection.ContainsKey(prop))
                {
                    ErrorCollection[prop].Clear();
                }
            }
            OnPropertyChanged(nameof(TrackRegister));
            OnPropertyChanged(nameof(ResultRegister));
        }


        /// <summary>
        /// Filled once by the static constructor. Entries follow Enum.GetValues order, which is by
        /// underlying value: rising edge (1), on time (2), off time (3).
        /// </summary>
        public static List<Tuple<string, CountingMode>> ModeCollection { get; } = new List<Tuple<string, CountingMode>>();

        static Tracker()
        {
            foreach(CountingMode m in Enum.GetValues(typeof(CountingMode)))
            {
                ModeCollection.Add(new Tuple<string, CountingMode>(DXMConfigUtilities.GetEnumDescription(m), m));
            }
        }

        #region public properties

        public TrackerFlags Flags
        {
            get 
            { 
                return TrackerFlags.None;
            }
            set { flags = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Raising TupleMode as well keeps anything bound to the tuple form in step with Mode.
        /// </summary>
        public CountingMode Mode
        {
            get => _Mode;
            set
            {
                _Mode = value;
                OnPropertyChanged(nameof(Mode));
                OnPropertyChanged(nameof(TupleMode));
            }
        }

        /// <summary>
        /// Returns the ModeCollection entry whose mode equals Mode. A mode not in the collection
        /// yields the first entry, CountRisingEdge.
        /// </summary>
        public Tuple<string, CountingMode> TupleMode
        {
            get 
            {
                var item = ModeCollection.Where(y => y.Item2 == Mode);
                if(item != null)
                {
                    if(item.ToList().Count >= 1)
                    {
                        return item.ToList().First();
                    }
                }

                return ModeCollection.First();
            }
            set
            {
                // A null tuple throws NullReferenceException here, since Item2 is read from it.
                Mode = value.Item2;
            }
        }

        /// <summary>
        /// Illegal characters throw instead of being filtered. Null is stored as an empty string.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Invalid characters in name.");
                    }
                    // The text is encoded with StringEncoding and decoded back, then cut to
                    // LocalRegister.NAMELENGTH characters, so the stored name is what that
                    // encoding round trip yields.
                    var r = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    var n = DXMConfigUtilities.StringEncoding.GetString(r).Take(LocalRegister.NAMELENGTH).ToArray();
                    _Name = new string(n);
                }
                else
                {
                    _Name = string.Empty;
                }
                OnPropertyChanged();
            }
        }

        public int TrackRegister
        {
            get => _TrackRegister;
            // The usage lists are cleared before the field changes because ClearRegisterUsageLists
            // looks registers up by the current numbers. Clearing afterwards would leave this
            // tracker listed on the old register.
            set
            {
                // clear any usage lists that might be obsolete
                ClearRegisterUsageLists();

                // An out-of-range value is ignored silently. Validation, usage-list rebuilding and
                // notifications still run on the unchanged number.
                if (RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _TrackRegister = value;

                }
                Validate(PropertyToValidate.TrackRegister);

                // Example: moving from register 1 to 5 removes the tracker from register 1's lists
                // above and adds it to register 5's lists here.
                AntiCleanup();

                OnPropertyChanged(nameof(TrackRegister));
                OnPropertyChanged(nameof(TrackRegisterPresenter));
            }
        }

        /// <summary>
        /// Checks the local set and then the virtual set, so a virtual register wins when a number
        /// exists in both. Returns NullRegister when neither has it.
        /// </summary>
        public LocalRegisterPresenter TrackRegisterPresenter
        {
            get
            {
                var retValue = RegisterFile.NullRegister;
                if(RegFile.LocalRegSet.ContainsKey(_TrackRegister))
                {
                    retValue = RegFile.LocalRegSet[_TrackRegister];
                }

                if (RegFile.VirtualRegisters.ContainsKey(_TrackRegister))
                {
                    retValue = RegFile.VirtualRegisters[_TrackRegister];
                }

                return retValue;
            }
        }

        public int ResultRegister
        {
            get => _ResultRegister;
            // Same sequence as TrackRegister: clear the lists under the old number, store the
            // value only if in range, validate, then re-add.
            set
            {
                // clear any usage lists that might be obsolete
                ClearRegisterUsageLists();

                if (RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _ResultRegister = value;
                }

                Validate(PropertyToValidate.ResultRegister);

                AntiCleanup();

                OnPropertyChanged(nameof(ResultRegister));
                OnPropertyChanged(nameof(ResultRegisterPresenter));
            }
        }

        /// <summary>
        /// Looks only in the local set, matching the usage-list methods, which track the result
        /// register only there.
        /// </summary>
        public LocalRegisterPresenter ResultRegisterPresenter
        {
            get
            {
                var retValue = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(_ResultRegister))
                {
                    retValue = RegFile.LocalRegSet[_ResultRegister];
                }

                return retValue;
            }
        }

        /// <summary>
        /// A register number of 0 marks the tracker as unused even without validation errors.
        /// </summary>
        public bool InUse => (!HasErrors && (_ResultRegister != 0) && (_TrackRegister != 0));

        #endregion

        #region Uses Data Stores

        /// <summary>
        /// Goes through the setters, so usage lists and validation update. A missing store or
        /// register falls back to 1 and 2, and an out-of-range ID leaves the previous number.
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            TrackRegister       = DataStoreInStart?.LocalRegister?.ID ?? 1;
            ResultRegister      = DataStoreOutStart?.LocalRegister?.ID ?? 2;
            return true;
        }

        /// <summary>
        /// A store matching both register numbers is linked to both slots. The method always
        /// reports true.
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if(TrackRegister == regNum)
            {
                DataStoreInStart    = dataStore;
            }

            if(ResultRegister == regNum)
            {
                DataStoreOutStart   = dataStore;
            }

            return true;
        }
        #endregion


        #region INotifyDataErrorInfo

        /// <summary>
        /// Returns null for a blank or unknown name, otherwise the live list held in
        /// ErrorCollection.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string prop)
        {
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop))
            {
                return null;
            }

            return ErrorCollection[prop];
        }

        public bool HasErrors { get; protected set; }

        public event EventHandler<System.ComponentModel.DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Errors are inserted at index 0 so they lead the list, and warnings are appended.
        /// ErrorsChanged fires only when a new message is actually added.
        /// </summary>
        protected void AddError(string prop, string errorMessage, bool isWarning = false)
        {
            if (!ErrorCollection.ContainsKey(prop))
            {
                ErrorCollection[prop] = new List<string>();
            }

            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                // an error is always at the top of the list...a warning are additonal info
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

        /// <summary>
        /// A list that becomes empty has its key removed, so GetErrors then returns null for that
        /// property.
        /// </summary>
        protected void RemoveError(string prop, string errorMessage)
        {
            if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
            {
                ErrorCollection[prop].Remove(errorMessage);
                if (ErrorCollection[prop].Count == 0)
                {
                    ErrorCollection.Remove(prop);
                }
                RaiseErrorsChanged(prop);
            }
        }

        protected void RaiseErrorsChanged(string prop)
        {
            ErrorsChanged?.Invoke(this, new System.ComponentModel.DataErrorsChangedEventArgs(prop));
        }

        #endregion


        /// <summary>
        /// Removes this object from a register usage list.  This is only supposed to be called
        /// when a register assigned to this object is changed, to keep the usage lists cleaned up.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            // Removes this tracker from the lists of its current track register (local and virtual
            // sets) and result register (local set only).
            if (RegFile.LocalRegSet.ContainsKey(_TrackRegister))
            {
                if (RegFile.LocalRegSet[_TrackRegister].UsedInTrackerRules.Contains(this))
                {
                    RegFile.LocalRegSet[_TrackRegister].UsedInTrackerRules.Remove(this);
                }
            }

            if (RegFile.VirtualRegisters.ContainsKey(_TrackRegister))
            {
                if (RegFile.VirtualRegisters[_TrackRegister].UsedInTrackerRules.Contains(this))
                {
                    RegFile.VirtualRegisters[_TrackRegister].UsedInTrackerRules.Remove(this);
                }
            }

            if (RegFile.LocalRegSet.ContainsKey(_ResultRegister)) 
            {
                if (RegFile.LocalRegSet[_ResultRegister].UsedInTrackerRules.Contains(this))
                {
                    RegFile.LocalRegSet[_ResultRegister].UsedInTrackerRules.Remove(this);
                }
            }
        }

        /// <summary>
        /// A fixed minimum, independent of the tracker's settings.
        /// </summary>
        public Version MinFirmwareVersion { get => new Version("2.0.0"); }

        public FirmwareNotification.Reason SourceOfConcern { get => FirmwareNotification.Reason.Value; }

        public List<string> Verbiage => new List<string>()
        {
            "Trackers supported since 2.0"
        };

        /// <summary>
        /// Builds a new list on every call containing every DXMPrefix value, so each model prefix
        /// counts as compatible.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var compatibleModels = new List<FirmwareNotification.DXMPrefix>();
                compatibleModels.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return compatibleModels;
            }
        }
    }
}
