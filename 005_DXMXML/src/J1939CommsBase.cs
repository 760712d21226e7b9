/*
 * Base for a J1939 read or write entry: a name, a bus address, a PGN, a message length and
 * priority, and the register the entry maps to. Each change raises notifications through
 * NotifyBase. Numeric setters keep the previous value when input is out of range, yet still raise
 * PropertyChanged. Register is checked against the static RegFile and resolved to a presenter
 * through RegisterInUse. RegFile must therefore be assigned before any instance is built, because
 * the constructor's Clear call already sets Register. Derived classes override Register to keep
 * the register's usage lists in step.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;

namespace DXMXML
{
    public class J1939CommsBase : NotifyBase, IMinFirmwareVersion
    {
        /// <summary>
        /// Static and shared by every instance, so all entries resolve registers against the same
        /// register file.
        /// </summary>
        static public RegisterFile RegFile { get; internal set; }
        /// <summary>
        /// The integer values are the widths themselves: 1, 2 or 4.
        /// </summary>
        public enum RegisterWidth : int
        {
            [Description("One, 1")]
            One = 1,
            [Description("Two, 2")]
            Two = 2,
            [Description("Four, 4")]
            Four = 4
        }

        private int _Length;
        private int _Priority;
        private int _Register;
        private string _Name;
        private int _Address;
        private RegisterWidth _LocalRegWidth;
        private uint _Flags;
        private int _PGN;

        public J1939CommsBase()
        {
            // Clear sets Register, which is virtual, so a derived class's Register override runs
            // here, before the derived constructor body.
            Clear();
        }

        public virtual string Name
        {
            get { return _Name; }
            set
            {
                // Null or empty becomes string.Empty. Anything else must pass the Standard
                // character check or an exception is thrown, and is then cut to
                // MainFile.MAX_NAME_LENGTH characters.
                if (!string.IsNullOrEmpty(value))
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw (new Exception("Invalid characters in name."));
                    }

                    byte[] buff = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _Name = new string(DXMConfigUtilities.StringEncoding.GetString(buff).Take(MainFile.MAX_NAME_LENGTH).ToArray());
                }
                else
                {
                    _Name = string.Empty;
                }

                OnPropertyChanged();
            }
        }

        public virtual int Address
        {
            get { return _Address; }
            set
            {
                // Only 0 to 255 is stored; 300, for example, is ignored, yet the notification
                // below is still raised.
                if ((value >= 0) && (value <= 0xFF))
                {
                    _Address = value;
                }
                OnPropertyChanged();
            }
        }

        public virtual int PGN
        {
            get { return _PGN; }
            set
            {
                _PGN = value;
                OnPropertyChanged();
            }
        }

        public virtual int Length
        {
            get { return _Length; }
            set
            {
                // Zero and negative lengths are ignored, and the old length is kept.
                if (value > 0)
                {
                    _Length = value;
                }
                OnPropertyChanged();
            }
        }

        public virtual int Priority
        {
            get { return _Priority; }
            set
            {
                // Accepts 0 to 8 inclusive; anything else keeps the old priority.
                if ((value >= 0) && (value <= 8))
                {
                    _Priority = value;
                }
                OnPropertyChanged();
            }
        }

        public virtual int Register
        {
            get { return _Register; }
            set
            {
                // A negative number, or one for which InRange returns zero, is replaced by
                // register 1 rather than rejected; for example, -5 stores 1.
                if (value < 0 || (J1939CommsBase.RegFile.InRange(value, false, true) == 0))
                {
                    _Register = 1;//First in linked list
                }
                else
                {
                    _Register = value;
                }
                OnPropertyChanged();
                // RegisterInUse is computed from Register, so its change is raised too, for
                // anything bound to it.
                OnPropertyChanged(nameof(RegisterInUse));
            }
        }
        /// <summary>
        /// Load in the register this connects to.  Null one will be loaded by default if register doesn't exist.
        /// </summary>
        public virtual LocalRegisterPresenter RegisterInUse
        {
            get
            {
                // Searches the local register set first, then the virtual registers, and falls
                // back to RegisterFile.NullRegister when neither holds the number.
                LocalRegisterPresenter retVal = RegisterFile.NullRegister;

                if (RegFile.LocalRegSet.ContainsKey(Register))
                {
                    retVal = RegFile.LocalRegSet[Register];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Register))
                {
                    retVal = RegFile.VirtualRegisters[Register];
                }

                return retVal;
            }
        }

        public virtual uint Flags
        {
            get { return _Flags; }
            set
            {
                _Flags = value;
                OnPropertyChanged();
            }
        }

        public virtual RegisterWidth LocalRegisterWidthEnum
        {
            get { return _LocalRegWidth; }
            set
            {
                _LocalRegWidth = value;
                OnPropertyChanged();
            }
        }

        public virtual uint Debug { get; set; }

        public virtual int Disable { get; set; }

        /// <summary>
        /// Register is set after the simpler fields, since setting it reaches RegFile and, in
        /// derived classes, edits usage lists.
        /// </summary>
        public virtual void Clear()
        {
            Name = "None";
            LocalRegisterWidthEnum = RegisterWidth.Two;
            Flags = 0x0;
            Debug = 0;
            Register = 1;
            Priority = 0;
            Length = 8;
            PGN = 0;
            Address = 0;
        }

        // IMinFirmware impl
        public Version MinFirmwareVersion { get { return new Version("2.0.0"); } }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get { return FirmwareNotification.Reason.Value; }
        }

        public List<string> Verbiage
        {
            get { return new List<string>() { "J1939 read/write supported since 2.0" }; }
        }
        /// <summary>
        /// List of compatible FW, currently every part number.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> compList = new List<FirmwareNotification.DXMPrefix>();

                // Lists every DXMPrefix, Unknown included, in a new list each time.
                compList.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);

                return compList;
            }
        }
    }
}
