/*
 * Holds one input's settings as nullable register words, keyed by offset enums, and exposes them
 * as bindable properties. These properties convert between user-facing values and the stored
 * encoding, and they raise PropertyChanged. A null slot means the value is not set and reads as
 * zero or false. Sample rate and warmup are stored as counts of time slices, so changing TimeSlice
 * rescales them without rewriting them. Boost voltage goes through BoostValues, and the static
 * InputOwner must be set first because it decides the DXM100x1 mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static DX80_MH.Radio;

namespace DX80_MH
{
    public class InputBase : INotifyPropertyChanged
    {

        /// <summary>
        /// Keys of _BaseIOSettings. The constructor and Clear both iterate every member, so a new
        /// member gets a slot automatically.
        /// </summary>
        public enum InputOffset : ushort
        {
            Enable = 1,
            SampleHighWord = 2,
            SampleLowWord = 3,
            InputOutOfSyncEnable = 8,
            DisableInputLogicenable = 9
        }
        /// <summary>
        /// Keys of _SwitchPowerParameters, filled and cleared by iterating every member, just as
        /// InputOffset is.
        /// </summary>
        public enum InputSwitchPowerOffset : ushort
        { 
            Enable = 1,
            Warmup = 2,
            Voltage = 3, 
            ExtendedInputRead = 4

        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every key is inserted with null, so the property indexers never hit a missing key.
        /// </summary>
        public InputBase()
        {
            _TimeSlice = TimeSlice.Fortyms;
            _BaseIOSettings = new Dictionary<InputOffset, ushort?>();
            foreach (InputOffset val in Enum.GetValues(typeof(InputOffset)))
            {
                _BaseIOSettings.Add(val, null);
            }

            _SwitchPowerParameters = new Dictionary<InputSwitchPowerOffset, ushort?>();
            foreach (InputSwitchPowerOffset val in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                _SwitchPowerParameters.Add(val, null);
            }
        }
        #region Common Radio Interpreter
        /// <summary>
        /// Static, so every input shares one owner; IsDXM100x1 dereferences it.
        /// </summary>
        public static Radio InputOwner { get; set; }

        public int IONumber { get; set; } // the input number: i.e the internal port number assigned to the input
        public bool Enabled
        {
            get
            {
                // Null, and any value other than 1, reads as false.
                return (_BaseIOSettings[InputOffset.Enable] == 1) ? true : false;
            }
            set
            {
                _BaseIOSettings[InputOffset.Enable] = Convert.ToUInt16(value ? 1 : 0);
                OnPropertyChanged("Enabled");
            }
        }
        public TimeSpan SampleRate
        {
            get
            {
                // The two words form a 32-bit slice count, which is multiplied by (int)TimeSlice
                // milliseconds.
                return MultihopUtilities.MH32BitFieldToTimeSpan(_BaseIOSettings[InputOffset.SampleHighWord], _BaseIOSettings[InputOffset.SampleLowWord], TimeSlice);

            }
            set
            {
                ushort? HighVal = 0;
                ushort? LowVal = 0;
                // The current words are passed in so that, when the new time rounds to the same
                // count, the count can still step by one in the direction of the change.
                MultihopUtilities.TimeSpanToUshorts(value, TimeSlice, _BaseIOSettings[InputOffset.SampleHighWord], _BaseIOSettings[InputOffset.SampleLowWord], out HighVal, out LowVal);

                _BaseIOSettings[InputOffset.SampleHighWord] = HighVal;
                _BaseIOSettings[InputOffset.SampleLowWord] = LowVal;

                OnPropertyChanged("SampleRate");
            }
        }
        public bool OutOfSyncEnabled
        {
            get
            {
                return (_BaseIOSettings[InputOffset.InputOutOfSyncEnable] == 1) ? true : false;
            }
            set
            {
                _BaseIOSettings[InputOffset.InputOutOfSyncEnable] = Convert.ToUInt16(value ? 1 : 0);
                OnPropertyChanged("OutOfSyncEnabled");
            }
        }
        public TimeSlice TimeSlice
        {
            get
            {
                return _TimeSlice;
            }
            set
            {
                // Stored counts are not rewritten, so Warmup and SampleRate change their meaning;
                // that is why they are notified too.
                _TimeSlice = value;
                OnPropertyChanged("TimeSlice");
                OnPropertyChanged("Warmup");
                OnPropertyChanged("SampleRate");
            }
        }

        
        /// <summary>
        /// Order: base slots are nulled and notified, then TimeSlice is reset (which notifies
        /// again), then the switch-power state is cleared.
        /// </summary>
        public virtual void Clear()
        {
            

            IONumber = 0;
            foreach (InputOffset val in Enum.GetValues(typeof(InputOffset)))
            {
                _BaseIOSettings[val] = null;
            }

            FireAllBaseProps();

            TimeSlice = TimeSlice.Fortyms;

            ClearSwitchPower();
        }

        protected void FireAllBaseProps()
        {
            OnPropertyChanged("Enabled");
            OnPropertyChanged("OutOfSyncEnabled");
            OnPropertyChanged("SampleRate");
        }



        #endregion
        #region Radio Agnostic Properties and Methods

        protected TimeSlice _TimeSlice;
        protected Dictionary<InputOffset, ushort?> _BaseIOSettings;
        protected Dictionary<InputSwitchPowerOffset, ushort?> _SwitchPowerParameters;
        /// <summary>
        /// The last voltage the boost setter settled on. The setter uses it to infer whether the
        /// user is stepping up or down.
        /// </summary>
        protected int _prevSwitchPowerValueInvolts;
        /// <summary>
        /// The last warmup in milliseconds, rounded down to a whole slice, which tells the setter
        /// which way to round.
        /// </summary>
        private int _prevWarmup;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChangedEventHandler propchange = PropertyChanged;
            if (propchange != null)
            {
                propchange(this, new PropertyChangedEventArgs(name));
            }
        }

        public bool IsDXM100x1
        {
            get 
            {
                // Throws if InputOwner has not been assigned. It compares the RadioType string
                // with the enum member's name.
                return ( InputOwner.RadioType == Radio.MHRadioType.DXM100x1.ToString());     
            }
        }
        #region Switch Power
        public virtual int BoostPowerSetting
        {
            get
            {
                int boost;

                if( !IsDXM100x1)
                {
                    boost = BoostValues.Off_Voltage;
                    // An unset register reads as Off_Voltage; on a DXM100x1, an unset register
                    // becomes 0 and decodes to 5.
                    if(_SwitchPowerParameters[InputSwitchPowerOffset.Voltage] != null)
                    { 
                        boost = BoostValues.UshortVoltage((ushort)((_SwitchPowerParameters[InputSwitchPowerOffset.Voltage] != null) ? _SwitchPowerParameters[InputSwitchPowerOffset.Voltage] : BoostValues.Off_RegisterValue));
                    }
                }
                else
                {
                    boost = _SwitchPowerParameters[InputSwitchPowerOffset.Voltage].GetValueOrDefault();
                    boost = BoostValues.UshortVoltage((ushort)boost, IsDXM100x1);
                    // valid b/c 100x1 only goes from 5 to 16 volts
                    
                }
                return boost;
            }
            set
            {
                
                // CATCH LOTS and LOTS of Corner Cases........
                if (!IsDXM100x1)
                {
                    // Any rise from off lands at First_On whatever value was asked for, so prev 0
                    // and value 12 give 5. A drop below First_On while on goes to off, so prev 5
                    // and value 4 give 0. Only these two branches update the previous value.
                    if (value > _prevSwitchPowerValueInvolts && (_prevSwitchPowerValueInvolts == BoostValues.Off_Voltage))
                    {
                        value = BoostValues.First_On;
                        _prevSwitchPowerValueInvolts = value;
                    }
                    else if (value < BoostValues.First_On && (_prevSwitchPowerValueInvolts != BoostValues.Off_Voltage))
                    {
                        value = BoostValues.Off_Voltage;
                        _prevSwitchPowerValueInvolts = value;
                    }
                }
                else // DXM100x1
                {
                    // Acts as a toggle. A rise from off or from FirstOn gives the maximum, and
                    // anything else gives FirstOn: prev 5 and value 6 give 16, while prev 16 and
                    // value 20 give 5.
                    if( value > _prevSwitchPowerValueInvolts && ((_prevSwitchPowerValueInvolts == BoostValues.Off_Voltage ) || (_prevSwitchPowerValueInvolts == BoostValues.DXM100x1_FirstOn)))
                    {   
                        value = BoostValues.DXM100x1_Max_Voltage;
                    }
                    else
                    {
                        value = BoostValues.DXM100x1_FirstOn;
                    }
                    _prevSwitchPowerValueInvolts = value; // the prev value is used to determine what state is desired
                }
                // VoltageToUshort clamps or rounds any voltage missing from the table before it is
                // stored.
                _SwitchPowerParameters[InputSwitchPowerOffset.Voltage] = BoostValues.VoltageToUshort(value, IsDXM100x1);
                OnPropertyChanged("BoostPowerSetting");
            }
        }
        public virtual SwitchPowerEnable SwitchPowerInUse
        {
            get
            {
                // A null slot reads as the enum value 0.
                return (SwitchPowerEnable)_SwitchPowerParameters[InputSwitchPowerOffset.Enable].GetValueOrDefault();

            }
            set
            {
                _SwitchPowerParameters[InputSwitchPowerOffset.Enable] = (ushort)value;
                OnPropertyChanged("SwitchPowerInUse");
            }
        }
        public virtual TimeSpan Warmup
        {
            get
            {
                TimeSpan retVal = new TimeSpan();
                // A null count gives a zero warmup.
                retVal = new TimeSpan(_SwitchPowerParameters[InputSwitchPowerOffset.Warmup].GetValueOrDefault() * (int)TimeSlice * TimeSpan.TicksPerMillisecond);

                return retVal;
            }
            set
            {
                // Uses the absolute duration, truncated to whole milliseconds. A value that is not
                // a multiple of the slice moves one slice further in the direction of change
                // before integer division floors it. For example, with a slice of 40, a previous
                // 80 and a new 90, 90 becomes 130 and is stored as 3 slices (120 ms).
                int total = Convert.ToInt32(Math.Truncate(value.Duration().TotalMilliseconds));

                if(total % (int)TimeSlice !=0)
                {
                    if(total > _prevWarmup)
                        total += (int)TimeSlice;
                    else
                        total -= (int)TimeSlice;
                }

                _prevWarmup = total / (int)TimeSlice * (int)TimeSlice;

                int var = total / (int)TimeSlice;
                ushort setVal = 0;
                

                // Clamps the slice count into the ushort range the register can hold.
                if (var > ushort.MaxValue)
                {
                    setVal = ushort.MaxValue;
                }
                else if (var < 0)
                {
                    setVal = 0;
                }
                else
                {
                    setVal = Convert.ToUInt16(var);
                }

                

                

                _SwitchPowerParameters[InputSwitchPowerOffset.Warmup] = Convert.ToUInt16(setVal);
                OnPropertyChanged("Warmup");
            }
        }
        public virtual ExtendedInputRead ExtendedInRead
        {
            get
            {
                // A null slot reads as the enum value 0.
                return (ExtendedInputRead)_SwitchPowerParameters[InputSwitchPowerOffset.ExtendedInputRead].GetValueOrDefault();

            }
            set
            {
                _SwitchPowerParameters[InputSwitchPowerOffset.ExtendedInputRead] = (ushort)value;
                OnPropertyChanged("ExtendedInRead");
            }
        }

        protected virtual void ClearSwitchPower()
        {
            foreach (InputSwitchPowerOffset val in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                _SwitchPowerParameters[val] = null;
            }

            // Resets both trackers, so the next boost rise is treated as a rise from off and the
            // next warmup starts from zero.
            _prevSwitchPowerValueInvolts = BoostValues.Off_Voltage;
            _prevWarmup = 0;

            FireAllSwitchPowerProps();
                 
        }

        protected void FireAllSwitchPowerProps()
        {
            OnPropertyChanged("BoostPowerSetting");
            OnPropertyChanged("SwitchPowerInUse");
            OnPropertyChanged("Warmup");
            OnPropertyChanged("ExtendedInRead");
        }
        #endregion
        #endregion
    }
}
