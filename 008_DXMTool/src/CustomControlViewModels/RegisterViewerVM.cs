/*
 * Backs a WPF register viewer that reads and writes a block of device registers. The registers
 * come either from the local register file, with names, sign conversion and scaling, or from
 * remote sources reached by address and port. ModbusRegister is one grid row that holds a raw
 * double and turns it into display text and back. RegisterManager owns one column of rows, works
 * out which register IDs fill it from the current ID list, and pushes display settings into every
 * row. RegisterViewerVM keeps most of its state static (source, address, both managers, name
 * tables), maps the chosen RegisterSource to an address and a Local or Remote set, and runs
 * host-supplied read and write delegates on the thread pool, either once or from a
 * DispatcherTimer. Register dictionaries must be passed through the view model's LocalRegisterFile
 * setter and then its VirtualRegisterFile setter before local rows are formatted, because those
 * setters fill the static copies that the rows read.
 */
using DXM;
using DXMTool.ViewModels;
using DXMXML;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DXMTool.CustomControlViewModels
{
    /// <summary>
    /// Most members here are static and so are shared by every instance. A later instance replaces
    /// RMReadRegs, RMWriteRegs and the static commands for all bindings, and its constructor resets
    /// the shared source, names and polling state.
    /// </summary>
    public class RegisterViewerVM : INotifyPropertyChanged
    {
        #region Internal classes

        /// <summary>
        /// One row of the register grid. Value holds the number exactly as read or entered, and
        /// ValueString derives the shown text from ViewMode, RegSet, the static register
        /// dictionaries and the sign and scale flags. Most setters raise ValueString so that bound
        /// text reformats.
        /// </summary>
        public class ModbusRegister : INotifyPropertyChanged
        {
            // The ID of the register
            private int _regID;
            // The value of the register
            private double _regValue;

            // Whether to use local register names
            private NamesToShow _ShowLocalRegNames;

            // Whether to use scaled register values into register strings.
            private bool _UseScaleOperations;

            /// <summary>
            /// When true, signed local integer registers are shown as two's complement signed
            /// numbers, and decimal input for them is accepted as a signed Int32.
            /// </summary>
            private bool _UseSignedOperations;

            // Whether to display the value as integral or hex
            private DisplayMode _theMode;

            /// <summary>
            /// Holds a RegisterSet value, Local or Remote, despite its name. Remote rows skip every
            /// lookup in the local register file.
            /// </summary>
            private RegisterManager.RegisterSet _isLocal;
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// Chosen per row and pushed in from RegisterManager.DisplayMode. Only Hex is handled
            /// specially, and every other value falls through to the decimal formatting.
            /// </summary>
            public enum DisplayMode
            {
                Decimal,
                Hex
            }

            /// <summary>
            /// Defaults are decimal view, Local set, ID 0, no names, and scaling and signing both
            /// on. Setting Value last raises Value and ValueString once the flags are in place.
            /// </summary>
            public ModbusRegister()
            {
                _theMode = DisplayMode.Decimal;

                _isLocal = RegisterManager.RegisterSet.Local;

                _regID = 0;

                // The assignment goes through the property, which raises no change, so LocalName
                // is only re-read after UpdateNameAndValue.
                ShowLocalRegNames = NamesToShow.None;

                UseScaleOperations = true;

                UseSignedOperations = true;

                Value = 0;
            }

            /// <summary>
            /// Static and shared by every row. It is assigned from
            /// RegisterViewerVM.LocalRegisterFile and has no initializer, so IsFloat, the DXM names
            /// and the local ValueString paths can only look registers up after that assignment.
            /// </summary>
            public static Dictionary<int, LocalRegisterPresenter> LocalRegisterFile
            {
                get;
                set;
            }

            /// <summary>
            /// Read only by LocalName for DXM names, as a fallback when the ID is not found in
            /// LocalRegisterFile.
            /// </summary>
            public static Dictionary<int, VirtualRegister> VirtualRegisterFile
            {
                get;
                set;
            }

            /// <summary>
            /// The RegisterManager static constructor replaces this with the same dictionary
            /// instance that RegisterManager.DX80RegisterNames holds, so names filled in later
            /// through RegisterManager are seen here.
            /// </summary>
            public static Dictionary<int, string> DX80RegisterNames { get; set; } = null;

            /// <summary>
            /// Shared with RegisterManager.MultihopRegisterNames in the same way as the DX80 table.
            /// </summary>
            public static Dictionary<int, string> MultihopRegisterNames { get; set;} = null;

            /// <summary>
            /// Only affects local rows whose register has a scale operation. Raising ValueString
            /// makes an already shown value reformat at once.
            /// </summary>
            public bool UseScaleOperations
            {
                get
                {
                    return _UseScaleOperations;
                }
                set
                { 
                    _UseScaleOperations = value;
                    NotifyPropertyChanged("ValueString");
                }
            }

            /// <summary>
            /// Raises ValueString so that a signed register switches at once between raw unsigned
            /// text and signed text.
            /// </summary>
            public bool UseSignedOperations
            {
                get
                {
                    return _UseSignedOperations;
                }
                set
                {
                    _UseSignedOperations = value;
                    NotifyPropertyChanged("ValueString");
                }
            }

            /// <summary>
            /// Chooses which name table LocalName reads. No change event is raised here, so
            /// RegisterManager.UpdateRegisters must follow for names to refresh on screen.
            /// </summary>
            public NamesToShow ShowLocalRegNames
            {
                get { return _ShowLocalRegNames; }
                set
                {
                    _ShowLocalRegNames = value;
                }
            }

            /// <summary>
            /// Looks RegID up in the table picked by ShowLocalRegNames and yields an empty string
            /// for None or a missing key. For example, with DX80 names, ID 17 gives "Node 1 Input
            /// 1" (node 1 × 16 + input 1). With DXM names the local register file is searched
            /// first, then the virtual one.
            /// </summary>
            public string LocalName
            {
                get
                {
                    string regName = string.Empty;
                    switch (ShowLocalRegNames)
                    {
                        case NamesToShow.Multihop:
                        {
                            if (MultihopRegisterNames.ContainsKey(RegID))
                                regName = MultihopRegisterNames[RegID];
                            break;
                        }
                        case NamesToShow.DX80:
                        {
                            if (DX80RegisterNames.ContainsKey(RegID))
                                regName = DX80RegisterNames[RegID];
                            break;
                        }
                        case NamesToShow.DXM:
                        {
                            if (LocalRegisterFile.ContainsKey(RegID))
                                regName = LocalRegisterFile[RegID].Name;
                            else if (VirtualRegisterFile.ContainsKey(RegID))
                                regName = VirtualRegisterFile[RegID].Name;
                            break;
                        }
                        default: break;
                    }
                    return regName;
                }
            }

            /// <summary>
            /// Assigned by RegisterManager.RenumberRegisters when the column is rebuilt. This is
            /// the key used for every name, sign and scale lookup.
            /// </summary>
            public int RegID
            {
                get { return _regID; }
                set
                {
                    _regID = value;
                    NotifyPropertyChanged("RegID");
                }
            }

            /// <summary>
            /// No change event; RegisterManager.UpdateRegisters sets this on every row and then
            /// calls UpdateNameAndValue so the text is recomputed for the new set.
            /// </summary>
            public RegisterManager.RegisterSet RegSet
            {
                get { return _isLocal; }
                set
                {
                    _isLocal = value;
                }
            }

            /// <summary>
            /// Stores the true, un-munged value of the register
            /// </summary>
            public double Value
            {
                // Every display form is derived from this value on demand, so writing it is the
                // only way to change what is shown. Both Value and ValueString are raised.
                get { return _regValue; }
                set
                {
                    _regValue = value;
                    NotifyPropertyChanged("Value");
                    NotifyPropertyChanged("ValueString");
                }
            }

            /// <summary>
            /// True only for a Local row whose ID is in LocalRegisterFile and marked as float.
            /// Remote rows and unlisted IDs are always treated as integers. The &amp;&amp; is
            /// evaluated before the conditional operator.
            /// </summary>
            public bool IsFloat
            {
                get
                {
                    return (RegSet == RegisterManager.RegisterSet.Local) && LocalRegisterFile.ContainsKey(RegID) ? LocalRegisterFile[RegID].IsFloat : false;
                }
            }

            /// <summary>
            /// How the interface should display the value for users to see
            /// </summary>
            public DisplayMode ViewMode
            {
                get { return _theMode; }
                set
                {
                    _theMode = value;
                    NotifyPropertyChanged("ValueString");
                }
            }

            /// <summary>
            /// Munges the true value according to the view mode
            /// </summary>
            public string ValueString
            {
                // Builds the text in one of four ways: hex, plain remote, signed or scaled local,
                // or plain local with float formatting.
                get
                {
                    string tval = string.Empty;
                    switch (ViewMode)
                    {
                        // Because IsFloat is already false for Remote rows, only local floats are
                        // shown unchanged here. Any other value is converted with
                        // Convert.ToUInt32, which rounds fractions to the nearest integer (10.6
                        // becomes 11, shown as "B"), and is then written in upper-case hex.
                        case DisplayMode.Hex:
                            {
                                // floats are already displayed in hex format by the device
                                if (IsFloat && (RegSet != RegisterManager.RegisterSet.Remote))
                                    tval = Value.ToString();
                                // everything else we need to alter to display as expected
                                else
                                    tval = Convert.ToUInt32(Value).ToString("X");
                                break;
                            }
                        // Remote values are shown as stored. A local register goes through sign or
                        // scale handling only when its flag and the matching manager option are
                        // both on; anything else is shown plainly, with floats given at least one
                        // decimal place.
                        default:
                            {
                                if (RegSet == RegisterManager.RegisterSet.Remote)
                                {
                                    tval = Value.ToString();
                                }
                                else
                                {
                                    // Both clauses need the register to be in LocalRegisterFile. A
                                    // signed register with no scale operation still enters here
                                    // when UseSignedOperations is on.
                                    if (LocalRegisterFile.ContainsKey(RegID) && ((LocalRegisterFile[RegID].Signed && UseSignedOperations) || (LocalRegisterFile[RegID].ScaleTypeEnum != LocalRegister.ScaleOperation.None && UseScaleOperations)))
                                    {
                                        // Scaling takes priority over signing. ApplyScaleOperation
                                        // signs first and does not check UseSignedOperations, so
                                        // with scaling on a signed register is shown signed either
                                        // way. For example, raw 65535 on an int16 register with
                                        // divide by 10 shows as -0.1.
                                        if (UseScaleOperations)
                                        {
                                            double t = ApplyScaleOperation(RegID);
                                            tval = string.Format("{0:0.######}", t); // 6 places past the decimal maximum
                                        }
                                        else if (UseSignedOperations)
                                            tval = ApplySignValue(RegID).ToString();
                                    }
                                    else
                                    {
                                        // Consider a floating point value of 10.000000 or 10.100000. The display value Value.ToString() will display 10 or 10.1 which might not agree with the register value of 10.000000 or 10.100000. So F6 is used.
                                        // If the floating point value is 0.000005 decimal format may become 5E-06 
                                        if (IsFloat)
                                            tval = string.Format("{0:0.0#####}", Value);
                                        else
                                            tval = Value.ToString();
                                    }
                                }
                                break;
                            }
                    }
                    return tval;
                }
                // Parses user text back into Value, and every parse failure is turned into an
                // ArgumentException whose message states the accepted range. Remote rows accept
                // only 16-bit unsigned values. Local floats must survive a round trip through
                // float. Other local rows accept 32-bit values, signed only for signed registers
                // with signing on.
                set
                {
                    if (RegSet == RegisterManager.RegisterSet.Remote)
                    {
                        switch (ViewMode)
                        {
                            case DisplayMode.Hex:
                                // NumberStyles.HexNumber takes bare hex digits with no "0x"
                                // prefix, so "1F" stores 31 and "10000" is rejected because it
                                // exceeds 16 bits.
                                try { Value = UInt16.Parse(value, System.Globalization.NumberStyles.HexNumber, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat); }
                                catch (Exception) { throw new ArgumentException(string.Format("Enter an integer value between 0 and {0}, inclusive.", UInt16.MaxValue.ToString("X"))); }
                                break;
                            default:
                                try { Value = UInt16.Parse(value, System.Globalization.NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat); }
                                catch (Exception) { throw new ArgumentException(string.Format("Enter an integer value between 0 and {0}, inclusive.", UInt16.MaxValue.ToString())); }
                                break;
                        }
                    }
                    else
                    {
                        // Value is assigned from the double parse before the float check, so a
                        // rejected entry has already changed Value. For example, "16777217" fails
                        // because float holds 16777216, and the message quotes 16777216.000000,
                        // while "0.1" passes because the float value rounds back to 0.1 at six
                        // places.
                        if (IsFloat)
                        {
                            try
                            {
                                Value = double.Parse(value, System.Globalization.NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat);
                                double testVal;
                                testVal = float.Parse(value, System.Globalization.NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat);

                                if (Value != Math.Round(testVal, 6))
                                {
                                    throw (new Exception("Value cannot be represented as a IEEE 754 floating point number and will be sent as " + testVal.ToString("F6")));
                                }
                            }
                            catch (Exception e)
                            {
                                throw new ArgumentException(e.Message);
                            }
                        }
                        else
                        {
                            switch (ViewMode)
                            {
                                // Hex input is stored as the unsigned 32-bit number it spells, for
                                // example "FFFFFFFF" stores 4294967295. Hex input is never treated
                                // as signed, even for signed registers.
                                case DisplayMode.Hex:
                                    {
                                        // NOTE: Hex mode is not properly supported by doubles, so we must handle
                                        // conversions internally to ensure that our values are properly reflected
                                        try { Value = UInt32.Parse(value, System.Globalization.NumberStyles.HexNumber, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat); }
                                        catch (Exception) { throw new ArgumentException(string.Format("Enter an integer value between 0 and {0}, inclusive.", UInt32.MaxValue.ToString("X"))); }
                                        break;
                                    }
                                default:
                                    {
                                        // NOTE: Decimal mode is not properly supported by doubles, so we must handle
                                        // conversions internally to ensure that our values are properly reflected
                                        if (UseSignedOperations && LocalRegisterFile.ContainsKey(RegID) && LocalRegisterFile[RegID].Signed)
                                        {
                                            // Stored as the register's unsigned two's complement, as a read returns it.
                                            try { Value = unchecked((uint)Int32.Parse(value, System.Globalization.NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat)); }
                                            catch (Exception) { throw new ArgumentException(string.Format("Enter an integer value between {0} and {1}, inclusive.", Int32.MinValue, Int32.MaxValue)); }
                                        }
                                        else
                                        {
                                            // Unsigned decimal input: "-1" or anything above
                                            // 4294967295 is rejected with the range message.
                                            try { Value = UInt32.Parse(value, System.Globalization.NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat); }
                                            catch (Exception) { throw new ArgumentException(string.Format("Enter an integer value between 0 and {0}, inclusive.", UInt32.MaxValue.ToString())); }
                                        }
                                        break;
                                    }
                            }
                        }    
                    }
                }
            }

            /// <summary>
            /// Gives the displayed scaled number. It first signs the raw value, then applies the
            /// offset either before or after the single scale operation, depending on
            /// ApplyOffsetBeforeScale. For example, raw 100, divide by 10, offset 5 gives 100/10+5
            /// = 15 with the flag false, and (100+5)/10 = 10.5 with it true. A ScaleValue of 0
            /// yields Infinity for divide or NaN for modulo under double arithmetic.
            /// </summary>
            private double ApplyScaleOperation(int RegID)
            {
                // Sign things first.
                double tval = ApplySignValue(RegID);

                if (LocalRegisterFile.ContainsKey(RegID) && LocalRegisterFile[RegID].ScaleTypeEnum != LocalRegister.ScaleOperation.None)
                {
                    // This is the case where a replacing device uses the setting from a legacy device of ApplyOffsetBeforeScale = true. (COX44158 - Must support pre-Summit era configuration setting)
                    if (LocalRegisterFile[RegID].ApplyOffsetBeforeScale)
                        tval += LocalRegisterFile[RegID].ScaleOffset;

                    // Exactly one operation is applied. An unknown ScaleTypeEnum leaves the value
                    // as signed and offset only.
                    switch (LocalRegisterFile[RegID].ScaleTypeEnum)
                    {
                        case LocalRegister.ScaleOperation.add:
                            tval += LocalRegisterFile[RegID].ScaleValue;
                            break;
                        case LocalRegister.ScaleOperation.divide:
                            tval /= LocalRegisterFile[RegID].ScaleValue;
                            break;
                        case LocalRegister.ScaleOperation.modulo:
                            tval = tval % LocalRegisterFile[RegID].ScaleValue;
                            break;
                        case LocalRegister.ScaleOperation.multiply:
                            tval *= LocalRegisterFile[RegID].ScaleValue;
                            break;
                        case LocalRegister.ScaleOperation.subtract:
                            tval -= LocalRegisterFile[RegID].ScaleValue;
                            break;
                        default:
                            break;
                    }

                    // DXM20 and DXM15 firmware does not support differentiation between ApplyOffsetBeforeScale=true and false. So they will assume the latter behavior by default. (COX44158 - Support future device with newer config app)
                    if (!LocalRegisterFile[RegID].ApplyOffsetBeforeScale)
                        tval += LocalRegisterFile[RegID].ScaleOffset;           
                }

                return tval;
            }

            /// <summary>
            /// Reinterprets the raw unsigned register bits as a signed integer for non-float signed
            /// local registers, and returns Value unchanged in every other case. NumType "int16"
            /// keeps the low 16 bits: 65535 becomes -1 and 32768 becomes -32768. Any other NumType
            /// uses all 32 bits, so 4294967294 becomes -2. Convert.ToUInt32 rounds the double to an
            /// integer first.
            /// </summary>
            private double ApplySignValue(int RegID)
            {
                double tval = Value;

                // 16-bit integer - 2:15 Integer. 32-bit integer - 2:31 Integer
                if (LocalRegisterFile.ContainsKey(RegID) && !(LocalRegisterFile[RegID].IsFloat) && LocalRegisterFile[RegID].Signed) 
                {
                    // Cast to accomplish 2s supplement operation in BitConverter
                    if (LocalRegisterFile[RegID].NumType == "int16")
                        tval = BitConverter.ToInt16(BitConverter.GetBytes(Convert.ToUInt32(Value)), 0);
                    else
                        tval = BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToUInt32(Value)), 0);
                }

                return tval;
            }

            /// <summary>
            /// Refreshes the local register display.
            /// </summary>
            public void UpdateNameAndValue()
            {
                // The name and value setters that affect these properties raise no change for
                // them, so RegisterManager calls this after changing RegSet or the name tables.
                NotifyPropertyChanged("LocalName");
                NotifyPropertyChanged("ValueString");
            }

            /// <summary>
            /// Takes explicit property names, unlike the CallerMemberName helpers of the outer
            /// classes, because the setters raise ValueString as well as their own name.
            /// </summary>
            protected void NotifyPropertyChanged(string name)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Owns one column of rows. It keeps the first register ID, the requested count and the
        /// Local or Remote ID list, turns them into the list of IDs to show, grows or shrinks
        /// Column1 to match, and writes IDs and display settings into each row. Changing StartReg
        /// alone does not renumber rows; setting NumberOfRegisters does.
        /// </summary>
        public class RegisterManager : INotifyPropertyChanged
        {
            #region Constructors and Destructor

            /// <summary>
            /// _maxRegCapacity is set first because the NumberOfRegisters setter caps against it.
            /// StartReg and UpdateNumberOfRegisters run while _readType still has its default of
            /// Local and AllowVirtual is still false. At that point _currentRegSet is null, so the
            /// single row is given ID 1 whatever startreg is.
            /// </summary>
            public RegisterManager(int maxRegs, int startreg = 1, bool allowVirtual = false)
            {
                _maxRegCapacity = maxRegs;
                Column1 = new ObservableCollection<ModbusRegister>();
                var insertMe1 = new ModbusRegister { RegID = startreg };
                Column1.Add(insertMe1);
                _numberOfRegisters = 1;

                StartReg = startreg;
                UpdateNumberOfRegisters();

                // Assigning ReadType links this manager to the shared local ID list. Rows then
                // pick up the new set through UpdateRegisters, without renumbering.
                ReadType = RegisterSet.Local;

                _theMode = ModbusRegister.DisplayMode.Decimal;

                // Each manager has a single column, so this is simply maxRegs.
                _regsPerColumn = maxRegs / NUM_COLUMNS;

                AllowVirtual = allowVirtual;
            }
            #endregion

            /// <summary>
            /// Runs once, before the first use of RegisterManager. Besides creating the shared
            /// collections, it points ModbusRegister's name tables at the same dictionaries, so the
            /// tables filled by the RegisterViewerVM constructor are visible to every row.
            /// </summary>
            static RegisterManager() {
                LocalRegisterFile = new Dictionary<int, LocalRegisterPresenter>();
                RemoteRegisterIDCollection = new List<int>();
                CombinedLocalRegisterIDCollection = new List<int>();
                VirtualRegisterFile = new Dictionary<int, VirtualRegister>();

                DX80RegisterNames = new Dictionary<int, string>();
                MultihopRegisterNames = new Dictionary<int, string>();
                // Use the same RegID to reg name mapping as in the ModbusRegister class
                ModbusRegister.DX80RegisterNames = DX80RegisterNames;
                ModbusRegister.MultihopRegisterNames = MultihopRegisterNames;
            }

            #region Properties
            /// <summary>
            /// Shared by all managers and assigned from RegisterViewerVM.LocalRegisterFile.
            /// </summary>
            public static Dictionary<int, LocalRegisterPresenter> LocalRegisterFile { get; set; }

            public static Dictionary<int, string> DX80RegisterNames { get; set; }

            public static Dictionary<int, string> MultihopRegisterNames { get; set; }

            /// <summary>
            /// Replaced by the RegisterViewerVM constructor with every address from 1 to 65535. A
            /// manager picks up the replacement only the next time its ReadType is set to Remote.
            /// </summary>
            public static List<int> RemoteRegisterIDCollection { get; set; }

            /// <summary>
            /// Keys of the local register file plus virtual register IDs; this is the list used as
            /// _currentRegSet for Local managers. RegisterViewerVM clears and refills this same
            /// instance, so references held by managers stay current.
            /// </summary>
            public static List<int> CombinedLocalRegisterIDCollection { get; set; }

            public static Dictionary<int, VirtualRegister> VirtualRegisterFile { get; set; }

            public static List<int> VirtualRegIDCollection { get; set; }

            /// <summary>
            /// The rows bound to the grid. The count follows the ID list worked out in
            /// UpdateRegisterDisplay, capped at the manager's capacity.
            /// </summary>
            public ObservableCollection<ModbusRegister> Column1 { get; private set; }

            private RegisterSet _readType;
            /// <summary>
            /// Stores a reference to the chosen static ID list rather than a copy, then refreshes
            /// every row's set and text. The rows' IDs are not recomputed here; that waits for the
            /// next NumberOfRegisters assignment.
            /// </summary>
            public RegisterSet ReadType
            {
                get { return _readType; }
                set
                {
                    _currentRegSet = (value == RegisterSet.Remote) ? RemoteRegisterIDCollection : CombinedLocalRegisterIDCollection;

                    _readType = value;
                    UpdateRegisters();
                }
            }
            
            /// <summary>
            /// Get the first ID number of currently displayed set of registers
            /// </summary>
            private int _startReg;
            /// <summary>
            /// For Local, the requested ID is moved to the nearest valid register. The comparison
            /// with the current value tells that lookup which direction the user moved in. Remote
            /// start IDs are stored as given.
            /// </summary>
            public int StartReg
            {
                get { return _startReg; }
                set
                {
                    // Update only if Local source selected.
                    if (_readType == RegisterSet.Local)
                        value = BaseVM.GetNearestValidRegisterID(value, (value > _startReg), AllowVirtual);

                    _startReg = value;
                    NotifyPropertyChanged("StartReg");
                }
            }

            private int _numberOfRegisters;
            /// <summary>
            /// First caps the count at capacity, then, for Local, at the number of valid registers
            /// from StartReg onward. The rows are rebuilt before _numberOfRegisters is overwritten,
            /// because UpdateRegisterDisplay compares against the old count to decide between
            /// growing and shrinking. For example, with capacity 40 a request for 50 becomes 40.
            /// </summary>
            public int NumberOfRegisters
            {
                get { return _numberOfRegisters; }
                set
                {
                    // Cap value to registers capacity
                    value = Math.Min(value, _maxRegCapacity);
                    // This needs BaseVM._configFile to be loaded whenever a Local manager changes
                    // its count.
                    if (_readType == RegisterSet.Local)
                        value = Math.Min(value, BaseVM._configFile.RegisterFile.GetValidLocalRegisterCount(StartReg, value, AllowVirtual));

                    UpdateRegisterDisplay(StartReg, value, _numberOfRegisters);
                    _numberOfRegisters = value;

                    NotifyPropertyChanged("NumberOfRegisters");
                }
            }
            
            /// <summary>
            /// Re-assigns the current count so the setter recomputes IDs and rows for a changed
            /// StartReg or ReadType. The update-count commands call this.
            /// </summary>
            public void UpdateNumberOfRegisters()
            {
                NumberOfRegisters = _numberOfRegisters;
            }

            /// <summary>
            /// Used for local writes. The setter fills rows in order and stops after
            /// NumberOfRegisters or the list length, whichever is smaller. For example, 10 values
            /// with 4 registers set only the first 4 rows. Each row's scale and sign flags are
            /// refreshed before its value, so the new text uses the manager's current options.
            /// </summary>
            public List<double> ValuesSingle
            {
                get
                {
                    List<double> tVals = new List<double>();
                    foreach (ModbusRegister mr in Column1)
                        tVals.Add(mr.Value);
                    return tVals;
                }
                set
                {
                    int vCount = (value.Count > NumberOfRegisters) ? NumberOfRegisters : value.Count;
                    int counter = 0;
                    foreach (ModbusRegister mr in Column1)
                    {
                        if (counter == vCount)
                            break;

                        mr.UseScaleOperations = UseScaleValues;
                        mr.UseSignedOperations = UseSignValues;
                        mr.Value = Convert.ToDouble(value[counter]);
                        counter++;
                    }
                }
            }

            /// <summary>
            /// Takes local read results. It works the same way as ValuesSingle, but assigns the
            /// doubles directly.
            /// </summary>
            public List<double> ValuesDouble
            {
                get
                {
                    List<double> tVals = new List<double>();
                    foreach (ModbusRegister mr in Column1)
                        tVals.Add(mr.Value);
                    return tVals;
                }
                set
                {
                    int vCount = (value.Count > NumberOfRegisters) ? NumberOfRegisters : value.Count;
                    int counter = 0;
                    foreach (ModbusRegister mr in Column1)
                    {
                        if (counter == vCount)
                            break;

                        mr.UseScaleOperations = UseScaleValues;
                        mr.UseSignedOperations = UseSignValues;
                        mr.Value = value[counter];
                        counter++;
                    }
                }
            }

            /// <summary>
            /// Used for remote reads and writes. The getter converts every row with
            /// Convert.ToUInt16, which rounds and throws OverflowException for any value outside
            /// 0..65535, so remote write rows must hold 16-bit values.
            /// </summary>
            public List<ushort> ValuesUInt16
            {
                get
                {
                    List<ushort> tVals = new List<ushort>();
                    foreach (ModbusRegister mr in Column1)
                        tVals.Add(Convert.ToUInt16(mr.Value));
                    return tVals;
                }
                set
                {
                    int vCount = (value.Count > NumberOfRegisters) ? NumberOfRegisters : value.Count;
                    int counter = 0;
                    foreach (ModbusRegister mr in Column1)
                    {
                        if (counter == vCount)
                            break;

                        mr.UseScaleOperations = UseScaleValues;
                        mr.UseSignedOperations = UseSignValues;
                        mr.Value = Convert.ToDouble(value[counter]);
                        counter++;
                    }
                }
            }

            private ModbusRegister.DisplayMode _theMode;
            /// <summary>
            /// Kept in _theMode so that rows renumbered later get the same mode. Every existing row
            /// is switched at once.
            /// </summary>
            public ModbusRegister.DisplayMode DisplayMode
            {
                get { return _theMode; }
                set
                {
                    _theMode = value;
                    foreach (ModbusRegister mr in Column1)
                        mr.ViewMode = value;
                }
            }

            private bool _UseScaleValues;
            /// <summary>
            /// Reads as false for Remote managers whatever was stored, so RenumberRegisters and the
            /// Values setters turn scaling off for remote rows. The setter, however, pushes the
            /// stored flag straight to the rows.
            /// </summary>
            public bool UseScaleValues
            {
                get
                {
                    return (ReadType == RegisterSet.Local) && _UseScaleValues;
                }
                set
                {
                    _UseScaleValues = value;
                    foreach (ModbusRegister mr in Column1)
                        mr.UseScaleOperations = value;
                }
            }

            private bool _UseSignedValues;
            /// <summary>
            /// Like UseScaleValues, this reads false for Remote managers and the setter pushes the
            /// raw flag to each row.
            /// </summary>
            public bool UseSignValues
            {
                get
                {
                    return (ReadType == RegisterSet.Local) && _UseSignedValues;
                }
                set
                {
                    _UseSignedValues = value;
                    foreach (ModbusRegister mr in Column1)
                        mr.UseSignedOperations = value;
                }
            }

            /// <summary>
            /// Write-only. The choice is kept in _currentNames for rows created by later
            /// renumbering. Names on screen change only after UpdateRegisters.
            /// </summary>
            public NamesToShow ShowLocalRegisterNames
            {
                set
                {
                    foreach (ModbusRegister mr in Column1)
                        mr.ShowLocalRegNames = value;
                    _currentNames = value;
                }
            }

            /// <summary>
            /// Set once in the constructor. When true, StartReg snapping, the valid-count check and
            /// the virtual multi-register branch of UpdateRegisterDisplay also consider virtual
            /// register IDs.
            /// </summary>
            public bool AllowVirtual { get; }

            #endregion

            #region Public Interface Methods
            /// <summary>
            /// Pushes this manager's ReadType into every row and makes each row re-raise its name
            /// and text. This is the refresh used after names, scaling or register files change.
            /// </summary>
            public void UpdateRegisters()
            {
                foreach (ModbusRegister mr in Column1)
                {
                    mr.RegSet = ReadType;
                    mr.UpdateNameAndValue();
                }
            }
            #endregion

            #region Private Support Methods

            /// <summary>
            /// Gives the ID of the last register in a block of myNumRegs starting at myStartReg.
            /// Local blocks are resolved by RegisterFile.RegisterAddition. Remote blocks walk the
            /// ID list: with the 1..65535 list, a start of 100 and a count of 5 give 104. If there
            /// is no list, or it is empty, the result is 1.
            /// </summary>
            private int LastRegister(int myStartReg, int myNumRegs)
            {
                int iLastRegID = 1;

                if (_currentRegSet != null && _currentRegSet.Count > 0)
                {
                    if (_readType == RegisterSet.Local)
                    {
                        BaseVM._configFile.RegisterFile.RegisterAddition(myStartReg, myNumRegs, out iLastRegID, AllowVirtual);
                    }
                    else
                    {
                        // SkipWhile drops IDs until the start is found. A start not present in the
                        // list leaves nothing, and Last then throws InvalidOperationException.
                        iLastRegID = _currentRegSet.SkipWhile(x => x != myStartReg).Take(myNumRegs).Last();
                    }
                }
                return iLastRegID;
            }

            /// <summary>
            /// Works out the sorted list of IDs to show, resizes Column1 to match, renumbers every
            /// row and refreshes both managers. For a Local start inside the virtual group, each
            /// following ID is found by register addition and duplicates are removed. Otherwise the
            /// IDs are those in the current list between start and the last register.
            /// </summary>
            private void UpdateRegisterDisplay(int start, int newQty, int oldQty)
            {
                int iLastRegID = LastRegister(start, newQty);
                // This single ID 1 is used when no ID list is attached yet, as during the
                // constructor.
                var regRange = new List<int>() { 1 };
                if (_currentRegSet != null)
                {
                    // Logic for handling local registers
                    if (_readType == RegisterSet.Local)
                    {
                        // Multi-register addition for virtual registers (tank level, raw angle, and temperature compensated angle)
                        if (AllowVirtual && BaseVM._configFile.RegisterFile.InRange(start, false, AllowVirtual) == RegisterFile.RegisterGroup.Virtual)
                        {
                            regRange.Clear();
                            regRange.Add(start);

                            // Adding jj registers from start gives the jj-th ID of the block.
                            // Distinct is needed because several counts can resolve to the same
                            // virtual register.
                            for (int jj = 2; jj <= newQty; jj++)
                            {
                                int addedRegister;
                                BaseVM._configFile.RegisterFile.RegisterAddition(start, jj, out addedRegister, AllowVirtual);

                                regRange.Add(addedRegister);
                            }
                            regRange = regRange.Distinct().ToList();
                        }
                        else
                        {
                            regRange = _currentRegSet.Where(x => x >= start && x <= iLastRegID).ToList();
                        }
                    }
                    // Remote register logic is simpler. We start by looking for the first value greater than
                    // our starting value and then work our way down the list for the specified number of
                    // values
                    else
                    {
                        regRange = _currentRegSet.Where(x => x >= start && x <= iLastRegID).ToList();
                    }
                }

                // The list is sorted so that rows always appear in ascending ID order, including
                // in the virtual branch.
                var regIDCollection = new List<int>(regRange);
                regIDCollection.Sort();

                // Update existing registers
                if (regIDCollection.Count() > oldQty)
                {
                    GrowRegisterCollection(regIDCollection.Count());
                }
                else if (regIDCollection.Count() < oldQty)
                {
                    ShrinkRegisterCollection(regIDCollection.Count());
                }
                RenumberRegisters(regIDCollection);

                // Refresh essential display values
                if (RMWriteRegs != null)
                    RMWriteRegs.UpdateRegisters();

                if (RMReadRegs != null)
                    RMReadRegs.UpdateRegisters();
            }

            /// <summary>
            /// Adds blank rows until Column1 holds the new total, capped at capacity. When Column1
            /// already holds that many, the difference is zero or negative and the loop does not
            /// run. RenumberRegisters fills the new rows afterwards.
            /// </summary>
            private void GrowRegisterCollection(int newTotalRegs)
            {
                int iNumMove = Math.Min(_maxRegCapacity, newTotalRegs) - Column1.Count();

                for (int counter = 0; counter < iNumMove; counter++)
                    Column1.Add(new ModbusRegister());
            }
            /// <summary>
            /// Removes rows from the end, so the lowest IDs stay. For example, 10 rows with a new
            /// total of 4 drop the last 6. When the new total is zero or less, every row would go,
            /// so the collection is simply cleared.
            /// </summary>
            private void ShrinkRegisterCollection(int newTotalRegs)
            {
                int iNumToRemove = Column1.Count() - newTotalRegs;
                if (iNumToRemove < Column1.Count())
                {
                    int iEnd = Column1.Count() - 1;
                    for(int iCount = 0; iCount < iNumToRemove; iCount++)
                    {
                        Column1.RemoveAt(iEnd);
                        iEnd--;
                    }
                }
                else
                    Column1.Clear();
            }

            /// <summary>
            /// Gives each row, in order, the next ID from regIDCollection and resets its value to 0
            /// along with every display setting. The indexing requires at least as many IDs as
            /// rows. An empty or null list leaves the rows as they are.
            /// </summary>
            private void RenumberRegisters(List<int> regIDCollection)
            {
                if (regIDCollection != null && regIDCollection.Count > 0)
                {
                    int regCounter = 0;
                    foreach (ModbusRegister mr in Column1)
                    {
                        mr.RegID = regIDCollection[regCounter];
                        mr.RegSet = ReadType;
                        mr.ViewMode = _theMode;
                        mr.Value = 0;
                        mr.ShowLocalRegNames = _currentNames;
                        mr.UseScaleOperations = UseScaleValues;
                        mr.UseSignedOperations = UseSignValues;
                        regCounter += 1;
                    }
                }
            }
            #endregion

            #region PropertyChanged and Timer logic

            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// CallerMemberName fills in the calling property's name when none is passed.
            /// </summary>
            protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
            #endregion

            #region Data Members

            // The maximum number of registers to display in this number
            private readonly int _maxRegCapacity;

            // The number of columns in the register display for this manager
            public const int NUM_COLUMNS = 1;

            // The number of registers to be displayed in each column
            private readonly int _regsPerColumn;

            // Whether to use local register names
            private NamesToShow _currentNames;

            // Reference to the current list of registers we're looking at for this manager
            private List<int> _currentRegSet;

            /// <summary>
            /// Local uses CombinedLocalRegisterIDCollection and the register file lookups. Remote
            /// uses RemoteRegisterIDCollection and plain 16-bit values.
            /// </summary>
            public enum RegisterSet { Local, Remote };
            #endregion

        }

        /// <summary>
        /// The Description text names each radio, and the constructor uses the numeric value times
        /// 16 as the register offset of its block. For example, Gateway (0) covers registers 1 to
        /// 16 and node 2 covers 33 to 48.
        /// </summary>
        public enum DX80RadioID
        {
            [Description("Gateway")]
            gateway = 0,
            [Description("Node 1")]
            node1 = 1,
            [Description("Node 2")]
            node2 = 2,
            [Description("Node 3")]
            node3 = 3,
            [Description("Node 4")]
            node4 = 4,
            [Description("Node 5")]
            node5 = 5,
            [Description("Node 6")]
            node6 = 6,
            [Description("Node 7")]
            node7 = 7,
            [Description("Node 8")]
            node8 = 8,
            [Description("Node 9")]
            node9 = 9,
            [Description("Node 10")]
            node10 = 10,
            [Description("Node 11")]
            node11 = 11,
            [Description("Node 12")]
            node12 = 12,
            [Description("Node 13")]
            node13 = 13,
            [Description("Node 14")]
            node14 = 14,
            [Description("Node 15")]
            node15 = 15,
            [Description("Node 16")]
            node16 = 16,
            [Description("Node 17")]
            node17 = 17,
            [Description("Node 18")]
            node18 = 18,
            [Description("Node 19")]
            node19 = 19,
            [Description("Node 20")]
            node20 = 20,
            [Description("Node 21")]
            node21 = 21,
            [Description("Node 22")]
            node22 = 22,
            [Description("Node 23")]
            node23 = 23,
            [Description("Node 24")]
            node24 = 24,
            [Description("Node 25")]
            node25 = 25,
            [Description("Node 26")]
            node26 = 26,
            [Description("Node 27")]
            node27 = 27,
            [Description("Node 28")]
            node28 = 28,
            [Description("Node 29")]
            node29 = 29,
            [Description("Node 30")]
            node30 = 30,
            [Description("Node 31")]
            node31 = 31,
            [Description("Node 32")]
            node32 = 32,
            [Description("Node 33")]
            node33 = 33,
            [Description("Node 34")]
            node34 = 34,
            [Description("Node 35")]
            node35 = 35,
            [Description("Node 36")]
            node36 = 36,
            [Description("Node 37")]
            node37 = 37,
            [Description("Node 38")]
            node38 = 38,
            [Description("Node 39")]
            node39 = 39,
            [Description("Node 40")]
            node40 = 40,
            [Description("Node 41")]
            node41 = 41,
            [Description("Node 42")]
            node42 = 42,
            [Description("Node 43")]
            node43 = 43,
            [Description("Node 44")]
            node44 = 44,
            [Description("Node 45")]
            node45 = 45,
            [Description("Node 46")]
            node46 = 46,
            [Description("Node 47")]
            node47 = 47
        }

        /// <summary>
        /// Picks the name table ModbusRegister.LocalName reads: none, the DX80 table, the Multihop
        /// table, or the DXM local and virtual register files.
        /// </summary>
        public enum NamesToShow
        {
            None = 0,
            DX80 = 1,
            Multihop = 2,
            DXM = 3
        }

        private enum ReadType
        {
            OneShot = 0,
            Polling = 1
        }

        /// <summary>
        /// For every source other than RemoteDevice, the numeric value is used as the Modbus
        /// address by RegSourceChanged. For example, IOBoard sets Address to 200 and ISM sets it to
        /// 1. IOLinkProcessData is mapped to 199 instead. Description gives the text shown in the
        /// UI.
        /// </summary>
        public enum RegisterSource
        {
            [Description("IO-Link process data")]
            IOLinkProcessData = 198,
            [Description("Local registers")]
            LocalRegisters = 199,
            [Description("IO registers")]
            IOBoard = 200,
            [Description("Display registers")]
            Display = 201,
            [Description("DXM outputs")]
            DXMoutputs = 203,
            [Description("ISM registers")]
            ISM = 1,
            [Description("Remote device")]
            RemoteDevice = 2
        }
        #endregion

        #region Properties
        // Names shown for each register source
        private static Dictionary<RegisterSource, NamesToShow> _SourceAndNames;
        /// <summary>
        /// Checkbox state only. The managers change through ApplyScalingChecked and
        /// ApplyScalingUnchecked, not through this flag.
        /// </summary>
        private bool _applyScaling;

        private bool _showLocalRegisterNames;

        // Holds timeout wait value (mS)
        private int _timeout;

        // The port for remote operations
        private ushort _port;

        // Holds the port for IO-Link
        private static ushort _ioLinkPort;

        // Manages the left two columns of register viewing
        private static RegisterManager _rmWriteRegs;
        /// <summary>
        /// Static so that static bindings and the static helpers (RegSourceChanged, DefaultForm,
        /// IOLinkPort) reach the same manager. Assigning it raises StaticPropertyChanged.
        /// </summary>
        public static RegisterManager RMWriteRegs
        {
            get { return _rmWriteRegs; }
            set
            {
                _rmWriteRegs = value;
                NotifyStaticPropertyChanged();
            }
        }

        // Manages the right two columns of register viewing
        private static RegisterManager _rmReadRegs;
        /// <summary>
        /// The read column is created with AllowVirtual true, so it can show virtual registers. The
        /// write column is created without them.
        /// </summary>
        public static RegisterManager RMReadRegs
        {
            get { return _rmReadRegs; }
            set
            {
                _rmReadRegs = value;
                NotifyStaticPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors the managers' ReadType. ReadAction and WriteAction use it to choose between the
        /// remote and local delegates.
        /// </summary>
        private static RegisterManager.RegisterSet _regsterSetIs;

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so the polled read starts there and its
        /// results are assigned back there.
        /// </summary>
        private static DispatcherTimer _pollingTimer;

        private static Dictionary<int, VirtualRegister> _VirtualRegisterFile;
        /// <summary>
        /// Shares the virtual register file with rows and managers, then appends the virtual IDs to
        /// the combined local ID list and sorts it. The LocalRegisterFile setter clears that list,
        /// so it must be assigned before this one. Each assignment here appends again, so assigning
        /// it twice repeats those IDs.
        /// </summary>
        public Dictionary<int, VirtualRegister> VirtualRegisterFile
        {
            get { return _VirtualRegisterFile; }
            set
            {
                // Pass off the new register files to the ModbusRegister class for
                // internal register lookup
                ModbusRegister.VirtualRegisterFile = value;

                _VirtualRegisterFile = value;

                RegisterManager.VirtualRegisterFile = value;

                RegisterManager.CombinedLocalRegisterIDCollection.AddRange(value.Values.Cast<VirtualRegister>().Select(x => x.ID));
                RegisterManager.CombinedLocalRegisterIDCollection.Sort();
            }
        }

        private static Dictionary<int, LocalRegisterPresenter> _LocalRegisterFile;
        /// <summary>
        /// Shares the file with rows and managers, then refills the combined ID list in place with
        /// the file's keys. Clearing and refilling the same list instance keeps it valid for
        /// managers that already hold a reference. The keys are not sorted here; the
        /// VirtualRegisterFile setter sorts.
        /// </summary>
        public Dictionary<int, LocalRegisterPresenter> LocalRegisterFile
        {
            get { return _LocalRegisterFile; }
            set
            {
                // Pass off the new register files to the ModbusRegister class for
                // internal register lookup
                ModbusRegister.LocalRegisterFile = value;

                _LocalRegisterFile = value;

                RegisterManager.LocalRegisterFile = value;

                if (RegisterManager.CombinedLocalRegisterIDCollection == null)
                    RegisterManager.CombinedLocalRegisterIDCollection = new List<int>();

                RegisterManager.CombinedLocalRegisterIDCollection.Clear();

                RegisterManager.CombinedLocalRegisterIDCollection.AddRange(value.Keys.ToList());
            }
        }

        private ICommand _OneShotReadCommand;
        private ICommand _StartPollingCommand;
        private static DXMTool.ViewModels.BaseVM.AsyncStopPollingCommand _StopPollingCommand;

        private static bool _IsPolling;
        /// <summary>
        /// True while a polled read is in flight. Ticks that arrive meanwhile are skipped, and
        /// StopPolling requests cancellation only in this state.
        /// </summary>
        private static bool _WaitingOnPolledRead;

        /// <summary>
        /// Swaps the read button's text and command between one-shot reading and start-polling. It
        /// reads the command fields, so it must not run before the constructor has created them.
        /// </summary>
        public bool IsPolling
        {
            get { return _IsPolling; }
            set
            {
                if (value)
                {
                    ReadButtonText = _PollingText;
                    RegisterReadCommand = _StartPollingCommand;
                }
                else
                {
                    ReadButtonText = _OneShotReadText;
                    RegisterReadCommand = _OneShotReadCommand;
                }
                _IsPolling = value;
                NotifyPropertyChanged("IsPolling");
            }
        }

        public enum DisplayFormat
        {
            Decimal,
            Hexadecimal
        }

        private DisplayFormat _displayType;
        /// <summary>
        /// Whether to show register values as decimal or hex
        /// </summary>
        public DisplayFormat DisplayType
        {
            get { return _displayType; }
            // DisplayTypeChanged writes to both static managers, so they must exist before this is
            // assigned, as they do in the constructor.
            set
            {
                _displayType = value;
                DisplayTypeChanged(value);
                NotifyPropertyChanged("DisplayType");
            }
        }

        /// <summary>
        /// Seconds between polled reads. BeginPolling turns it into a TimeSpan, so 1 means one read
        /// attempt per second.
        /// </summary>
        private int _pollingInterval;
        public int PollingInterval
        {
            get { return _pollingInterval; }
            set
            {
                _pollingInterval = value;
                NotifyPropertyChanged("PollingInterval");
            }
        }

        public string _readButtonText;
        public string ReadButtonText
        {
            get { return _readButtonText; }
            set
            {
                _readButtonText = value;
                NotifyPropertyChanged("ReadButtonText");
            }
        }

        /// <summary>
        /// Seconds. Reads and writes multiply it by 1000 before passing it on as milliseconds.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set
            {
                _timeout = value;
                NotifyPropertyChanged("Timeout");
            }
        }

        /// <summary>
        /// RTU bus port chosen for remote operations. PortForRemoteOperations moves it into the
        /// high byte when port selection is enabled.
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
                NotifyPropertyChanged("Port");
            }
        }
        #endregion

        #region Handle PropertyChanged for the class
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// WPF binding listens for a static event with this name and signature to refresh bindings
        /// to the static properties above.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;
        public static void NotifyStaticPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Commands
        private static readonly string _OneShotReadText = "Read registers";
        private static readonly string _PollingText = "Begin polling";
        /// <summary>
        /// Bound to the read button. It holds the one-shot, start-polling or stop-polling command
        /// depending on IsPolling and whether polling is running.
        /// </summary>
        public ICommand RegisterReadCommand
        {
            get { return _registerReadCommand; }
            set
            {
                _registerReadCommand = value;
                NotifyPropertyChanged("RegisterReadCommand");
            }
        }

        public ICommand RegisterWriteCommand
        {
            get { return _registerWriteCommand; }
            set
            {
                _registerWriteCommand = value;
                NotifyPropertyChanged("RegisterWriteCommand");
            }
        }

        private ICommand _registerReadCommand;
        private ICommand _registerWriteCommand;
        #endregion

        #region Constructor and Destructor
        /// <summary>
        /// The managers are created first, because DisplayType, RegSource, IOLinkPort, DefaultForm
        /// and ApplyScalingChecked all work on them. The order that follows matters: commands
        /// before IsPolling, name tables before names are shown, and RegSource before IOLinkPort
        /// and DefaultForm.
        /// </summary>
        public RegisterViewerVM(bool freshInitState = true)
        {
            // Passing false keeps the static init state from an earlier instance, so UpdateNames
            // keeps working without waiting for another Loaded command.
            if (freshInitState)
            {
                _InitDone = false;
                _LoadedCounter = 0;
            }

            RMReadRegs = new RegisterManager(40, 1, true);
            RMWriteRegs = new RegisterManager(40, 1, false);

            DisplayType = DisplayFormat.Decimal;
            PollingInterval = 1;
            Timeout = 5;

            // Default to a bus port - 5 when using a DXM1200. This covers setting the port for all regular registers. Modbus port register enforces USB or Ethernet.
            ushort toPort;
            // When port 5 is not among the device's RTU bus keys, the first key is used instead. A
            // device with no entry gets port 0.
            if (CompatibilityCheck.RTUBusPortsByDevice.ContainsKey(BaseVM._configFile.CurrentDeviceType))
                toPort = CompatibilityCheck.RTUBusPortsByDevice[BaseVM._configFile.CurrentDeviceType].Keys.ToList().Contains(5) ? (ushort) 5 : CompatibilityCheck.RTUBusPortsByDevice[BaseVM._configFile.CurrentDeviceType].Keys.ToList()[0];
            else
                toPort = 0;
            Port = toPort;

            NotifyStaticPropertyChanged("EnableMHAddressCheckbox");
            NotifyStaticPropertyChanged("PortOptions");
            NotifyPropertyChanged("EnablePortSelection");

            _SourceAndNames = new Dictionary<RegisterSource, NamesToShow>();
            ShowLocalRegNamesCommand = new ActionCommand(ShowLocalRegNames);
            HideLocalRegNamesCommand = new ActionCommand(HideLocalRegNames);
            RWHideRegNamesCommand = new ActionCommand(RWHideRegNames);
            RWShowDX80RegNamesCommand = new ActionCommand(RWShowDX80RegNames);
            RWShowMultihopRegNamesCommand = new ActionCommand(RWShowMultihopRegNames);
            ApplyScalingCheckedCommand = new ActionCommand(ApplyScalingChecked);
            ApplyScalingUncheckedCommand = new ActionCommand(ApplyScalingUnchecked);
            RegViewPrivateLoadedCommand = new ActionCommand(RegViewPrivateLoaded);

            UpdateReadRegisterCountCommand = new ActionCommand(UpdateReadRegisterCount);
            UpdateWriteRegisterCountCommand = new ActionCommand(UpdateWriteRegisterCount);

            // Define a collection of register sources to display friendly names
            _SourceAndNames = new Dictionary<RegisterSource, NamesToShow>();
            // Every RegisterSource member has an explicit case. Only local registers start with
            // DXM names; all other sources start with names hidden until the user chooses a table.
            foreach (RegisterSource regSource in Enum.GetValues(typeof(RegisterSource)))
            {
                switch (regSource)
                {
                    case RegisterSource.ISM:
                    case RegisterSource.RemoteDevice:
                    case RegisterSource.IOLinkProcessData:
                    case RegisterSource.IOBoard:
                    case RegisterSource.Display:
                    case RegisterSource.DXMoutputs:
                        _SourceAndNames.Add(regSource, NamesToShow.None);
                        break;
                    case RegisterSource.LocalRegisters:
                        // If device doesn't support application source, have subsequent call to RegSource
                        // setter display another register source.
                        _SourceAndNames.Add(regSource, NamesToShow.DXM);
                        break;
                    default:
                        break;

                }
            }
            _regsterSetIs = RegisterManager.RegisterSet.Local;

            // Remote sources can address every 16-bit register from 1 to 65535. Managers use this
            // list the next time their ReadType becomes Remote.
            RegisterManager.RemoteRegisterIDCollection = new System.Collections.Generic.List<int>();
            RegisterManager.RemoteRegisterIDCollection.AddRange(Enumerable.Range(1, ushort.MaxValue));

            _pollingTimer = new DispatcherTimer();
            _pollingTimer.IsEnabled = false;

            // The write column never scales. Its rows show raw or signed values, and edited values
            // are written back unscaled. ApplyScalingChecked later enables only signing for it.
            RMWriteRegs.UseScaleValues = false;
            ApplyScaling = true;

            ShowLocalRegisterNames = true;

            // Each command copies the SetupProgBar and CleanupProgBar values present at this
            // point. A delegate assigned to those view-model properties later does not reach these
            // commands.
            _StopPollingCommand = new DXMTool.ViewModels.BaseVM.AsyncStopPollingCommand(StopPolling);
            _StopPollingCommand.CleanupProgBar = CleanupProgBar;
            _StartPollingCommand = new DXMTool.ViewModels.BaseVM.AsyncStartPollingCommand(BeginPolling, _StopPollingCommand);
            ((BaseVM.AsyncStartPollingCommand)_StartPollingCommand).SetupProgBar = SetupProgBar;

            _OneShotReadCommand = new DXMTool.ViewModels.BaseVM.AsyncDeviceCommand(ReadActionWrapper) { SetupProgBar = SetupProgBar, CleanupProgBar = CleanupProgBar};
            IsPolling = false;
            _WaitingOnPolledRead = false;

            RegisterWriteCommand = new DXMTool.ViewModels.BaseVM.AsyncDeviceCommand(WriteAction) { SetupProgBar = SetupProgBar, CleanupProgBar = CleanupProgBar };

            // Filled only once because the table is static. Each radio gets 16 keys: inputs at
            // offset+1 to offset+8 labelled 1 to 8, and outputs at offset+9 to offset+16 labelled
            // 9 to 16. For example, node 2 gives 33 "Node 2 Input 1" and 41 "Node 2 Output 9".
            if (RegisterManager.DX80RegisterNames.Count == 0)
            {
                foreach (DX80RadioID radioID in Enum.GetValues(typeof(DX80RadioID)))
                {
                    string friendlyNodeName = DXMConfigUtilities.GetEnumDescription(radioID);
                    int idNumOffset = (int)radioID * 16;
                    for (int inMacCounter = 1; inMacCounter < 9; inMacCounter++)
                    {
                        RegisterManager.DX80RegisterNames.Add(inMacCounter + idNumOffset, string.Format("{0} Input {1}", friendlyNodeName, inMacCounter));
                    }
                    for (int outMacCounter = 9; outMacCounter < 17; outMacCounter++)
                    {
                        RegisterManager.DX80RegisterNames.Add(outMacCounter + idNumOffset, string.Format("{0} Output {1}", friendlyNodeName, outMacCounter));
                    }
                }
            }

            if (RegisterManager.MultihopRegisterNames.Count == 0)
            {
                // Makes 15 inputs at registers 1 to 15 and 15 outputs at 501 to 515, both numbered
                // 1 to 15.
                for (int multiComm = 0; multiComm < 15; multiComm++)
                {
                    RegisterManager.MultihopRegisterNames.Add(multiComm + 1, string.Format("Input {0}", multiComm + 1));
                    RegisterManager.MultihopRegisterNames.Add(multiComm + 501, string.Format("Output {0}", multiComm + 1));
                }
            }

            ReadButtonText = _OneShotReadText;
            lastNameShown = NamesToShow.DXM;

            // Defaults the current source
            RegSource = RegisterSource.LocalRegisters;

            // This setter moves both start registers to the IO-Link block for the first port (port
            // 1 gives 1001 and 1051). The source is LocalRegisters here, so DefaultForm just after
            // puts both back to 1.
            IOLinkPort = (IOLinkPortOptions.Count > 0) ? IOLinkPortOptions[0] : (ushort)1;

            DefaultForm();

            // Will cause _regsterSetIs to be Local
            NotifyStaticPropertyChanged("IOLinkPortOptions");
            // Updates combo box to show first option selected
            NotifyPropertyChanged("IOLinkPort");

            // Gives the read column scaling and signing and the write column signing, matching the
            // checked ApplyScaling default set above.
            ApplyScalingChecked();
        }
        #endregion

        #region App and Render Settings
        public bool ApplyScaling
        {
            get
            {
                return _applyScaling;
            }
            set
            {
                _applyScaling = value;
                NotifyPropertyChanged("ApplyScaling");
            }
        }

        public bool ShowLocalRegisterNames
        {
            get
            {
                return _showLocalRegisterNames;
            }
            set
            {
                _showLocalRegisterNames = value;
                NotifyPropertyChanged("ShowLocalRegisterNames");
            }
        }

        private static bool _useAddress;
        /// <summary>
        /// True only for RemoteDevice, the one source where the user enters the address.
        /// </summary>
        public static bool UseAddress
        {
            get { return _useAddress; }
            set
            {
                _useAddress = value;
                NotifyStaticPropertyChanged();
            }
        }

        private static bool _scaleAndNameVisible;
        /// <summary>
        /// True for LocalRegisters and IOLinkProcessData, the sources where scaling and local names
        /// apply.
        /// </summary>
        public static bool ScaleAndNameVisible
        {
            get { return _scaleAndNameVisible; }
            set
            {
                _scaleAndNameVisible = value;
                NotifyStaticPropertyChanged();
            }
        }

        private static bool _showISMNaming;
        public static bool ShowISMNaming
        {
            get { return _showISMNaming; }
            set
            {
                _showISMNaming = value;
                NotifyStaticPropertyChanged();
            }
        }

        private static bool _showRemoteName;
        public static bool ShowRemoteName
        {
            get { return _showRemoteName; }
            set
            {
                _showRemoteName = value;
                NotifyStaticPropertyChanged();
            }
        }

        private static bool _showIOBoardNaming;
        public static bool ShowIOBoardNaming
        {
            get { return _showIOBoardNaming; }
            set
            {
                _showIOBoardNaming = value;
                NotifyStaticPropertyChanged();
            }
        }

        private static RegisterSource _regSource;
        /// <summary>
        /// Which type of registers are we looking at
        /// </summary>
        public static RegisterSource RegSource
        {
            get { return _regSource; }
            // RegSourceChanged runs before these notifications, so the dependent flags, address
            // and register set are already updated when the bound properties are re-read.
            set
            {
                _regSource = value;
                RegSourceChanged();
                NotifyStaticPropertyChanged();
                NotifyStaticPropertyChanged("EnableMHAddressCheckbox");
                NotifyStaticPropertyChanged("RegSourceString");
                NotifyStaticPropertyChanged("EnablePortSelection");
                NotifyStaticPropertyChanged("DisplayRegistersSelected");
            }
        }

        public static bool DisplayRegistersSelected
        {
            get { return RegSource == RegisterSource.Display; }
        }

        public static string RegSourceString
        {
            get {
                // Gives the enum member name, for example "IOBoard".
                return Convert.ToString(_regSource);
            }
        }

        /// <summary>
        /// Applies everything that depends on the source: visibility flags, the address, the
        /// multihop checkbox, the Local or Remote register set, default start registers and the
        /// name table last used for that source. For example, switching to IOBoard sets Address
        /// 200, switches both managers to Remote, hides scaling and resets both starts to 1.
        /// </summary>
        private static void RegSourceChanged()
        {
            ScaleAndNameVisible = (RegSource == RegisterSource.LocalRegisters || RegSource == RegisterSource.IOLinkProcessData) ? true : false;
            ShowISMNaming = (RegSource == RegisterSource.ISM) ? true : false;
            ShowRemoteName = (RegSource == RegisterSource.RemoteDevice) ? true : false;
            ShowIOBoardNaming = (RegSource == RegisterSource.IOBoard) ? true : false;
            UseAddress = (RegSource == RegisterSource.RemoteDevice) ? true : false;
            ShowIOLinkPort = (RegSource == RegisterSource.IOLinkProcessData) ? true : false;

            if (RegSource == RegisterSource.IOLinkProcessData)
            {
                // IO-Link process data is read through the same address number as LocalRegisters.
                Address = 199;
            }
            else if (RegSource != RegisterSource.RemoteDevice)
            {
                // RemoteDevice keeps whatever address the user entered last.
                Address = (int)RegSource;
            }
            // Clearing the checkbox while ISM is selected also sets Address to 1, which is the ISM
            // value assigned just above.
            UseMHAddressChecked = false;
            switch (RegSource)
            {
                case RegisterSource.IOBoard:
                case RegisterSource.Display:
                case RegisterSource.DXMoutputs:
                case RegisterSource.ISM:
                case RegisterSource.RemoteDevice:
                    {
                        // The managers are switched only when the set actually changes, because
                        // each ReadType assignment refreshes every row.
                        if (_regsterSetIs != RegisterManager.RegisterSet.Remote)
                        {
                            _regsterSetIs = RegisterManager.RegisterSet.Remote;
                            RMReadRegs.ReadType = RegisterManager.RegisterSet.Remote;
                            RMWriteRegs.ReadType = RegisterManager.RegisterSet.Remote;

                            /* Remote operations don't offer scaling. DXO1 registers return floats, but
                            * we can't necessarily change that without breaking our old ways. These registers
                            * are floats but the way we read back floats is totally wrong, e.g.:
                            *      REG Value       Loads
                            *      0x000A          0x3F800000
                            *      0x000B          0x00000000
                            *      0x000C          0x42DA43C5

                            * If we open the register viewer filtered by the IO registers,
                            * we will see floats showing up in their totally incorrect way.
                            * Therefore, we should not make scaling available in this space.
                            *
                            * NOTE: We do not make the same guarantees for floats on local registers:
                            * - AI1 floats show up in the register viewer correctly
                            * - AN_BASELINE floats do not show up correctly unless scaling if the
                            *   appropriate scaling submitted.
                            */
                            ScaleAndNameVisible = false;
                        }
                        break;
                    }
                default:
                    {
                        if (_regsterSetIs != RegisterManager.RegisterSet.Local)
                        {
                            _regsterSetIs = RegisterManager.RegisterSet.Local;
                            RMReadRegs.ReadType = RegisterManager.RegisterSet.Local;
                            RMWriteRegs.ReadType = RegisterManager.RegisterSet.Local;

                            ScaleAndNameVisible = true;
                        }
                        break;
                    }
            }

            // DefaultForm moves only the start registers. The rows are renumbered on the next
            // update-count command, which reassigns NumberOfRegisters.
            DefaultForm();
            // Restores the name choice last recorded for this source. This takes effect only after
            // the Loaded command has set _InitDone.
            UpdateNames(_SourceAndNames[RegSource]);
            lastNameShown = _SourceAndNames[RegSource];
        }

        private static bool _useMHAddressChecked;
        public static bool UseMHAddressChecked
        {
            get { return _useMHAddressChecked; }
            set
            {
                _useMHAddressChecked = value;
                if (!value && RegSource == RegisterSource.ISM)
                    Address = 1;
                NotifyStaticPropertyChanged("UseMHAddressChecked");
                NotifyStaticPropertyChanged("IsMHAddress");
            }
        }

        /// <summary>
        /// Passed to the remote read and write delegates. It can only be true while ISM is the
        /// source.
        /// </summary>
        public static bool IsMHAddress
        {
            get { return UseMHAddressChecked && (RegSource == RegisterSource.ISM); }
        }

        public static bool EnableMHAddressCheckbox
        {
            get { return (RegSource == RegisterSource.ISM); }
        }

        private static int _address;
        /// <summary>
        /// If RegSource is ISM, address of current sensor
        /// </summary>
        public static int Address
        {
            // Used as the device address for every remote read and write. For non-remote sources
            // it is set from the RegisterSource value.
            get { return _address; }
            set
            {
                _address = value;
                NotifyStaticPropertyChanged();
            }
        }
        
        /// <summary>
        /// @pre We're using the Modbus registers
        /// Adapts the contained register values to appear in the new manner
        /// </summary>
        /// <param name="newValue">The new register display value</param>
        private static void DisplayTypeChanged(DisplayFormat newValue)
        {
            // Any value other than Hexadecimal, including an undefined one, gives decimal display
            // in both columns.
            switch (newValue)
            {
                case DisplayFormat.Hexadecimal:
                    RMReadRegs.DisplayMode = ModbusRegister.DisplayMode.Hex;
                    RMWriteRegs.DisplayMode = ModbusRegister.DisplayMode.Hex;
                    break;
                case DisplayFormat.Decimal:
                    // Intentional fall-through to the default case
                default:
                    RMReadRegs.DisplayMode = ModbusRegister.DisplayMode.Decimal;
                    RMWriteRegs.DisplayMode = ModbusRegister.DisplayMode.Decimal;
                    break;
            }

        }

        /// <summary>
        /// Returns the port value used for remote operations
        /// </summary>
        public ushort PortForRemoteOperations
        {
            // With port selection enabled, the port goes into the high byte: port 2 gives 512.
            // Port << 8 is an int, so a port of 256 or more makes Convert.ToUInt16 throw
            // OverflowException. The model-specific cases then replace the value for some sources;
            // 1280 is 0x0500.
            get
            {
                ushort portForRemoteOperations = 0;

                // Port value needs to be a two-byte value, the full byte for use with the currently deprecated PortsBus[1] slot (port numbers starting at 256),
                // and the full byte for PortBus[0] whose values start at 0.
                if (EnablePortSelection)
                    portForRemoteOperations = Convert.ToUInt16(Port << 8);

                if (DXMTool.ViewModels.BaseVM.CurrentDeviceVM != null)
                {
                    switch (DXMTool.ViewModels.BaseVM.CurrentDeviceVM.DeviceModelName)
                    {
                        case "DXMR90x":
                            // For legacy reasons, DX80 node ports 256-261 are conflated with the DX80 Sensor Module Manager port. Hence portForRemoteOperations = 256 to invoke SMM port decision making on firmware level. USB/Ethernet ports do not apply to DX80 networks.
                            if (RegSource == RegisterSource.DXMoutputs)
                                portForRemoteOperations = 256;
                            break;
                        case "DXM1200B2":
                        case "DXM1200X2":
                            // DXM1200 series STM link/Custom modbus runtime ports are in the 2000s, so we need to flip bits corresponding to port value of 8 to direct operations towards STM runtime.
                            if (RegSource == RegisterSource.DXMoutputs || RegSource == RegisterSource.Display || RegSource == RegisterSource.ISM)
                                portForRemoteOperations = 1280;
                            break;
                    }
                }
                return portForRemoteOperations;
            }
        }

        /// <summary>
        /// Each of these panel-enable properties is true unless its flag is set in the shared
        /// _DisabledElements mask, and FireAllControlEnableProps raises all of them after each
        /// change.
        /// </summary>
        public bool AddressAndTimeout { get { return !((ElementsToDisable)_DisabledElements).HasFlag(ElementsToDisable.AddressAndTimeout); } }
        public bool ReadPanel  { get { return !((ElementsToDisable)_DisabledElements).HasFlag(ElementsToDisable.ReadPanel); } }
        public bool WritePanel { get { return !((ElementsToDisable)_DisabledElements).HasFlag(ElementsToDisable.WritePanel); } }
        public bool WriteGrid { get { return !((ElementsToDisable)_DisabledElements).HasFlag(ElementsToDisable.WriteGrid); } }
        private static ElementsToDisable _DisabledElements;

        /// <summary>
        /// Bit flags so that several controls can be disabled in one mask. The mask's member names
        /// double as the property names raised on each change.
        /// </summary>
        [Flags]
        private enum ElementsToDisable
        {
            None = 0,
            AddressAndTimeout = 1 << 0,
            ReadPanel = 1 << 1,
            ReadButton = 1 << 2,
            WritePanel = 1 << 3,
            WriteButton = 1 << 4,
            WriteGrid = 1 << 5,
            ReadPolling = 1 << 6
        }

        /// <summary>
        /// Port selection is offered only when a configuration is loaded, the device has more than
        /// one RTU bus, and the source is RemoteDevice.
        /// </summary>
        public static bool EnablePortSelection
        {
            get
            {
                return ((BaseVM._configFile != null) && (CompatibilityCheck.RTUBusCount(BaseVM._configFile.CurrentDeviceType) > 1) && (RegSource == RegisterSource.RemoteDevice));
            }
        }

        /// <summary>
        /// Lists the display text of each RTU bus port for the current device, or nothing for a
        /// device without an entry. This requires BaseVM._configFile to be loaded.
        /// </summary>
        public List<string> PortOptions
        {
            get
            {
                if (!CompatibilityCheck.RTUBusPortsByDevice.ContainsKey(BaseVM._configFile.CurrentDeviceType))
                    return new List<string>();

                return CompatibilityCheck.RTUBusPortsByDevice[BaseVM._configFile.CurrentDeviceType].Values.ToList();
            }
        }
        #endregion

        #region UI Actions

        #region Command Actions
        /// <summary>
        /// These command properties are static and reassigned by each constructor, so they always
        /// run the methods of the most recently built instance.
        /// </summary>
        public static ICommand UpdateReadRegisterCountCommand { get; private set; }
        private void UpdateReadRegisterCount()
        {
            RMReadRegs.UpdateNumberOfRegisters();
        }
        public static ICommand UpdateWriteRegisterCountCommand { get; private set; }
        private void UpdateWriteRegisterCount()
        {
            RMWriteRegs.UpdateNumberOfRegisters();
        }
        public static ICommand ShowLocalRegNamesCommand { get; private set; }
        /// <summary>
        /// IOBoard registers use the Multihop table. Every other source uses the DXM register
        /// files.
        /// </summary>
        private void ShowLocalRegNames()
        {
            NamesToShow thename = NamesToShow.DXM;
            if (RegSource == RegisterSource.IOBoard)
            {
                thename = NamesToShow.Multihop;
            }
            UpdateNames(thename);
        }

        public static ICommand HideLocalRegNamesCommand { get; private set; }
        private void HideLocalRegNames()
        {
            UpdateNames(NamesToShow.None);
        }

        public static ICommand RWHideRegNamesCommand { get; private set; }
        /// <summary>
        /// The three RW name commands act only while ISM or RemoteDevice is the source, and do
        /// nothing otherwise.
        /// </summary>
        private void RWHideRegNames()
        {
            if (RegSource == RegisterSource.ISM || RegSource == RegisterSource.RemoteDevice)
            {
                UpdateNames(NamesToShow.None);
            }
        }

        public static ICommand RWShowDX80RegNamesCommand { get; private set; }
        private void RWShowDX80RegNames()
        {
            if (RegSource == RegisterSource.ISM || RegSource == RegisterSource.RemoteDevice)
            {
                UpdateNames(NamesToShow.DX80);
            }
        }

        public static ICommand RWShowMultihopRegNamesCommand { get; private set; }
        private void RWShowMultihopRegNames()
        {
            if (RegSource == RegisterSource.ISM || RegSource == RegisterSource.RemoteDevice)
            {
                UpdateNames(NamesToShow.Multihop);
            }
        }

        public static ICommand ApplyScalingCheckedCommand { get; private set; }
        /// <summary>
        /// The write column gets signing only; its scaling stays off as set in the constructor.
        /// Each manager is refreshed after its flags change so its text updates.
        /// </summary>
        private void ApplyScalingChecked()
        {
            RMReadRegs.UseScaleValues = true;
            RMReadRegs.UseSignValues = true;
            RMReadRegs.UpdateRegisters();

            RMWriteRegs.UseSignValues = true;
            RMWriteRegs.UpdateRegisters();
        }

        public static ICommand ApplyScalingUncheckedCommand { get; private set; }
        private void ApplyScalingUnchecked()
        {
            // Turns signing and scaling off in the read column and signing off in the write
            // column, so both show raw unsigned values.
            RMReadRegs.UseScaleValues = false;
            RMReadRegs.UseSignValues = false;
            RMReadRegs.UpdateRegisters();

            RMWriteRegs.UseSignValues = false;
            RMWriteRegs.UpdateRegisters();
        }

        public static ICommand RegViewPrivateLoadedCommand { get; private set; }
        private static int _LoadedCounter;
        private static bool _InitDone;
        private static NamesToShow lastNameShown;

        /// <summary>
        /// Only the first call after a fresh init acts. It clears the polling flag, selects local
        /// registers and turns on DXM names. _InitDone is set only after RegSource is assigned, so
        /// that assignment's UpdateNames call is skipped, and it is set before the explicit
        /// UpdateNames so that call takes effect.
        /// </summary>
        private void RegViewPrivateLoaded()
        {
            _LoadedCounter++;

            // Close subtle window showing time-to-load issues while retaining old registers
            if (!_InitDone)
            {
                IsPolling = false;
                RegSource = RegisterSource.LocalRegisters;
                _SourceAndNames[RegSource] = NamesToShow.DXM;
                _InitDone = true;

                UpdateNames(NamesToShow.DXM);
            }
        }

        /// <summary>
        /// Does nothing until the Loaded command has run. It records the choice for the current
        /// source, so RegSourceChanged can restore it when the user returns, and then refreshes
        /// both columns.
        /// </summary>
        private static void UpdateNames(NamesToShow thename)
        {
            if (_InitDone)
            {
                _SourceAndNames[RegSource] = thename;
                RMReadRegs.ShowLocalRegisterNames = thename;
                RMWriteRegs.ShowLocalRegisterNames = thename;
                RMWriteRegs.UpdateRegisters();
                RMReadRegs.UpdateRegisters();
            }
        }
        #endregion

        #region Action Logic
        /// <summary>
        /// Called when the user clicks the read button. Handles
        /// update UI logic as well as reading the registers and
        /// storing the results appropriately
        /// </summary>
        /// <returns>A Task that can be awaited</returns>
        async Task ReadAction()
        {
            // Timeout is in seconds; the delegates take milliseconds.
            int iTimeout = Timeout * 1000;
            switch (_regsterSetIs)
            {
                case RegisterManager.RegisterSet.Remote:
                    {
                        List<ushort> results = new List<ushort>();

                        int iAdd = Address;
                        // The delegate runs on the thread pool, and await resumes on the calling
                        // context before the rows are written. Each Convert.ToUInt16 happens
                        // inside the task, so a Timeout above 65 seconds (66000 ms) or a start
                        // above 65535 throws OverflowException, which surfaces at the await. A
                        // null or empty result leaves the rows unchanged.
                        results = await Task.Run(() => this.RemoteReadFunction(Convert.ToUInt16(RMReadRegs.StartReg), Convert.ToUInt16(RMReadRegs.NumberOfRegisters), Convert.ToUInt16(iAdd), PortForRemoteOperations, Convert.ToUInt16(iTimeout), IsMHAddress));
                        if (results != null && results.Count > 0)
                            RMReadRegs.ValuesUInt16 = results;
                        break;
                    }
                default:
                    {
                        // The local delegate gets start, count and timeout in milliseconds, and
                        // its list fills the rows through ValuesDouble, up to NumberOfRegisters.
                        RMReadRegs.ValuesDouble = await Task.Run(() => this.LocalReadFunction(RMReadRegs.StartReg, RMReadRegs.NumberOfRegisters, iTimeout));
                        break;
                    }
            }
        }

        /// <summary>
        /// Performs a single read, disabling the relevant controls while it runs.
        /// </summary>
        /// <returns>A Task that can be awaited</returns>
        async Task ReadActionWrapper()
        {
            // Disables the address, timeout and read panel for the duration of the read. The
            // finally block restores the button text, the progress bar and every control even when
            // ReadAction throws.
            DisableElements(ElementsToDisable.AddressAndTimeout | ElementsToDisable.ReadPanel);

            SetupProgBar();
            ReadButtonText = DXMTool.ViewModels.BaseVM.CancelVerbiage;

            try
            {
                await ReadAction();
            }
            finally
            {
                ReadButtonText = _OneShotReadText;
                CleanupProgBar();

                // With no argument, this enables every element.
                EnableElements();
            }
        }

        /// <summary>
        /// Host-supplied local read taking start register, count and timeout in milliseconds, and
        /// returning the values in register order.
        /// </summary>
        public Func<int, int, int, List<double>> LocalReadFunction { get; set; }

        /// <summary>
        /// Called when the user clicks the Send button. Handles
        /// update UI logic as well as initiating the write action
        /// and storing the results appropriately.
        /// </summary>
        /// <returns>A Task that can be awaited</returns>
        async Task WriteAction()
        {
            // Sends the write column's values starting at its StartReg. Remote writes convert the
            // rows to 16-bit values inside the task; local writes send doubles. The bool results
            // are not inspected, and the controls are re-enabled in finally either way.
            DisableElements(ElementsToDisable.AddressAndTimeout | ElementsToDisable.WritePanel | ElementsToDisable.WriteGrid);

            SetupProgBar();

            int iTimeout = Timeout * 1000;
            try
            {
                switch (_regsterSetIs)
                {
                    case RegisterManager.RegisterSet.Remote:
                        {
                            int iAdd = Address;
                            await Task.Run(() => this.RemoteWriteFunction(Convert.ToUInt16(RMWriteRegs.StartReg), RMWriteRegs.ValuesUInt16, Convert.ToUInt16(iAdd), PortForRemoteOperations, Convert.ToUInt16(iTimeout), IsMHAddress));
                            break;
                        }
                    default:
                        {
                            await Task.Run(() => this.LocalWriteFunction(RMWriteRegs.StartReg, RMWriteRegs.ValuesSingle, iTimeout));
                            break;
                        }
                }
            }
            finally
            {
                CleanupProgBar();

                EnableElements();
            }
        }

        /// <summary>
        /// Host-supplied local write taking start register, values and timeout in milliseconds.
        /// </summary>
        public Func<int, List<double>, int, bool> LocalWriteFunction { get; set; }

        /// <summary>
        /// Called when the user clicks the Read via Polling button.
        /// Handles update UI logic as well as spinning up the various
        /// Windows threads.
        /// </summary>
        private void BeginPolling() {
            // Subscribes the tick handler and enables the timer, then swaps the read button to the
            // stop command. StopPolling removes the same handler, so every begin must be matched
            // by a stop or ticks would run the handler twice.
            DisableElements(ElementsToDisable.AddressAndTimeout | ElementsToDisable.ReadPanel);

            TimeSpan pollRate = new TimeSpan(0, 0, PollingInterval);
            ReadButtonText = DXMTool.ViewModels.BaseVM.CancelVerbiage;

            _pollingTimer.Interval = pollRate;
            _pollingTimer.Tick += _pollingTimer_Tick;
            _pollingTimer.IsEnabled = true;

            SetupProgBar();

            RegisterReadCommand = _StopPollingCommand;
        }

        /// <summary>
        /// Called when the user clicks the Stop Polling button or
        /// when the timer elapses and there are no more readings to
        /// be completed. Handles update UI logic as well as disposing
        /// of the various Windows threads.
        /// </summary>
        private void StopPolling()
        {
            // Acts only while IsPolling is true, but CleanupProgBar runs either way. A
            // cancellation is sent only when a polled read is outstanding; otherwise stopping the
            // timer is enough.
            if (_IsPolling)
            {
                _pollingTimer.IsEnabled = false;
                _pollingTimer.Tick -= _pollingTimer_Tick;

                // Only actually cancel if we're waiting
                if (_WaitingOnPolledRead)
                {
                    CancellationAction();
                }

                _StopPollingCommand.ClearPolling();

                ReadButtonText = _PollingText;
                RegisterReadCommand = _StartPollingCommand;

                EnableElements();
            }

            CleanupProgBar();
        }

        /// <summary>
        /// Calls StopPolling to stop all comm actions.  We have this method because _StopPollingCommand is used from inside this class.
        /// </summary>
        public void MinimizedControlStopPolling()
        {
            // Gives hosts a public way to stop polling, for example when the control is minimized.
            StopPolling();
        }

        /// <summary>
        /// Refreshes names and value text in both columns after register files or name tables
        /// change outside this view model.
        /// </summary>
        public void RefreshRegNamesAndScalingValues()
        {
            RMWriteRegs.UpdateRegisters();
            RMReadRegs.UpdateRegisters();
        }

        /// <summary>
        /// Handles a given polling read event.
        /// </summary>
        /// <param name="sender">Unused, passed automatically</param>
        /// <param name="e">Unused, passed automatically</param>
        async void _pollingTimer_Tick(object sender, EventArgs e)
        {
            // Ticks that arrive while the previous read is still pending are dropped, so polled
            // reads never overlap.
            if (!_WaitingOnPolledRead)
            {
                _WaitingOnPolledRead = true;
                await ReadAction();
                _WaitingOnPolledRead = false;
            }
        }

        /// <summary>
        /// Used to wire up comms actions
        /// </summary>
        public Action SetupProgBar { get; set; }

        /// <summary>
        /// Used to wire up comms actions
        /// </summary>
        public Action CleanupProgBar { get; set; }

        /// <summary>
        /// Used to wire up comms actions
        /// </summary>
        public Action CancellationAction { get; set; }

        /// <summary>
        /// Used to wire up comms actions
        /// </summary>
        public Func<ushort, ushort, ushort, ushort, ushort, bool, List<ushort>> RemoteReadFunction { get; set; }

        /// <summary>
        /// Used to wire up comms actions
        /// </summary>
        public Func<ushort, List<ushort>, ushort, ushort, ushort, bool, bool> RemoteWriteFunction { get; set; }

        /// <summary>
        /// Replaces the whole mask rather than adding to it, so only the given elements are
        /// disabled.
        /// </summary>
        private void DisableElements(ElementsToDisable toTurnOff)
        {
            _DisabledElements = toTurnOff;
            FireAllControlEnableProps();
        }

        /// <summary>
        /// The mask becomes the complement of toTurnOn. The default (~None) clears every bit and
        /// enables everything, while EnableElements(ReadPanel) would leave every element except the
        /// read panel disabled.
        /// </summary>
        private void EnableElements(ElementsToDisable toTurnOn = ~ElementsToDisable.None)
        {
            _DisabledElements = ~toTurnOn;
            FireAllControlEnableProps();
        }

        private void FireAllControlEnableProps()
        {
            // Raises a change for every flag name, including ones with no matching property, so
            // all enable bindings are re-read.
            foreach (string x in Enum.GetNames(typeof(ElementsToDisable)))
                NotifyPropertyChanged(x);
        }
        #endregion
        #endregion

        #region Default method
        /// <summary>
        /// Resets mode parameters depending on current mode (DX80 or Modbus), to values that make sense
        /// within the source.
        /// </summary>
        private static void DefaultForm()
        {
            // IO-Link reads start at 1000 × port + 1 and writes at 1000 × port + 51; port 2 gives
            // 2001 and 2051. Every other source starts at 1. Local starts still pass through
            // StartReg's nearest-valid-register adjustment.
            RMReadRegs.StartReg = RegSource == RegisterSource.IOLinkProcessData ? 1000 * IOLinkPort + 1 : 1;
            RMWriteRegs.StartReg = RegSource == RegisterSource.IOLinkProcessData ? 1000 * IOLinkPort + 51 : 1;
        }
        #endregion

        #region App Register Limits
        /// <summary>
        /// Get the collection of ushort ports for the current device instance.
        /// </summary>
        public List<ushort> IOLinkPortOptions
        {
            get
            {
                // Lists the port of each IO-Link bus in the loaded configuration, or nothing when
                // no configuration is loaded.
                return (BaseVM._configFile == null) ? new List<ushort>() : BaseVM._configFile.ConfigurationManager.IOLinkBuses.Cast<IOLinkBus>().Select(ioLinkBus => ioLinkBus.Port).ToList();
            }
        }

        public static ushort IOLinkPort
        {
            get {
                return _ioLinkPort;
            }
            set
            {
                // Moves both start registers whatever the current source is. For example, port 3
                // gives read start 3001 and write start 3051. Rows are renumbered only on the next
                // count update.
                _ioLinkPort = value;
                RMReadRegs.StartReg = 1000 * value + 1;
                RMWriteRegs.StartReg = 1000 * value + 51;

                // Target PDI input and output registers for IO-Link  based on selected connector.
                NotifyStaticPropertyChanged("IOLinkPort");
            }
        }

        private static bool _showIOLinkPort;
        public static bool ShowIOLinkPort
        { 
            get => _showIOLinkPort;
            set
            {
                // Visible only while IOLinkProcessData is the source, as set by RegSourceChanged.
                _showIOLinkPort = value;
                NotifyStaticPropertyChanged("ShowIOLinkPort");
            }
        }
        #endregion
    }
}
