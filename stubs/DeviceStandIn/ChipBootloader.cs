// DeviceStandIn: a chip's bootloader on the bus behind the controller. Not the chip: it keeps its
// mode, its part number and the firmware blocks written to it in memory, and answers only from
// them. Frames come the way the code sends them over TCP, as hex digits (answered in hex digits),
// or as bytes: the bus frames F4 addr cmd lenLo lenHi data… chkLo chkHi at the boot address
// (ExtendedBannerBus: chip ID read, block write, block read) and the change-mode reset, which comes
// as the decimal text GregBusProto.TXMessage makes (command WriteConfig, data code reset, Data1 1 =
// bootloader mode, 0 = application). The boot frames are answered in bootloader mode only.
using System.Text;
using CommsLibNetX;
using BusCommand = CommsLibNetX.ExtendedBannerBus.Commands;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        static readonly bool _chipPlugged = Plug(s => s.BinaryHandlers.Add(s.Chip.Answer));

        public ChipBootloader Chip { get; } = new ChipBootloader();
    }

    public class ChipBootloader
    {
        /// <summary>
        /// What the chip ID read gives (Int32, low byte first).
        /// </summary>
        public int PartNumber { get; set; } = 187084;

        /// <summary>
        /// Bytes a block read gives for a block never written (0xFF each).
        /// </summary>
        public int BlockSize { get; set; } = 64;

        public bool InBootloader { get; set; }

        /// <summary>
        /// Firmware blocks by block number, as written.
        /// </summary>
        public Dictionary<ushort, byte[]> Blocks { get; } = new Dictionary<ushort, byte[]>();

        /// <summary>
        /// A BinaryHandler: the bytes used and the reply, or null while the buffer does not start
        /// with a whole frame of the chip's.
        /// </summary>
        public Tuple<int, byte[]> Answer(byte[] buffer)
        {
            if (buffer.Length >= 10 && buffer[0] == 'F' && buffer[1] == '4' && IsHex(buffer, 10))
            {
                byte[] header = Convert.FromHexString(Encoding.ASCII.GetString(buffer, 0, 10));
                int length = 2 * (7 + (header[3] | header[4] << 8));
                if (buffer.Length < length || !IsHex(buffer, length))
                    return null;
                byte[] reply = BusFrame(Convert.FromHexString(Encoding.ASCII.GetString(buffer, 0, length)));
                return reply == null ? null : Tuple.Create(length, Encoding.ASCII.GetBytes(Convert.ToHexString(reply)));
            }
            if (buffer.Length >= 5 && buffer[0] == ExtendedBannerBus.StartOfHeader)
            {
                int length = 7 + (buffer[3] | buffer[4] << 8);
                if (buffer.Length < length)
                    return null;
                byte[] reply = BusFrame(buffer.Take(length).ToArray());
                return reply == null ? null : Tuple.Create(length, reply);
            }
            if (buffer.All(b => b >= '0' && b <= '9'))
            {
                byte[] fields = GregBusFields(Encoding.ASCII.GetString(buffer), new List<byte>());
                if (fields == null || fields[0] != (byte)GregBusProto.Commands.WriteConfig || fields[1] != GregBusProto.GregBusResetDataCode)
                    return null;
                InBootloader = fields[2] == 0x01;
                return Tuple.Create(buffer.Length, Encoding.ASCII.GetBytes(Convert.ToHexString(fields)));
            }
            return null;
        }

        private byte[] BusFrame(byte[] frame)
        {
            if (frame[1] != ExtendedBannerBus.BootAddress)
                return null;
            // A frame with a bad checksum, or outside bootloader mode, is used up and not answered.
            if (!InBootloader || !Checksum(frame.Take(frame.Length - 2)).SequenceEqual(frame.Skip(frame.Length - 2)))
                return new byte[0];
            var data = frame.Skip(5).Take(frame.Length - 7).ToArray();
            var replyData = new List<byte>();
            switch ((BusCommand)frame[2])
            {
                case BusCommand.ReadChipID:
                    replyData.AddRange(BitConverter.GetBytes(PartNumber));
                    break;
                case BusCommand.WriteAppMem:
                    Blocks[(ushort)(data[0] | data[1] << 8)] = data.Skip(2).ToArray();
                    replyData.Add(0x00);
                    break;
                case BusCommand.ReadAppMem:
                    replyData.AddRange(data.Take(2));
                    replyData.AddRange(Blocks.GetValueOrDefault((ushort)(data[0] | data[1] << 8)) ?? Enumerable.Repeat((byte)0xFF, BlockSize).ToArray());
                    break;
                default:
                    return new byte[0];
            }
            var reply = new List<byte> { ExtendedBannerBus.StartOfHeader, frame[1], frame[2], (byte)replyData.Count, (byte)(replyData.Count >> 8) };
            reply.AddRange(replyData);
            reply.AddRange(Checksum(reply));
            return reply.ToArray();
        }

        /// <summary>
        /// The bus checksum: the 16-bit byte sum inverted, low byte first.
        /// </summary>
        private static byte[] Checksum(IEnumerable<byte> bytes)
        {
            ushort sum = 0;
            foreach (byte b in bytes)
                sum += b;
            return new[] { (byte)~sum, (byte)(~sum >> 8) };
        }

        /// <summary>
        /// The GregBus text (four fields and the XOR check, each printed "D2": two digits below
        /// 100, three above) read back into its five bytes; null when no split checks out.
        /// </summary>
        private static byte[] GregBusFields(string text, List<byte> fields)
        {
            if (fields.Count == 5)
                return text.Length == 0 && CRCHelper.Calc_GregBusXORVal(fields.Take(4).ToArray()) == fields[4] ? fields.ToArray() : null;
            for (int digits = 2; digits <= 3 && digits <= text.Length; digits++)
            {
                int value = int.Parse(text.Substring(0, digits));
                if ((digits == 3) != (value >= 100) || value > 255)
                    continue;
                byte[] found = GregBusFields(text.Substring(digits), new List<byte>(fields) { (byte)value });
                if (found != null)
                    return found;
            }
            return null;
        }

        private static bool IsHex(byte[] buffer, int count) => buffer.Take(count).All(b => Uri.IsHexDigit((char)b));
    }
}
