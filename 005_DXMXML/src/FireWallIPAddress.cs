using System;
using System.Net;
using System.ComponentModel;

namespace DXMXML
{
    public class FireWallIPAddress : INotifyPropertyChanged, IFileChanged
    {
        #region Constructor
        public FireWallIPAddress()
        {
            // Ensures _address is never null, even before Clear assigns it through the setter.
            _address = new IPAddress(0);
            Clear();
        }
        #endregion Constructor

        #region Methods
        public void Clear()
        {
            Address = new IPAddress(0);
            Flags = (int)FirewallFlags.Block;
        }
        #endregion Methods

        #region Properties

        private IPAddress _address;

        public IPAddress Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        public int Flags
        {
            get
            {
                return (int)_flags;
            }

            set
            {
                _flags = FirewallFlags.Block;
                // Any int that parses is kept even if it is not a defined FirewallFlags member;
                // otherwise the entry stays Block.
                if (Enum.TryParse(value.ToString(), out FirewallFlags result))
                {
                    _flags = result;
                }
                OnPropertyChanged("Flags");
                OnPropertyChanged("Pass");
            }
        }

        /// <summary>
        /// Concern ourselves only with address for simplicity since it does not make sense to have an IP Address of 0
        /// </summary>
        public bool InUse => !Address.Equals(new IPAddress(0));

        /// <summary>
        /// Represents whether or not incoming packets from this address pass the firewall.
        /// </summary>
        public bool Pass
        {
            // Only exactly Pass counts as passing; anything else is treated as blocked.
            get
            { return _flags == FirewallFlags.Pass; }
            set
            {
                if (value)
                {
                    _flags = FirewallFlags.Pass;
                }
                else
                {
                    _flags = FirewallFlags.Block;
                }
                OnPropertyChanged("Pass");
            }
        }


        private FirewallFlags _flags;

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
            OnFileChanged(null);
        }
        #endregion Properties


        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
    }
}
