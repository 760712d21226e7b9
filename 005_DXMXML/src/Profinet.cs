using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// The top element of the Profinet protocol's configuration information.
    /// </summary>
    public class Profinet : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        private bool _enabled;
        private int _flags;

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                this._enabled = value;
                // Through OnPropertyChanged this also raises FileChanged, so any change marks the
                // file for recompilation.
                this.OnPropertyChanged("Enabled");
            }
        }

        public int Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                // Stored as given. No bits are named or validated here.
                this._flags = value;
                this.OnPropertyChanged("Flags");
            }
        }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        public Profinet()
        {
            // Clear assigns defaults through the setters, so notifications fire during
            // construction, before anyone can subscribe.
            Clear();
        }

        /// <summary>
        /// Reset internal values
        /// </summary>
        public void Clear()
        {
            this.Enabled = false;
            this.Flags = 0;
        }

        /// <summary>
        /// This implements the IMinFirmware interface that lets consumers of this class know
        /// when and where this object is supported.
        /// </summary>
        public Version MinFirmwareVersion
        {
            get
            {
                // Profinet requires firmware 2.0.0, one minor version below MQTT's 2.1.0.
                return new Version("2.0.0");
            }
        }

        /// <summary>
        /// This is the reason why the MinFirmwareVersion is greater than 1.0.0.0.
        /// For the Profinet element this is value.
        /// </summary>
        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                // The reason reported here is Value, while the MQTT elements report Element.
                return FirmwareNotification.Reason.Value;
            }
        }

        /// <summary>
        /// Requirement of IFirmwareVersion
        /// </summary>
        public List<string> Verbiage
        {
            get
            {
                List<string> retVal = new List<string>();
                retVal.Add("Profinet supported since 2.0");
                return retVal;
            }
        }

        /// <summary>
        /// The exluded template entities must be cause for exclusion for the entire element
        /// in all cases.
        /// All DXM units are supported.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> retVal = new List<FirmwareNotification.DXMPrefix>();
                // Every DXMPrefix value is returned, so no part number is excluded. A new list is
                // built on each read.
                retVal.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return retVal;
            }
        }

        /// <summary>
        /// Required by INotifyPropertyChanged. This is the event handler for PropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Sends notification to properties requiring this information.
        /// </summary>
        /// <param name="name">Name of the calling member. This parameter is obtained by
        /// System.Runtime.CompilerServices.CallerMemberName. A developer should not have
        /// to supply a value.
        /// It must be a string instead of an Expression to prevent overhead impact upon
        /// Rephresh.
        /// </param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Because FileChanged follows PropertyChanged, every setter also marks the file
            // changed.
            this.OnFileChanged(null);
        }

        /// <summary>
        /// Required by IFileChanged. This is the event handler for FileChanged
        /// </summary>
        public event EventHandler? FileChanged;

        /// <summary>
        /// This is the method that Owners of this element should call to indicate
        /// the need for recompile the file.
        /// </summary>
        /// <param name="e">Unused by this object, but required by IFileChanged.</param>
        public void OnFileChanged(EventArgs? e)
        {
            this.FileChanged?.Invoke(this, e);
        }
    }
}
