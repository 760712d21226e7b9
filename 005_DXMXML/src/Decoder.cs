/*
 * Holds one decoder rule that copies a bit field from a source register to a destination register.
 * The field is described by Mask (hex text), BitCount, SourceStartingBit and
 * DestinationStartingBit, with Shift kept as source start minus destination start. Each setter
 * recomputes some of the other values, so the order of assignments changes the result. Register
 * setters fall back to register 1 when RegFile rejects a number. The required firmware version and
 * its message depend on whether the source is a virtual register.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DXMXML
{
    public class Decoder : NotifyDataErrorBase, IMinFirmwareVersion
    {
        /// <summary>
        /// Defaults copy register 1 to register 2 with a full 32-bit mask from bit 0 and no shift.
        /// Only fields are written, so RegFile is not needed here.
        /// </summary>
        public Decoder()
        {
            _name = "New decoder rule";
            _destinationRegister = 2;
            _sourceRegister = 1;
            _mode = 1;
            _flags = 0;
            _shift = 0;
            _mask = "0xFFFFFFFF";
            _bitCount = 32;
            _sourceStartingBit = 0;
            _destinationStartingBit = 0;
        }

        public static RegisterFile RegFile { get; internal set; }  // This value is overwritten in the constuctor of RegisterFile to point to itself

        #region Verbose XML Layout
        private string _name;
        /// <summary>
        /// Same checks as the control gate name, but limited to MainFile.MAX_NAME_LENGTH
        /// characters. No change event is raised here; DecoderPresenter adds one.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                        throw new Exception("Invalid characters in name.");

                    byte[] ba;
                    ba = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    string tmpName = DXMConfigUtilities.StringEncoding.GetString(ba);
                    // temp name is going to be shorter than the array ba in length if non-Ascii chars part of string
                    _name = new string(tmpName.Take(MainFile.MAX_NAME_LENGTH).ToArray());
                }
                else
                {
                    _name = String.Empty;
                }
            }
        }

        private int _sourceRegister;  // data source
        public int SourceRegister
        {
            get { return _sourceRegister; }
            set 
            {
                // A negative or rejected number becomes 1. The check uses the default InRange
                // overload, while InUse and the version checks use (false, true).
                if (value < 0 || RegFile.InRange(value) == RegisterFile.RegisterGroup.None)
                {
                    _sourceRegister = 1; // something got wrong - default to reg 1
                }
                else
                {
                    _sourceRegister = value;
                }    
            }
        }

        private int _destinationRegister;
        public int DestinationRegister
        {
            get { return _destinationRegister; }
            set 
            {
                // The destination must be above 0 and in range; for example, 0 becomes 1.
                if (value > 0 && RegFile.InRange(value) != RegisterFile.RegisterGroup.None)  // local only for destination, can't write to "0"
                {
                    _destinationRegister = value;
                }
                else
                {
                    _destinationRegister = 1; // something got wrong - default to reg 1
                }
            }
        }

        private uint _mode;
        /// <summary>
        /// Mode and Flags are stored as given, with no validation.
        /// </summary>
        public uint Mode
        {
            get { return _mode; }
            set 
            { 
                _mode = value;
            }
        }

        private uint _flags;
        public uint Flags
        {
            get { return _flags; }
            set 
            {
                _flags = value;
            }
        }

        private sbyte _shift;
        public sbyte Shift
        {
            get { return _shift; }
            set 
            {
                // Clamped to -31..31; for example, 40 becomes 31.
                _shift = (sbyte)Math.Max(-31, Math.Min(31, (int)value));

                byte newSourceStartingBit = 0;
                // Finds the lowest set mask bit, then moves the source start by the shift, clamped
                // to 0..31. For mask 0xF0 the lowest bit is 4: a shift of -2 gives source start 2,
                // and a shift of -10 gives -6, which clamps to 0. The destination start and the
                // mask are not changed.
                for(byte bitToCheck = 0; bitToCheck < 32; bitToCheck++)
                {
                    if ((MaskUInt & (1 << bitToCheck)) > 0)
                    {
                        newSourceStartingBit = bitToCheck;
                        break; // found our first bit set in the mask;
                    }
                }
                // Source Starting bit has to stay within range

                _sourceStartingBit = (byte)Math.Max(0, Math.Min(31, newSourceStartingBit + _shift));
            }
        }


        private string _mask;
        /// <summary>
        /// Parses the text as hex; a parse failure or zero is ignored, and nothing changes.
        /// </summary>
        public string Mask
        {
            get
            {
                return _mask;
            }
            set
            {
                bool valid = true;
                try
                {
                    UInt32 convert = UInt32.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier);
                    valid = convert > 0 && convert <= UInt32.MaxValue;
                }
                catch
                {
                    valid = false;
                }

                if (valid)
                {
                    // When valid, the lowest set bit becomes DestinationStartingBit and the run of
                    // consecutive set bits from there becomes BitCount, which rebuilds the mask.
                    // For "F0": start 4, run 4, mask "000000F0". For "B" (1011): start 0, run 2,
                    // so the mask becomes "00000003" and the separate upper bit is dropped.
                    _mask = value;

                    byte newBitCount = 0;
                    for (byte outerLoop = 0; outerLoop < 32; outerLoop++)
                    {
                        newBitCount = 0;
                        for (byte innerLoop = outerLoop; (MaskUInt & (1 << innerLoop)) > 0 && innerLoop < 32; innerLoop++)
                        {
                            newBitCount++;
                        }
                        if (newBitCount > 0)
                        {
                            DestinationStartingBit = outerLoop;
                            break;
                        }
                    }
                    BitCount = newBitCount;
                }
            }
        }
        /// <summary>
        /// The getter parses _mask as base 16. The setter writes eight upper-case hex digits with
        /// no prefix, and recomputes nothing.
        /// </summary>
        public UInt32 MaskUInt
        {
            get
            {
                return Convert.ToUInt32(_mask, 16);
            }
            set
            {
                _mask = value.ToString("X8");
            }
        }

        private byte _bitCount; // number of source bits to compare with mask - default is 32
        public byte BitCount
        {
            get { return _bitCount; }
            set
            {
                // Clamped to at least 1 and at most 32 minus the larger start bit. For source
                // start 4, destination start 10 and value 30, the limit is 22.
                byte newBitCount = (byte)(Math.Max(1, Math.Min(32 - (Math.Max(SourceStartingBit, DestinationStartingBit)), value)));
                _bitCount = newBitCount;

                // assign mask
                UInt32 newMask = 0;
                // Rebuilds the mask at the destination start; destination start 10 with count 3
                // sets bits 10 to 12, giving 0x1C00.
                for (byte bitToCheck = DestinationStartingBit; bitToCheck < DestinationStartingBit + newBitCount; bitToCheck++)
                {
                    newMask |= (UInt32)(1 << bitToCheck);
                }
                MaskUInt = newMask;
            }
        }

        private byte _sourceStartingBit; // default is 0, but can be anything from 0 - 31
        public byte SourceStartingBit
        {
            get { return _sourceStartingBit; }
            set
            {
                // Clamps to 0..31 and recomputes the shift; for source 8 and destination 2 the
                // shift is 6. Mask and BitCount stay as they were.
                byte newBit = (byte)(Math.Max(0, Math.Min(31, (int)value)));
                _sourceStartingBit = newBit;

                _shift = (sbyte)(newBit - DestinationStartingBit); // adjust shift
            }
        }

        private byte _destinationStartingBit; // default is 0, but can be anything from 0 - 31
        public byte DestinationStartingBit
        {
            get { return _destinationStartingBit; }
            set
            {
                // Only the start bit and the shift change here; the mask bits stay where they were
                // until BitCount or Mask is set again.
                byte newBit = (byte)(Math.Max(0, Math.Min(31, (int)value)));
                _destinationStartingBit = newBit;

                _shift = (sbyte)(SourceStartingBit - newBit); // adjust shift
            }
        }

        /// <summary>
        /// True when the source passes the (false, true) range check.
        /// </summary>
        public bool InUse // Don't serialize the flag - it's useless
        {
            get { return RegFile.InRange(_sourceRegister, false, true) != RegisterFile.RegisterGroup.None; }
        }
        #endregion

        /// <summary>
        /// InStart maps to the source and OutStart to the destination, with defaults 1 and 2; both
        /// go through the validating setters.
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            SourceRegister       = DataStoreInStart?.LocalRegister?.ID ?? 1;
            DestinationRegister  = DataStoreOutStart?.LocalRegister?.ID ?? 2;
            return true;
        }
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if (SourceRegister == regNum)
                DataStoreInStart = dataStore;
            if (DestinationRegister == regNum)
                DataStoreOutStart = dataStore;
            return true;
        }

        #region IMinFirmwareVersion Implementation

        public Version MinFirmwareVersion 
        { 
            get
            {
                // 2.0.0 when the source is a virtual register, otherwise 1.0.0.
                if (RegFile.InRange(SourceRegister, false, true) == RegisterFile.RegisterGroup.Virtual)
                {
                    return new Version("2.0.0"); // this is a virtual decoder rule
                }
                else
                {
                    return new Version("1.0.0");
                }
            }
        }

        public FirmwareNotification.Reason SourceOfConcern => FirmwareNotification.Reason.Value;

        /// <summary>
        /// Uses the same virtual-source test as MinFirmwareVersion to choose its message.
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                if (RegFile.InRange(SourceRegister, false, true) == RegisterFile.RegisterGroup.Virtual)
                {
                    return new List<string>() { $"Decoder operations on virtual registers supported since 1.1" };
                }
                else
                {
                    return new List<string>() { $"Decoder supported since 1.0" };
                }                
            }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> retVal = new List<FirmwareNotification.DXMPrefix>();
                retVal.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return retVal;
            }
        }

        #endregion
    }
}
