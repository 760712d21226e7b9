/*
 * Holds one phone-number entry of the firewall list, pairing a digits-only number with a pass or
 * block flag. Clear, run by the constructor, resets it to an empty blocked entry. Each setter
 * reports through OnPropertyChanged, which raises PropertyChanged and then FileChanged, so a
 * listener such as Firewall, which hooks FileChanged on added items, learns of edits.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace DXMXML
{
    public class FireWallPhoneNumber : INotifyPropertyChanged, IFileChanged
    {
        #region Constructor
        public FireWallPhoneNumber()
        {
            Clear();
        }
        #endregion Constructor

        #region Member Variables
        /// <summary>
        /// Longest number kept; a longer digit string is cut to its first 15 characters.
        /// </summary>
        static readonly int MAX_PHONE_DIGITS = 15;
        private string _phonenumber;
        private FirewallFlags _flags;
        #endregion Member Variables

        #region Methods
        public void Clear()
        {
            Flags = (int)FirewallFlags.Block;
            PhoneNumber = String.Empty;
        }
        #endregion Methods

        #region Properties
        public string PhoneNumber
        {
            get
            {
                return _phonenumber;
            }

            set
            {
                // The value must not be null, since ToCharArray is called on it directly.
                char[] chars = value.ToCharArray();
                Char[] allowedChars = Array.FindAll<char>(chars, (c => (Char.IsNumber(c))));
                // Only an all-digit string is stored, e.g. "5551234" is kept while "555-1234"
                // leaves the previous number in place; the change event fires either way.
                if (allowedChars.Length == chars.Length)
                {
                    _phonenumber = new string(value.Take(MAX_PHONE_DIGITS).ToArray());
                }
                OnPropertyChanged("PhoneNumber");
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
                // Block is the fallback, but TryParse on an integer's text succeeds for any
                // number, so even a value not named in FirewallFlags is kept as it is.
                _flags = FirewallFlags.Block;
                if (Enum.TryParse(value.ToString(), out FirewallFlags result))
                {
                    _flags = result;
                }
                OnPropertyChanged("Flags");
                // Pass is derived from _flags, so its listeners are told as well.
                OnPropertyChanged("Pass");
            }
        }

        /// <summary>
        /// A simpler way to set the pass flag because its value could also be zero for block
        /// </summary>
        public bool Pass
        {
            get
            { return _flags == FirewallFlags.Pass;}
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
                // Only Pass is announced here, though Flags reads the same field.
                OnPropertyChanged("Pass");
            }
        }

        /// <summary>
        /// An entry counts as used once it holds any number; Firewall.InUse counts these entries.
        /// </summary>
        public bool InUse => !String.IsNullOrEmpty(PhoneNumber);
        #endregion Properties

        #region INotifyPropertyChanged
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
        #endregion INotifyPropertyChanged


        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
    }
}
