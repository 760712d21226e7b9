using DXMXML;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DXMXML
{
    /// <summary>
    /// A serial (UDP) console element used for debugging
    /// </summary>
    public class ConsoleEX : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor
        /// <summary>
        /// The default constructor
        /// </summary>
        public ConsoleEX()
        {
            // Clear runs before any handler can subscribe, so the change events it raises here
            // reach no one.
            Clear();
        }
        #endregion Constructor

        #region Methods
        /// <summary> Clear all data </summary>
        /// <remarks> This method is used when deserializing </remarks>
        public void Clear()
        {
            ConsoleElementPresent = false;
            UDPConsoleEnabled = false;
        }
        #endregion Methods

        #region Properties
        /// <summary> Hack to tell if the Console element is present in the XML file  </summary>
        public bool ConsoleElementPresent { get; set; }

        /// <summary>Sets whether or not to use the UDP console instead of the serial console.
        /// Can be 0 or nonzero</summary>
        public bool UDPConsoleEnabled
        {
            get
            {
                return _UDPConsoleEnabled;
            }
            set
            {
                _UDPConsoleEnabled = value;
                // Raises PropertyChanged and FileChanged on every assignment, even when the value
                // is unchanged.
                OnPropertyChanged("UDPConsoleEnabled");
            }
        }

        /// <summary>
        /// Determine whether the Console is configured to force the UDP console.
        /// </summary>
        /// <remarks> TL;DR, if UDP then true </remarks>
        public bool InUse
        {
            // Only UDPConsoleEnabled decides this; ConsoleElementPresent has no effect on it.
            get { return UDPConsoleEnabled; }
        }
        #endregion Properties

        #region Member Variables

        bool _UDPConsoleEnabled; // Can be 0 or nonzero

        /// <summary>
        /// The event handler for changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells WPF that the value has been changed
        /// </summary>
        /// <param name="name">The name of the property that has changed</param>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // FileChanged is raised with null EventArgs, so subscribers must not read the
            // argument.
            OnFileChanged(null);
        }
        #endregion


        #region IMinFirmwareVersion
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        public Version MinFirmwareVersion
        {
            get { return new Version("1.1.0"); }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get { return FirmwareNotification.Reason.Element; }
        }

        public List<string> Verbiage
        {
            get
            {
                return new List<string>()
                {
                    "Console EX supported since 2.0",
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
                // Every DXMPrefix value is listed, so new enum members become compatible
                // automatically. A new list is built on each call, so callers may change it
                // freely.
                Compatible.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return Compatible;
            }
        }
        #endregion IMinFirmwareVersion
    }
}
