/*
 * Models one configurable output channel as bindable properties over raw 16-bit register values.
 * Each output kind (switch power, H-bridge, discrete/relay, analog, DAC) keeps a dictionary from
 * its offset enum to a nullable word, where null means "not loaded or not set". OutType selects
 * which of these blocks applies and, through a static table, the register address the block starts
 * at; the shared base parameters sit at IONumber * 50 + 2000 instead. SetConfigurationData fills
 * the dictionaries from a register map, the typed properties convert between UI values and raw
 * words and raise change notifications, and GetConfigurationData turns the non-null words back
 * into an address-to-value map. OutType must be set before any of these map methods run, since it
 * picks both the block and its addresses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace DX80_MH
{
    public class Output : OutputBase, INotifyPropertyChanged, IMultihopParameters
    {
        #region Analog
        /// <summary>
        /// Raw analog parameter words keyed by offset. The constructor adds every AnalogOffset key
        /// with a null value, so the indexer reads in the properties below never miss a key.
        /// </summary>
        private Dictionary<AnalogOffset, ushort?> _AnalogParameters;

        /// <summary>
        /// Each value is added to the block start from _TypeToRegisterStart. For AnalogOut1 (start
        /// 4000), MaxValue is register 4001, Minvalue 4002, EnableFullScale 4003, HoldLastState
        /// 4004 and DefaultOutput 4005.
        /// </summary>
        public enum AnalogOffset : ushort
        {
            MaxValue = 1,
            Minvalue = 2,
            EnableFullScale = 3,
            HoldLastState = 4,
            DefaultOutput = 5,
        }

        /// <summary>
        /// The DAC types count as analog too. A DAC output therefore satisfies both IsAnalog and
        /// IsDAC, and the map methods handle both blocks for it from the same start address.
        /// </summary>
        public bool IsAnalog => OutType == OutputType.AnalogOut1 || OutType == OutputType.AnalogOut2 || OutType == OutputType.AnalogOut3 || OutType == OutputType.AnalogOut4 || OutType == OutputType.DACOut1 || OutType == OutputType.DACOut2 || OutType == OutputType.DACOut3 || OutType == OutputType.DACOut4;


        /// <summary>
        /// Only a stored word of exactly 1 reads as true. Null (never loaded or cleared) and every
        /// other value read as false.
        /// </summary>
        public bool AnalogEnableFullScale
        {
            get { return _AnalogParameters[AnalogOffset.EnableFullScale] == 1; }
            set
            {
                _AnalogParameters[AnalogOffset.EnableFullScale] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("AnalogEnableFullScale");
            }
        }
        /// <summary>
        /// Reads 0 when the word is null, because GetValueOrDefault supplies the default.
        /// </summary>
        public int AnalogDefaultValue
        {
            get { return _AnalogParameters[AnalogOffset.DefaultOutput].GetValueOrDefault(); }
            set
            {
                // tmp starts at 0, so negative input is stored as 0. Input above 65535 is clamped
                // to 65535 and anything in range is stored as is. For example, -5 becomes 0, 70000
                // becomes 65535 and 1200 stays 1200.
                ushort tmp = 0;
                if (value > 65535)
                {
                    tmp = 65535;
                }
                else if (value >= 0 && value <= 65535)
                {
                    tmp = (ushort)value;
                }
                _AnalogParameters[AnalogOffset.DefaultOutput] = tmp;
                OnPropertyChanged("AnalogDefaultValue");
            }
        }
        /// <summary>
        /// Uses the same clamping as AnalogDefaultValue: negatives become 0 and values over 65535
        /// become 65535.
        /// </summary>
        public int AnalogMinValue
        {
            get { return _AnalogParameters[AnalogOffset.Minvalue].GetValueOrDefault(); }
            set
            {
                ushort tmp = 0;
                if (value > 65535)
                {
                    tmp = 65535;
                }
                else if (value >= 0 && value <= 65535)
                {
                    tmp = (ushort)value;
                }
                _AnalogParameters[AnalogOffset.Minvalue] = tmp;
                OnPropertyChanged("AnalogMinValue");
            }
        }
        /// <summary>
        /// Uses the same clamping as AnalogDefaultValue, applied to the MaxValue word.
        /// </summary>
        public int AnalogMaxValue
        {
            get { return _AnalogParameters[AnalogOffset.MaxValue].GetValueOrDefault(); }
            set
            {
                ushort tmp = 0;
                if (value > 65535)
                {
                    tmp = 65535;
                }
                else if (value >= 0 && value <= 65535)
                {
                    tmp = (ushort)value;
                }
                _AnalogParameters[AnalogOffset.MaxValue] = tmp;
                OnPropertyChanged("AnalogMaxValue");
            }
        }
        public bool AnalogHoldLastState
        {
            get { return _AnalogParameters[AnalogOffset.HoldLastState] == 1; }
            set
            {
                _AnalogParameters[AnalogOffset.HoldLastState] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("AnalogHoldLastState");
            }
        }
        /// <summary>
        /// Setting each word to null makes GetConfigurationData skip them until they are loaded or
        /// set again. The notifications let bound views re-read the now-default values.
        /// </summary>
        protected void ClearAnalog()
        {
            foreach (AnalogOffset offset in Enum.GetValues(typeof(AnalogOffset)))
            {
                _AnalogParameters[offset] = null;
            }
            FireAllAnalogProps();
        }
        /// <summary>
        /// Raises change notifications for every analog property. SetConfigurationData calls this
        /// after replacing the words directly, since that bypasses the property setters.
        /// </summary>
        protected void FireAllAnalogProps()
        {
            OnPropertyChanged("AnalogEnableFullScale");
            OnPropertyChanged("AnalogDefaultValue");
            OnPropertyChanged("AnalogMinValue");
            OnPropertyChanged("AnalogMaxValue");
            OnPropertyChanged("AnalogHoldLastState");
        }
        #endregion

        #region DAC
        /// <summary>
        /// Raw DAC parameter words, filled with a null value for every DACOffset key by the
        /// constructor.
        /// </summary>
        private Dictionary<DACOffset, ushort?> _DACParameters;

        /// <summary>
        /// Added to the block start like the other offsets. For DACOut2 (start 4020), the
        /// output-type word is register 4028.
        /// </summary>
        public enum DACOffset : ushort
        {
            OutputType = 8,
        }

        /// <summary>
        /// The numeric values are the raw words written to the OutputType register. The Description
        /// text is available for display.
        /// </summary>
        public enum DACOutputType : ushort
        {
            [Description("Current 0 - 20mA")]
            Current0To20 = 2,
            [Description("Voltage 0 - 10V")]
            Voltage0to10 = 3
        }

        /// <summary>
        /// A subset of IsAnalog, since the DAC types also appear in that check.
        /// </summary>
        public bool IsDAC => OutType == OutputType.DACOut1 || OutType == OutputType.DACOut2 || OutType == OutputType.DACOut3 || OutType == OutputType.DACOut4;


        public DACOutputType DACOut
        {
            // A null word is read as 2, so an unloaded DAC shows Current0To20 rather than an
            // undefined enum value.
            get { return (DACOutputType)_DACParameters[DACOffset.OutputType].GetValueOrDefault(2); }
            set
            {
                _DACParameters[DACOffset.OutputType] = (ushort)value;
                OnPropertyChanged("DACOut");
            }
        }

        protected void ClearDAC()
        {
            foreach (DACOffset offset in Enum.GetValues(typeof(DACOffset)))
            {
                _DACParameters[offset] = null;
            }
            FireAllDACProps();
        }
        protected void FireAllDACProps()
        {
            OnPropertyChanged("DACOut");
        }
        #endregion

        #region Digital
        /// <summary>
        /// Raw discrete-output words. They also serve relay outputs, because IsDigital includes the
        /// relay types.
        /// </summary>
        private Dictionary<DiscreteOffset, ushort?> _DiscreteParameters;

        /// <summary>
        /// Offset 3 is not used. For DiscreteOut2 (start 3720), DefaultOutput is register 3721,
        /// HoldLastSTate 3722, PNPorNPN 3724 and InvertOutput 3725.
        /// </summary>
        public enum DiscreteOffset : ushort
        {
            DefaultOutput = 1,
            HoldLastSTate = 2,
            PNPorNPN = 4,
            InvertOutput = 5,
        }

        /// <summary>
        /// Includes all sixteen relay types. Code that tests IsDigital therefore also handles
        /// relays through the discrete block.
        /// </summary>
        public bool IsDigital => OutType == OutputType.DiscreteOut1 || OutType == OutputType.DiscreteOut2 || OutType == OutputType.DiscreteOut3 || OutType == OutputType.DiscreteOut4 || OutType == OutputType.DiscreteOut5 || OutType == OutputType.DiscreteOut6 || OutType == OutputType.DiscreteOut7 || OutType == OutputType.DiscreteOut8 || OutType == OutputType.DiscreteOut9 || OutType == OutputType.DiscreteOut10 || OutType == OutputType.DiscreteOut11 || OutType == OutputType.DiscreteOut12 || OutType == OutputType.DiscreteOut13 || OutType == OutputType.DiscreteOut14 || OutType == OutputType.DiscreteOut15 || OutType == OutputType.DiscreteOut16 || OutType == OutputType.Relay1 || OutType == OutputType.Relay2 || OutType == OutputType.Relay3 || OutType == OutputType.Relay4 || OutType == OutputType.Relay5 || OutType == OutputType.Relay6 || OutType == OutputType.Relay7 || OutType == OutputType.Relay8 || OutType == OutputType.Relay9 || OutType == OutputType.Relay10 || OutType == OutputType.Relay11 || OutType == OutputType.Relay12 || OutType == OutputType.Relay13 || OutType == OutputType.Relay14 || OutType == OutputType.Relay15 || OutType == OutputType.Relay16;


        public bool DigitalInvertOutput
        {
            get { return _DiscreteParameters[DiscreteOffset.InvertOutput] == 1; }
            set
            {
                _DiscreteParameters[DiscreteOffset.InvertOutput] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("DigitalInvertOutput");
            }
        }
        public int DigitalDefaultOutputState
        {
            get { return _DiscreteParameters[DiscreteOffset.DefaultOutput].GetValueOrDefault(); }
            set
            {
                // Stores 1 only for an input of exactly 1. Every other value, such as 2 or -1, is
                // stored as 0.
                _DiscreteParameters[DiscreteOffset.DefaultOutput] = (ushort)((value == 1) ? 1 : 0);
                OnPropertyChanged("DigitalDefaultOutputState");
            }
        }
        public bool DigitalHoldLastState
        {
            get { return _DiscreteParameters[DiscreteOffset.HoldLastSTate] == 1; }
            set
            {
                _DiscreteParameters[DiscreteOffset.HoldLastSTate] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("DigitalHoldLastState");
            }
        }
        public int DigitalOutputIsPNP
        {
            get { return _DiscreteParameters[DiscreteOffset.PNPorNPN].GetValueOrDefault(); }
            set
            {
                // Any nonzero input is normalized to 1, and zero stays 0.
                if (value != 0)
                {
                    _DiscreteParameters[DiscreteOffset.PNPorNPN] = 1;
                }
                else
                {
                    _DiscreteParameters[DiscreteOffset.PNPorNPN] = 0;
                }
                OnPropertyChanged("DigitalOutputIsPNP");
            }
        }
        /// <summary>
        /// True only when the shared OutputOwner exists and its RadioType string equals the
        /// DXM150x2 enum name. A missing owner yields false instead of being dereferenced.
        /// </summary>
        public bool DigitalHasSelectableOutput
        {
            get
            {
                // OutputOwner is static, so this answer is the same for every Output instance.
                // Changing the owner raises no notification here, which is why FireDisplayProps
                // exists.
                if (OutputOwner != null)
                {
                    return OutputOwner.RadioType == Radio.MHRadioType.DXM150x2.ToString();
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Sets each discrete word to null and notifies. Relay outputs share these words, so this
        /// also resets their settings.
        /// </summary>
        protected void ClearDigital()
        {
            foreach (DiscreteOffset offset in Enum.GetValues(typeof(DiscreteOffset)))
            {
                _DiscreteParameters[offset] = null;
            }
            FireAllDigitalProps();
        }
        protected void FireAllDigitalProps()
        {
            OnPropertyChanged("DigitalDefaultOutputState");
            OnPropertyChanged("DigitalHoldLastState");
            OnPropertyChanged("DigitalOutputIsPNP");
            OnPropertyChanged("DigitalHasSelectableOutput");
            OnPropertyChanged("DigitalInvertOutput");
        }
        #endregion

        #region HBridge
        /// <summary>
        /// Raw H-bridge parameter words. The constructor adds a null entry for every HBridgeOffset
        /// key, including the two sentinel members.
        /// </summary>
        private Dictionary<HBridgeOffset, ushort?> _HBridgeParameters;

        /// <summary>
        /// Voltage and DefaultOutputState use sentinel values that are never added to the block
        /// start directly. The map methods look up their real position in _HBridgeSpecialOffsets.
        /// The other four are plain offsets: for HBridge1 (start 3603), HoldLastState is 3603,
        /// Enable 3604, WarmupCapTime 3605 and ActiveCurrentTime 3606.
        /// </summary>
        public enum HBridgeOffset : ushort
        {
            Voltage = 0XFFFF,
            DefaultOutputState = 0XFFFE,
            HoldLastState = 0,
            Enable = 1,
            WarmupCapTime = 2,
            ActiveCurrentTime = 3,
        }

        /// <summary>
        /// Signed displacements that place registers before the block start. For HBridge1 (start
        /// 3603), DefaultOutputState maps to 3602 and Voltage to 3601. Those are the same addresses
        /// that SwitchPower1 (start 3600) uses for its DefaultOutputState and
        /// ContinuousVoltageSetting.
        /// </summary>
        private static Dictionary<HBridgeOffset, int> _HBridgeSpecialOffsets { get; set; } = new Dictionary<HBridgeOffset, int>()
        {
            {HBridgeOffset.DefaultOutputState , -1 },
            {HBridgeOffset.Voltage, -2 }
        };

        public bool IsHBridge => OutType == OutputType.HBridge1 || OutType == OutputType.HBridge2 || OutType == OutputType.HBridge3 || OutType == OutputType.HBridge4;


        public bool HBridgeHoldLastState
        {
            // Null and any word other than 1 read as false.
            get { return _HBridgeParameters[HBridgeOffset.HoldLastState] == 1; }
            set
            {
                if (value)
                {
                    _HBridgeParameters[HBridgeOffset.HoldLastState] = 1;
                }
                else
                {
                    _HBridgeParameters[HBridgeOffset.HoldLastState] = 0;
                }
                OnPropertyChanged("HBridgeHoldLastState");
            }
        }
        public bool HBridgeDefaultOutput
        {
            // The word is stored under the sentinel key. GetConfigurationData translates it to
            // block start minus 1.
            get { return _HBridgeParameters[HBridgeOffset.DefaultOutputState] == 1; }
            set
            {
                if (value)
                {
                    _HBridgeParameters[HBridgeOffset.DefaultOutputState] = 1;
                }
                else
                {
                    _HBridgeParameters[HBridgeOffset.DefaultOutputState] = 0;
                }
                OnPropertyChanged("HBridgeDefaultOutput");
            }
        }

        /// <summary>
        /// The last voltage the stepping rule in HBridgeVoltageSetting acted on. It is reset to
        /// BoostValues.Off_Voltage by ClearHBridge and seeded from the loaded register by
        /// SetConfigurationData.
        /// </summary>
        private int _prevBridgeOutputVoltage;
        public int HBridgeVoltageSetting
        {
            get 
            { 
                // A null Voltage word reads as BoostValues.Off_Voltage. Otherwise the raw word is
                // decoded with the non-DXM100x1 conversion, because the flag passed is false.
                int x = BoostValues.Off_Voltage;
                if (_HBridgeParameters[HBridgeOffset.Voltage].HasValue)
                {
                    x = BoostValues.UshortVoltage(_HBridgeParameters[HBridgeOffset.Voltage].GetValueOrDefault(), false);
                }
                return x;

            }
            set 
            {
                // Rising from the off state always lands on BoostValues.First_On, whatever higher
                // value was requested. Dropping below First_On from any on state snaps to
                // Off_Voltage. _prevBridgeOutputVoltage changes only in these two snapping
                // branches; other values pass through unchanged and leave it as it was.
                if (value > _prevBridgeOutputVoltage && _prevBridgeOutputVoltage == BoostValues.Off_Voltage)
                {
                    value = BoostValues.First_On;
                    _prevBridgeOutputVoltage = value;
                }
                else if (value < BoostValues.First_On && _prevBridgeOutputVoltage != BoostValues.Off_Voltage)
                {
                    value = BoostValues.Off_Voltage;
                    _prevBridgeOutputVoltage = value;
                }
                // The chosen voltage is encoded into the raw word with the same non-DXM100x1
                // conversion the getter decodes with.
                _HBridgeParameters[HBridgeOffset.Voltage] = BoostValues.VoltageToUshort(value, false);

                OnPropertyChanged("HBridgeVoltageSetting");
            }
        }

        public bool HBridgeEnabled
        {
            // Only a stored 1 means enabled. Null reads as disabled.
            get { return _HBridgeParameters[HBridgeOffset.Enable] == 1; }
            set
            {
                _HBridgeParameters[HBridgeOffset.Enable] = (ushort)(value ? 1 : 0);
                OnPropertyChanged("HBridgeEnabled");
            }
        }
        public TimeSpan HBridgeWarmupCapTime
        {
            get
            {
                // The register holds only the low 16 bits. A constant 0 is passed as the high
                // word, together with TimeSlice, to build the TimeSpan.
                return MultihopUtilities.MH32BitFieldToTimeSpan((ushort)0, _HBridgeParameters[HBridgeOffset.WarmupCapTime], TimeSlice);
            }
            set
            {
                // These initial values are overwritten by the out parameters.
                ushort? hi = 0;
                ushort? lo = 0;
                // The current word is passed in alongside the high word of 0. Only the computed
                // low word is kept, and hi is discarded, so the duration must fit the single
                // register.
                MultihopUtilities.TimeSpanToUshorts(value, TimeSlice, (ushort)0, _HBridgeParameters[HBridgeOffset.WarmupCapTime], out hi, out lo);
                _HBridgeParameters[HBridgeOffset.WarmupCapTime] = lo;
                OnPropertyChanged("HBridgeWarmupCapTime");
            }
        }
        public TimeSpan HBridgeActiveCurrentTime
        {
            get
            {
                // Decoded the same way as HBridgeWarmupCapTime: high word 0, low word from the
                // register, scaled by TimeSlice.
                return MultihopUtilities.MH32BitFieldToTimeSpan((ushort)0, _HBridgeParameters[HBridgeOffset.ActiveCurrentTime], TimeSlice);
            }
            set
            {
                ushort? hi = 0;
                ushort? lo = 0;
                // As with the warm-up time, only the low word is stored and the computed high word
                // is dropped.
                MultihopUtilities.TimeSpanToUshorts(value, TimeSlice, (ushort)0, _HBridgeParameters[HBridgeOffset.ActiveCurrentTime], out hi, out lo);
                _HBridgeParameters[HBridgeOffset.ActiveCurrentTime] = lo;
                OnPropertyChanged("HBridgeActiveCurrentTime");
            }
        }

        protected void ClearHBridge()
        {
            // Enum.GetValues includes both sentinel members, so the Voltage and DefaultOutputState
            // words are cleared too.
            foreach (HBridgeOffset offset in Enum.GetValues(typeof(HBridgeOffset)))
            {
                _HBridgeParameters[offset] = null;
            }
            FireAllHBridgeProps();
            // Resetting the previous voltage to off means the next upward change in
            // HBridgeVoltageSetting snaps to First_On.
            _prevBridgeOutputVoltage = BoostValues.Off_Voltage;
        }
        protected void FireAllHBridgeProps()
        {
            OnPropertyChanged("HBridgeEnabled");
            OnPropertyChanged("HBridgeWarmupCapTime");
            OnPropertyChanged("HBridgeActiveCurrentTime");
            OnPropertyChanged("HBridgeVoltageSetting");
            OnPropertyChanged("HBridgeHoldLastState");
            OnPropertyChanged("HBridgeDefaultOutput");

        }
        #endregion

        #region General
        /// <summary>
        /// Static, so one radio is shared by every Output instance. DigitalHasSelectableOutput and
        /// IsDXM100x1 read its RadioType.
        /// </summary>
        public static Radio OutputOwner { get; set; }
        /// <summary>
        /// Holds a command supplied by the owner of this object. Setting it raises a notification
        /// so bound controls pick up the new command.
        /// </summary>
        public ICommand GetConfigurationDataCommand
        {
            get { return _GetConfigurationDataCommand; }
            set
            {
                _GetConfigurationDataCommand = value;
                OnPropertyChanged("GetConfigurationDataCommand");
            }
        }
        private ICommand _GetConfigurationDataCommand;
        public ICommand SendConfigurationDataCommand
        {
            get { return _SendConfigurationDataCommand; }
            set
            {
                _SendConfigurationDataCommand = value;
                OnPropertyChanged("SendConfigurationDataCommand");
            }
        }
        private ICommand _SendConfigurationDataCommand;
        #endregion


        /// <summary>
        /// Fills every dictionary with a null entry for each enum member before Clear runs. Later
        /// indexer reads in the getters and the ContainsKey checks in SetConfigurationData rely on
        /// every key being present.
        /// </summary>
        public Output()
        {
            _HBridgeParameters = new Dictionary<HBridgeOffset, ushort?>();
            foreach (HBridgeOffset offset in Enum.GetValues(typeof(HBridgeOffset)))
            {
                _HBridgeParameters.Add(offset, null);
            }
            _SwitchPowerParameters = new Dictionary<SwitchPowerOffset, ushort?>();
            foreach (SwitchPowerOffset offset in Enum.GetValues(typeof(SwitchPowerOffset)))
            {
                _SwitchPowerParameters.Add(offset, null);
            }
            _DiscreteParameters = new Dictionary<DiscreteOffset, ushort?>();
            foreach (DiscreteOffset offset in Enum.GetValues(typeof(DiscreteOffset)))
            {
                _DiscreteParameters.Add(offset, null);
            }
            _AnalogParameters = new Dictionary<AnalogOffset, ushort?>();
            foreach (AnalogOffset offset in Enum.GetValues(typeof(AnalogOffset)))
            {
                _AnalogParameters.Add(offset, null);
            }
            _DACParameters = new Dictionary<DACOffset, ushort?>();
            foreach (DACOffset offset in Enum.GetValues(typeof(DACOffset)))
            {
                _DACParameters.Add(offset, null);
            }
            // Called after the dictionaries exist, because each Clear method writes through them
            // and then raises notifications whose getters read them.
            Clear();
        }

        /// <summary>
        /// Builds the shared table once per type. Every instance's map methods look up their block
        /// start here.
        /// </summary>
        static Output()
        {
            // Discrete and relay types with the same number share a start, as do AnalogOutN and
            // DACOutN. The first fifteen discrete/relay starts step by 20 from 3700 up to 3980,
            // while number 16 uses 3680. None maps to 0.
            _TypeToRegisterStart = new Dictionary<OutputType, ushort>()
            {
                {OutputType.None, (ushort)0},
                {OutputType.SwitchPower1, (ushort)3600 },
                {OutputType.SwitchPower2, (ushort)3620 },
                {OutputType.SwitchPower3, (ushort)3640 },
                {OutputType.SwitchPower4, (ushort)3660 },
                {OutputType.HBridge1, (ushort)3603 },
                {OutputType.HBridge2, (ushort)3623 },
                {OutputType.HBridge3, (ushort)3643 },
                {OutputType.HBridge4, (ushort)3663 },
                {OutputType.DiscreteOut1, (ushort)3700 },
                {OutputType.DiscreteOut2, (ushort)3720 },
                {OutputType.DiscreteOut3, (ushort)3740 },
                {OutputType.DiscreteOut4, (ushort)3760 },
                {OutputType.DiscreteOut5, (ushort)3780 },
                {OutputType.DiscreteOut6, (ushort)3800 },
                {OutputType.DiscreteOut7, (ushort)3820 },
                {OutputType.DiscreteOut8, (ushort)3840 },
                {OutputType.DiscreteOut9, (ushort)3860 },
                {OutputType.DiscreteOut10, (ushort)3880 },
                {OutputType.DiscreteOut11, (ushort)3900 },
                {OutputType.DiscreteOut12, (ushort)3920 },
                {OutputType.DiscreteOut13, (ushort)3940 },
                {OutputType.DiscreteOut14, (ushort)3960 },
                {OutputType.DiscreteOut15, (ushort)3980 },
                {OutputType.DiscreteOut16, (ushort)3680 },
                {OutputType.AnalogOut1, (ushort)4000 },
                {OutputType.AnalogOut2, (ushort)4020 },
                {OutputType.AnalogOut3, (ushort)4040 },
                {OutputType.AnalogOut4, (ushort)4060 },
                {OutputType.DACOut1, (ushort)4000 },
                {OutputType.DACOut2, (ushort)4020 },
                {OutputType.DACOut3, (ushort)4040 },
                {OutputType.DACOut4, (ushort)4060 },
                {OutputType.Relay1, (ushort)3700 },
                {OutputType.Relay2, (ushort)3720 },
                {OutputType.Relay3, (ushort)3740 },
                {OutputType.Relay4, (ushort)3760 },
                {OutputType.Relay5, (ushort)3780 },
                {OutputType.Relay6, (ushort)3800 },
                {OutputType.Relay7, (ushort)3820 },
                {OutputType.Relay8, (ushort)3840 },
                {OutputType.Relay9, (ushort)3860 },
                {OutputType.Relay10, (ushort)3880 },
                {OutputType.Relay11, (ushort)3900 },
                {OutputType.Relay12, (ushort)3920 },
                {OutputType.Relay13, (ushort)3940 },
                {OutputType.Relay14, (ushort)3960 },
                {OutputType.Relay15, (ushort)3980 },
                {OutputType.Relay16, (ushort)3680 },
            };

        }

        /// <summary>
        /// Maps each OutputType to the register address its type-specific block starts at. A type
        /// missing from this table would make the map methods throw on lookup.
        /// </summary>
        private static Dictionary<OutputType, ushort> _TypeToRegisterStart;
        private int _NumberOfFlashPatterns;
        public int NumberOfFlashPatterns
        {
            get { return _NumberOfFlashPatterns; }
            set
            {
                // Accepts 0 to 12 inclusive and ignores anything else. Notification is raised
                // either way, so a bound control re-reads and shows the unchanged value after
                // rejected input such as 13.
                if (value >= 0 && value <= 12)
                {
                    _NumberOfFlashPatterns = value;
                }
                OnPropertyChanged("NumberOfFlashPatterns");
            }
        }
        private bool _IsEnabled;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Changing the type changes the block used by every map method, but the stored words are
        /// left as they are.
        /// </summary>
        private OutputType _OutType;
        public OutputType OutType
        {
            get { return _OutType; }
            set
            {
                // Raises notifications for Description and every Is* flag, since all of them are
                // computed from OutType.
                _OutType = value;
                OnPropertyChanged("OutType");
                OnPropertyChanged("Description");
                OnPropertyChanged("IsSwitchPower");
                OnPropertyChanged("IsHBridge");
                OnPropertyChanged("IsDigital");
                OnPropertyChanged("IsAnalog");
                OnPropertyChanged("IsDAC");
                OnPropertyChanged("IsRelay");
            }
        }

        public string Description
        {
            get
            {
                Type type = typeof(OutputType);
                // Looks up the enum member by name through reflection and takes its first
                // DescriptionAttribute. First() throws if a member has none; every member shown
                // carries one.
                string retVal = ((DescriptionAttribute)type.GetMember(OutType.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false).First()).Description;
                // An empty or whitespace description falls back to the generic label "Output".
                if (String.IsNullOrWhiteSpace(retVal))
                {
                    retVal = "Output";
                }
                return retVal;
            }
        }

        /// <summary>
        /// Members number from 0 in declaration order with ushort storage. Inserting a member
        /// shifts the numbers of all later ones.
        /// </summary>
        public enum OutputType : ushort
        {
            [Description("Unused")]
            None,
            [Description("Switch Power Output 1")]
            SwitchPower1,
            [Description("Switch Power Output 2")]
            SwitchPower2,
            [Description("Switch Power Output 3")]
            SwitchPower3,
            [Description("Switch Power Output 4")]
            SwitchPower4,
            [Description("H-Bridge Output 1")]
            HBridge1,
            [Description("H-Bridge Output 2")]
            HBridge2,
            [Description("H-Bridge Output 3")]
            HBridge3,
            [Description("H-Bridge Output 4")]
            HBridge4,
            [Description("Discrete Out 1")]
            DiscreteOut1,
            [Description("Discrete Out 2")]
            DiscreteOut2,
            [Description("Discrete Out 3")]
            DiscreteOut3,
            [Description("Discrete Out 4")]
            DiscreteOut4,
            [Description("Discrete Out 5")]
            DiscreteOut5,
            [Description("Discrete Out 6")]
            DiscreteOut6,
            [Description("Discrete Out 7")]
            DiscreteOut7,
            [Description("Discrete Out 8")]
            DiscreteOut8,
            [Description("Discrete Out 9")]
            DiscreteOut9,
            [Description("Discrete Out 10")]
            DiscreteOut10,
            [Description("Discrete Out 11")]
            DiscreteOut11,
            [Description("Discrete Out 12")]
            DiscreteOut12,
            [Description("Discrete Out 13")]
            DiscreteOut13,
            [Description("Discrete Out 14")]
            DiscreteOut14,
            [Description("Discrete Out 15")]
            DiscreteOut15,
            [Description("Discrete Out 16")]
            DiscreteOut16,
            [Description("Analog Out 1")]
            AnalogOut1,
            [Description("Analog Out 2")]
            AnalogOut2,
            [Description("Analog Out 3")]
            AnalogOut3,
            [Description("Analog Out 4")]
            AnalogOut4,
            [Description("Universal Out 1")]
            DACOut1,
            [Description("Universal Out 2")]
            DACOut2,
            [Description("Universal Out 3")]
            DACOut3,
            [Description("Universal Out 4")]
            DACOut4,
            [Description("Relay 1")]
            Relay1,
            [Description("Relay 2")]
            Relay2,
            [Description("Relay 3")]
            Relay3,
            [Description("Relay 4")]
            Relay4,
            [Description("Relay 5")]
            Relay5,
            [Description("Relay 6")]
            Relay6,
            [Description("Relay 7")]
            Relay7,
            [Description("Relay 8")]
            Relay8,
            [Description("Relay 9")]
            Relay9,
            [Description("Relay 10")]
            Relay10,
            [Description("Relay 11")]
            Relay11,
            [Description("Relay 12")]
            Relay12,
            [Description("Relay 13")]
            Relay13,
            [Description("Relay 14")]
            Relay14,
            [Description("Relay 15")]
            Relay15,
            [Description("Relay 16")]
            Relay16,

        }

        /// <summary>
        /// Raises only DigitalHasSelectableOutput. Its value depends on the static OutputOwner,
        /// which gives instances no notification of its own when it changes.
        /// </summary>
        public void FireDisplayProps()
        {
            OnPropertyChanged("DigitalHasSelectableOutput");
        }

        /// <summary>
        /// Resets every parameter group to null first, then sets OutType to None and IsEnabled to
        /// true. Setting OutType last makes its notifications report the unused type after the
        /// groups are already empty.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            ClearSwitchPower();
            ClearHBridge();
            ClearDigital();
            ClearAnalog();
            ClearRelay();
            ClearDAC();
            OutType = OutputType.None;
            IsEnabled = true;
            FireAllBaseProps();
        }
        /// <summary>
        /// Builds an address-to-word map holding only the non-null entries. Words that were never
        /// loaded or set are therefore not written. Dictionary.Add would throw if two entries
        /// produced the same address.
        /// </summary>
        public Dictionary<ushort, ushort> GetConfigurationData()
        {
            Dictionary<ushort, ushort> retVal = new Dictionary<ushort, ushort>();
            // The shared base block for this output. For IONumber 3 it starts at 3 * 50 + 2000 =
            // 2150, and each OutputOffset value is added to that start.
            ushort baseOffset = (ushort)((IONumber * 50) + 2000);
            foreach (OutputOffset baseOff in Enum.GetValues(typeof(OutputOffset)))
            {
                if (_BaseOffset[baseOff] != null)
                {
                    retVal.Add((ushort)(baseOffset + (ushort)baseOff), _BaseOffset[baseOff].GetValueOrDefault());
                }
            }

            // The type-specific blocks are included only while Enabled holds. The base block above
            // is included regardless.
            if (Enabled)
            {
                if (IsSwitchPower)
                {
                    baseOffset = _TypeToRegisterStart[_OutType];
                    foreach (SwitchPowerOffset switchOffset in Enum.GetValues(typeof(SwitchPowerOffset)))
                    {
                        if (_SwitchPowerParameters[switchOffset] != null)
                        {
                            retVal.Add((ushort)(baseOffset + (ushort)switchOffset), _SwitchPowerParameters[switchOffset].GetValueOrDefault());
                        }
                    }
                }

                // For HBridge2 (start 3623), HoldLastState goes to 3623 and Enable to 3624. The
                // special table sends DefaultOutputState to 3622 and Voltage to 3621.
                if (IsHBridge)
                {
                    baseOffset = _TypeToRegisterStart[_OutType];
                    foreach (HBridgeOffset bridgeOffset in Enum.GetValues(typeof(HBridgeOffset)))
                    {
                        if (_HBridgeParameters[bridgeOffset] != null)
                        {
                            // Plain offsets are added to the start directly. Sentinel keys instead
                            // use their signed displacement from _HBridgeSpecialOffsets, so the
                            // sentinel number itself is never used as an address.
                            if (!_HBridgeSpecialOffsets.ContainsKey(bridgeOffset))
                            {
                                retVal.Add((ushort)(baseOffset + (ushort)bridgeOffset), _HBridgeParameters[bridgeOffset].GetValueOrDefault());
                            }
                            else
                            {
                                retVal.Add((ushort)(baseOffset + _HBridgeSpecialOffsets[bridgeOffset]), _HBridgeParameters[bridgeOffset].GetValueOrDefault());
                            }
                        }
                    }
                }
                // IsDigital already includes the relay types, so relays write their settings from
                // the discrete dictionary.
                if (IsDigital || IsRelay)
                {
                    baseOffset = _TypeToRegisterStart[_OutType];
                    foreach (DiscreteOffset discreteOffset in Enum.GetValues(typeof(DiscreteOffset)))
                    {
                        if (_DiscreteParameters[discreteOffset] != null)
                        {
                            retVal.Add((ushort)(baseOffset + (ushort)discreteOffset), _DiscreteParameters[discreteOffset].GetValueOrDefault());
                        }
                    }
                }

                // A DAC type is also IsAnalog, so a DAC output contributes both its output-type
                // word here and its analog words in the next block, all from the same start.
                if (IsDAC)
                {
                    baseOffset = _TypeToRegisterStart[_OutType];
                    foreach (DACOffset DACOffset in Enum.GetValues(typeof(DACOffset)))
                    {
                        if (_DACParameters[DACOffset] != null)
                        {
                            retVal.Add((ushort)(baseOffset + (ushort)DACOffset), _DACParameters[DACOffset].GetValueOrDefault());
                        }
                    }
                }
                if (IsAnalog)
                {
                    baseOffset = _TypeToRegisterStart[_OutType];
                    foreach (AnalogOffset analogOffset in Enum.GetValues(typeof(AnalogOffset)))
                    {
                        if (_AnalogParameters[analogOffset] != null)
                        {
                            retVal.Add((ushort)(baseOffset + (ushort)analogOffset), _AnalogParameters[analogOffset].GetValueOrDefault());
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Lists every address of the base block and the active type's blocks, whether or not a
        /// value is currently held. Unlike GetConfigurationData, it does not check Enabled.
        /// </summary>
        public List<ushort> RegistersToRead()
        {
            List<ushort> retVal = new List<ushort>();
            // Uses the same base-block formula as GetConfigurationData, so a read covers the
            // addresses a write would use.
            ushort baseOffset = (ushort)((IONumber * 50) + 2000);
            foreach (OutputOffset baseOff in Enum.GetValues(typeof(OutputOffset)))
            {
                retVal.Add((ushort)(baseOffset + (ushort)baseOff));
            }
            if (IsSwitchPower)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (SwitchPowerOffset switchOffset in Enum.GetValues(typeof(SwitchPowerOffset)))
                {
                    retVal.Add((ushort)(baseOffset + (ushort)switchOffset));
                }
            }
            if (IsHBridge)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (HBridgeOffset bridgeOffset in Enum.GetValues(typeof(HBridgeOffset)))
                {
                    retVal.Add((ushort)(baseOffset + (ushort)bridgeOffset));
                }
            }

            if (IsAnalog)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (AnalogOffset analogOffset in Enum.GetValues(typeof(AnalogOffset)))
                {
                    retVal.Add((ushort)(baseOffset + (ushort)analogOffset));
                }
            }
            if (IsDAC)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (DACOffset DACOffset in Enum.GetValues(typeof(DACOffset)))
                {
                    retVal.Add((ushort)(baseOffset + (ushort)DACOffset));
                }
            }
            if (IsDigital)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (DiscreteOffset discreteOffset in Enum.GetValues(typeof(DiscreteOffset)))
                {
                    retVal.Add((ushort)(baseOffset + (ushort)discreteOffset));
                }
            }
            return retVal;
        }
        /// <summary>
        /// Copies words from a register map into the dictionaries, using the same address formulas
        /// as GetConfigurationData. An address missing from configData leaves the stored word
        /// unchanged. An address present with a null value clears that word, so it is then omitted
        /// when writing. Only the blocks matching the current OutType are read.
        /// </summary>
        public void SetConfigurationData(Dictionary<ushort, ushort?> configData)
        {
            //Base Parameters - Should be the same for all
            ushort baseOffset = (ushort)((IONumber * 50) + 2000);
            // Reused for each computed register address in the loops below.
            ushort tmp = 0;
            foreach (OutputOffset baseOff in Enum.GetValues(typeof(OutputOffset)))
            {
                tmp = (ushort)(baseOffset + (ushort)baseOff);
                // Always true for enum members, because the constructor added every key. Only the
                // configData check actually filters.
                if (_BaseOffset.ContainsKey(baseOff))
                {
                    if (configData.ContainsKey(tmp))
                    {
                        _BaseOffset[baseOff] = configData[tmp];
                    }
                }
            }
            // Base words were assigned directly, bypassing property setters, so their
            // notifications are raised here.
            FireAllBaseProps();

            //Switch Power Offets
            if (IsSwitchPower)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (SwitchPowerOffset switchOff in Enum.GetValues(typeof(SwitchPowerOffset)))
                {
                    tmp = (ushort)(baseOffset + (ushort)switchOff);
                    if (_SwitchPowerParameters.ContainsKey(switchOff))
                    {
                        if (configData.ContainsKey(tmp))
                        {
                            _SwitchPowerParameters[switchOff] = configData[tmp];
                            if (switchOff == SwitchPowerOffset.ContinuousVoltageSetting)
                            {
                                // Seeds the stepping logic in SwitchPowerContinuousVoltageSetting
                                // with the loaded level. A null word is decoded from
                                // BoostValues.Off_RegisterValue. The decoder is always given the
                                // non-DXM100x1 flag, even on DXM100x1 radios.
                                _prevSwitchPowerValueInvolts = BoostValues.UshortVoltage(configData[tmp] ?? BoostValues.Off_RegisterValue, false);
                            }
                        }
                    }
                }
                FireAllSwitchPowerProps();
            }

            //H-Bridge Outputs
            if (IsHBridge)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (HBridgeOffset bridgeOffset in Enum.GetValues(typeof(HBridgeOffset)))
                {
                    // Applies the same address translation as GetConfigurationData, so the
                    // sentinel keys read the registers before the block start.
                    if (!_HBridgeSpecialOffsets.ContainsKey(bridgeOffset))
                    {
                        tmp = (ushort)(baseOffset + (ushort)bridgeOffset);
                    }
                    else
                    {
                        tmp = (ushort)(baseOffset + _HBridgeSpecialOffsets[bridgeOffset]);
                    }
                    if (_HBridgeParameters.ContainsKey(bridgeOffset))
                    {
                        if (configData.ContainsKey(tmp))
                        {
                            _HBridgeParameters[bridgeOffset] = configData[tmp];
                            if (bridgeOffset == HBridgeOffset.Voltage)
                            {
                                // Keeps _prevBridgeOutputVoltage in step with the loaded voltage.
                                // Without this, the first change after loading would follow the
                                // stepping rule from a stale level.
                                _prevBridgeOutputVoltage = BoostValues.UshortVoltage(configData[tmp] ?? BoostValues.Off_RegisterValue, false);
                            }
                        }
                    }
                }
                FireAllHBridgeProps();
            }

            //Digital Outputs
            if (IsDigital)
            {
                // Reached for relay types too, because IsDigital includes them.
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (DiscreteOffset discreteOffset in Enum.GetValues(typeof(DiscreteOffset)))
                {
                    tmp = (ushort)(baseOffset + (ushort)discreteOffset);
                    if (_DiscreteParameters.ContainsKey(discreteOffset))
                    {
                        if (configData.ContainsKey(tmp))
                        {
                            _DiscreteParameters[discreteOffset] = configData[tmp];
                        }
                    }
                }
                FireAllDigitalProps();
            }
            //Analog Ouputs
            if (IsAnalog)
            {
                // Also runs for DAC types, so their analog words are loaded from the same start as
                // the DAC word below.
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (AnalogOffset analogOffset in Enum.GetValues(typeof(AnalogOffset)))
                {
                    tmp = (ushort)(baseOffset + (ushort)analogOffset);
                    if (_AnalogParameters.ContainsKey(analogOffset))
                    {
                        if (configData.ContainsKey(tmp))
                        {
                            _AnalogParameters[analogOffset] = configData[tmp];
                        }
                    }
                }
                FireAllAnalogProps();
            }
            //DAC Ouputs
            if (IsDAC)
            {
                baseOffset = _TypeToRegisterStart[_OutType];
                foreach (DACOffset DACOffset in Enum.GetValues(typeof(DACOffset)))
                {
                    tmp = (ushort)(baseOffset + (ushort)DACOffset);
                    if (_DACParameters.ContainsKey(DACOffset))
                    {
                        if (configData.ContainsKey(tmp))
                        {
                            _DACParameters[DACOffset] = configData[tmp];
                        }
                    }
                }
                FireAllDACProps();
            }
        }
        #region Relay

        /// <summary>
        /// True for the sixteen relay types. Each of these also satisfies IsDigital.
        /// </summary>
        public bool IsRelay => OutType == OutputType.Relay1 || OutType == OutputType.Relay2 || OutType == OutputType.Relay3 || OutType == OutputType.Relay4 || OutType == OutputType.Relay5 || OutType == OutputType.Relay6 || OutType == OutputType.Relay7 || OutType == OutputType.Relay8 || OutType == OutputType.Relay9 || OutType == OutputType.Relay10 || OutType == OutputType.Relay11 || OutType == OutputType.Relay12 || OutType == OutputType.Relay13 || OutType == OutputType.Relay14 || OutType == OutputType.Relay15 || OutType == OutputType.Relay16;


        protected void ClearRelay()
        {
            FireRelayProps();
        }
        protected void FireRelayProps()
        {

        }
        #endregion

        #region SwitchPower
        /// <summary>
        /// Reads RadioType from the static OutputOwner without a null check, so an owner must be
        /// assigned before this is read. The switch-power voltage property reads it in both its
        /// getter and setter.
        /// </summary>
        public bool IsDXM100x1 => OutputOwner.RadioType == Radio.MHRadioType.DXM100x1.ToString();

        public bool IsSwitchPower => OutType == OutputType.SwitchPower1 || OutType == OutputType.SwitchPower2 || OutType == OutputType.SwitchPower3 || OutType == OutputType.SwitchPower4;

        private SwitchPowerEnable _SwitchPower;
        /// <summary>
        /// Keeps at most one mode. The stored value is the first non-None flag set in value, in the
        /// ascending order Enum.GetValues returns.
        /// </summary>
        public SwitchPowerEnable SwitchPower
        {
            get { return _SwitchPower; }
            set
            {
                // A value of 0 is ignored with no notification, so the mode can only be cleared by
                // ClearSwitchPower.
                if ((ushort)value != 0)
                {
                    foreach (SwitchPowerEnable mode in Enum.GetValues(typeof(SwitchPowerEnable)))
                    {
                        if (mode != SwitchPowerEnable.None && value.HasFlag(mode))
                        {
                            _SwitchPower = mode;
                            OnPropertyChanged("SwitchPower");
                            OnPropertyChanged("Description");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raw switch-power words, filled with a null entry for every SwitchPowerOffset key by the
        /// constructor.
        /// </summary>
        private Dictionary<SwitchPowerOffset, ushort?> _SwitchPowerParameters;
        public bool SwitchPowerHoldLastState
        {
            // Null and any word other than 1 read as false.
            get { return _SwitchPowerParameters[SwitchPowerOffset.HoldLastState] == 1; }
            set
            {
                if (value)
                {
                    _SwitchPowerParameters[SwitchPowerOffset.HoldLastState] = 1;
                }
                else
                {
                    _SwitchPowerParameters[SwitchPowerOffset.HoldLastState] = 0;
                }
                OnPropertyChanged("SwitchPowerHoldLastState");
            }

        }

        public bool SwitchPowerDefaultOutput
        {
            // Only a stored 1 reads as true.
            get { return _SwitchPowerParameters[SwitchPowerOffset.DefaultOutputState] == 1; }
            set
            {
                if (value)
                {
                    _SwitchPowerParameters[SwitchPowerOffset.DefaultOutputState] = 1;
                }
                else
                {
                    _SwitchPowerParameters[SwitchPowerOffset.DefaultOutputState] = 0;
                }
                OnPropertyChanged("SwitchPowerDefaultOutput");
            }
        }

        /// <summary>
        /// The last voltage used by the stepping rule in the setter below. Clear resets it to off,
        /// and SetConfigurationData seeds it from the loaded register.
        /// </summary>
        private int _prevSwitchPowerValueInvolts;
        public int SwitchPowerContinuousVoltageSetting
        {
            get
            {
                // Starts at off, so an unloaded word on radios other than DXM100x1 reads as
                // BoostValues.Off_Voltage.
                int retVal = BoostValues.Off_Voltage;

                if (!IsDXM100x1)
                {
                    if (_SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting] != null)
                    {
                        retVal = BoostValues.UshortVoltage(_SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting].GetValueOrDefault(), false);
                    }
                }
                else
                {
                    // On DXM100x1 a null word is decoded as 0 with the DXM100x1 conversion, rather
                    // than falling back to Off_Voltage.
                    ushort tmp = _SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting].GetValueOrDefault();
                    retVal = BoostValues.UshortVoltage(tmp, IsDXM100x1);
                }

                return retVal;
            }
            set
            {
                if (!IsDXM100x1)
                {
                    // Same rule as HBridgeVoltageSetting: rising from off lands on First_On, and
                    // falling below First_On from an on state snaps to off. The tracked value
                    // changes only when one of these snaps happens.
                    if (value > _prevSwitchPowerValueInvolts && _prevSwitchPowerValueInvolts == BoostValues.Off_Voltage)
                    {
                        value = BoostValues.First_On;
                        _prevSwitchPowerValueInvolts = value;
                    }
                    else if (value < BoostValues.First_On && _prevSwitchPowerValueInvolts != BoostValues.Off_Voltage)
                    {
                        value = BoostValues.Off_Voltage;
                        _prevSwitchPowerValueInvolts = value;
                    }
                }
                else
                {
                    // DXM100x1 offers only fixed levels. A rise from off or from DXM100x1_FirstOn
                    // goes to DXM100x1_Max_Voltage, a rise from any other level goes to
                    // DXM100x1_FirstOn, and any request not above the previous value also lands on
                    // DXM100x1_FirstOn. Unlike the other branch, the tracked value is updated on
                    // every set.
                    if (value > _prevSwitchPowerValueInvolts)
                    {
                        if (_prevSwitchPowerValueInvolts == BoostValues.Off_Voltage || _prevSwitchPowerValueInvolts == BoostValues.DXM100x1_FirstOn)
                        {
                            value = BoostValues.DXM100x1_Max_Voltage;
                        }
                        else
                        {
                            value = BoostValues.DXM100x1_FirstOn;
                        }
                    }
                    else
                    {
                        value = BoostValues.DXM100x1_FirstOn;
                    }
                    _prevSwitchPowerValueInvolts = value;
                }
                // Encodes with the DXM100x1 flag, so the same stored word means different voltages
                // depending on the owner radio's type.
                _SwitchPowerParameters[SwitchPowerOffset.ContinuousVoltageSetting] = BoostValues.VoltageToUshort(value, IsDXM100x1);
                OnPropertyChanged("SwitchPowerContinuousVoltageSetting");
            }

        }

        protected void ClearSwitchPower()
        {
            // Sets the backing field directly, because the SwitchPower setter ignores None.
            // FireAllSwitchPowerProps then reports the change.
            _SwitchPower = SwitchPowerEnable.None;
            foreach (SwitchPowerOffset offset in Enum.GetValues(typeof(SwitchPowerOffset)))
            {
                _SwitchPowerParameters[offset] = null;
            }

            // With the previous voltage back at off, the next upward change follows the
            // rise-from-off path in the setter.
            _prevSwitchPowerValueInvolts = BoostValues.Off_Voltage;
            FireAllSwitchPowerProps();
        }
        protected void FireAllSwitchPowerProps()
        {
            OnPropertyChanged("SwitchPower");
            OnPropertyChanged("SwitchPowerHoldLastState");
            OnPropertyChanged("SwitchPowerContinuousVoltageSetting");
            OnPropertyChanged("SwitchPowerDefaultOutput");
        }
        /// <summary>
        /// Added to the switch-power block start. For SwitchPower2 (start 3620),
        /// ContinuousVoltageSetting is register 3621, DefaultOutputState 3622 and HoldLastState
        /// 3623.
        /// </summary>
        public enum SwitchPowerOffset : ushort
        {
            ContinuousVoltageSetting = 1,
            DefaultOutputState = 2,
            HoldLastState = 3,

        }
        #endregion
    }
}
