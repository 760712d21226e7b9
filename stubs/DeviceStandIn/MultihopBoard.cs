// DeviceStandIn: a multihop radio with its I/O board behind the controller, reached with Modbus RTU
// frames at its slave ID (200 at start), through the master ping (250 + ping address, when it is
// the master) or by its multihop address (251 + address high, low); through the controller's remote
// register commands at its slave ID; and in AT mode with text. Not
// the board: it keeps its 1-based holding registers in memory (identity 4101-4123, restore request
// 4151-4154, name 4201-4209, firmware 4301-4320, remap 601-616, radio and network 6001-7999, the
// per-point input and output registers) and answers only from them. A read reply carries the
// device address bytes back after the slave ID; a write reply is the plain 8-byte echo.
using System.Text;
using CommsLibNetX;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        static readonly bool _multihopPlugged = Plug(s =>
        {
            s.ModbusHandlers.Add(s.Multihop.Answer);
            s.BinaryHandlers.Add(s.Multihop.AnswerHex);
            s.BinaryHandlers.Add(s.Multihop.AnswerAT);
        });

        public MultihopBoard Multihop { get; } = new MultihopBoard();
    }

    public class MultihopBoard
    {
        public const byte MasterPing = 250;
        public const byte MHAddress = 251;

        // Register blocks that a restore puts back to what the board held at start.
        private static readonly (int First, int Last)[] IORanges = { (1001, 4099), (4401, 5199), (11001, 11999) };
        private static readonly (int First, int Last)[] SystemRanges = { (601, 616), (5201, 5296) };
        private static readonly (int First, int Last)[] NetworkRanges = { (6001, 7999) };

        private readonly ushort[] _registers = new ushort[65536];
        private readonly ushort[] _factory;
        private readonly Dictionary<int, uint> _counters = new Dictionary<int, uint>();

        public byte SlaveID { get; set; } = 200;

        /// <summary>
        /// What a site survey hears: green, yellow, red and missed counts, put into 6452-6455 when a
        /// survey starts.
        /// </summary>
        public (ushort Green, ushort Yellow, ushort Red, ushort Misses) SurveyHears { get; set; } = (40, 8, 2, 1);

        public bool InATMode { get; private set; }
        public int AutoBootCount { get; private set; }
        public int RestoreCount { get; private set; }

        /// <summary>
        /// AT mode parameters by their two-letter command.
        /// </summary>
        public Dictionary<string, string> ATParameters { get; } = new Dictionary<string, string>() { { "ID", "200" }, { "WM", "0" } };

        public MultihopBoard()
        {
            SetString(4101, 4, "SN123456");
            SetString(4111, 3, "100001");
            SetString(4121, 3, "141226");
            SetString(4201, 9, "IO BOARD");
            SetString(4301, 3, "211001");
            SetString(4306, 3, "211002");
            SetString(4311, 3, "211003");
            SetString(4316, 3, "211004");
            SetString(4304, 2, "123");
            SetString(4309, 2, "104");
            SetString(4314, 2, "205");
            SetString(4319, 2, "306");
            this[6328] = 159;
            this[6401] = 1201;
            this[6402] = 1001;
            // A DeviceStandIn's I/O points start as a factory board: enabled with the switched
            // power voltage off.
            for (int io = 0; io < 16; io++)
            {
                this[io * 50 + 1001] = 1;
                this[io * 50 + 1006] = 0xFF;
                this[io * 50 + 2001] = 1;
            }
            _factory = (ushort[])_registers.Clone();
        }

        /// <summary>
        /// Holding register by its 1-based number.
        /// </summary>
        public ushort this[int register]
        {
            get { return _registers[register]; }
            set { _registers[register] = value; }
        }

        /// <summary>
        /// Two characters a register, the first in the low byte, zero padded.
        /// </summary>
        public void SetString(int register, int count, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            for (int i = 0; i < count; i++)
            {
                int lo = 2 * i < bytes.Length ? bytes[2 * i] : 0;
                int hi = 2 * i + 1 < bytes.Length ? bytes[2 * i + 1] : 0;
                this[register + i] = (ushort)(hi << 8 | lo);
            }
        }

        public string GetString(int register, int count)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < count; i++)
            {
                bytes.Add((byte)(this[register + i] & 0xFF));
                bytes.Add((byte)(this[register + i] >> 8));
            }
            return Encoding.ASCII.GetString(bytes.Where(b => b != 0).ToArray());
        }

        /// <summary>
        /// The count of the counter whose block starts at counterStart (3500, 3520...), as the last
        /// preset set it; a universal counter's count is its two registers at start + 1610.
        /// </summary>
        public uint CounterValue(int counterStart)
        {
            return _counters.GetValueOrDefault(counterStart);
        }

        public uint UniversalCounterValue(int inputStart)
        {
            return (uint)(this[inputStart + 1610] << 16 | this[inputStart + 1611]);
        }

        /// <summary>
        /// The header bytes before the function code when the frame is for this board, else 0.
        /// </summary>
        private int HeaderLength(byte[] frame)
        {
            if (frame[0] == SlaveID)
                return 1;
            if (frame[0] == MasterPing && frame.Length > 5 && this[6001] == 1 && (frame[1] == 0 || frame[1] == SlaveID))
                return 2;
            if (frame[0] == MHAddress && frame.Length > 6 && (frame[1] << 8 | frame[2]) == this[6401])
                return 3;
            return 0;
        }

        public byte[] Answer(byte[] frame)
        {
            int header = HeaderLength(frame);
            if (header == 0)
                return null;
            byte function = frame[header];
            byte[] body = frame.Skip(header + 1).Take(frame.Length - header - 3).ToArray();
            if (body.Length < 4)
                return null;
            int start = body[0] << 8 | body[1], count = body[2] << 8 | body[3];
            if (start + count > 65535)
                return StandIn.AddCrc(new byte[] { frame[0], (byte)(function | 0x80), 2 });
            switch (function)
            {
                case 3:
                    {
                        var reply = frame.Take(header + 1).ToList();
                        reply.Add((byte)(count * 2));
                        for (int reg = start + 1; reg <= start + count; reg++)
                        {
                            reply.Add((byte)(this[reg] >> 8));
                            reply.Add((byte)this[reg]);
                        }
                        return StandIn.AddCrc(reply);
                    }
                case 16:
                    {
                        for (int i = 0; i < count && 5 + 2 * i + 1 < body.Length; i++)
                            Write(start + 1 + i, (ushort)(body[5 + 2 * i] << 8 | body[5 + 2 * i + 1]));
                        var reply = new List<byte> { frame[0], function };
                        reply.AddRange(body.Take(4));
                        return StandIn.AddCrc(reply);
                    }
                default:
                    return StandIn.AddCrc(new byte[] { frame[0], (byte)(function | 0x80), 1 });
            }
        }

        /// <summary>
        /// One register written, and what the board does on it.
        /// </summary>
        public void Write(int register, ushort value)
        {
            ushort before = this[register];
            this[register] = value;
            // Counter N's preset: its value is taken from the two registers after, on a rise to 1.
            if (register >= 3503 && register <= 3563 && (register - 3503) % 20 == 0 && value == 1 && before == 0)
                _counters[register - 3] = (uint)(this[register + 1] << 16 | this[register + 2]);
            // Site survey: a start takes what the radio hears; the results stay after a stop.
            if (register == 6451 && value == 1 && before == 0)
            {
                this[6452] = SurveyHears.Green;
                this[6453] = SurveyHears.Yellow;
                this[6454] = SurveyHears.Red;
                this[6455] = SurveyHears.Misses;
            }
            // Restore request: {1, I/O, system, from serial} at 4151, carried out once the last of
            // the four is written.
            if (register == 4154 && this[4151] == 1)
            {
                if (this[4152] == 1)
                    Restore(IORanges);
                if (this[4153] == 1)
                    Restore(SystemRanges);
                if (this[4154] == 1)
                    Restore(NetworkRanges);
                RestoreCount++;
                for (int r = 4151; r <= 4154; r++)
                    this[r] = 0;
            }
        }

        private void Restore((int First, int Last)[] ranges)
        {
            foreach (var (first, last) in ranges)
                Array.Copy(_factory, first, _registers, first, last - first + 1);
            if (ranges == IORanges)
                _counters.Clear();
        }

        /// <summary>
        /// A frame written as hex digits (the code's text form on TCP): the whole buffer once it
        /// decodes to a CRC-good frame for this board, answered in hex digits.
        /// </summary>
        public Tuple<int, byte[]> AnswerHex(byte[] buffer)
        {
            if (buffer.Length < 8 || buffer.Length % 2 != 0 || !buffer.All(b => Uri.IsHexDigit((char)b)))
                return null;
            byte[] frame = Convert.FromHexString(Encoding.ASCII.GetString(buffer));
            byte[] reply = StandIn.CrcOk(frame) ? Answer(frame) : null;
            return reply == null ? null : Tuple.Create(buffer.Length, Encoding.ASCII.GetBytes(Convert.ToHexString(reply)));
        }

        /// <summary>
        /// AT mode: "+++" enters it; then "AT" + command + payload + CR. CN leaves, RM reboots
        /// into the boot settings (no answer), any other command with a payload sets that
        /// parameter and without one reads it.
        /// </summary>
        public Tuple<int, byte[]> AnswerAT(byte[] buffer)
        {
            string text = Encoding.ASCII.GetString(buffer);
            if (text.StartsWith("+++"))
            {
                InATMode = true;
                return Tuple.Create(3, Encoding.ASCII.GetBytes("OK\r"));
            }
            int end = text.IndexOf('\r');
            if (!InATMode || !text.StartsWith("AT") || end < 4)
                return null;
            string command = text.Substring(2, 2), payload = text.Substring(4, end - 4);
            string answer;
            if (command == "CN")
            {
                InATMode = false;
                answer = "OK";
            }
            else if (command == "RM")
            {
                InATMode = false;
                AutoBootCount++;
                answer = null;
            }
            else if (payload.Length > 0)
            {
                ATParameters[command] = payload;
                answer = "OK";
            }
            else
            {
                answer = ATParameters.TryGetValue(command, out string value) ? value : "ERROR";
            }
            return Tuple.Create(end + 1, answer == null ? new byte[0] : Encoding.ASCII.GetBytes(answer + "\r"));
        }
    }
}
