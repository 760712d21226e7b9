/*
 * Models a multihop radio's I/O board as register values and converts it to and from register
 * maps. A fixed table maps each board type to its input types, the switched power mask its inputs
 * share, and its output types. BuildPoints creates one point per table entry, and LayOutPoints
 * sets each point's number, type, switched power and time slice. RegistersToRead and
 * GetConfigurationData gather the points' registers, then the flash pattern block at 5201-5296,
 * then the remap block at 601-616. SetConfigurationData spreads a read-back map over the same
 * three parts in that order. Input.InputOwner and Output.OutputOwner are static, so every point
 * sees whichever board last laid points out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DX80_MH
{
    /// <summary>
    /// The I/O board of a multihop radio: its board type, the inputs and outputs that type has, the
    /// flash patterns its outputs can blink and the remap (alias) registers, all held as register
    /// values. Setting RadioTypeEnum builds the points of that board, and every point's owner is
    /// this board. Registers are 1-based, as Device takes them.
    /// </summary>
    public class Radio : INotifyPropertyChanged
    {
        #region Nested types

        /// <summary>
        /// The ordinal indexes KnownRadioPartNumbers, so DXM100x1 (ordinal 2) matches its third
        /// entry, and every value has a row in _BoardLayouts.
        /// </summary>
        public enum MHRadioType
        {
            DX80MHR,
            DX80MHP,
            DXM100x1,
            DXM150x2,
            DX80DR9M_P,
            DX80DR24C_P,
            MicroDXM_900,
            MicroDXM_900_RXOnly
        }

        /// <summary>
        /// Milliseconds per count of the sample, warmup and flash timings. NoMoreDelay is the
        /// firmware that counts in plain milliseconds.
        /// </summary>
        public enum TimeSlice
        {
            /// <summary>
            /// A timing of 25 counts is 1000 ms at Fortyms (25 × 40) and 25 ms at NoMoreDelay; the
            /// constructor starts at Fortyms.
            /// </summary>
            NoMoreDelay = 1,
            Tenms = 10,
            Twentyms = 20,
            Fortyms = 40,
            Sixtyms = 60
        }

        /// <summary>
        /// What Device.InitializeDevice restores, one flag per register after the request at 4151.
        /// </summary>
        [Flags]
        public enum ResetParameters
        {
            /// <summary>
            /// Flags combine, so DefaultIOConfig | InitFromSerial gives 5.
            /// </summary>
            None = 0,
            DefaultIOConfig = 1,
            DefaultSystemParams = 2,
            InitFromSerial = 4
        }

        public enum RadioRole
        {
            None,
            Slave,
            Master,
            Repeater
        }

        public enum RemapRegisterLocations
        {
            SettingsOnMainboard
        }

        /// <summary>
        /// One remap (alias) register: the register number it holds.
        /// </summary>
        public class RemapRegister : INotifyPropertyChanged
        {
            private int _Register;

            /// <summary>
            /// Enabled and Location are fixed here; only Register can change later, and only
            /// Register raises PropertyChanged.
            /// </summary>
            public RemapRegister(int register, bool enabled, RemapRegisterLocations location)
            {
                _Register = register;
                Enabled = enabled;
                Location = location;
            }

            public int Register
            {
                get { return _Register; }
                set
                {
                    _Register = value;
                    OnPropertyChanged(nameof(Register));
                }
            }

            public bool Enabled { get; }

            public RemapRegisterLocations Location { get; }

            /// <summary>
            /// Raises only Register's change, the one property that can change, so bindings reread
            /// it after a bulk load.
            /// </summary>
            public void FireAllProps()
            {
                OnPropertyChanged(nameof(Register));
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged([CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// One flash pattern, 128 steps as two 64-bit fields, stored in 8 registers through
        /// MultihopUtilities.FlashPatternToRegisters.
        /// </summary>
        public class FlashPattern
        {
            /// <summary>
            /// High and Low start at 0; in this class only a full 8-register read or Clear changes
            /// them.
            /// </summary>
            public ulong High { get; set; }
            public ulong Low { get; set; }
        }

        #endregion

        #region Register map

        /// <summary>
        /// Remap register i (0-based) sits at 601 + i, so the 16 registers span 601-616.
        /// </summary>
        public const ushort RemapRegisterStart = 601;
        public const int NumberOfRemapRegisters = 16;
        /// <summary>
        /// Pattern n (0-based) sits at FlashPatternStart + 8n; 12 patterns end at 5296, clear of
        /// the I/O blocks (the last universal register is 5071).
        /// </summary>
        public const ushort FlashPatternStart = 5201;
        public const int NumberOfFlashPatterns = 12;
        public const int RegistersPerFlashPattern = 8;

        /// <summary>
        /// The part numbers of the boards this model knows, as the board reports them in its model
        /// number (registers 4111-4113), in MHRadioType order.
        /// </summary>
        public static List<int> KnownRadioPartNumbers { get; } = new List<int>()
        {
            100001, 100002, 100003, 100004, 100005, 100006, 100007, 100008
        };

        /// <summary>
        /// The points each board type has: its inputs, the switched power outputs they may use, and
        /// its outputs. IONumbers count from 0 in this order.
        /// </summary>
        private static readonly Dictionary<MHRadioType, Tuple<Input.InputType[], SwitchPowerEnable, Output.OutputType[]>> _BoardLayouts =
            new Dictionary<MHRadioType, Tuple<Input.InputType[], SwitchPowerEnable, Output.OutputType[]>>()
            {
                { MHRadioType.DX80MHR, Tuple.Create(
                    new[] { Input.InputType.Discrete1, Input.InputType.Discrete2, Input.InputType.Analog1, Input.InputType.Analog2 },
                    SwitchPowerEnable.SP1 | SwitchPowerEnable.SP2,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.SwitchPower1, Output.OutputType.SwitchPower2 }) },
                { MHRadioType.DX80MHP, Tuple.Create(
                    new[] { Input.InputType.Discrete1, Input.InputType.Discrete2, Input.InputType.Analog1, Input.InputType.Analog2, Input.InputType.Counter1 },
                    SwitchPowerEnable.SP1 | SwitchPowerEnable.SP2,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.AnalogOut1, Output.OutputType.SwitchPower1, Output.OutputType.SwitchPower2 }) },
                { MHRadioType.DXM100x1, Tuple.Create(
                    new[] { Input.InputType.Universal1, Input.InputType.Universal2, Input.InputType.Universal3, Input.InputType.Universal4, Input.InputType.Counter1, Input.InputType.Counter2 },
                    SwitchPowerEnable.SP1 | SwitchPowerEnable.SP2,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.DiscreteOut3, Output.OutputType.DiscreteOut4, Output.OutputType.SwitchPower1, Output.OutputType.SwitchPower2 }) },
                { MHRadioType.DXM150x2, Tuple.Create(
                    new[] { Input.InputType.Universal1, Input.InputType.Universal2, Input.InputType.Universal3, Input.InputType.Universal4, Input.InputType.Counter1, Input.InputType.Counter2 },
                    SwitchPowerEnable.SP1 | SwitchPowerEnable.SP2,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.DiscreteOut3, Output.OutputType.DiscreteOut4, Output.OutputType.AnalogOut1, Output.OutputType.AnalogOut2, Output.OutputType.SwitchPower1, Output.OutputType.SwitchPower2 }) },
                { MHRadioType.DX80DR9M_P, Tuple.Create(
                    new[] { Input.InputType.Discrete1, Input.InputType.Discrete2, Input.InputType.Discrete3, Input.InputType.Discrete4, Input.InputType.Analog1, Input.InputType.Analog2 },
                    SwitchPowerEnable.SP1,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.SwitchPower1 }) },
                { MHRadioType.DX80DR24C_P, Tuple.Create(
                    new[] { Input.InputType.Discrete1, Input.InputType.Discrete2, Input.InputType.Discrete3, Input.InputType.Discrete4, Input.InputType.Analog1, Input.InputType.Analog2 },
                    SwitchPowerEnable.SP1,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.SwitchPower1 }) },
                { MHRadioType.MicroDXM_900, Tuple.Create(
                    new[] { Input.InputType.Discrete1, Input.InputType.Discrete2, Input.InputType.Universal1, Input.InputType.Universal2 },
                    SwitchPowerEnable.SP1,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2, Output.OutputType.SwitchPower1 }) },
                { MHRadioType.MicroDXM_900_RXOnly, Tuple.Create(
                    new Input.InputType[0],
                    SwitchPowerEnable.None,
                    new[] { Output.OutputType.DiscreteOut1, Output.OutputType.DiscreteOut2 }) },
            };

        #endregion

        private MHRadioType _RadioTypeEnum;
        private TimeSlice _RadioTimeSlice;
        private int _PartNumber;

        public Radio()
        {
            // BuildPoints below replaces these empty lists. The remap and flash lists are built
            // once and kept for the life of the board, whatever its type.
            Inputs = new List<Input>();
            Outputs = new List<Output>();
            RemapRegisters = new List<RemapRegister>();
            for (int i = 0; i < NumberOfRemapRegisters; i++)
            {
                RemapRegisters.Add(new RemapRegister(0, true, RemapRegisterLocations.SettingsOnMainboard));
            }
            FlashPatterns = new List<FlashPattern>();
            for (int i = 0; i < NumberOfFlashPatterns; i++)
            {
                FlashPatterns.Add(new FlashPattern());
            }
            // Set before BuildPoints so LayOutPoints hands Fortyms to the new points.
            _RadioTimeSlice = TimeSlice.Fortyms;
            // _RadioTypeEnum already holds DX80MHR, the enum's first value, so going through the
            // setter would see no change and only lay out the empty lists; BuildPoints is called
            // directly instead.
            BuildPoints(MHRadioType.DX80MHR);
        }

        #region Properties

        /// <summary>
        /// Setting another type builds that board's points anew; setting the same type keeps the
        /// points (and whatever the tool hung on them) and lays them out again.
        /// </summary>
        public MHRadioType RadioTypeEnum
        {
            get { return _RadioTypeEnum; }
            set
            {
                // A new type gets fresh Input and Output lists, so anyone holding the old lists
                // keeps stale points; hence the Inputs and Outputs notifications below.
                if (value != _RadioTypeEnum)
                {
                    BuildPoints(value);
                }
                else
                {
                    // For the same type the point counts already match the layout, which
                    // LayOutPoints needs because it indexes the layout by point position.
                    LayOutPoints();
                }
                OnPropertyChanged(nameof(RadioTypeEnum));
                OnPropertyChanged(nameof(RadioType));
                OnPropertyChanged(nameof(Inputs));
                OnPropertyChanged(nameof(Outputs));
            }
        }

        public string RadioType
        {
            // Gives the enum name as text, e.g. "DXM150x2"; it changes only with RadioTypeEnum,
            // whose setter raises its change.
            get { return RadioTypeEnum.ToString(); }
        }

        /// <summary>
        /// Pushed to every point, whose timings scale with it.
        /// </summary>
        public TimeSlice RadioTimeSlice
        {
            get { return _RadioTimeSlice; }
            set
            {
                // Points created later pick up this stored value in LayOutPoints.
                _RadioTimeSlice = value;
                foreach (Input input in Inputs)
                {
                    input.TimeSlice = value;
                }
                foreach (Output output in Outputs)
                {
                    output.TimeSlice = value;
                }
                OnPropertyChanged(nameof(RadioTimeSlice));
            }
        }

        public int PartNumber
        {
            get { return _PartNumber; }
            set
            {
                // In this class only this setter changes the value; the board type does not touch
                // it, and Clear keeps it.
                _PartNumber = value;
                OnPropertyChanged(nameof(PartNumber));
            }
        }

        /// <summary>
        /// Replaced, not cleared, when the board type changes; a point's index in the list equals
        /// its IONumber.
        /// </summary>
        public List<Input> Inputs { get; private set; }

        public List<Output> Outputs { get; private set; }

        public List<RemapRegister> RemapRegisters { get; private set; }

        /// <summary>
        /// Pattern i maps to registers 5201 + 8i through 5208 + 8i.
        /// </summary>
        public List<FlashPattern> FlashPatterns { get; private set; }

        #endregion

        #region Points

        /// <summary>
        /// Only the length of each layout array matters here: one blank point per entry, so the
        /// lists always match the layout that LayOutPoints indexes. DX80MHP, for example, gets 5
        /// inputs and 5 outputs.
        /// </summary>
        private void BuildPoints(MHRadioType type)
        {
            _RadioTypeEnum = type;
            // The owners are static on the point classes and read by IsDXM100x1, so they are set
            // before any point exists.
            Input.InputOwner = this;
            Output.OutputOwner = this;
            Inputs = new List<Input>();
            Outputs = new List<Output>();
            foreach (Input.InputType inType in _BoardLayouts[type].Item1)
            {
                Inputs.Add(new Input());
            }
            foreach (Output.OutputType outType in _BoardLayouts[type].Item3)
            {
                Outputs.Add(new Output());
            }
            LayOutPoints();
        }

        /// <summary>
        /// Gives each point its number, type, switched power and time slice from the board layout.
        /// </summary>
        private void LayOutPoints()
        {
            // Set again because another Radio may have taken the static owners since this board's
            // points were built.
            Input.InputOwner = this;
            Output.OutputOwner = this;
            Tuple<Input.InputType[], SwitchPowerEnable, Output.OutputType[]> layout = _BoardLayouts[_RadioTypeEnum];
            // One list, 1..n for a board of n inputs, is shared by every input. DXM100x1 gives
            // [1,2,3,4,5,6], and MicroDXM_900_RXOnly gives an empty list.
            List<int> availableInputs = Enumerable.Range(1, layout.Item1.Length).ToList();
            for (int i = 0; i < Inputs.Count; i++)
            {
                Inputs[i].IONumber = i;
                Inputs[i].InType = layout.Item1[i];
                // Every input gets the board's whole switched power mask, e.g. SP1 | SP2 = 3 on
                // DX80MHR.
                Inputs[i].SwitchPowerCollection = layout.Item2;
                Inputs[i].AvailableInputs = availableInputs;
                Inputs[i].TimeSlice = _RadioTimeSlice;
            }
            for (int i = 0; i < Outputs.Count; i++)
            {
                Outputs[i].IONumber = i;
                Outputs[i].OutType = layout.Item3[i];
                Outputs[i].NumberOfFlashPatterns = NumberOfFlashPatterns;
                Outputs[i].TimeSlice = _RadioTimeSlice;
                // The position in this array picks the flag: SwitchPower2 is at index 1, giving 1
                // << 1 = SP2 (2). Any other output type gives -1, and its SwitchPower is left as
                // it was.
                int switchPower = Array.IndexOf(new[] { Output.OutputType.SwitchPower1, Output.OutputType.SwitchPower2, Output.OutputType.SwitchPower3, Output.OutputType.SwitchPower4 }, layout.Item3[i]);
                if (switchPower >= 0)
                {
                    Outputs[i].SwitchPower = (SwitchPowerEnable)(1 << switchPower);
                }
                // Raised only after every field above is set, so displays read the finished
                // layout.
                Outputs[i].FireDisplayProps();
            }
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Every register of the board: its points, its parameters and its remap registers.
        /// </summary>
        public List<ushort> RegistersToRead()
        {
            // Order is points, then flash patterns, then remaps. Duplicates are not removed, so a
            // register listed by two points appears twice.
            List<ushort> ret = AllIOPoints();
            ret.AddRange(AllParameters());
            ret.AddRange(RemapRegistersParameters());
            return ret;
        }

        /// <summary>
        /// Every known value of the board, keyed by register.
        /// </summary>
        public Dictionary<ushort, ushort> GetConfigurationData()
        {
            // Dictionary.Add throws ArgumentException on a key already present, so the point,
            // flash and remap registers must not overlap for this merge to finish.
            Dictionary<ushort, ushort> ret = GetAllIOPointsConfiguration();
            foreach (KeyValuePair<ushort, ushort> kv in GetAllParametersConfiguration())
            {
                ret.Add(kv.Key, kv.Value);
            }
            foreach (KeyValuePair<ushort, ushort> kv in GetRemapRegistersConfiguration())
            {
                ret.Add(kv.Key, kv.Value);
            }
            return ret;
        }

        /// <summary>
        /// Hands the values to every point, flash pattern and remap register. A pattern or remap
        /// register is taken only when all its registers came back with a value.
        /// </summary>
        public void SetConfigurationData(Dictionary<ushort, ushort?> configData)
        {
            // Each point picks its own registers out of the map; a null value marks a register
            // that was not read.
            foreach (Input input in Inputs)
            {
                input.SetConfigurationData(configData);
            }
            foreach (Output output in Outputs)
            {
                output.SetConfigurationData(configData);
            }
            for (int i = 0; i < FlashPatterns.Count; i++)
            {
                List<ushort> regs = new List<ushort>();
                for (int r = 0; r < RegistersPerFlashPattern; r++)
                {
                    // Example: pattern 2, step 5 is 5201 + 16 + 5 = 5222.
                    ushort reg = (ushort)(FlashPatternStart + i * RegistersPerFlashPattern + r);
                    if (configData.ContainsKey(reg) && configData[reg] != null)
                    {
                        regs.Add(configData[reg].Value);
                    }
                }
                // A pattern with any register missing or null keeps its old High and Low rather
                // than mixing old and new bits.
                if (regs.Count == RegistersPerFlashPattern)
                {
                    MultihopUtilities.RegsToFlashPattern(regs, out ulong high, out ulong low);
                    FlashPatterns[i].High = high;
                    FlashPatterns[i].Low = low;
                }
            }
            for (int i = 0; i < RemapRegisters.Count; i++)
            {
                ushort reg = (ushort)(RemapRegisterStart + i);
                if (configData.ContainsKey(reg) && configData[reg] != null)
                {
                    // The ushort widens to int, so 0-65535 arrives unchanged.
                    RemapRegisters[i].Register = configData[reg].Value;
                }
            }
            // Raised once after all values are in, so bindings on the board itself refresh with
            // the complete configuration.
            FireAllProps();
        }

        public List<ushort> AllIOPoints()
        {
            List<ushort> ret = new List<ushort>();
            foreach (Input input in Inputs)
            {
                // Concatenates each point's own list, inputs before outputs, in list order.
                ret.AddRange(input.RegistersToRead());
            }
            foreach (Output output in Outputs)
            {
                ret.AddRange(output.RegistersToRead());
            }
            return ret;
        }

        public Dictionary<ushort, ushort> GetAllIOPointsConfiguration()
        {
            Dictionary<ushort, ushort> ret = new Dictionary<ushort, ushort>();
            // Cast joins inputs and outputs into one sequence of the shared interface, inputs
            // first; a register key repeated across points makes Add throw.
            foreach (IMultihopParameters point in Inputs.Cast<IMultihopParameters>().Concat(Outputs))
            {
                foreach (KeyValuePair<ushort, ushort> kv in point.GetConfigurationData())
                {
                    ret.Add(kv.Key, kv.Value);
                }
            }
            return ret;
        }

        /// <summary>
        /// The board's parameters: the flash pattern registers.
        /// </summary>
        public List<ushort> AllParameters()
        {
            // 12 patterns × 8 registers gives Range(5201, 96), which is 5201 through 5296.
            return Enumerable.Range(FlashPatternStart, FlashPatterns.Count * RegistersPerFlashPattern).Select(x => (ushort)x).ToList();
        }

        public Dictionary<ushort, ushort> GetAllParametersConfiguration()
        {
            Dictionary<ushort, ushort> ret = new Dictionary<ushort, ushort>();
            for (int i = 0; i < FlashPatterns.Count; i++)
            {
                // Keys use the same 5201 + 8i + r formula as SetConfigurationData, so a written
                // map reads back into the same pattern.
                List<ushort> regs = MultihopUtilities.FlashPatternToRegisters(FlashPatterns[i].High, FlashPatterns[i].Low);
                for (int r = 0; r < regs.Count; r++)
                {
                    ret.Add((ushort)(FlashPatternStart + i * RegistersPerFlashPattern + r), regs[r]);
                }
            }
            return ret;
        }

        public List<ushort> RemapRegistersParameters()
        {
            // Range(601, 16) gives 601 through 616.
            return Enumerable.Range(RemapRegisterStart, RemapRegisters.Count).Select(x => (ushort)x).ToList();
        }

        public Dictionary<ushort, ushort> GetRemapRegistersConfiguration()
        {
            Dictionary<ushort, ushort> ret = new Dictionary<ushort, ushort>();
            for (int i = 0; i < RemapRegisters.Count; i++)
            {
                // The int-to-ushort cast is unchecked by default, so a Register outside 0-65535
                // wraps; for example, -1 becomes 65535.
                ret.Add((ushort)(RemapRegisterStart + i), (ushort)RemapRegisters[i].Register);
            }
            return ret;
        }

        /// <summary>
        /// Clears every point, pattern and remap register and lays the points out again for the
        /// current board type. The part number stays.
        /// </summary>
        public void Clear()
        {
            foreach (Input input in Inputs)
            {
                // Each point clears itself first. The board type and time slice are kept, so
                // LayOutPoints can give them back to the points.
                input.Clear();
            }
            foreach (Output output in Outputs)
            {
                output.Clear();
            }
            LayOutPoints();
            foreach (FlashPattern pattern in FlashPatterns)
            {
                pattern.High = 0;
                pattern.Low = 0;
            }
            foreach (RemapRegister remap in RemapRegisters)
            {
                // Each assignment also raises that remap's own change event.
                remap.Register = 0;
            }
            FireAllProps();
        }

        public void FireAllProps()
        {
            // FlashPattern has no change events, so the FlashPatterns notification here is the
            // only signal that pattern values moved.
            OnPropertyChanged(nameof(RadioTypeEnum));
            OnPropertyChanged(nameof(RadioType));
            OnPropertyChanged(nameof(RadioTimeSlice));
            OnPropertyChanged(nameof(PartNumber));
            OnPropertyChanged(nameof(Inputs));
            OnPropertyChanged(nameof(Outputs));
            OnPropertyChanged(nameof(FlashPatterns));
            foreach (RemapRegister remap in RemapRegisters)
            {
                remap.FireAllProps();
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // The handler is copied to a local so that a subscriber removed between the null check
            // and the call cannot leave a null to invoke.
            PropertyChangedEventHandler propchange = PropertyChanged;
            if (propchange != null)
            {
                propchange(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
