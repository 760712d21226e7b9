using System;
using System.ComponentModel;
using System.Globalization;

namespace DXMXML
{
    /// <summary>
    /// A single entry into the Firewall's whitelist or blacklist based on XML specification
    /// </summary>
    public class FireWallEmailAddress : INotifyPropertyChanged, IFileChanged
    {
        #region Constructor
        public FireWallEmailAddress()
        {
            Clear();
        }
        #endregion Constructor

        #region Methods
        public void Clear()
        {
            Email = string.Empty;
            // Flags is reset to Block, so a cleared entry never passes.
            Flags = (int)FirewallFlags.Block;
        }
        #endregion Methods

        #region Properties
        private string _email;

        /// <summary>
        /// User-defined plain text as buffer data to be read using KeyPress's UTF8 StringEncoding.
        /// </summary>
        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                // No character, length or null check is applied here. InUse is false for both null
                // and empty.
                _email = value;
                OnPropertyChanged("Email");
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
                // The invariant format keeps the sign and digit form the same in every culture, so
                // negative values parse everywhere.
                if (Enum.TryParse(value.ToString(CultureInfo.InvariantCulture.NumberFormat), out FirewallFlags result))
                {
                    _flags = result;
                }
                OnPropertyChanged("Flags");
                OnPropertyChanged("Pass");
            }
        }

        /// <summary>
        /// Simple check if this is valid value for entry
        /// </summary>
        public bool InUse => !String.IsNullOrEmpty(_email);


        /// <summary>
        /// Represents whether or not incoming messages from this e-mail address pass the firewall.
        /// </summary>
        public bool Pass
        {
            // Only exactly Pass is true. The setter below replaces the whole flag value with Pass
            // or Block.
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

        #endregion Properties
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

        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
    }
}
