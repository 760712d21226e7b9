// DeviceStandIn: a DX80 gateway behind the controller, reached with Modbus RTU frames (slave ID
// from its LCD EEPROM block 1 column 0, 1 at start), as bytes or, the way the code sends them over
// TCP, as hex digits (answered in hex digits). Not the gateway: it keeps its holding
// registers (16 a radio), the radios in its system, the parameters and I/O settings that extended
// control commands write and read, its EEPROM, its link table and site survey counts in memory,
// and answers only from them. Command and parameter numbers come from the DX80 enums.
using System.Text;
using DX80;
using Protocols;
using Command = Protocols.DX80ModbusMessage.Command;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        static readonly bool _gatewayPlugged = Plug(s =>
        {
            s.ModbusHandlers.Add(s.Gateway.Answer);
            s.BinaryHandlers.Add(s.Gateway.AnswerHex);
        });

        public DX80Gateway Gateway { get; } = new DX80Gateway();
    }

    public class DX80Gateway
    {
        /// <summary>
        /// Radios in the system: 0 is the gateway, 1–47 nodes. Registers 319–321 show them bit-packed.
        /// </summary>
        public HashSet<int> Radios { get; } = new HashSet<int> { 0 };

        /// <summary>
        /// Extended control values by radio, read code (0xA0 + point, 0xB1–0xB4) and parameter.
        /// </summary>
        public Dictionary<(int Radio, int Code, int Param), ushort> Parameters { get; } = new Dictionary<(int, int, int), ushort>();

        /// <summary>
        /// Links by source radio (0 the gateway) and link 1–8: destination byte and point.
        /// </summary>
        public Dictionary<(int Radio, int Link), (byte Device, byte Point)> Links { get; } = new Dictionary<(int, int), (byte, byte)>();

        /// <summary>
        /// Site survey counts per node, shown in registers 7 and 8 while that node is surveyed.
        /// </summary>
        public Dictionary<int, (byte Green, byte Yellow, byte Red, byte Missed)> SurveyCounts { get; } = new Dictionary<int, (byte, byte, byte, byte)>();

        public int SurveyNode { get; private set; }

        private readonly ushort[] _registers = new ushort[1024];
        private readonly Dictionary<(int, DX80Micro, byte), byte[]> _eeprom = new Dictionary<(int, DX80Micro, byte), byte[]>();
        private (byte Device, DX80Micro Micro, byte Block, byte Column) _lastRead;

        // LCD parameters that are the serial settings in LCD EEPROM block 1: server ID, baud, parity.
        private static readonly Dictionary<int, byte> LcdSerialColumns = new Dictionary<int, byte> { { 32, 0 }, { 33, 1 }, { 36, 5 } };

        public DX80Gateway()
        {
            EEPROM(0, DX80Micro.LCD, 1)[0] = 1;
            EEPROM(0, DX80Micro.LCD, 1)[1] = (byte)Device.DX80BaudRateToEEPROM[19200];
        }

        public byte SlaveID => EEPROM(0, DX80Micro.LCD, 1)[0];

        /// <summary>
        /// Holding register by its 1-based number.
        /// </summary>
        public ushort Register(int number)
        {
            int bitmap = number - (int)GatewaySpecialRegisters.BitPackedStatusBegin;
            if (bitmap >= 0 && bitmap < 3)
                return (ushort)Radios.Where(id => id / 16 == bitmap).Sum(id => 1 << (id % 16));
            return _registers[number - 1];
        }

        /// <summary>
        /// The 32 columns of an EEPROM block of a radio (0 the gateway, 100 on the wire).
        /// </summary>
        public byte[] EEPROM(int radio, DX80Micro micro, byte block)
        {
            if (!_eeprom.TryGetValue((radio, micro, block), out byte[] columns))
                _eeprom[(radio, micro, block)] = columns = new byte[32];
            return columns;
        }

        /// <summary>
        /// A frame written as hex digits: the whole buffer once it decodes to a CRC-good frame for
        /// this gateway, answered in hex digits.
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
        /// One frame at a time: each connection is served on its own task.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            lock (_registers)
                return AnswerFrame(frame);
        }

        private byte[] AnswerFrame(byte[] frame)
        {
            if (frame[0] != SlaveID)
                return null;
            var body = frame.Skip(2).Take(frame.Length - 4).ToArray();
            var reply = new List<byte> { frame[0], frame[1] };
            switch ((Command)frame[1])
            {
                case Command.ReadHoldingRegisters:
                    {
                        int start = body[0] << 8 | body[1], count = body[2] << 8 | body[3];
                        if (start + count > _registers.Length)
                            return Exception(frame, 2);
                        reply.Add((byte)(count * 2));
                        for (int reg = start + 1; reg <= start + count; reg++)
                        {
                            ushort value = Register(reg);
                            if (SurveyNode != 0 && (reg == 7 || reg == 8))
                            {
                                var counts = SurveyCounts.GetValueOrDefault(SurveyNode);
                                value = reg == 7 ? (ushort)(counts.Red << 8 | counts.Missed) : (ushort)(counts.Green << 8 | counts.Yellow);
                            }
                            reply.Add((byte)(value >> 8));
                            reply.Add((byte)value);
                        }
                        break;
                    }
                case Command.WriteMultipleRegisters:
                    {
                        int start = body[0] << 8 | body[1], count = body[2] << 8 | body[3];
                        if (start + count > _registers.Length || body.Length < 5 + count * 2)
                            return Exception(frame, 2);
                        for (int i = 0; i < count; i++)
                            _registers[start + i] = (ushort)(body[5 + 2 * i] << 8 | body[6 + 2 * i]);
                        for (int reg = start + 1; reg <= start + count; reg++)
                            if (reg % 16 == 15 && reg / 16 < 48)
                                ExtendedControl(reg / 16, _registers[reg - 1]);
                        reply.AddRange(body.Take(4));
                        break;
                    }
                case Command.DX80SystemConfiguration:
                    if (body.Length != 5 || body[1] != (byte)SystemControlReadSubcommand.ReadEEPROM)
                        return Exception(frame, 3);
                    _lastRead = (body[0], (DX80Micro)body[2], body[3], body[4]);
                    reply.AddRange(body);
                    break;
                case Command.DX80SystemControl:
                    if (body.Length != 6 || body[1] != (byte)SystemControlWriteSubcommand.WriteEEPROM)
                        return Exception(frame, 3);
                    if (Radios.Contains(RadioOf(body[0])) && body[4] < 32)
                        EEPROM(RadioOf(body[0]), (DX80Micro)body[2], body[3])[body[4]] = body[5];
                    reply.AddRange(body);
                    break;
                case Command.DX80SystemStatus:
                    {
                        // Byte 3 is the radio the last EEPROM read went to, 0 when it has no data.
                        bool known = _lastRead.Device != 0 && Radios.Contains(RadioOf(_lastRead.Device)) && _lastRead.Column < 32;
                        reply.Add(5);
                        reply.Add(known ? _lastRead.Device : (byte)0);
                        reply.Add((byte)_lastRead.Micro);
                        reply.Add(_lastRead.Block);
                        reply.Add(_lastRead.Column);
                        reply.Add(known ? EEPROM(RadioOf(_lastRead.Device), _lastRead.Micro, _lastRead.Block)[_lastRead.Column] : (byte)0);
                        break;
                    }
                case Command.ReadLinkData:
                    {
                        var link = Radios.Contains(RadioOf(body[0])) ? Links.GetValueOrDefault((RadioOf(body[0]), body[1])) : default;
                        reply.AddRange(new byte[] { body[0], body[1], link.Device, link.Point });
                        break;
                    }
                case Command.WriteLinkData:
                    if (Radios.Contains(RadioOf(body[0])))
                        Links[(RadioOf(body[0]), body[1])] = (body[2], body[3]);
                    reply.AddRange(body);
                    break;
                default:
                    return Exception(frame, 1);
            }
            return StandIn.AddCrc(reply);
        }

        private static int RadioOf(byte device) => device == (byte)LinkedRadio.gateway ? 0 : device;

        private static byte[] Exception(byte[] frame, byte code) => StandIn.AddCrc(new byte[] { frame[0], (byte)(frame[1] | 0x80), code });

        /// <summary>
        /// A command word written to radio n's control register (16n+15): the radio carries it out
        /// and echoes it in its status register (16n+7); values go through its data register (16n+16).
        /// A radio not in the system does nothing.
        /// </summary>
        private void ExtendedControl(int radio, ushort word)
        {
            if (!Radios.Contains(radio))
                return;
            var code = (ExtendedControlCodes)(word >> 8);
            int param = word & 0xFF;
            int data = radio * 16 + 16 - 1;
            switch (code)
            {
                case ExtendedControlCodes.RebootRadio:
                    break;
                case ExtendedControlCodes.ResetSystemParameters:
                    foreach (var key in Parameters.Keys.Where(k => k.Radio == radio && k.Code > (int)ExtendedControlCodes.ReadIOPointBase + 16).ToList())
                        Parameters.Remove(key);
                    break;
                case ExtendedControlCodes.ResetIOPoints:
                    foreach (var key in Parameters.Keys.Where(k => k.Radio == radio && k.Code <= (int)ExtendedControlCodes.ReadIOPointBase + 16).ToList())
                        Parameters.Remove(key);
                    break;
                case ExtendedControlCodes.ClearIOLinks:
                    Links.Clear();
                    break;
                case ExtendedControlCodes.SiteSurvey:
                    SurveyNode = param != 0 && Radios.Contains(param) ? param : 0;
                    break;
                default:
                    if ((byte)code < (byte)ExtendedControlCodes.WriteIOPointBase)
                        return;
                    // A write code and its read code differ by 0x20 (0x80 + point / 0xA0 + point, 0x91 / 0xB1 ...).
                    int readCode = (byte)code | 0x20;
                    bool isWrite = ((byte)code & 0x20) == 0;
                    byte[] lcd = EEPROM(radio, DX80Micro.LCD, 1);
                    bool serial = readCode == (int)ExtendedControlCodes.ReadGatewayLCDParameter && LcdSerialColumns.ContainsKey(param);
                    if (isWrite && serial)
                        lcd[LcdSerialColumns[param]] = (byte)_registers[data];
                    else if (isWrite)
                        Parameters[(radio, readCode, param)] = _registers[data];
                    else if (serial)
                        _registers[data] = lcd[LcdSerialColumns[param]];
                    else
                        _registers[data] = Parameters.GetValueOrDefault((radio, readCode, param));
                    break;
            }
            _registers[radio * 16 + 7 - 1] = word;
        }
    }
}
