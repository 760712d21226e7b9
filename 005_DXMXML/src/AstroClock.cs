/*
 * Stores an astronomical clock setting made of latitude, longitude, a whole-hour UTC offset and a
 * daylight saving flag. Each value is kept in one typed field and exposed twice, as a string
 * property and as a typed property. The string setters parse with
 * DXMConfigUtilities.ApplicationOutputCulture and hand the result to the typed setters, which
 * range-check the value and notify. The string getters format with the invariant culture. Every
 * change notification is followed by FileChanged with null arguments, and the firmware members
 * report version 1.0.0 and every DXMPrefix value as compatible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using DXMXML;

namespace DXMXML
{
    /// <summary>
    /// Astro clock configuration
    /// </summary>
    public class AstroClock : INotifyPropertyChanged, IMinFirmwareVersion, IFileChanged
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public AstroClock()
        {
            // Clear runs through the public setters, so the starting values pass the same range
            // checks; no handlers can be attached yet, so these events reach no one.
            Clear();
        }
        /// <summary>
        /// Clear the values in the class
        /// </summary>
        public void Clear()
        {
            // Each assignment raises its own PropertyChanged and FileChanged events, so calling
            // Clear on a live object notifies subscribers several times. Zero lies inside both
            // coordinate ranges, so the position always resets to 0, 0.
            LatDouble = 0;
            LonDouble = 0;
            // 0.ToString() yields "0", which the Zone setter parses to UTCOffset.UTC.
            Zone = 0.ToString();
            DSTBool = false;
        }
        #endregion
        #region Properties - Astro Clock

        // latitude
        private double _lat;

        /// <summary>
        /// Latitude
        /// </summary>
        public string Lat
        {
            // Formats with the invariant culture while the setter parses with the application
            // output culture; where that culture uses a comma decimal separator, the text "45,5"
            // is stored as 45.5 and read back as "45.5".
            get => _lat.ToString(CultureInfo.InvariantCulture.NumberFormat);
            set
            {
                // Blank, whitespace or unparsable text is ignored without raising any
                // notification, so the previous latitude stays.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    double d = 0;
                    if (double.TryParse(value, NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out d))
                    {
                        // Goes through LatDouble so string and typed callers share one range check
                        // and one set of notifications.
                        LatDouble = d;
                    }
                }
            }
        }

        public double LatDouble
        {
            get => _lat;
            set
            {
                // Values outside -90 to 90 are dropped, so 91 keeps the previous latitude, but
                // both notifications still fire and bound views re-read the value that was kept.
                if (value <= 90 && value >= -90)
                {
                    _lat = value;
                }
                // The string view is notified too because both properties read the same field.
                OnPropertyChanged(nameof(Lat));
                OnPropertyChanged(nameof(LatDouble));
            }
        }

        // longitude
        private double _lon;

        /// <summary>
        /// Longitude
        /// </summary>
        public string Lon
        {
            get => _lon.ToString(CultureInfo.InvariantCulture.NumberFormat);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    double d = 0;
                    if (double.TryParse(value, NumberStyles.Float, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out d))
                    {
                        LonDouble = d;
                    }
                }
            }
        }
        public double LonDouble
        {
            get => _lon;
            set
            {
                // Longitude accepts -180 to 180 inclusive; anything else, such as 200, keeps the
                // previous value while still notifying.
                if (value <= 180 && value >= -180)
                {
                    _lon = value;
                }
                OnPropertyChanged(nameof(Lon));
                OnPropertyChanged(nameof(LonDouble));
            }
        }

        // zone
        private UTCOffset _zone;

        /// <summary>
        /// Timezone (UTCOffset)
        /// </summary>
        public string Zone
        {
            // Writes the enum's integer value, so UTCOffset.Eastern gives "-5".
            get => ((int)_zone).ToString(CultureInfo.InvariantCulture.NumberFormat);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int i = 0;

                    // The text must be an integer in the application output culture; that integer
                    // is turned back into invariant text so Enum.TryParse reads it as a number
                    // rather than as a member name.
                    if (int.TryParse(value, NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out i))
                    {
                        if (Enum.TryParse<UTCOffset>(i.ToString(CultureInfo.InvariantCulture.NumberFormat), out UTCOffset u))
                        {
                            ZoneEnum = u;
                        }
                    }
                }
                // Raised whether or not parsing succeeded; a successful parse also raises ZoneEnum
                // through that setter.
                OnPropertyChanged(nameof(Zone));
            }
        }

        public UTCOffset ZoneEnum
        {
            get => _zone;
            set
            {
                // Stores the value as given and notifies only ZoneEnum, not Zone.
                _zone = value;
                OnPropertyChanged(nameof(ZoneEnum));
            }
        }

        // dst
        private int _dst;

        /// <summary>
        /// Daylight saving time enabled
        /// </summary>
        public string DST
        {
            get => _dst.ToString(CultureInfo.InvariantCulture.NumberFormat);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int d = 0;

                    // Parses with the current culture, unlike the other string setters here, and
                    // collapses any positive number to 1 and zero or a negative number to 0, so
                    // "5" stores 1 and "-3" stores 0. Non-numeric text leaves the value unchanged
                    // but still notifies.
                    if (int.TryParse(value, out d))
                    {
                        if (d > 0)
                        {
                            _dst = 1;
                        }
                        else
                        {
                            _dst = 0;
                        }
                    }
                }
                OnPropertyChanged(nameof(DST));
                OnPropertyChanged(nameof(DSTBool));
            }
        }
        public bool DSTBool
        {
            get => _dst > 0;
            set
            {
                // Routes through the DST string setter, which already raises both notifications,
                // so each one is raised twice per assignment.
                DST = value ? "1" : "0";
                OnPropertyChanged(nameof(DST));
                OnPropertyChanged(nameof(DSTBool));
            }
        }

        #endregion
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every property notification is paired with FileChanged, so a single LatDouble assignment
        /// raises FileChanged twice, once for each name. Every caller here passes the name
        /// explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }
        #endregion

        #region IMinFirmwaveVersion Implementation

        /// <summary>
        /// The Version and the lists below are built anew on each read, so changing a returned list
        /// does not affect later reads.
        /// </summary>
        public Version MinFirmwareVersion => new Version("1.0.0");

        public FirmwareNotification.Reason SourceOfConcern => (FirmwareNotification.Reason.Value);

        public List<string> Verbiage => new List<string>()
        {
            "Astroclock supported since 1.0"
        };

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                List<FirmwareNotification.DXMPrefix> results = new List<FirmwareNotification.DXMPrefix>();
                // Adds every DXMPrefix value, so the feature is reported as compatible with all
                // part numbers.
                results.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                return results;
            }
        }

        #endregion

        #region IFileChanged Implementation

        public event EventHandler FileChanged;
        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        #endregion

        #region Enums

        /// <summary>
        /// Timezone offset from UTC in hours
        /// </summary>
        public enum UTCOffset : int
        {
            /// <summary>
            /// Each member's numeric value is its whole-hour offset from UTC, running from -12 to
            /// 13, and that number is what Zone returns; the Description attribute carries a
            /// readable label.
            /// </summary>
            [Description("Dateline Standard Time (UTC-12:00)")]
            Dateline = -12,
            [Description("Samoa Standard Time (UTC-11:00)")]
            Samoa = -11,
            [Description("Hawaiian Standard Time (UTC-10:00) Hawaii")]
            Hawaiian = -10,
            [Description("Alaskan Standard Time (UTC-09:00) Alaska")]
            Alaskan = -9,
            [Description("Pacific Standard Time (UTC-08:00) Pacific Time (US & Canada)")]
            Pacific = -8,
            [Description("Mountain Standard Time (UTC-07:00) Mountain Time (US & Canada)")]
            Mountain = -7,
            [Description("Central Standard Time (UTC-06:00) Central Time (US & Canada)")]
            CentralStandard = -6,
            [Description("Eastern Standard Time (UTC-05:00) Eastern Time (US & Canada)")]
            Eastern = -5,
            [Description("Atlantic Standard Time (UTC-04:00) Atlantic Time (Canada)")]
            Atlantic = -4,
            [Description("Greenland Standard Time (UTC-03:00)")]
            Greenland = -3,
            [Description("Mid-Atlantic Standard Time (UTC-02:00)")]
            Mid = -2,
            [Description("Cape Verde Standard Time (UTC-01:00)")]
            Cape = -1,
            [Description("UTC (UTC+00:00)")]
            UTC = 0,
            [Description("W. Europe Standard Time (UTC +01:00)")]
            WEurope = 1,
            [Description("Egypt Standard Time (UTC+02:00)")]
            Egypt = 2,
            [Description("Russian Standard Time (UTC+03:00)")]
            Russian = 3,
            [Description("Arabian Standard Time (UTC+04:00)")]
            Arabian = 4,
            [Description("Pakistan Standard Time (UTC+05:00)")]
            Pakistan = 5,
            [Description("Central Asia Standard Time (UTC+06:00)")]
            CentralAsia = 6,
            [Description("SE Asia Standard Time (UTC+07:00)")]
            SEAsia = 7,
            [Description("China/Taipei Standard Time (UTC+08:00)")]
            ChinaTaipei = 8,
            [Description("Tokyo Standard Time (UTC+09:00)")]
            Tokyo = 9,
            [Description("E. Australia Standard Time (UTC+10:00)")]
            Australia = 10,
            [Description("Central Pacific Standard Time (UTC+11:00)")]
            CentralPacific = 11,
            [Description("New Zealand Standard Time (UTC+12:00)")]
            NewZealand = 12,
            [Description("Tonga Standard Time (UTC+13:00)")]
            Tonga = 13
        }

        #endregion

    }
}
