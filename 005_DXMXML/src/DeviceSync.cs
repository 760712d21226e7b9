using System;
using System.Collections.Generic;

namespace DXMXML
{
    /// <summary>
    /// Reports firmware requirements only. SyncRollover changes raise no PropertyChanged or
    /// FileChanged event.
    /// </summary>
    public class DeviceSync : IMinFirmwareVersion
    {
        #region Constructor
        public DeviceSync()
        {
            Clear();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// This method is called after the object has been deserialized.
        /// <para>This method places the object in a state where it is ready to accept new command signals</para>
        /// </summary>
        public void Clear()
        {
            // Default rollover count. The setter stores any int as given, including zero or
            // negative values.
            SyncRollover = 100000000;
        }
        #endregion Methods

        #region Properties
        private int _syncRollover;

        public int SyncRollover
        {
            get { return _syncRollover; }
            set { _syncRollover = value; }
        }
        #endregion Properties

        #region IMinFirmwareVersion
        public Version MinFirmwareVersion
        {
            get { return new Version("1.0.0"); }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            // Reported as a value concern rather than an element concern, unlike ConsoleEX.
            get { return FirmwareNotification.Reason.Value; }
        }

        public List<string> Verbiage
        {
            get
            {
                return new List<string>()
                {
                    "Device sync supported since 1.0",
                };
            }
        }

        /// <summary>
        /// Your device may only suppot certain firmware parts based on its part number.
        /// <para>This attribute allows configuration code to know which firmware parts this configuration element can be applied to</para>
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> Compatible = new List<FirmwareNotification.DXMPrefix>();
                Compatible.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return Compatible;
            }
        }
        #endregion IMinFirmwareVersion

    }
}
