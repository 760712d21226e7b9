/*
 * Holds the tool's remembered choices as typed, user-scoped settings, each read and written
 * through ApplicationSettingsBase's indexer under its own property name. Default hands out one
 * synchronized instance. When no value has been saved, the text in DefaultSettingValue is
 * converted to the property's type.
 */
namespace DXMTool.Properties
{
    /// <summary>
    /// The tool's user settings: the last connection, device model and view choices, kept between runs in the
    /// user's own settings file (user.config) by Save().
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so calls from several threads are serialized; every
        /// caller shares this one object through Default.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string LastDXMModel
        {
            // The indexer key must match a property name exactly; a key unlike any property throws
            // SettingsPropertyNotFoundException.
            get { return (string)this["LastDXMModel"]; }
            set { this["LastDXMModel"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public int LastDXMSubtype
        {
            // The stored object is unboxed straight to int, which holds because the default "0" is
            // converted to int first.
            get { return (int)this["LastDXMSubtype"]; }
            set { this["LastDXMSubtype"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string LastCommPort
        {
            get { return (string)this["LastCommPort"]; }
            set { this["LastCommPort"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string LastIPAddress
        {
            get { return (string)this["LastIPAddress"]; }
            set { this["LastIPAddress"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string LastConnection
        {
            get { return (string)this["LastConnection"]; }
            set { this["LastConnection"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("0")]
        public ushort LastTCPPort
        {
            // The default "0" gives port 0 until a port is saved; ushort limits the value to
            // 0-65535.
            get { return (ushort)this["LastTCPPort"]; }
            set { this["LastTCPPort"] = value; }
        }

        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("False")]
        public bool LastShowAdvancedSettings
        {
            // The default "False" parses to false.
            get { return (bool)this["LastShowAdvancedSettings"]; }
            set { this["LastShowAdvancedSettings"] = value; }
        }
    }
}
