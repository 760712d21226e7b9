/*
 * Holds one math or logic rule: an operation applied to two input registers, or to a span of them,
 * with the answer stored in a result register. Setters clamp or ignore register numbers that the
 * shared static RegFile places in no group. A single stored second register is read through
 * NextRegister or ThroughRegister, depending on the And/Through state. The opcode is kept as an
 * enum but read and written as text, converted by StringToOperation and OperationToString.
 * Register numbers are synchronized with data stores in both directions, and the rule reports the
 * firmware it needs based on whether its inputs fall in the virtual group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;

namespace DXMXML
{
    public class Calculate : NotifyDataErrorBase, IMinFirmwareVersion
    {
        /// <summary>
        /// Operations a rule can run; Description holds the display label, while the text read and
        /// written through OpCode comes from OperationToString and StringToOperation.
        /// </summary>
        public enum Operation
        {
            [Description("Add")]
            add,
            [Description("Average")]
            average,
            [Description("Sum")]
            sum,
            [Description("Subtract")]
            subtract,
            [Description("Multiply")]
            multiply,
            [Description("Divide")]
            divide,
            [Description("Logical OR")]
            bitwiseOR,
            [Description("Logical NOR")]
            bitwiseNOR,
            [Description("Logical NAND")]
            bitwiseNAND,
            [Description("Logical XOR")]
            bitwiseXOR,
            [Description("Logical NOT")]
            bitwiseNOT,
            [Description("Logical AND")]
            bitwiseAND
        };

        /// <summary>
        /// And takes the first and second register as two inputs; Through takes every register from
        /// the first up to the second, as ManageInputRegisters in the presenter builds them.
        /// </summary>
        public enum AndThrough
        {
            [Description("And")]
            And,
            [Description("Through")]
            Through
        };

        /// <summary>
        /// Shared by every rule and dereferenced by the register setters, so it must be assigned
        /// before any register property is set or InUse is read.
        /// </summary>
        static public RegisterFile RegFile { get; internal set; }
        private string _name;
        private int _resultreg;
        private int _firstRegister;
        /// <summary>
        /// Backs both NextRegister and ThroughRegister; _ruleState decides which of the two reports
        /// it.
        /// </summary>
        private int _secondRegister;
        /// <summary>
        /// Protected so the presenter can read and set the operation and state directly, bypassing
        /// the text conversion and the side effects of the setters here.
        /// </summary>
        protected Operation _opcode;
        protected AndThrough _ruleState;

        public Calculate()
        {
            _name = "New math rule";
            _resultreg = 2;
            _firstRegister = 1;
            _secondRegister = 1;
            _opcode = Operation.add;
            _ruleState = AndThrough.And;
        }
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == null)  // saw this in schema from devices with no name
                {
                    _name = string.Empty;
                    return;
                }

                // Null was handled above, so only a non-null name can throw here, and nothing is
                // stored when it does.
                if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    throw new Exception("Invalid characters in name.");

                // Round-tripping through StringEncoding keeps only the text that this encoding
                // gives back; Take then cuts it to MainFile.MAX_NAME_LENGTH characters.
                byte[] bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                _name = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MainFile.MAX_NAME_LENGTH).ToArray());
            }
        }
        public int ResultRegister
        {
            get { return _resultreg; }
            set
            {
                // Zero, negatives and numbers outside every register group all become 1, so -5 or
                // 0 store 1 rather than keeping the previous value.
                if (value <= 0 || RegFile.InRange(value) == RegisterFile.RegisterGroup.None)
                {
                    _resultreg = 1;
                    return;
                }
                _resultreg = value;
            }
        }
        public int FirstRegister
        {
            get { return _firstRegister; }
            set
            {
                // Unlike ResultRegister, 0 is not rejected outright: it is stored when RegFile
                // places it in a group, and becomes 1 otherwise.
                if (value < 0 || RegFile.InRange(value) == RegisterFile.RegisterGroup.None)
                {
                    _firstRegister = 1;
                    return;
                }
                _firstRegister = value;
            }
        }
        /// <summary>
        /// Reads 0 in Through state, so of this pair only the property matching the current state
        /// reports the stored second register.
        /// </summary>
        public int NextRegister
        {
            get
            {
                if (_ruleState == AndThrough.Through)
                    return 0;

                return _secondRegister;
            }
            set
            {
                // Invalid numbers are ignored and the previous value is kept; an accepted number
                // also switches the rule to And.
                if (value <= 0 || RegFile.InRange(value) == RegisterFile.RegisterGroup.None)
                    return;

                _secondRegister = value;
                _ruleState = AndThrough.And;
            }
        }
        public int ThroughRegister
        {
            get
            {
                // Mirror of NextRegister: reads 0 while the rule is in And state.
                if (_ruleState == AndThrough.And)
                    return 0;

                return _secondRegister;
            }
            set
            {
            }
        }
        public string OpCode
        {
            get { return OperationToString(_opcode); }
            set
            {
                bool valid = false;
                // Blank text gives add; otherwise the parsed value is kept only if
                // StringToOperation marked it valid, so "bit-xor" gives bitwiseXOR and "foo" gives
                // add.
                _opcode = string.IsNullOrWhiteSpace(value) ? Calculate.Operation.add : StringToOperation(value, out valid);
                _opcode = valid ? _opcode : Calculate.Operation.add;
            }
        }

        public bool InUse
        {
            get
            {
                // True only when both inputs are in some register group; the second register is
                // checked through its field, so the state does not affect this test.
                return ((RegFile.InRange(_firstRegister, false, true) != RegisterFile.RegisterGroup.None) && (RegFile.InRange(_secondRegister, false, true) != RegisterFile.RegisterGroup.None));
            }
        }
        static private Operation StringToOperation(string val, out bool valid)
        {
            Operation oper = Operation.add;

            if (string.IsNullOrWhiteSpace(val))
            {
                val = string.Empty;
            }

            // TryParse ignores case, so "Divide" or "bitwiseOR" match directly; because it is
            // Enum.TryParse, numeric text is also accepted, so "3" gives subtract.
            valid = Enum.TryParse(val, true, out oper);   // out result is 'add' otherwise.
            if (!valid)
            {
                // The bit- forms written by OperationToString are matched here after lowercasing,
                // so "bit-NAND" maps back to bitwiseNAND.
                switch (val.ToLower())
                {
                    case "bit-or": oper = Operation.bitwiseOR; valid = true; break;
                    case "bit-nor": oper = Operation.bitwiseNOR; valid = true; break;
                    case "bit-nand": oper = Operation.bitwiseNAND; valid = true; break;
                    case "bit-xor": oper = Operation.bitwiseXOR; valid = true; break;
                    case "bit-not": oper = Operation.bitwiseNOT; valid = true; break;
                    case "bit-and": oper = Operation.bitwiseAND; valid = true; break;
                    default:
                        oper = Operation.add;
                        valid = false;
                        break;
                }
            }

            return oper;
        }
        static private string OperationToString(Operation val)
        {
            string operString = string.Empty;

            switch (val)
            {
                case Operation.add:
                case Operation.average:
                case Operation.sum:
                case Operation.subtract:
                case Operation.multiply:
                case Operation.divide:
                    // Arithmetic operations are written as their lowercase enum names, so multiply
                    // gives "multiply", which TryParse reads back.
                    operString = Enum.Format(typeof(Operation), val, "g").ToLower();
                    break;
                // Bitwise operations use a bit- prefix with an uppercase suffix; StringToOperation
                // lowercases before matching, so each of them round-trips.
                case Operation.bitwiseNAND: operString = "bit-NAND"; break;
                case Operation.bitwiseNOR: operString = "bit-NOR"; break;
                case Operation.bitwiseNOT: operString = "bit-NOT"; break;
                case Operation.bitwiseOR: operString = "bit-OR"; break;
                case Operation.bitwiseXOR: operString = "bit-XOR"; break;
                case Operation.bitwiseAND: operString = "bit-AND"; break;
                default:
                    operString = string.Empty;
                    break;
            }

            return operString;
        }

        /// <summary>
        /// Copies register IDs from the linked data stores through the validating setters. When a
        /// store or its register is missing, it falls back to 1 for the inputs and 2 for the
        /// result. Always returns true.
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            FirstRegister = DataStoreInStart?.LocalRegister?.ID ?? 1;
            // An ID accepted here also sets the rule state to And.
            NextRegister = DataStoreInEnd?.LocalRegister?.ID ?? 1;
            ThroughRegister = DataStoreInEnd?.LocalRegister?.ID ?? 1;
            ResultRegister = DataStoreOutStart?.LocalRegister?.ID ?? 2;

            return true;
        }

        /// <summary>
        /// Links dataStore to every role whose register equals regNum; since the inactive one of
        /// NextRegister and ThroughRegister reads 0, only the active one can match a positive
        /// regNum. Always returns true.
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if (FirstRegister == regNum) DataStoreInStart = dataStore;
            if (NextRegister == regNum) DataStoreInEnd = dataStore;
            if (ThroughRegister == regNum) DataStoreInEnd = dataStore;
            if (ResultRegister == regNum) DataStoreOutStart = dataStore;

            return true;
        }

        #region IMinFirmwareVersion
        public Version MinFirmwareVersion
        {
            get {
                // Requires 2.0.0 when either input register is in the virtual group, else 1.0.0;
                // the second input is checked through its field regardless of state.
                if(RegFile.InRange(FirstRegister, false, true) == RegisterFile.RegisterGroup.Virtual 
                    || RegFile.InRange(_secondRegister, false, true) == RegisterFile.RegisterGroup.Virtual)
                    return new Version("2.0.0"); 
                else
                    return new Version("1.0.0"); 
            }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                return FirmwareNotification.Reason.Value;
            }
        }

        public List<string> Verbiage
        {
            get {
                // The message is chosen by the same virtual-group test as MinFirmwareVersion.
                if (RegFile.InRange(FirstRegister, false, true) == RegisterFile.RegisterGroup.Virtual 
                    || RegFile.InRange(_secondRegister, false, true) == RegisterFile.RegisterGroup.Virtual)
                    return new List<string>() { "Math/logic operations on virtual registers supported since 1.1" };
                return new List<string>() { "Math/logic supported since 1.0" }; }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var listReturn = new List<FirmwareNotification.DXMPrefix>();
                // Every DXMPrefix value is listed in a new list on each read, so changing the
                // returned list does not affect later reads.
                listReturn.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                return listReturn;
            }
        }
        #endregion IMinFirmwareVersion
    }
}
