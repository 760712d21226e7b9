/*
 * Holds one SMS recipient entry, keyed by a Threshold.EmailOptions value: a phone number, a
 * message and a display name. Each is checked when set and cut to a length cap. Every setter
 * raises PropertyChanged and then FileChanged, so an edit reaches both data bindings and file
 * listeners. The constructor reads the enum's Description into _defaultName before calling Clear,
 * because Clear and a blank Name both fall back to it. XMLName turns that default back into an
 * empty string. The firmware members report 1.0.0 and every DXMPrefix value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static DXMXML.FirmwareNotification;

namespace DXMXML
{
    public class SMSRecipient : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        string _recipient;
        string _message;
        private const int MAX_LENGTH = 160;

        public SMSRecipient(Threshold.EmailOptions recipient)
        {
            this.RecipientValue = recipient;
            // GetField returns null unless recipient is a named enum member, and the cast yields
            // null when no DescriptionAttribute is present. Either case throws here or on the next
            // line, so every EmailOptions value passed in needs that attribute.
            DescriptionAttribute desc = typeof(Threshold.EmailOptions).GetField(recipient.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            _defaultName = desc.Description;
            // Clear must run after _defaultName is assigned, because it sets Name to that default.
            this.Clear();
        }

        public Threshold.EmailOptions RecipientValue { get; private set; }

        public string SMSMessage
        {
            get
            {
                return _message;
            }
            set
            {
                // Null clears the message to empty. Any other value must pass the Standard
                // character check, or the setter throws before anything is stored.
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Illegal characters in sms message.");
                    }
                    var enc = DXMConfigUtilities.StringEncoding;
                    var bytes = enc.GetBytes(value);
                    // The text goes through StringEncoding to bytes and back, so the stored string
                    // is what that encoding yields. The cap then counts characters, not bytes: a
                    // 200-character message keeps its first 160.
                    _message = new string(enc.GetString(bytes).Take(MAX_LENGTH).ToArray());
                }
                else
                {
                    _message = string.Empty;
                }
                OnPropertyChanged("SMSMessage");
            }
        }

        const int MAX_PHONE_NUMBER = 15;
        public string SMSPhone
        {
            get
            {
                return _recipient;
            }
            set
            {
                if (value != null)
                {
                    // The check runs on the trimmed value, so spaces around the number are
                    // accepted and dropped before the 15-character cap.
                    if (!DXMConfigUtilities.IntegerNumericsOnly(value.Trim()))
                    {
                        throw new Exception("Illegal characters in sms recipient.");
                    }
                    var enc = DXMConfigUtilities.StringEncoding;
                    var bytes = enc.GetBytes(value.Trim());
                    _recipient = new string(enc.GetString(bytes).Take(MAX_PHONE_NUMBER).ToArray());
                }
                else
                {
                    _recipient = string.Empty;
                }
                OnPropertyChanged("SMSPhone");
            }
        }

        readonly string _defaultName;
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Null, empty or whitespace-only input restores _defaultName, so Name is never
                // left blank by this setter.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (!DXMConfigUtilities.LegalCharacters(value.Trim(), DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Invalid characters in name.");
                    }
                    var enc = DXMConfigUtilities.StringEncoding;
                    var bytes = enc.GetBytes(value.Trim());
                    _name = new string(enc.GetString(bytes).Take(MainFile.MAX_NAME_LENGTH).ToArray());
                }
                else
                {//Make sure we have the default name.
                    _name = _defaultName;
                }
                OnPropertyChanged("Name");
            }
        }

        public string XMLName
        {
            get
            {
                // A name the user typed that exactly matches the default text is also written as
                // empty, the same as if no name were set.
                if (this.Name == _defaultName)
                {//No name was set by the user.
                    return string.Empty;
                }
                return this.Name;
            }
        }

        public void Clear()
        {
            SMSPhone = "";
            SMSMessage = "";
            Name = _defaultName;
        }

        #region Implement IMinFirmwareVersion
        public Version MinFirmwareVersion => new Version(1, 0, 0);

        public Reason SourceOfConcern => Reason.Value;

        public List<string> Verbiage
        {
            get => new List<string>{ "SMS recipient supported since 1.0" };
        }

        public List<DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<DXMPrefix> ret = new List<DXMPrefix>();
                ret.AddRange(Enum.GetValues(typeof(DXMPrefix)) as DXMPrefix[]);
                return ret;
            }
        }
        #endregion

        #region implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            //Make sure to notify the system for any changed in the DeviceEntry
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Every property notification is followed by FileChanged with null event args, so any
            // setter marks the file as changed.
            this.OnFileChanged(null);
        }
        #endregion

        #region Implement IFileChanged
        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion
    }
}
