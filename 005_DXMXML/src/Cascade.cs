/*
 * Holds one copy rule that takes a source register and a destination span from DestReg through
 * LastReg, with register numbers checked against the shared static RegFile. Setters map negative
 * input, and for SourceReg also zero, to 1, and ignore numbers that RegFile places in no group.
 * InUse decides whether the rule is complete and consistent enough to count. Register numbers are
 * also exchanged with the linked data stores, and every copy rule reports 1.0.0 as its minimum
 * firmware.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DXMXML
{
    public class Cascade : NotifyDataErrorBase, IMinFirmwareVersion
    {
        /// <summary>
        /// Shared by all copy rules and dereferenced by the setters and InUse, so it must be
        /// assigned before they run.
        /// </summary>
        static public RegisterFile RegFile { get; internal set; }

        private string _name;
        private int _sourcereg;
        private int _destreg;
        private int _thru;
        public Cascade()
        {
            _name = "New copy rule";
            _sourcereg = 1;
            _destreg = 2;
            _thru = 2;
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

                if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    throw new Exception("Invalid characters in name.");

                byte[] bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                this._name = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MainFile.MAX_NAME_LENGTH).ToArray());
            }
        }
        public int SourceReg
        {
            get { return _sourcereg; }
            set
            {
                // Zero and negatives become 1, while a positive number outside every group is
                // ignored and the previous source is kept.
                if (value <= 0)
                {
                    _sourcereg = 1;
                    return;
                }
                if(RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                    _sourcereg = value;
            }
        }
        public int DestReg
        {
            get { return _destreg; }
            set
            {
                // Only negatives become 1 here; 0 reaches the range check like any other number.
                if (value < 0)
                {
                    _destreg = 1;
                    return;
                }
                if(RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                    _destreg = value;
            }
        }
        public int LastReg
        {
            get { return _thru; }
            set
            {
                if (value < 0)
                {
                    _thru = 1;
                    return;
                }
                if(RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                    _thru = value;
            }
        }
                
        public bool InUse
        {
            get
            {
                // True only when all three registers are in some group, the destination span stays
                // within one group, DestReg does not exceed LastReg, and the source lies outside
                // the span. For example, source 1, dest 2, last 5 is in use, while source 3 with
                // the same span is not, since 2 <= 3 <= 5.
                return 
                        (RegFile.InRange(_destreg) != RegisterFile.RegisterGroup.None) 
                        && (RegFile.InRange(_sourcereg, false, true) != RegisterFile.RegisterGroup.None)
                        && (RegFile.InRange(_destreg) == RegFile.InRange(_thru))  // if different types can't copy
                        && (RegFile.InRange(_thru) != RegisterFile.RegisterGroup.None)
                        && 
                        (
                            !((_destreg <= _sourcereg) && (_sourcereg <= _thru)) && (_destreg <= _thru)
                        );
            }
        }
        /// <summary>
        /// Pulls IDs from the linked data stores through the setters above, defaulting to 1 for the
        /// source and 2 for both ends of the destination; always returns true.
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            SourceReg = DataStoreInStart?.LocalRegister?.ID ?? 1;
            DestReg = DataStoreOutStart?.LocalRegister?.ID ?? 2;
            LastReg = DataStoreOutEnd?.LocalRegister?.ID ?? 2;

            return true;
        }

        /// <summary>
        /// Links dataStore to each role whose register equals regNum; when DestReg equals LastReg,
        /// one store fills both output ends. Always returns true.
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if (SourceReg == regNum) DataStoreInStart = dataStore;
            if (DestReg == regNum) DataStoreOutStart = dataStore;
            if (LastReg == regNum) DataStoreOutEnd = dataStore;

            return true;
        }


        #region IMinFirmwareVersion
        public Version MinFirmwareVersion
        {
            get { return new Version("1.0.0"); }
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
            get { return new List<string>() { "Copy supported since 1.0" }; }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                // A new list holding every DXMPrefix value is built on each read.
                var listReturn = new List<FirmwareNotification.DXMPrefix>();
                listReturn.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                return listReturn;
            }
        }
        #endregion IMinFirmwareVersion
    }
}
