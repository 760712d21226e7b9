/*
 * Models one control gate rule: a logic gate or flip flop that reads up to four registers (Input1,
 * Input2, Clock, Enable), writes up to two (Q, QN), and carries a Mode and modifier flags. Every
 * register setter follows one order: ClearRegisterUsageLists takes this rule out of the
 * UsedInControlGateRules lists of the registers it names now, the new number is stored only if
 * RegFile.InRange accepts it, and AntiCleanup adds the rule back for the registers it names
 * afterwards. The getters for QN, Clock, Enable and Input2 read 0 when the current Mode lacks that
 * pin, so the usage lists follow only the pins the mode shows. The static RegFile must be assigned
 * before any instance is built, because the constructor already calls into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace DXMXML
{
    public class ControlGate : NotifyDataErrorBase, IDXMConfigCleanUp, IMinFirmwareVersion, INotifyPropertyChanged, IFileChanged
    {
        /// <summary>
        /// Values 1 through 10 are the stored gate codes and the Description text is the display
        /// label; the Has* properties and Input1Name/Input2Name switch on these members.
        /// </summary>
        public enum Gate : int
        {
            [Description("AND")]
            And = 0x1,
            [Description("OR")]
            Or = 0x2,
            [Description("XOR")]
            XOR = 0x3,
            [Description("NOT")]
            NOT = 0x4,
            [Description("NAND")]
            NAND = 0x5,
            [Description("NOR")]
            NOR = 0x6,
            [Description("SR Flip Flop")]
            SRFlipFlop = 0x7,
            [Description("D Flip Flop")]
            DFlipFlop = 0x8,
            [Description("T Flip Flop")]
            TFlipFlop = 0x9,
            [Description("JK Flip Flop")]
            JKFlipFlop = 0xA
        }
        /// <summary>
        /// Bit flags combined in Flag; ActiveLow and UseIdealBehavior each set or clear one bit, so
        /// several can be on at once.
        /// </summary>
        [Flags]
        public enum Modifiers : uint
        {
            None = 0x0,
            [Obsolete]
            RisingEdge = 0x1,  // Use to trigger on rising edge of reg1.  Useful only for flip flops
            [Obsolete]
            FallingEdge = 0x2, // Use to trigger on falling edge of reg1.  Useful only for flip flops
            IdealOperation = 0x4, // Ideal - reg1 --> ClockRE, reg2 --> Reset.  Use only for flip flops
            ActiveLow = 0x8  // for flip flop set and reset only.  All else will result in default behavior
        }

        /// <summary>
        /// Defaults come from Clear, which also enters this rule in the usage lists of registers 1
        /// and 2 when RegFile holds them.
        /// </summary>
        public ControlGate()
        {
            Clear();
        }

        /// <summary>
        /// Writes the backing fields directly instead of using the register setters, so no earlier
        /// usage entries are removed; only the AntiCleanup call at the end touches the lists. The
        /// result is a NOT gate with Input1 = 1, Q = 2, Input2, Clock and Enable 0, and no
        /// modifiers.
        /// </summary>
        public void Clear()
        {
            Name = "New control rule";
            _Input1 = 1;
            _Input2 = 0;
            _Clock = 0;
            _Enable = 0;
            _Q = 2;
            _Mode = Gate.NOT;
            Flag = Modifiers.None;
            AntiCleanup(); // this rule could be reversed so this is important to remain
        }
        
        /// <summary>
        /// Adds this rule to the UsedInControlGateRules list of each register it names, checking
        /// Contains first so repeated calls never duplicate an entry. Q and QN are looked up only
        /// among local registers; inputs, Enable and Clock are looked up among both local and
        /// virtual registers. Numbers absent from a set, such as 0, are skipped. Because it reads
        /// the public getters, pins hidden by the current Mode read 0 and are not added.
        /// </summary>
        private void AntiCleanup()
        {
            if (RegFile.LocalRegSet.ContainsKey(Q))
            {
                if (!RegFile.LocalRegSet[Q].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Q].UsedInControlGateRules.Add(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(QN))
            {
                if (!RegFile.LocalRegSet[QN].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[QN].UsedInControlGateRules.Add(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Input1))
            {
                if (!RegFile.LocalRegSet[Input1].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Input1].UsedInControlGateRules.Add(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Input2))
            {
                if (!RegFile.LocalRegSet[Input2].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Input2].UsedInControlGateRules.Add(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Enable))
            {
                if (!RegFile.LocalRegSet[Enable].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Enable].UsedInControlGateRules.Add(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Clock))
            {
                if (!RegFile.LocalRegSet[Clock].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Clock].UsedInControlGateRules.Add(this);
            }


            if (RegFile.VirtualRegisters.ContainsKey(Input1))
            {
                if (!RegFile.VirtualRegisters[Input1].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Input1].UsedInControlGateRules.Add(this);
            }
            if (RegFile.VirtualRegisters.ContainsKey(Input2))
            {
                if (!RegFile.VirtualRegisters[Input2].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Input2].UsedInControlGateRules.Add(this);
            }
            if (RegFile.VirtualRegisters.ContainsKey(Enable))
            {
                if (!RegFile.VirtualRegisters[Enable].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Enable].UsedInControlGateRules.Add(this);
            }
            if (RegFile.VirtualRegisters.ContainsKey(Clock))
            {
                if (!RegFile.VirtualRegisters[Clock].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Clock].UsedInControlGateRules.Add(this);
            }
        }

        public static RegisterFile RegFile { get; internal set; }  // This value is overwritten in the constuctor of RegisterFile to point to itself
        public bool InUse { get { return true; } } // intentional - since always true, and doesn't affect itself (return up shouldn't be off / not in use)

        #region Verbose XML Layout
        private string _Name;
        /// <summary>
        /// Illegal characters throw and leave the old name in place; null becomes an empty string.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                        throw new Exception("Invalid characters in name.");

                    byte[] ba;
                    // Encoding and then decoding keeps only what DXMConfigUtilities.StringEncoding
                    // can carry, and the result is then cut to at most LocalRegister.NAMELENGTH
                    // characters.
                    ba = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    string tmpName = DXMConfigUtilities.StringEncoding.GetString(ba);
                    // temp name is going to be shorter than the array ba in length if non-Ascii chars part of string
                    _Name = new string(tmpName.Take(LocalRegister.NAMELENGTH).ToArray());
                }
                else
                {
                    _Name = String.Empty;
                }
                OnPropertyChanged(nameof(Name));
            }
        }

        private int _Q;
        /// <summary>
        /// A rejected value is dropped silently: the old Q stays, but the usage lists are still
        /// rebuilt and change events still fire. Unlike QN, Clock and Enable, 0 is not given a
        /// special pass here.
        /// </summary>
        public int Q
        {
            get { return _Q; }
            set
            {
                ClearRegisterUsageLists();
                // Outputs use the default InRange overload, while input pins pass (false, true).
                if (RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _Q = value;
                }
                AntiCleanup();
                OnPropertyChanged(nameof(Q));
                OnPropertyChanged(nameof(QPresenter));
            }
        }
        /// <summary>
        /// Returns RegisterFile.NullRegister instead of null when Q is not a local register, so a
        /// binding always gets an object.
        /// </summary>
        public LocalRegisterPresenter QPresenter
        {
            get
            {
                LocalRegisterPresenter retValue = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(Q))
                {
                    retValue = RegFile.LocalRegSet[Q];
                }
                return retValue;
            }
        }

        private int _QN;
        public int QN
        {
            get
            {
                // Masks by mode: a D flip flop with QN = 5 switched to AND reads 0 here while _QN
                // keeps 5, and 5 shows again if the mode returns to a flip flop.
                int retValue = 0;
                if (HasQN)
                    retValue = _QN;
                return retValue;
            }
            set
            {
                ClearRegisterUsageLists();
                // 0 means no inverted output and is always accepted.
                if (value == 0 || RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _QN = value;
                }
                AntiCleanup();
                OnPropertyChanged(nameof(QN));
                OnPropertyChanged(nameof(QNPresenter));
            }
        }
        /// <summary>
        /// True only for the four flip flops.
        /// </summary>
        public bool HasQN
        {
            get { return Mode == Gate.DFlipFlop || Mode == Gate.JKFlipFlop || Mode == Gate.SRFlipFlop || Mode == Gate.TFlipFlop; }
        }
        /// <summary>
        /// False for D and T flip flops and NOT; SR and JK flip flops use Input2 as R and K.
        /// </summary>
        public bool HasInput2
        {
            get { return Mode != Gate.DFlipFlop && Mode != Gate.TFlipFlop && Mode != Gate.NOT; }
        }
        /// <summary>
        /// Only JK, D and T flip flops have a clock; the SR flip flop has neither clock nor enable.
        /// </summary>
        public bool HasClock
        {
            get { return Mode == Gate.JKFlipFlop || Mode == Gate.DFlipFlop || Mode == Gate.TFlipFlop; }
        }
        public bool HasEnable
        {
            get { return Mode == Gate.JKFlipFlop || Mode == Gate.DFlipFlop || Mode == Gate.TFlipFlop; }
        }
        public LocalRegisterPresenter QNPresenter
        {
            get
            {
                LocalRegisterPresenter retValue = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(QN))
                {
                    retValue = RegFile.LocalRegSet[QN];
                }
                return retValue;
            }
        }

        private int _Clock;
        public int Clock
        {
            get
            {
                int retValue = 0;
                if (HasClock)
                    retValue = _Clock;
                return retValue;
            }
            set
            {
                ClearRegisterUsageLists();
                // 0 means no clock; otherwise the number must pass the (false, true) range check.
                if (value == 0 || RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    _Clock = value;
                }
                AntiCleanup();
                OnPropertyChanged(nameof(Clock));
                OnPropertyChanged(nameof(ClockPresenter));
            }
        }
        /// <summary>
        /// Looks in the local set first and then the virtual set, so a number present in both
        /// resolves to the local register.
        /// </summary>
        public LocalRegisterPresenter ClockPresenter
        {
            get
            {
                LocalRegisterPresenter retValue = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(Clock))
                {
                    retValue = RegFile.LocalRegSet[Clock];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Clock))
                {
                    retValue = RegFile.VirtualRegisters[Clock];
                }
                return retValue;
            }
        }
        private int _Enable;
        public int Enable
        {
            get
            {
                int retValue = 0;
                if (HasEnable)
                    retValue = _Enable;
                return retValue;
            }
            set
            {
                ClearRegisterUsageLists();
                if (value == 0 || RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    _Enable = value;
                }
                AntiCleanup();
                OnPropertyChanged(nameof(Enable));
                OnPropertyChanged(nameof(EnablePresenter));
            }
        }
        public LocalRegisterPresenter EnablePresenter
        {
            get
            {
                LocalRegisterPresenter retValue = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(Enable))
                {
                    retValue = RegFile.LocalRegSet[Enable];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Enable))
                {
                    retValue = RegFile.VirtualRegisters[Enable];
                }
                return retValue;
            }
        }

        private int _Input1;
        /// <summary>
        /// Input1 exists in every mode, so its getter is not masked; 0 is stored only if InRange
        /// accepts it.
        /// </summary>
        public int Input1
        {
            get { return _Input1; }
            set
            {
                ClearRegisterUsageLists();
                if (RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    _Input1 = value;
                }
                AntiCleanup();
                OnPropertyChanged(nameof(Input1));
                OnPropertyChanged(nameof(Input1Presenter));
            }
        }
        public LocalRegisterPresenter Input1Presenter
        {
            get
            {
                LocalRegisterPresenter retValue = RegisterFile.NullRegister;
                if(RegFile.LocalRegSet.ContainsKey(Input1))
                {
                    retValue = RegFile.LocalRegSet[Input1];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Input1))
                {
                    retValue = RegFile.VirtualRegisters[Input1];
                }
                return retValue;
            }
        }

        private int _Input2;
        public int Input2
        {
            get
            {
                int retValue = 0;
                if (HasInput2)
                    retValue = _Input2;
                return retValue;
            }
            set
            {
                ClearRegisterUsageLists();
                // The stored value survives mode changes even though the getter hides it for modes
                // without a second input.
                if (RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    _Input2 = value;
                }
                AntiCleanup();
                OnPropertyChanged(nameof(Input2));
                OnPropertyChanged(nameof(Input2Presenter));
            }
        }
        public LocalRegisterPresenter Input2Presenter
        {
            get
            {
                LocalRegisterPresenter retValue = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(Input2))
                {
                    retValue = RegFile.LocalRegSet[Input2];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Input2))
                {
                    retValue = RegFile.VirtualRegisters[Input2];
                }
                return retValue;
            }
        }

        private Gate _Mode;
        /// <summary>
        /// Clock, Enable, Input2, QN, ActiveLow and the input labels all depend on Mode through
        /// their getters, so each gets a change event here. A new mode-dependent property needs its
        /// own line. This setter also moves the usage lists to the registers the new mode shows.
        /// </summary>
        public Gate Mode
        {
            get { return _Mode; }
            set 
            { 
                // The order matters: ClearRegisterUsageLists reads the mode-masked getters, so it
                // must run while the old mode is still set to remove the entries the old pins
                // made, and AntiCleanup must run after the assignment so it adds entries for the
                // new mode's pins.
                ClearRegisterUsageLists();
                _Mode = value;
                AntiCleanup();
                OnPropertyChanged(nameof(Mode));
                OnPropertyChanged(nameof(HasClock));
                OnPropertyChanged(nameof(HasEnable));
                OnPropertyChanged(nameof(Clock));
                OnPropertyChanged(nameof(Enable));
                OnPropertyChanged(nameof(ClockPresenter));
                OnPropertyChanged(nameof(EnablePresenter));

                OnPropertyChanged(nameof(HasQN));
                OnPropertyChanged(nameof(HasInput2));
                OnPropertyChanged(nameof(HasIdealBehavior));
                OnPropertyChanged(nameof(HasActiveLow));
                OnPropertyChanged(nameof(Input2));
                OnPropertyChanged(nameof(Input2Presenter));
                OnPropertyChanged(nameof(UseIdealBehavior));
                OnPropertyChanged(nameof(QN));
                OnPropertyChanged(nameof(QNPresenter));
                OnPropertyChanged(nameof(ActiveLow));

                OnPropertyChanged(nameof(Input1Name));
                OnPropertyChanged(nameof(Input2Name));
                
            }
        }
        /// <summary>
        /// Gives the label for the first input: "Input 1" for combinational gates and T, D, J or S
        /// for the flip flops. Numeric values outside the enum get an empty label.
        /// </summary>
        public string Input1Name
        {
            get
            {
                string retValue = string.Empty;
                switch (Mode)
                {
                    case Gate.And:
                    case Gate.Or:
                    case Gate.XOR:
                    case Gate.NOT:
                    case Gate.NAND:
                    case Gate.NOR:
                        retValue = "Input 1";
                        break;
                    case Gate.TFlipFlop:
                        retValue = "T";
                        break;
                    case Gate.DFlipFlop:
                        retValue = "D";
                        break;
                    case Gate.JKFlipFlop:
                        retValue = "J";
                        break;
                    case Gate.SRFlipFlop:
                        retValue = "S";
                        break;
                    default:
                        retValue = string.Empty;
                        break;
                }

                return retValue;
            }
        }

        /// <summary>
        /// Empty exactly where HasInput2 is false, so the label and the pin appear together.
        /// </summary>
        public string Input2Name
        {
            get
            {
                string retValue = string.Empty;
                switch (Mode)
                {
                    case Gate.And:
                    case Gate.Or:
                    case Gate.XOR:
                    case Gate.NAND:
                    case Gate.NOR:
                        retValue = "Input 2";
                        break;
                    case Gate.NOT:
                    case Gate.DFlipFlop:
                    case Gate.TFlipFlop:
                        retValue = string.Empty;
                        break;
                    case Gate.JKFlipFlop:
                        retValue = "K";
                        break;
                    case Gate.SRFlipFlop:
                        retValue = "R";
                        break;
                    default:
                        retValue = string.Empty;
                        break;
                }
                return retValue;
            }
        }
        
        /// <summary>
        /// Constant false, so UseIdealBehavior always reads false even while the IdealOperation bit
        /// is stored.
        /// </summary>
        public bool HasIdealBehavior { get { return false; } }
        public bool HasActiveLow { get { return Mode == Gate.SRFlipFlop || Mode == Gate.TFlipFlop || Mode == Gate.DFlipFlop || Mode == Gate.JKFlipFlop; } }
        /// <summary>
        /// The setter edits _Flag directly, bypassing the Flag setter, so only this property's
        /// change event is raised.
        /// </summary>
        public bool UseIdealBehavior
        {
            get 
            { 
                return _Flag.HasFlag(Modifiers.IdealOperation) && HasIdealBehavior; 
            }
            set 
            { 
                if(value)
                {
                    _Flag |= Modifiers.IdealOperation;
                }
                else
                {
                    _Flag &= ~Modifiers.IdealOperation;
                }

                OnPropertyChanged(nameof(UseIdealBehavior));
            }
        }
        
        /// <summary>
        /// Reads the bit only for flip flops. The setter changes the bit in any mode, so a bit set
        /// under an SR flip flop stays in Flag after a switch to AND and shows again when the mode
        /// returns to a flip flop.
        /// </summary>
        public bool ActiveLow
        {
            get
            {
                bool retValue = false;
                if (HasActiveLow)
                    retValue = _Flag.HasFlag(Modifiers.ActiveLow);
                return retValue;
            }
            set 
            { 
                if(value)
                {
                    _Flag |= Modifiers.ActiveLow;
                }
                else
                {
                    _Flag &= ~Modifiers.ActiveLow;
                }
                OnPropertyChanged(nameof(ActiveLow));
            }
        }
        
        private Modifiers _Flag;
        /// <summary>
        /// Replaces all bits at once and notifies the two properties derived from them.
        /// </summary>
        public Modifiers Flag 
        {
            get { return _Flag; }
            set
            {
                _Flag = value;
                OnPropertyChanged(nameof(ActiveLow));
                OnPropertyChanged(nameof(UseIdealBehavior));
            }
        }
        
        /// <summary>
        /// Maps data stores to pins: InStart to Input1, InEnd to Input2, WriteValueStart to Enable,
        /// Counter to Clock, OutStart to Q and OutEnd to QN. A missing store or register gives 1,
        /// 0, 0, 0, 2 and 0. Each assignment runs through its setter, so usage lists are updated
        /// and a rejected ID keeps the previous number.
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            Input1       = DataStoreInStart?.LocalRegister?.ID ?? 1;
            Input2       = DataStoreInEnd?.LocalRegister?.ID ?? 0;
            Enable       = DataStoreWriteValueStart?.LocalRegister?.ID ?? 0;
            Clock        = DataStoreCounter?.LocalRegister?.ID ?? 0;
            Q            = DataStoreOutStart?.LocalRegister?.ID ?? 2;
            QN           = DataStoreOutEnd?.LocalRegister?.ID ?? 0;
            return true;
        }
        /// <summary>
        /// The reverse of the mapping above: every pin whose number equals regNum gets this data
        /// store, so one register can fill several slots. Pins hidden by the mode read 0, so a
        /// regNum of 0 matches them too.
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if (Input1 == regNum)
                DataStoreInStart = dataStore;
            if (Input2 == regNum)
                DataStoreInEnd = dataStore;
            if (Enable == regNum)
                DataStoreWriteValueStart = dataStore;
            if (Clock == regNum)
                DataStoreCounter = dataStore;
            if (Q == regNum)
                DataStoreOutStart = dataStore;
            if (QN == regNum)
                DataStoreOutEnd = dataStore;
            return true;
        }
        /// <summary>
        /// Mirrors AntiCleanup with Remove instead of Add, over the same local and virtual lookups.
        /// Since it reads the masked getters, callers run it before changing a pin number or Mode.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            if (RegFile.LocalRegSet.ContainsKey(Q))
            {
                if (RegFile.LocalRegSet[Q].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Q].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(QN))
            {
                if (RegFile.LocalRegSet[QN].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[QN].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Input1))
            {
                if (RegFile.LocalRegSet[Input1].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Input1].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Input2))
            {
                if (RegFile.LocalRegSet[Input2].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Input2].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Enable))
            {
                if (RegFile.LocalRegSet[Enable].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Enable].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(Clock))
            {
                if (RegFile.LocalRegSet[Clock].UsedInControlGateRules.Contains(this))
                    RegFile.LocalRegSet[Clock].UsedInControlGateRules.Remove(this);
            }

            if (RegFile.VirtualRegisters.ContainsKey(Input1))
            {
                if (RegFile.VirtualRegisters[Input1].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Input1].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.VirtualRegisters.ContainsKey(Input2))
            {
                if (RegFile.VirtualRegisters[Input2].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Input2].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.VirtualRegisters.ContainsKey(Enable))
            {
                if (RegFile.VirtualRegisters[Enable].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Enable].UsedInControlGateRules.Remove(this);
            }
            if (RegFile.VirtualRegisters.ContainsKey(Clock))
            {
                if (RegFile.VirtualRegisters[Clock].UsedInControlGateRules.Contains(this))
                    RegFile.VirtualRegisters[Clock].UsedInControlGateRules.Remove(this);
            }
        }
        #endregion

#region IMinFirmwareVersion Implementation

        /// <summary>
        /// Fixed at 2.0.0 for every control gate, whatever the mode.
        /// </summary>
        public Version MinFirmwareVersion { get => (new Version("2.0.0")); }

        public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Value;

        public List<string> Verbiage => new List<string>() { $"Control gates supported since 2.0" };

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> retVal = new List<FirmwareNotification.DXMPrefix>();
                // Lists every DXMPrefix value, building a new list on each read.
                retVal.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return retVal;
            }
        }

        #endregion
    }
}
