using DXMXML;
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace DXMXML
{
    /// <summary>
    /// Mail server responsible for sending messages from the device
    /// </summary>
    public class EMailServer : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor
        /// <summary>
        /// The constructor sets up collections and child classes
        /// </summary>
        public EMailServer()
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
            // Every setter below raises PropertyChanged and FileChanged, so a Clear fires one
            // notification per field.
            POP3Server = string.Empty;
            POP3Domain = string.Empty;
            POP3Password = string.Empty;
            POP3User = string.Empty;
            Port = 25;
            SMTPAuth = 0;
            SMTPDomainName = string.Empty;
            SMTPString = string.Empty;
            // The password setters ignore null, so Clear must pass an empty string to really reset
            // them.
            SMTPPassword = string.Empty;
            SMTPUser = string.Empty;
            Sysrep = 0;
            // Setting None already makes EmitEncryption false; the next line states it explicitly.
            // EncryptionAttributePresent is not reset here.
            EncryptionOption = Encryption.None;
            EmitEncryption = false;
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// The uint values are what the file stores. All stays defined so older files still parse,
        /// and Situational may appear together with All as 3.
        /// </summary>
        public enum Encryption : uint
        {
            None = 0u,
            [System.Obsolete] All = 1u, // Obsolete. Deserialization attribute exists to support this feature
            Situational = 2u, // Can be combined 2u|1u
        }

        Encryption _EncryptionOption;

        /// <summary>
        /// When encrypting, describes whether it should always be encrypted or if the DXM Provisioning system check is disabled should use encryption, or if encryption should not happen in any case
        /// </summary>
        /// <remarks> When this is set the emit encryption flag is also set. </remarks>
        public Encryption EncryptionOption
        {
            get  { return _EncryptionOption; }
            set
            {
                // Any option other than None marks the attribute for output; assigning None stops
                // it from being written.
                EmitEncryption = value != Encryption.None;
                _EncryptionOption = value;
                OnPropertyChanged("EncryptionOption");
                // Also raised for the two checkbox helpers so bound controls refresh together.
                OnPropertyChanged("NoEncryption");
                OnPropertyChanged("SituationalEncryption");
            }
        }

        /// <summary>
        /// Determines whether to emit the EMAIL encryption attribute
        /// </summary>
        public bool EmitEncryption { get; set; }

        /// <summary>
        /// Determines whether the EMAIL encryption attribute was found in the XML file
        /// </summary>
        public bool EncryptionAttributePresent { get; set; }

        /// <summary>
        /// Simplifies use in the user interface, when true sets the encryption option to none
        /// </summary>
        public bool NoEncryption
        {
            get
            {
                // While EmitEncryption is false, this reports true whatever option is stored.
                bool val = true;
                if (EmitEncryption)
                {
                    val = (_EncryptionOption == Encryption.None);
                }
                return val;
            }
            set
            {
                // no encryption does not exist in new devices as a bit. The value is just zero
                if (value)
                {
                    // Setting false leaves the option as it is, but the assignment below still
                    // turns on EmitEncryption.
                    _EncryptionOption = Encryption.None;
                }

                EmitEncryption = true;
                OnPropertyChanged("NoEncryption");
                OnPropertyChanged("SituationalEncryption");
            }
        }

        /// <summary>
        /// Simplifies use in the user interface, when true adds to the encryption option
        /// </summary>
        public bool SituationalEncryption
        {
            get
            {
                bool val = false;
                if (EmitEncryption)
                {
                    // HasFlag is true for Situational alone (2) and for the combined value 3.
                    val = _EncryptionOption.HasFlag(Encryption.Situational);
                }
                return val;
            }
            set
            {
                if (value)
                {
                    // Setting true replaces the whole option with Situational, dropping the All
                    // bit.
                    _EncryptionOption = Encryption.Situational;
                }
                EmitEncryption = true;
                OnPropertyChanged("SituationalEncryption");
                OnPropertyChanged("NoEncryption");
            }
        }

        private int _sysrep;

        /// <summary>
        /// Boolean that allows system reports, like threshold violations, to be sent to user via e-mail.
        /// <para>Value should be 0 or nonzero</para>
        /// </summary>
        public int Sysrep
        {
            get
            {
                return _sysrep;
            }
            set
            {
                // Stored as given; any nonzero value means enabled.
                _sysrep = value;
                OnPropertyChanged("Sysrep");
            }
        }

        private string _smtpPassword;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        /// <remarks>This is a confidential data field</remarks>
        public string SMTPPassword
        {
            get
            {
                return _smtpPassword;
            }
            set
            {
                // Null is ignored and raises no notification, so the previous password stays.
                if (value != null)
                {
                    _smtpPassword = value;
                    OnPropertyChanged("SMTPPassword");
                }
            }
        }

        /// <summary>
        /// Base64 encoded plain text as buffer data to be read using UTF8. It should then be decoded.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        /// <remarks>This is a confidential data field</remarks>
        public string SMTPPassword64
        {
            get
            {
                // ASCII encoding replaces non-ASCII characters with '?', so such passwords do not
                // survive a round trip. For example "abc" becomes "YWJj".
                return Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(_smtpPassword));
            }
            set
            {
                try
                {
                    // A plain password that happens to be valid Base64 is decoded rather than
                    // kept. A null value throws ArgumentNullException, which this catch does not
                    // handle.
                    _smtpPassword = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(value));
                }
                catch (FormatException) // Not base64 data, so keep the value as it is
                {
                    _smtpPassword = value;
                }
                // Raises the plain property name so bindings on SMTPPassword refresh.
                OnPropertyChanged("SMTPPassword");
            }
        }

        private string _pop3Pass;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        /// <remarks>This is a confidential data field</remarks>
        public string POP3Password
        {
            get
            {
                return _pop3Pass;
            }
            set
            {
                if (value != null)
                {
                    _pop3Pass = value;
                    OnPropertyChanged("POP3Password");
                }
            }
        }

        /// <summary>
        /// Base64 encoded plain text as buffer data to be read using UTF8. It should then be decoded.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        /// <remarks>This is a confidential data field</remarks>
        public string POP3Password64
        {
            get
            {
                return Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(_pop3Pass));
            }
            set
            {
                // There is no FormatException fallback here: input that is not Base64 throws, and
                // the stored password stays unchanged.
                _pop3Pass = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(value));
                OnPropertyChanged("POP3Password");
            }
        }

        private string _pop3User;
        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string POP3User
        {
            get
            {
                return _pop3User;
            }
            set
            {
                if (value != null)
                {
                    _pop3User = value;
                    OnPropertyChanged("POP3User");
                }
            }
        }

        private int _port;

        /// <summary> 16 - bit unsigned integer port in least significant byte first encoding </summary>
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                // Assume the port value is correct if it is between 0 and 65535 (Full range of a 16 bit unsigned integer)
                if (value >= 0 && value <= 65535)
                {
                    _port = value;
                }
                else
                {
                    // Port = 0 is correct and invalid. There is no manual value for resetting the port
                    _port = 0;
                }
                OnPropertyChanged("Port");
            }
        }

        private string _pop3Server;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string POP3Server
        {
            get
            {
                return _pop3Server;
            }
            set
            {
                if (value != null)
                {
                    _pop3Server = value;
                }
                else
                {
                    _pop3Server = String.Empty;
                }
                OnPropertyChanged("POP3Server");
            }
        }

        private string _pop3Domain;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string POP3Domain
        {
            get
            {
                return _pop3Domain;
            }
            set
            {
                if (value != null)
                {
                    _pop3Domain = value;
                }
                else
                {
                    _pop3Domain = String.Empty;
                }
                OnPropertyChanged("POP3Domain");
            }
        }

        private int _smtpAuth;

        /// <summary>
        /// Value to signal whether the SMTP (send server) information is enabled or disabled
        /// </summary>
        public int SMTPAuth
        {
            get
            {
                return _smtpAuth;
            }
            set
            {
                // Normalised to 1 or 0, the same as AddText in EMailRecipient.
                if ( value > 0 )
                {
                    _smtpAuth = 1;
                }
                else
                {
                    _smtpAuth = 0;
                }
                OnPropertyChanged("SMTPAuth");
            }
        }

        private string _smtpDomainName;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string SMTPDomainName
        {
            get
            {
                return _smtpDomainName;
            }
            set
            {
                if (value != null)
                {
                    _smtpDomainName = value;
                }
                else
                {
                    _smtpDomainName = String.Empty;
                }
                OnPropertyChanged("SMTPDomainName");
            }
        }

        private string _smtpString;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string SMTPString
        {
            get
            {
                return _smtpString;
            }
            set
            {
                // Whitespace-only input becomes empty. Longer text keeps its first 100 characters,
                // so a 130 character string is cut to 100.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    if (value.Length > 100)
                    {
                        _smtpString = value.Substring(0, 100);
                    }
                    else
                    {
                        _smtpString = value;
                    }
                }
                else
                {
                    _smtpString = String.Empty;
                }
                OnPropertyChanged("SMTPString");
            }
        }

        private string _smtpUser;

        /// <summary>
        /// User-defined plain text as buffer data to be read using UTF8.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string SMTPUser
        {
            get
            {
                return _smtpUser;
            }
            set
            {
             
                _smtpUser = value;
                OnPropertyChanged("SMTPUser");
            }
        }

        /// <summary>
        /// Base64 encoded plain text as buffer data to be read using UTF8. It should then be decoded.
        /// <para>This is a null-terminated (32 byte) buffer.</para>
        /// </summary>
        public string SMTPUserBase64
        {
            get
            {
                return Convert.ToBase64String(System.Text.ASCIIEncoding.ASCII.GetBytes(_smtpUser));
            }
            set
            {
                try
                {
                    // Same decode-or-keep rule as SMTPPassword64, and it notifies under the plain
                    // SMTPUser name.
                    _smtpUser = System.Text.ASCIIEncoding.ASCII.GetString(Convert.FromBase64String(value));
                }
                catch (FormatException) // Not base64 data, so keep the value as it is
                {
                    _smtpUser = value;
                }
                OnPropertyChanged("SMTPUser");
            }
        }
        #endregion Properties

        #region INotifyPropertyChanged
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

        #region IMinFirmwareVersion
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        public Version MinFirmwareVersion
        {
            get
            {
                Version ret = new Version("1.0.0");
                // Emitting the encryption attribute, or having read it from the file, raises the
                // requirement from 1.0.0 to 2.0.0.
                if(EmitEncryption || EncryptionAttributePresent)
                    ret =  new Version("2.0.0");

                return ret;
            }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get {
                FirmwareNotification.Reason ret = FirmwareNotification.Reason.Value;
                // Uses the same condition as MinFirmwareVersion, so the reason and the version
                // always agree.
                if (EmitEncryption || EncryptionAttributePresent)
                    ret = FirmwareNotification.Reason.Attribute;
                return ret;
            }
        }

        public List<string> Verbiage
        {
            get
            {
                List<string> ret = new List<string>();
                // The message text switches on the same two flags as the version.
                if (EmitEncryption == false && EncryptionAttributePresent == false)
                    ret.Add("Email server supported since 1.0");
                else
                    ret.Add("Email server encryption");
                return ret;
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
