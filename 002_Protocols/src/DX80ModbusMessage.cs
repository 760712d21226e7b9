using System;
using System.Collections.Generic;
using System.Linq;
using CommsLibNetX;

namespace Protocols
{
    /// <summary>
    /// One Modbus RTU request to a DX80 gateway, framed by ModbusProto (slave ID, function code,
    /// payload, CRC-16 low byte first). Besides read holding registers (3) and write multiple
    /// registers (16) the gateway takes its own function codes for system configuration, control
    /// and status and for link data. As text (TCP) a frame travels as hex digits, two per byte.
    /// </summary>
    public class DX80ModbusMessage : ModbusProto, ISynchronousComms
    {
        #region --- Enumerations -------------------------------------------------------

        /// <summary>
        /// The function code of the request. 0x41 and 0x42 are the system configuration and system
        /// control functions after which the gateway needs time before register traffic.
        /// </summary>
        public enum Command : byte
        {
            ReadHoldingRegisters = (byte)ModbusProto.Commands.ReadHoldingRegs,
            WriteMultipleRegisters = (byte)ModbusProto.Commands.WriteHoldingRegs,
            DX80SystemConfiguration = 0x41,
            DX80SystemControl = 0x42,
            DX80SystemStatus = 0x43,
            ReadLinkData = 0x44,
            WriteLinkData = 0x45
        }

        #endregion

        #region --- Properties ---------------------------------------------------------

        public int Address
        {
            get { return SlaveID; }
            set { SlaveID = Convert.ToByte(value); }
        }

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
        /// A read of a radio's status register (16n+7) through its data register (16n+16) that waits
        /// for an extended control command to be acknowledged.
        /// </summary>
        public bool IsDX80ExtendedControlMessage { get; private set; }

        /// <summary>
        /// The command word the status register holds once the radio has carried the command out.
        /// </summary>
        public ushort ExtendedControlAck { get; set; }

        /// <summary>
        /// The data register of an acknowledged extended control read: the tenth register of the
        /// reply when the first (the status register) equals ExtendedControlAck, else null.
        /// </summary>
        public ushort? ExtendedControlReadData
        {
            get
            {
                ushort? value = null;
                List<ushort> regs = ReplyRegisters();
                if (IsDX80ExtendedControlMessage && regs.Count >= 10 && regs[0] == ExtendedControlAck)
                    value = regs[9];
                return value;
            }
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

        #endregion

        private List<ushort> _txPayload16Bit;

        public DX80ModbusMessage(bool extendedControl)
            : base(null)
        {
            IsDX80ExtendedControlMessage = extendedControl;
            _txPayload16Bit = new List<ushort>();
            RXMessageBin = new List<byte>();
        }

        /// <summary>
        /// The registers of a read holding registers reply: slave, function, byte count, then the
        /// registers high byte first.
        /// </summary>
        private List<ushort> ReplyRegisters()
        {
            List<ushort> regs = new List<ushort>();
            List<byte> rx = RXMessageBin;
            if (rx != null && rx.Count >= 5 && rx[1] == (byte)Command.ReadHoldingRegisters && rx.Count >= 3 + rx[2])
            {
                for (int i = 3; i + 1 < 3 + rx[2]; i += 2)
                    regs.Add((ushort)(rx[i] << 8 | rx[i + 1]));
            }
            return regs;
        }
    }
}
