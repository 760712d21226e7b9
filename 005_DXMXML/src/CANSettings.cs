/*
 * Holds the CAN bus settings of a configuration and reports, through InUse, whether any of them
 * mark the bus as used. Baud and the bus version raise change notifications through NotifyBase.
 * ID, Priority, Length and Filter are plain auto-properties and raise none. The constructor calls
 * Clear, so a new instance starts at 250 baud, version 2.0B, a zero filter, and a null ID,
 * priority and length. The IMinFirmwareVersion members report a 2.0.0 firmware floor that applies
 * to every device prefix.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace DXMXML
{
    public class CanSettings : NotifyBase, IMinFirmwareVersion
    {
        /// <summary>
        /// The underlying values 0 and 1 are what the Version property reads and writes; the
        /// Description text is the display label.
        /// </summary>
        public enum CanBusVersion : int
        {
            [Description("Version 2.0A")]
            Ver0 = 0,

            [Description("Version 2.0B")]
            Ver1 = 1
        }

        private uint? _Baud;
        private CanBusVersion _CanBusVersionEnum;

        public CanSettings()
        {
            Clear();
        }

        #region Can settings that are based off modbus master idea.

        /// <summary>
        /// Baud or null (off)
        /// </summary>
        public uint? Baud
        {
            get { return _Baud; }
            set { _Baud = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// ID or null (off)
        /// </summary>
        public int? ID { get; set; }

        /// <summary>
        /// Version 1 or 0
        /// </summary>
        public int? Version
        {
            // Maps the enum to 0 or 1, so this getter never returns null even though the type is
            // nullable.
            get { return ((uint)CanBusVersionEnum != 0) ? 1 : 0; }
            set {
                // Only 0 and 1 are taken as given. Null or any other number, such as 5, falls
                // through to Ver1, the same value Clear uses.
                if ((value.HasValue) && ((value.Value == 1) || (value.Value == 0)))
                {
                    if (value.Value == 1)
                    {
                        CanBusVersionEnum = CanBusVersion.Ver1;
                    }
                    else
                    {
                        CanBusVersionEnum = CanBusVersion.Ver0;
                    }
                }
                else
                {
                    CanBusVersionEnum = CanBusVersion.Ver1;
                }
            }
        }

        /// <summary>
        /// CanBusVersionEnum
        /// </summary>
        public CanBusVersion CanBusVersionEnum
        {
            get { return _CanBusVersionEnum; }
            set { _CanBusVersionEnum = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Priority or null (off)
        /// </summary>
        public int? Priority { get; set; }

        /// <summary>
        /// Length or null (off)
        /// </summary>
        public int? Length { get; set; }

        /// <summary>
        /// Filter
        /// </summary>
        public uint Filter { get; set; }
        #endregion //Can settings that are based off modbus master idea.

        /// <summary>
        /// in use used to decide if can is used.
        /// </summary>
        public bool InUse
        {
            get
            {
                bool retVal = false;

                // Baud and the bus version are not considered. Only a nonzero Filter or a set ID,
                // Priority or Length makes this true, so a freshly cleared instance reports false.
                if ((Filter != 0) || ID.HasValue || (Priority.HasValue) || (Length.HasValue))
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        public void Clear()
        {
            // Setting through the properties rather than the fields raises PropertyChanged for
            // Baud and CanBusVersionEnum, and through NotifyBase also FileChanged.
            Baud = 250;
            Filter = 0;
            ID = null;
            CanBusVersionEnum = CanBusVersion.Ver1;
            Priority = null;
            Length = null;
        }

        // IMinFirmware impl
        public Version MinFirmwareVersion { get { return new Version("2.0.0"); } }

        public FirmwareNotification.Reason SourceOfConcern 
        { 
            get { return FirmwareNotification.Reason.Value; } 
        }

        public List<string> Verbiage
        {
            get { return new List<string>() { "Can settings supported since 2.0" }; }
        }
        /// <summary>
        /// List of compatible FW, currently every part number.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> compList = new List<FirmwareNotification.DXMPrefix>();

                // Enum.GetValues yields every DXMPrefix member, Unknown included, and a new list
                // is built on each read.
                compList.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);

                return compList;
            }
        }
    }
}
