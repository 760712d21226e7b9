using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommsLibNetX;

namespace Protocols
{
    /// <summary>
    /// One Modbus RTU request to a multihop radio, on ModbusProto's framing and CRC (slave ID,
    /// function code, payload, CRC-16 low byte first). Slave IDs 1-247 address a radio directly.
    /// MasterPing (250) reaches the master through a one-byte ping address and MHAddress (251) a
    /// radio by its two-byte multihop address; DeviceAddress carries either, right after the slave
    /// ID, and a read reply carries it back in the same place (4 or 5 header bytes before the data
    /// instead of 3). As text (TCP) a frame travels as hex digits, two per byte.
    /// </summary>
    public class DX80MH_ModbusMessage : ModbusProto, ISynchronousComms
    {
        #region --- Constants and enumerations -----------------------------------------

        public const ushort MasterPing = 250;
        public const ushort MHAddress = 251;
        public const ushort Min_MasterPingAddress = 1;
        public const ushort Max_MasterPingAddress = 247;

        public enum Command : byte
        {
            ReadHoldingRegisters = (byte)ModbusProto.Commands.ReadHoldingRegs,
            WriteHoldingRegisters = (byte)ModbusProto.Commands.WriteHoldingRegs
        }

        #endregion

        #region --- Properties ---------------------------------------------------------

        /// <summary>
        /// Told 1 for each reply that arrives. Static, so set it only around one exchange.
        /// </summary>
        public static IProgress<int> Progress { get; set; }

        public ushort Address
        {
            get { return SlaveID; }
            set { SlaveID = Convert.ToByte(value); }
        }

        /// <summary>
        /// The ping address (MasterPing) or multihop address (MHAddress); unused for direct
        /// addresses.
        /// </summary>
        public ushort? DeviceAddress { get; set; }

        public Command TXCommandEnum
        {
            get { return (Command)TXCommand; }
            set { TXCommand = (int)value; }
        }

        public int TXStartRegister { get; set; }

        public int TXRegisterCount { get; set; }

        /// <summary>
        /// The bytes after the function code.
        /// </summary>
        public List<byte> TXPayload
        {
            get { return Payload; }
            set { Payload = value; }
        }

        /// <summary>
        /// Setting it replaces TXPayload with each word as a high, low byte pair.
        /// </summary>
        public List<ushort> TXPayload16Bit
        {
            get { return _txPayload16Bit; }
            set
            {
                _txPayload16Bit = value;
                Payload = value.SelectMany(x => new byte[] { (byte)(x >> 8), (byte)(x & 0xFF) }).ToList();
            }
        }

        /// <summary>
        /// Slave ID, the device address bytes for 250 and 251, function code, payload and the CRC
        /// that ModbusProto adds.
        /// </summary>
        public new List<byte> TXMessageBin
        {
            get
            {
                List<byte> frame = new List<byte>() { SlaveID };
                if (Address == MasterPing)
                {
                    frame.Add((byte)DeviceAddress.GetValueOrDefault());
                }
                else if (Address == MHAddress)
                {
                    frame.Add((byte)(DeviceAddress.GetValueOrDefault() >> 8));
                    frame.Add((byte)(DeviceAddress.GetValueOrDefault() & 0xFF));
                }
                frame.Add((byte)TXCommand);
                frame.AddRange(Payload);
                ModbusChecksum(frame);
                return frame;
            }
        }

        public new string TXMessage
        {
            get { return Convert.ToHexString(TXMessageBin.ToArray()); }
        }

        /// <summary>
        /// Reading gives the reply as hex digits; setting takes the reply in that form and fills
        /// RXMessageBin. Text that is not hex (a timeout marker) leaves RXMessageBin empty.
        /// </summary>
        public new string RXMessage
        {
            get { return base.RXMessage; }
            set
            {
                List<byte> bytes = new List<byte>();
                try
                {
                    bytes.AddRange(Convert.FromHexString((value ?? "").Trim()));
                }
                catch (FormatException)
                {
                    bytes.Clear();
                }
                RXMessageBin = bytes;
            }
        }

        /// <summary>
        /// A reply that arrives (Success) is counted on Progress.
        /// </summary>
        public new Comms.Errors RXStatus
        {
            get { return base.RXStatus; }
            set
            {
                base.RXStatus = value;
                if (value == Comms.Errors.Success)
                    Progress?.Report(1);
            }
        }

        #endregion

        private List<ushort> _txPayload16Bit;

        public DX80MH_ModbusMessage()
            : base(null)
        {
            _txPayload16Bit = new List<ushort>();
            RXMessageBin = new List<byte>();
        }
    }
}
