using DXMXML;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.ComponentModel;

namespace DXMXML
{
    public class EMailRecipient : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor
        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="recipient">The email recipient enumeration</param>
        public EMailRecipient(Threshold.EmailOptions recipient)
        {
            RecipientValue = recipient; // Read only
            // The recipient must be a named EmailOptions member that carries a
            // DescriptionAttribute. Otherwise GetField or att is null and the constructor throws
            // NullReferenceException.
            var attributes = typeof(Threshold.EmailOptions).GetField(recipient.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false); // Get the field attributes
            var att = attributes.FirstOrDefault() as DescriptionAttribute; // Get the first attribute
            Descriptor = att.Description; // Read only

            // Clear resets only the editable fields; RecipientValue and Descriptor keep the values
            // set above.
            Clear();
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Clear all data
        /// <para>This method is used when deserializing</para>
        /// <para>This method places the object in a state where it is ready to accept new signals</para>
        /// </summary>
        public void Clear()
        {
            // Message is cleared last, and its setter sets AddText to 0 again. Autogen and AddText
            // raise no PropertyChanged of their own.
            Name = "";
            Autogen = 0;
            Subject = "";
            AddText = 0;
            Message = "";
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// A simple enumerator for known e-mail recipients.
        /// <para>This is not used when serializing the object</para>
        /// </summary>
        public Threshold.EmailOptions RecipientValue { get; private set; }

        /// <summary>
        /// Get the string for each known e-mail recipient.
        /// <para>This is used in the UI in the Threshold configuration view.</para>
        /// <para>This is not used when serializing the object</para>
        /// </summary>
        public string Descriptor { get; private set; }

        /// <summary>
        /// This is the maximum address length using the KeyPress language.
        /// <para>There may be other limitations for the physical gateway and so on.</para>
        /// <para>KeyPress has a maximum string length of 100 and serializes to UTF8</para>
        /// </summary>
        public int MaxAddressLength
        {
            get { return _maxAddressLength; }
        }

        private string _name;

        /// <summary>
        /// The e-mail address that identifies this recipient with respect to the SMTP server
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != null)
                {
                    // The check runs before any assignment, so a rejected name leaves the previous
                    // name in place.
                    if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard) == false)
                    {
                        throw new Exception("Invalid characters in name.");
                    }

                    byte[] bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    // The round trip through StringEncoding drops whatever the encoding cannot
                    // carry. Take then counts characters, not bytes: a 75 character address keeps
                    // its first 60.
                    _name = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MaxAddressLength).ToArray());
                }
                else
                {
                    _name = String.Empty;
                }
                // Raised for null input too, which is stored as an empty string.
                OnPropertyChanged("Name");
            }
        }
        private int _autogen;

        /// <summary>
        /// Set to nonzero if the status email should be auto-generated.
        /// </summary>
        public int Autogen
        {
            get
            {
                return _autogen;
            }
            set
            {
                // Any positive value is stored as 1; zero and negatives are stored as 0. For
                // example 5 becomes 1 and -3 becomes 0.
                if (value > 0)
                {
                    _autogen = 1;
                }
                else
                {
                    _autogen = 0;
                }
            }
        }

        private string _subject;

        /// <summary>
        /// E-Mail recipient subject in device configuration
        /// </summary>
        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                if (value != null)
                {
                    if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard) == false)
                    {
                        throw new Exception("Illegal characters in e-mail subject line.");
                    }

                    byte[] bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    // Subject is capped at MAX_LENGTH characters (100), not at MaxAddressLength.
                    _subject = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MAX_LENGTH).ToArray());
                }
                else
                {
                    _subject = String.Empty;
                }
                OnPropertyChanged("Subject");
            }
        }

        private int _addText;

        /// <summary>
        /// Value to signal whether to transmit custom text as opposed to the entire log file with the e-mail
        /// </summary>
        public int AddText
        {
            get
            {
                return _addText;
            }
            set
            {
                if (value > 0)
                {
                    _addText = 1;
                }
                else
                {
                    _addText = 0;
                    // Turning AddText off also wipes the message. Turning it on keeps any existing
                    // message.
                    _message = "";
                }
            }
        }

        private string _message;

        /// <summary>
        /// Custom text to be sent in the body of the e-mail
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (value != null)
                {
                    if (DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard) == false)
                    {
                        throw new Exception("Illegal characters in e-mail message body.");
                    }

                    byte[] bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    // Same character check and 100 character cap as Subject.
                    _message = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MAX_LENGTH).ToArray());
                }
                else
                {
                    _message = String.Empty;
                }
                // AddText follows the message: nonempty gives 1, empty or null gives 0. Setting
                // Message after AddText overrides whatever AddText held.
                AddText = !String.IsNullOrEmpty(_message) ? 1 : 0;
                OnPropertyChanged("Message");
            }
        }
        #endregion Properties

        #region Member variables
        private const int MAX_LENGTH = 100;

        /// <summary>
        /// Addresses are capped at 60 characters, while Subject and Message use MAX_LENGTH.
        /// </summary>
        private int _maxAddressLength = 60; // This only applies to New DXM Configuration Scenarios and from a UI perspective
        #endregion Member variables

        #region INotifyPropertyChanged
        /// <summary>
        /// The event handler for changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells WPF that the value has been changed
        /// </summary>
        /// <param name="name">The name of the property that has changed</param>
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // FileChanged is raised with null EventArgs on every property change.
            OnFileChanged(null);
        }
        #endregion INotifyPropertyChanged


        #region IMinFirmwareVersion
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        public Version MinFirmwareVersion
        {
            get { return new Version("1.0.0"); }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get { return FirmwareNotification.Reason.Value; }
        }

        public List<string> Verbiage
        {
            get
            {
                return new List<string>()
                {
                    "E-mail recipient supported since 1.0",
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
