/*
 * Keeps the file_info metadata of a configuration file: file name, GUID, writing software and
 * version, time stamp, operating system, solution, device and notes. It moves this data between
 * the object and two generated XML schema models. The constructor fills each field from the
 * running process and the current clock. LoadElementsFromNewSchema or LoadElementsFromOldSchema
 * then overwrite fields with whatever usable values the first file_info element holds, and
 * AddElementsToSchema writes them back into the newer schema only. Most setters ignore blank or
 * unparseable input and keep the previous value, so a load is a merge over defaults rather than a
 * reset. Solution is static and therefore shared by all instances.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using LiquidXmlObjects.NGGatewayConfigSchema;
using LiquidXmlObjects.NGGatewayConfigSchemaR2;

namespace DXMXML
{
    public class FileInfo
    {
        /// <summary>
        /// Fixed element names of the file_info block; XMLInfo holds the names of the children of
        /// info.
        /// </summary>
        static public class XMLRoot
        {
            public static string RootElement
            {
                get { return "file_info"; }
            }

            public static string InfoElement
            {
                get { return "info"; }
            }

            public static string NotesElement
            {
                get { return "notes"; }
            }

            public static class XMLInfo
            {
                public static string Software
                {
                    get { return "software"; }
                }

                public static string Version
                {
                    get { return "version"; }
                }

                public static string Guid
                {
                    get { return "guid"; }
                }

                public static string Filename
                {
                    get { return "filename"; }
                }

                public static string Timestamp
                {
                    get { return "timestamp"; }
                }

                public static string OS
                {
                    get { return "os"; }
                }

                public static string OSVersion
                {
                    get { return "osversion"; }
                }

                public static string Solution
                {
                    get { return "solution"; }
                }

                public static string Device
                {
                    get { return "device"; }
                }

                public static string CRC
                {
                    get { return "crc"; }
                }
            }
        }

        private string _software;
        private Guid _guid;
        private string _filename;
        private string _osVersion;
        /// <summary>
        /// Static, so a solution set by one instance or by a load is seen by every FileInfo and
        /// carries over into new instances.
        /// </summary>
        static private string _solution;

        /// <summary>
        /// When appversion is given, it replaces both the name and the version taken from the entry
        /// assembly.
        /// </summary>
        public FileInfo(string fn = "WLConfig.xml", Tuple<string, Version> appversion = null, FirmwareNotification.DXMPrefix device = FirmwareNotification.DXMPrefix.DXM100)
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            Version v = assembly.GetName().Version;
            string s = assembly.GetName().Name;

            if(appversion != null)
            {
                s = appversion.Item1;
                v = appversion.Item2;
            }

            AppVersion = v;
            Software = s;

            // Each new instance gets a fresh GUID; a later load replaces it only if the file holds
            // one that parses.
            Guid = System.Guid.NewGuid().ToString();
            Filename = fn;
            TimeStampDateTime = System.DateTime.Now;
            OS = Environment.OSVersion.Platform;
            OSVersion = Environment.OSVersion.VersionString;

            // Fills the static Solution only when nothing has set it yet, so a solution loaded
            // earlier is kept when new instances are made.
            if(Solution == null)
            {
                Solution = "None";
            }

            Notes = "";
            Device = device;
        }

        /// <summary>
        /// Reads only the first file_info element; an empty list leaves every field as it was.
        /// Returns true in every case, but the Filename setter throws if the file's name has
        /// illegal characters, leaving fields set before that point already changed.
        /// </summary>
        public bool LoadElementsFromNewSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema.File_Infos.Count > 0)
            {
                LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm fi = xmlSchema.File_Infos[0];

                if (fi.Notes != null)
                {
                    // Notes that fail the character check become an empty string instead of
                    // rejecting the file, and a tab-indented progress message is reported.
                    if (DXMConfigUtilities.LegalCharacters(fi.Notes, DXMConfigUtilities.CharactersToCheck.Notes))
                    {
                        Notes = fi.Notes;

                        if (prog != null)
                        {
                            prog.Report("Loaded notes");
                        }
                    }
                    else
                    {
                        Notes = string.Empty;

                        if (prog != null)
                        {
                            prog.Report("\tIllegal characters in notes");
                        }
                    }
                }

                if (fi.Info != null)
                {
                    if (prog != null)
                    {
                        prog.Report("Parsing info");
                    }

                    LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm.InfoElm info = fi.Info;

                    // IsNullOrWhiteSpace already covers null, so a blank name just keeps the
                    // current Filename.
                    if ((info.Filename != null) && (!string.IsNullOrWhiteSpace(info.Filename)))
                    {
                        Filename = info.Filename;
                    }

                    Guid g = new Guid();

                    // The parsed value is reformatted with ToString, which gives the hyphenated D
                    // form the Guid setter requires; the setter still refuses System.Guid.Empty.
                    if ((info.Guid != null) && (!string.IsNullOrWhiteSpace(info.Guid)) && (System.Guid.TryParse(info.Guid, out g)))
                    {
                        Guid = g.ToString();
                    }

                    if ((info.Timestamp != null) && (!string.IsNullOrWhiteSpace(info.Timestamp)))
                    {
                        // The TimeStamp setter parses with the application output culture and
                        // keeps the old time if parsing fails.
                        TimeStamp = info.Timestamp;
                    }

                    // Enum.TryParse sets pid to the enum's default value on failure, so the branch
                    // below puts back Win32NT. For example, "Unix" parses to PlatformID.Unix,
                    // while "Linux" ends as Win32NT, as does a blank os.
                    PlatformID pid = PlatformID.Win32NT;

                    if ((info.Os != null) && (!string.IsNullOrWhiteSpace(info.Os)) && (!Enum.TryParse(info.Os, out pid)))
                    {
                        pid = PlatformID.Win32NT;
                    }

                    OS = pid;

                    if ((info.Osversion != null) && (!string.IsNullOrWhiteSpace(info.Osversion)))
                    {
                        OSVersion = info.Osversion;
                    }

                    // Unlike the other fields, a missing solution resets the shared static
                    // Solution to "None" for every instance.
                    if ((info.Solution != null) && (!string.IsNullOrWhiteSpace(info.Solution)))
                    {
                        Solution = info.Solution;
                    }
                    else
                    {
                        Solution = "None";
                    }

                    FirmwareNotification.DXMPrefix dxm = FirmwareNotification.DXMPrefix.DXM100;

                    // A device name that does not parse falls back to DXM100, except the exact
                    // string DXM100AG1, which maps to DXM100A1. A blank device also yields DXM100.
                    if ((info.Device != null) && (!string.IsNullOrWhiteSpace(info.Device)) && (!Enum.TryParse(info.Device, out dxm)))
                    {
                        if (info.Device == "DXM100AG1")
                        {
                            dxm = FirmwareNotification.DXMPrefix.DXM100A1;
                        }
                        else
                        {
                            dxm = FirmwareNotification.DXMPrefix.DXM100;
                        }
                    }

                    Device = dxm;
                }
            }

            return true;
        }

        /// <summary>
        /// Follows the same steps as LoadElementsFromNewSchema against the older schema model. The
        /// one difference is that notes sit inside info rather than directly under file_info.
        /// </summary>
        public bool LoadElementsFromOldSchema(LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm xmlSchema, IProgress<string> prog = null)
        {
            if (xmlSchema.File_Infos.Count > 0)
            {
                LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm.File_InfoElm fi = xmlSchema.File_Infos[0];

                // Both checks are needed because here the notes are a child of info, which may be
                // absent.
                if ((fi.Info != null) && (fi.Info.Notes != null))
                {
                    if (DXMConfigUtilities.LegalCharacters(fi.Info.Notes, DXMConfigUtilities.CharactersToCheck.Notes))
                    {
                        Notes = fi.Info.Notes;

                        if (prog != null)
                        {
                            prog.Report("Loaded notes");
                        }
                    }
                    else
                    {
                        Notes = string.Empty;

                        if (prog != null)
                        {
                            prog.Report("\tIllegal characters in notes");
                        }
                    }
                }

                if (fi.Info != null)
                {
                    if (prog != null)
                    {
                        prog.Report("Parsing info");
                    }

                    LiquidXmlObjects.NGGatewayConfigSchemaR2.Ns.ConfigurationElm.File_InfoElm.InfoElm info = fi.Info;

                    if ((info.Filename != null) && (!string.IsNullOrWhiteSpace(info.Filename)))
                    {
                        Filename = info.Filename;
                    }

                    Guid g = new Guid();

                    if ((info.Guid != null) && (!string.IsNullOrWhiteSpace(info.Guid)) && (System.Guid.TryParse(info.Guid, out g)))
                    {
                        Guid = g.ToString();
                    }

                    if ((info.Timestamp != null) && (!string.IsNullOrWhiteSpace(info.Timestamp)))
                    {
                        TimeStamp = info.Timestamp;
                    }

                    PlatformID pid = PlatformID.Win32NT;

                    if ((info.Os != null) && (!string.IsNullOrWhiteSpace(info.Os)) && (!Enum.TryParse(info.Os, out pid)))
                    {
                        pid = PlatformID.Win32NT;
                    }

                    OS = pid;

                    if ((info.Osversion != null) && (!string.IsNullOrWhiteSpace(info.Osversion)))
                    {
                        OSVersion = info.Osversion;
                    }

                    if ((info.Solution != null) && (!string.IsNullOrWhiteSpace(info.Solution)))
                    {
                        Solution = info.Solution;
                    }
                    else
                    {
                        Solution = "None";
                    }

                    FirmwareNotification.DXMPrefix dxm = FirmwareNotification.DXMPrefix.DXM100;

                    if ((info.Device != null) && (!string.IsNullOrWhiteSpace(info.Device)) && (!Enum.TryParse(info.Device, out dxm)))
                    {
                        if (info.Device == "DXM100AG1")
                        {
                            dxm = FirmwareNotification.DXMPrefix.DXM100A1;
                        }
                        else
                        {
                            dxm = FirmwareNotification.DXMPrefix.DXM100;
                        }
                    }

                    Device = dxm;
                }
            }

            return true;
        }

        /// <summary>
        /// Resets to process defaults with a new GUID and the current time. Notes and AppVersion
        /// are not touched, and because Solution is static, the "None" set here applies to every
        /// instance.
        /// </summary>
        public void Clear()
        {
            Filename = "";
            Guid = System.Guid.NewGuid().ToString();
            Software = "";
            TimeStampDateTime = System.DateTime.Now;
            OS = Environment.OSVersion.Platform;
            OSVersion = Environment.OSVersion.VersionString;
            Device = FirmwareNotification.DXMPrefix.DXM100;
            Solution = "None";
        }

        /// <summary>
        /// Always writes into the newer schema. Any existing first file_info element is replaced by
        /// a new one, so whatever else it held is dropped, while later entries in the list stay.
        /// Returns true in every case.
        /// </summary>
        public bool AddElementsToSchema(LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm xmlSchema)
        {
            if (xmlSchema.File_Infos.Count == 0)
            {
                xmlSchema.File_Infos.Add(new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm());
            }
            else
            {
                xmlSchema.File_Infos[0] = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm();
            }

            // Notes are set only when non-empty, so null or empty notes leave the element's notes
            // unset.
            if (!string.IsNullOrEmpty(Notes))
            {
                xmlSchema.File_Infos[0].Notes = Notes;
            }

            LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm fiElm = xmlSchema.File_Infos[0];
            LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm.InfoElm newInfo = new LiquidXmlObjects.NGGatewayConfigSchema.Ns.ConfigurationElm.File_InfoElm.InfoElm();

            newInfo.Filename = Filename;
            newInfo.Guid = Guid.ToString();
            newInfo.Software = Software;
            // The written time is the moment of saving, not TimeStampDateTime, in DateTime's
            // default ToString format for the current culture.
            newInfo.Timestamp = System.DateTime.Now.ToString();
            // Always four dot-separated parts, such as 1.4.2.0. A Version built from only a major
            // and minor part has Build and Revision of -1, which would be written as 1.4.-1.-1.
            newInfo.Version = AppVersion.Major.ToString() + '.' + AppVersion.Minor.ToString() + '.' + AppVersion.Build.ToString() + '.' + AppVersion.Revision.ToString();
            newInfo.Os = OS.ToString();
            newInfo.Osversion = OSVersion;
            // The "g" format writes the member name, such as DXM100A1, which the load methods
            // parse back with Enum.TryParse.
            newInfo.Device = Device.ToString("g");
            newInfo.Solution = Solution;

            fiElm.Info = newInfo;

            return true;
        }

        public FirmwareNotification.DXMPrefix Device { get; set; }

        public string Notes { get; set; }

        public PlatformID OS { get; private set; }

        public string OSVersion
        {
            get { return _osVersion; }
            // Blank values are ignored, so the last non-blank OS version is kept.
            private set { if (!string.IsNullOrWhiteSpace(value)) _osVersion = value; }
        }

        static public string Solution
        {
            get { return _solution; }
            set { if (!string.IsNullOrWhiteSpace(value)) _solution = value; }
        }

        public string Software
        {
            get { return _software; }
            // Rejects only the empty string; any other value, null included, replaces the stored
            // name.
            private set { if (value != "") _software = value; }
        }

        public Version AppVersion { get; private set; }

        public string Guid
        {
            // Always returned in the hyphenated D form: 8, 4, 4, 4 and 12 hex digits separated by
            // hyphens.
            get { return _guid.ToString("D", DXMConfigUtilities.ApplicationOutputCulture.NumberFormat); }
            set {
                Guid g = new Guid();
                // Accepts only the D form and refuses System.Guid.Empty; any other input is
                // ignored without an error, keeping the current GUID.
                if (System.Guid.TryParseExact(value, "D", out g) && (!g.Equals(System.Guid.Empty))) _guid = g;
            }
        }

        public string Filename
        {
            get { return _filename; }
            set
            {
                // Blank input is ignored; illegal characters throw instead of being stripped.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.FileName))
                    {
                        throw (new System.Exception("Filename contains invalid characters.  Alpha numerics only."));
                    }

                    byte[] fname = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    // The name goes to bytes through StringEncoding and back, then is cut to
                    // MainFile.MAX_NAME_LENGTH characters, so the stored name is what that
                    // encoding yields.
                    _filename = new string(DXMConfigUtilities.StringEncoding.GetString(fname).Take(MainFile.MAX_NAME_LENGTH).ToArray());
                }
            }
        }

        public string TimeStamp
        {
            get { return TimeStampDateTime.ToString(); }
            private set
            {
                DateTime d = new DateTime();
                // AssumeLocal treats a time without zone information as local time; a string that
                // does not parse leaves the previous time in place.
                if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeLocal, out d))
                {
                    TimeStampDateTime = d;
                }
            }
        }

        public DateTime TimeStampDateTime { get; private set; }
    }
}
