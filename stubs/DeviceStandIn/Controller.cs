// DeviceStandIn: the controller's text commands (CMD####body\r → RSP####payload\r), answered from
// the state the stand-in was given at start. Not the controller: only the commands the code sends.
// Payload fields are joined by '|' (Protocols.DXMMessage.FieldSeparator); a refused command gets
// ERR####name\r, the name one of Comms.DXMErrors. Registers live in memory, files in Folder
// (BOOT\ and iot/certs/ are its sub-folders). An admin password locks the file commands and the
// password commands until the unlock command gives it; a restart locks them again.
using System.Globalization;
using System.Text;
using CommsLibNetX;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        /// <summary>
        /// Eight characters, as the code reads it (ConnectGrVM takes 8 after "RSP####").
        /// </summary>
        public string FirmwareVersion { get; set; } = "01.02.03";
        public string Model { get; set; } = "DXM700";
        public string SerialNumber { get; set; } = "123456";

        /// <summary>
        /// How often the controller was told to restart.
        /// </summary>
        public int RebootCount { get; private set; }

        /// <summary>
        /// Sent after the firmware version; null sends the version alone.
        /// </summary>
        public string PartNumber { get; set; } = "20213456";
        public string DeviceIP { get; set; } = "127.0.0.1";
        public string DeviceSubnet { get; set; } = "255.0.0.0";
        public string DeviceGateway { get; set; } = "127.0.0.1";
        public string MAC { get; set; } = "02:00:00:00:00:01";
        public uint BaudRate { get; private set; } = 19200;
        public int ModbusServerID { get; private set; } = 1;
        public string WebBackboneMode { get; private set; } = "0";
        /// <summary>
        /// The radio inside the controller, numbered as Protocols.DXMMessage.RFType: 1 DX80, 2 multihop.
        /// </summary>
        public int RadioType { get; set; } = 1;
        public int RadioSLID { get; set; } = 1;
        public int J1939Address { get; set; } = 128;
        public ulong J1939Name { get; set; }
        public int[] J1939Traffic { get; } = new int[4];
        public int[] J1939Statistics { get; } = new int[4];

        /// <summary>
        /// The admin password; null when none is set.
        /// </summary>
        public string DevicePassword { get; private set; }
        public string LCDPassword { get; private set; }
        public string PushAuthentication { get; private set; }
        public string MQTTPassword { get; private set; }
        public string SMTPPassword { get; private set; }
        public bool Locked { get { return DevicePassword != null && !_unlocked; } }
        public bool ScheduleLoaded { get; private set; }

        /// <summary>
        /// Local registers by address; a float takes the address its chunk gives it.
        /// </summary>
        public Dictionary<int, uint> LocalRegisters { get; } = new Dictionary<int, uint>();

        /// <summary>
        /// Registers of the remote devices, by server ID and address; the I/O board's server ID
        /// reaches the board's own registers (Multihop) instead.
        /// </summary>
        public Dictionary<(int server, int address), ushort> RemoteRegisters { get; } = new Dictionary<(int, int), ushort>();

        private bool _unlocked;
        // Offset of the controller's clock from this machine's; null until the clock is set.
        private TimeSpan? _clockOffset;

        private const char Separator = '|';
        private const int FileLineLength = 512;

        // The one open file: its path, whether it is being written, binary (hexadecimal on the
        // wire), the announced length, and its text as the file lines carry it.
        private string _openPath;
        private bool _openWrite;
        private bool _openBinary;
        private int _openLength;
        private StringBuilder _openData;

        /// <summary>
        /// A refused command: the reply is ERR, the command number and this error name.
        /// </summary>
        public class Refused : Exception
        {
            public Refused(string name) : base(name) { }
        }

        private void InitController()
        {
            Commands[(int)DXMProtocol.Commands.GetFWVers] = body => PartNumber == null ? FirmwareVersion : FirmwareVersion + Separator + PartNumber;
            Commands[113] = body => Model;
            Commands[114] = body => SerialNumber;
            Commands[(int)DXMProtocol.Commands.Reboot] = body =>
            {
                // Answers first, then restarts: every open connection is dropped.
                RebootCount++;
                _unlocked = false;
                CloseFile();
                AfterReply = DropConnections;
                return "";
            };

            // Identity, network and settings
            Commands[102] = body => _clockOffset == null ? "" : (DateTime.Now + _clockOffset.Value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            Commands[104] = body => DeviceIP;
            Commands[105] = body => DeviceSubnet;
            Commands[106] = body => DeviceGateway;
            Commands[107] = body => MAC;
            Commands[120] = body =>
            {
                DevicePassword = null;
                LCDPassword = null;
                LocalRegisters.Clear();
                return "";
            };
            Commands[121] = body => { WebBackboneMode = body; return ""; };
            // The new rate takes effect at once, so the reply never reaches the old one.
            Commands[130] = body => { BaudRate = Number<uint>(body); return null; };
            Commands[140] = body => RadioType.ToString(CultureInfo.InvariantCulture);
            Commands[141] = body => RadioSLID.ToString(CultureInfo.InvariantCulture);
            Commands[142] = body => { RadioSLID = Number<int>(body); return ""; };
            Commands[202] = body =>
            {
                if (!File.Exists(PathOf("SchedConfig.xml")))
                    throw new Refused("NO_FILE");
                ScheduleLoaded = true;
                return "";
            };
            Commands[210] = body => SetClock(body, DateTime.Now);
            Commands[211] = body => SetClock(body, DateTime.UtcNow);

            // Registers: start, count, server ID, extended ID, timeout[, values]
            Commands[300] = body => ReadRegisters(Fields(body), (start, i) => LocalRegisters.GetValueOrDefault(start + i).ToString(CultureInfo.InvariantCulture), "0");
            Commands[301] = body => WriteRegisters(Fields(body), (start, i, value) => LocalRegisters[start + i] = Number<uint>(value));
            Commands[310] = body =>
            {
                List<string> f = Fields(body);
                int server = Number<int>(f.ElementAtOrDefault(2));
                return ReadRegisters(f, (start, i) => (server == Multihop.SlaveID ? Multihop[start + i] : RemoteRegisters.GetValueOrDefault((server, start + i))).ToString(CultureInfo.InvariantCulture), server.ToString(CultureInfo.InvariantCulture));
            };
            Commands[311] = body =>
            {
                List<string> f = Fields(body);
                int server = Number<int>(f.ElementAtOrDefault(2));
                return WriteRegisters(f, (start, i, value) =>
                {
                    if (server == Multihop.SlaveID)
                        Multihop.Write(start + i, Number<ushort>(value));
                    else
                        RemoteRegisters[(server, start + i)] = Number<ushort>(value);
                });
            };
            Commands[320] = body => ModbusServerID.ToString(CultureInfo.InvariantCulture);
            Commands[321] = body => { ModbusServerID = Number<int>(body); return ""; };

            // J1939 port
            Commands[330] = body => J1939Address.ToString(CultureInfo.InvariantCulture);
            Commands[331] = body => J1939Name.ToString("X", CultureInfo.InvariantCulture);
            Commands[332] = body => string.Join(Separator, J1939Traffic);
            Commands[333] = body => string.Join(Separator, J1939Statistics);
            Commands[334] = body =>
            {
                Array.Clear(J1939Traffic);
                Array.Clear(J1939Statistics);
                return "0";
            };

            // Credentials arrive as "55" and the value, Base64 where the code encodes them.
            Commands[440] = body => { PushAuthentication = FromBase64(Marked(body)); return ""; };
            Commands[441] = body => { MQTTPassword = Marked(body); return ""; };
            Commands[442] = body => { SMTPPassword = FromBase64(Marked(body)); return ""; };
            Commands[443] = body =>
            {
                Unlocked();
                string pass = Marked(body).TrimStart('+');
                LCDPassword = pass == "0" ? null : pass;
                return "";
            };
            Commands[444] = body =>
            {
                Unlocked();
                DevicePassword = FromBase64(Marked(body));
                _unlocked = false;
                return "";
            };
            Commands[445] = body =>
            {
                if (DevicePassword == null || FromBase64(body) != DevicePassword)
                    throw new Refused("PARAM_ERROR");
                _unlocked = true;
                return "";
            };
            Commands[446] = body =>
            {
                Unlocked();
                DevicePassword = null;
                return "";
            };
            Commands[(int)DXMProtocol.Commands.IsPasswdSet] = body => DevicePassword != null ? "1" : "0";

            // File system
            Commands[(int)DXMProtocol.Commands.OpenFile] = body => { Unlocked(); return OpenFile(Fields(body)); };
            Commands[(int)DXMProtocol.Commands.SendFile] = body => { Unlocked(); return FileLine(body.Split(Separator, 4).ToList()); };
            Commands[(int)DXMProtocol.Commands.CloseFile] = body => { Unlocked(); CloseFile(); return ""; };
            Commands[1004] = body =>
            {
                Unlocked();
                string path = PathOf(body);
                if (!File.Exists(path))
                    throw new Refused("NO_FILE");
                File.Delete(path);
                return "";
            };
            Commands[1005] = body =>
            {
                Unlocked();
                string path = PathOf(body);
                return File.Exists(path) || Directory.Exists(path) ? "1" : "0";
            };
            Commands[1006] = body => { Unlocked(); return string.Join("\r\n", Entries("").Select(e => e.Name).Append("EOL")); };
            Commands[1007] = body => { Unlocked(); return string.Join("\r\n", Entries(body).Select(EntryText).Append("EOL")); };
            // Block listing: entries to read from the second bank, then all entries of the folder.
            Commands[1008] = body => { Unlocked(); return "0" + Separator + Entries(body).Count.ToString(CultureInfo.InvariantCulture); };
            Commands[1009] = body => { Unlocked(); return Entry(Fields(body)).Name; };
            Commands[1010] = body => { Unlocked(); return EntryText(Entry(Fields(body))); };
            Commands[1011] = body =>
            {
                Unlocked();
                foreach (FileSystemInfo e in new DirectoryInfo(Folder).EnumerateFileSystemInfos())
                    if (e is DirectoryInfo d) d.Delete(true); else e.Delete();
                return "";
            };
            Commands[1012] = body =>
            {
                Unlocked();
                File.Delete(PathOf("http.log"));
                return "";
            };
        }

        private static List<string> Fields(string body)
        {
            return body.Length == 0 ? new List<string>() : body.Split(Separator).ToList();
        }

        private static T Number<T>(string text) where T : IParsable<T>
        {
            if (!T.TryParse(text, CultureInfo.InvariantCulture, out T value))
                throw new Refused("PARAM_ERROR");
            return value;
        }

        private static string Marked(string body)
        {
            if (!body.StartsWith("55"))
                throw new Refused("PARAM_ERROR");
            return body.Substring(2);
        }

        private static string FromBase64(string text)
        {
            try
            {
                return Encoding.ASCII.GetString(Convert.FromBase64String(text));
            }
            catch (FormatException)
            {
                throw new Refused("BAD_DATA");
            }
        }

        private void Unlocked()
        {
            if (Locked)
                throw new Refused("BAD_SEQUENCE");
        }

        private string SetClock(string body, DateTime now)
        {
            List<int> v = Fields(body).Select(Number<int>).ToList();
            if (v.Count != 6)
                throw new Refused("PARAM_ERROR");
            _clockOffset = new DateTime(v[0], v[1], v[2], v[3], v[4], v[5]) - now;
            return "";
        }

        private static string ReadRegisters(List<string> f, Func<int, int, string> value, string first)
        {
            int start = Number<int>(f.ElementAtOrDefault(0));
            int count = Number<int>(f.ElementAtOrDefault(1));
            if (count < 0 || count > 40 || start < 0 || start + count > 65536)
                throw new Refused("PARAM_ERROR");
            return string.Join(Separator, Enumerable.Range(0, count).Select(i => value(start, i)).Prepend(first));
        }

        private static string WriteRegisters(List<string> f, Action<int, int, string> store)
        {
            int start = Number<int>(f.ElementAtOrDefault(0));
            int count = Number<int>(f.ElementAtOrDefault(1));
            if (count < 0 || count > 40 || start < 0 || start + count > 65536 || f.Count != 5 + count)
                throw new Refused("PARAM_ERROR");
            for (int i = 0; i < count; i++)
                store(start, i, f[5 + i]);
            return "";
        }

        /// <summary>
        /// The path in Folder of a controller file name ("BOOT\NAME.HEX", "iot/certs/x"). A name
        /// that would leave the folder is refused.
        /// </summary>
        private string PathOf(string name)
        {
            string root = Path.GetFullPath(Folder).TrimEnd(Path.DirectorySeparatorChar);
            string full = Path.GetFullPath(Path.Combine(root, name.Replace('\\', '/').TrimStart('/')));
            if (full != root && !full.StartsWith(root + Path.DirectorySeparatorChar))
                throw new Refused("PARAM_ERROR");
            return full;
        }

        private List<FileSystemInfo> Entries(string folder)
        {
            string path = PathOf(folder);
            if (!Directory.Exists(path))
                throw new Refused("NO_FILE");
            return new DirectoryInfo(path).EnumerateFileSystemInfos().OrderBy(e => e.Name, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Entry number f[0] (from 1) of folder f[1].
        /// </summary>
        private FileSystemInfo Entry(List<string> f)
        {
            List<FileSystemInfo> entries = Entries(f.ElementAtOrDefault(1) ?? "");
            int index = Number<int>(f.ElementAtOrDefault(0));
            if (index < 1 || index > entries.Count)
                throw new Refused("PARAM_ERROR");
            return entries[index - 1];
        }

        /// <summary>
        /// Attributes, date and time in hexadecimal as a FAT directory entry holds them, and the name.
        /// </summary>
        private static string EntryText(FileSystemInfo e)
        {
            DateTime t = e.LastWriteTime;
            int date = ((t.Year - 1980) << 9) | (t.Month << 5) | t.Day;
            int time = (t.Hour << 11) | (t.Minute << 5) | (t.Second / 2);
            return string.Format(CultureInfo.InvariantCulture, "{0:X2},{1:X4},{2:X4},{3}", e is DirectoryInfo ? 0x10 : 0x20, date, time, e.Name);
        }

        /// <summary>
        /// name, direction (0 read, 1 write), length in characters, flags (2 = binary).
        /// </summary>
        private string OpenFile(List<string> f)
        {
            if (f.Count != 4)
                throw new Refused("PARAM_ERROR");
            if (_openPath != null)
                throw new Refused("FILE_ALREADY_OPEN");
            string path = PathOf(f[0]);
            int length = Number<int>(f[2]);
            bool binary = (Number<uint>(f[3]) & 2) != 0;
            if (f[1] == "0")
            {
                // A missing file opens with length 0, which the code takes as a failure.
                if (!File.Exists(path))
                    return "0";
                byte[] bytes = File.ReadAllBytes(path);
                _openData = new StringBuilder(binary ? Convert.ToHexString(bytes) : Encoding.Latin1.GetString(bytes).Replace('\r', (char)0x1E).Replace('\n', (char)0x1F));
                Open(path, false, binary, bytes.Length);
                return bytes.Length.ToString(CultureInfo.InvariantCulture);
            }
            if (f[1] != "1")
                throw new Refused("PARAM_ERROR");
            if (length <= 0)
                return "API_INVALID_FILESIZE";
            _openData = new StringBuilder();
            Open(path, true, binary, length);
            return "OK";
        }

        private void Open(string path, bool write, bool binary, int length)
        {
            _openPath = path;
            _openWrite = write;
            _openBinary = binary;
            _openLength = length;
        }

        /// <summary>
        /// Reading: line number → number, length, data (or EOF). Writing: length, CRC, line
        /// number, data → line number.
        /// </summary>
        private string FileLine(List<string> f)
        {
            if (_openPath == null)
                throw new Refused("BAD_SEQUENCE");
            if (!_openWrite)
            {
                int from = (Number<int>(f[0]) - 1) * FileLineLength;
                if (f.Count != 1 || from < 0)
                    throw new Refused("PARAM_ERROR");
                if (from >= _openData.Length)
                    return string.Join(Separator, f[0], "0", "EOF");
                string data = _openData.ToString(from, Math.Min(FileLineLength, _openData.Length - from));
                return string.Join(Separator, f[0], data.Length.ToString(CultureInfo.InvariantCulture), data);
            }
            if (f.Count != 4)
                throw new Refused("PARAM_ERROR");
            string text = f[3];
            byte[] bytes;
            try
            {
                bytes = _openBinary ? Convert.FromHexString(text) : Encoding.Latin1.GetBytes(text);
            }
            catch (FormatException)
            {
                throw new Refused("BAD_DATA");
            }
            if (text.Length != Number<int>(f[0]) || CRCHelper.Calc_CRC(bytes).ToString("X4", CultureInfo.InvariantCulture) != f[1])
                throw new Refused("BAD_DATA");
            if (Number<int>(f[2]) != _openData.Length / FileLineLength + 1 || _openData.Length + text.Length > _openLength)
                throw new Refused("BAD_SEQUENCE");
            _openData.Append(text);
            return f[2];
        }

        /// <summary>
        /// Ends the open transfer. A whole upload is written to the folder; a short one is dropped.
        /// </summary>
        private void CloseFile()
        {
            if (_openPath != null && _openWrite && _openData.Length == _openLength)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_openPath));
                string data = _openData.ToString();
                File.WriteAllBytes(_openPath, _openBinary ? Convert.FromHexString(data) : Encoding.Latin1.GetBytes(data.Replace((char)0x1E, '\r').Replace((char)0x1F, '\n')));
            }
            _openPath = null;
            _openData = null;
        }
    }
}
