/*
 * Builds and parses binary frames of a bus protocol that starts each frame with 0xF4, and sends
 * them through a Comms object shared by all instances. A transmit frame is kept in
 * _TXbinaryCommand and edited in place by the address, command and data properties. These pick
 * byte positions from CommandIndex or, for legacy frames, from LegacyCommandIndex, and
 * TXMessageBin appends a two-byte checksum. A reply is stored as bytes in _RXbinaryCommand, either
 * directly or from hex text, and the RX properties read it back using the same layout.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Linq;
using System.Threading;
using System.IO.Ports;

namespace CommsLibNetX
{
    public class ExtendedBannerBus : ISynchronousComms
    {
        /// <summary>
        /// Byte positions in a standard frame: header, address, command, a 16-bit data length
        /// stored low byte first, then data. The checksum follows the data.
        /// </summary>
        private enum CommandIndex
        {
            Header = 0x0,
            Address = 0x1,
            Command = 0x2,
            LengthLower = 0x3,
            LengthUpper = 0x4,
            DataStart = 0x5,
        };

        /// <summary>
        /// Legacy frames use a single length byte, so their data starts one position earlier, at 4.
        /// </summary>
        private enum LegacyCommandIndex
        {
            Header = 0x0,
            Address = 0x1,
            Command = 0x2,
            Length = 0x3,
            DataStart = 0x4,
        };

        /// <summary>
        /// Static, so all instances share the Comms object from the latest constructor call that
        /// names one.
        /// </summary>
        static Comms _commsIfc;
        /// <summary>
        /// The frame being built. The constructor puts StartOfHeader at index 0, and the checksum
        /// is not stored here; TXMessageBin only appends it on output.
        /// </summary>
        private List<byte> _TXbinaryCommand;
        /// <summary>
        /// Holds the last reply, from header through checksum; the RXMessage and RXMessageBin
        /// setters replace it as a whole.
        /// </summary>
        private List<byte> _RXbinaryCommand;

        public static readonly byte StartOfHeader = 0xF4;
        public static readonly byte StartAddressRange = 0x41;
        public static readonly byte EndAddressRange = 0x7A;
        public static readonly byte BootAddress = 0x40;
        public static readonly byte BroadcastAddress = 0x2A;

        /// <summary>
        /// Told of each reply as it arrives (1 a frame), for a long exchange of bus frames; set
        /// before the exchange and cleared after, like DXMMessage.ProgressReporter.
        /// </summary>
        public static IProgress<int> ProgressReporter { get; set; }

        /// <summary>
        /// A null curComms reuses the shared Comms and creates one only if none exists. The legacy
        /// flag is fixed here because LegacyCommand has a private setter, and it decides which
        /// layout every other accessor uses. Any connection type other than TCP maps to Serial.
        /// </summary>
        public ExtendedBannerBus(Comms curComms = null, bool useLegacyFormat = false)
        {
            if (curComms == null)
                _commsIfc ??= new Comms();
            else
                _commsIfc = curComms;
            _TXbinaryCommand = new List<byte>();
            _RXbinaryCommand = new List<byte>();
            MessageFormat = Comms.PacketFormat.Binary;
            ExpectsResponse = true;
            _TXbinaryCommand.Add(StartOfHeader);
            LegacyCommand = useLegacyFormat;

            if (_commsIfc.Connection == Comms.ConnectionType.TCP)
                Transport = "Ethernet";
            else
                Transport = "Serial";
        }

        public string Transport { get; set; }

        /// <summary>
        /// Members without a value count on from the one before, so WriteAppMem is 0x21, Ping is
        /// 0x3E and ReadFirmwareID is 0x40.
        /// </summary>
        public enum Commands : byte
        {
            ReadAppMem = 0x20,
            WriteAppMem,
            ReadAuxNVM,
            WriteAuxNVM,
            ReadAppCS,
            WriteAppCS,
            ReadChipID,
            ExitBootProgram = 0x2F,
            ReadModelInfo,
            WriteModelInfo,
            CopyFactoryPSFToUserPSF = 0x3A,
            CopyUserPSFToFactoryPSF,
            ReadUserPSF,
            WriteUserPSF,
            Ping,
            WritePassword,
            ReadFirmwareID,
            ReadFactoryTestFlags = 0x8C,
            ReadFactoryPSF,
            ReadDateCode,
            WriteFactoryTestFlags = 0xCC,
            WriteFactoryPSF,
            WriteDateCode,
            DiagMode = 0xDF,
            AppJumpToBootProg = 0xF4
        }

        private bool LegacyCommand { get; set; }

        /// <summary>
        /// Both layouts keep the address at index 1; the setter zero-pads the frame up to that
        /// position if needed.
        /// </summary>
        public byte TXAddress
        {
            get
            {
                if (!LegacyCommand)
                    return CommandGetter(CommandIndex.Address, true);
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Address, true);
            }
            set
            {
                if (!LegacyCommand)
                    CommandSetter(CommandIndex.Address, value);
                else
                    LegacyCommandSetter(LegacyCommandIndex.Address, value);
            }
        }

        /// <summary>
        /// The getter reads through CommandIndex in both modes, which is the same byte because the
        /// command sits at index 2 in both layouts.
        /// </summary>
        public byte TXCommandEnum
        {
            get
            {
                return CommandGetter(CommandIndex.Command, true);
            }
            set
            {
                if (!LegacyCommand)
                    CommandSetter(CommandIndex.Command, value);
                else
                    LegacyCommandSetter(LegacyCommandIndex.Command, value);
            }
        }

        /// <summary>
        /// Setting this goes through TXCommandEnum, so both names write the same byte.
        /// </summary>
        public byte TXCommand
        {
            get
            {
                if (!LegacyCommand)
                    return CommandGetter(CommandIndex.Command, true);
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Command, true);
            }
            set { TXCommandEnum = value; }
        }

        /// <summary>
        /// Standard frames combine the two length bytes; for example, LengthUpper 0x01 and
        /// LengthLower 0x2C give 300. Legacy frames return their single length byte, and missing
        /// bytes read as 0.
        /// </summary>
        public UInt16 TXDataLength
        {
            get
            {
                if(!LegacyCommand)
                    return (UInt16)((CommandGetter(CommandIndex.LengthUpper, true) << 8) | CommandGetter(CommandIndex.LengthLower, true));
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Length, true);
            }
            // This setter is private so that TXData keeps the length equal to the data it stores.
            // In the legacy layout only the low byte of the value is kept.
            private set 
            {
                if (!LegacyCommand)
                {
                    byte upper = Convert.ToByte((value & 0xFF00) >> 8);
                    byte lower = Convert.ToByte(value & 0x00FF);
                    CommandSetter(CommandIndex.LengthUpper, upper);
                    CommandSetter(CommandIndex.LengthLower, lower);
                }
                else
                {
                    LegacyCommandSetter(LegacyCommandIndex.Length, (byte)value);
                }
            }
        }

        public List<byte> TXData
        {
            get
            {
                List<byte> tmp = new List<byte>();

                // List.GetRange throws ArgumentException if the frame holds fewer bytes after the
                // data start than the stored length.
                if (TXDataLength > 0)
                {
                    int start = 0;
                    if(!LegacyCommand)
                        start = Convert.ToInt32(CommandIndex.DataStart);
                    else
                        start = Convert.ToInt32(LegacyCommandIndex.DataStart);
                    tmp.AddRange(_TXbinaryCommand.GetRange(start, Convert.ToInt32(TXDataLength)));
                }

                return tmp;
            }
            set
            {
                // Zeroing the length first pads the header out to the data start, so the
                // truncation below leaves exactly the header. A null value only sets the length to
                // 0.
                TXDataLength = 0;
                if (value != null)
                {
                    // Earlier data is dropped: the header is kept up to the layout's data start.
                    int start = !LegacyCommand ? Convert.ToInt32(CommandIndex.DataStart) : Convert.ToInt32(LegacyCommandIndex.DataStart);
                    if (_TXbinaryCommand.Count > start)
                    {
                        _TXbinaryCommand = _TXbinaryCommand.Take(start).ToList();
                    }

                    // At most 65535 bytes are kept, the largest count the two length bytes can
                    // hold. For example, 3 bytes give LengthLower 3 and LengthUpper 0.
                    int numBytesToAdd = value.Count >= 65535 ? 65535 : value.Count;
                    _TXbinaryCommand.AddRange(value.Take(numBytesToAdd));
                    TXDataLength = Convert.ToUInt16(numBytesToAdd);
                }
            }
        }

        public byte RXStartOfHeader
        {
            get { 
                if (!LegacyCommand)
                    return CommandGetter(CommandIndex.Header, false);
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Header, false);
            }
        }

        public byte RXAddress
        {
            get { 
                if (!LegacyCommand)
                    return CommandGetter(CommandIndex.Address, false);
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Address, false);
            }
        }

        public byte RXCommand
        {
            get {
                if (!LegacyCommand)
                    return CommandGetter(CommandIndex.Command, false);
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Command, false);
            }
        }

        public UInt16 RXDataLength
        {
            get 
            {
                if (!LegacyCommand)
                    return (UInt16)((CommandGetter(CommandIndex.LengthUpper, false) << 8) | CommandGetter(CommandIndex.LengthLower, false));
                else
                    return LegacyCommandGetter(LegacyCommandIndex.Length, false);
            }
        }

        public List<byte> RXData
        {
            get 
            {
                List<byte> tmp = new List<byte>();

                if (RXDataLength > 0)
                {
                    int start = 0;
                    if (!LegacyCommand)
                        start = Convert.ToInt32(CommandIndex.DataStart);
                    else
                        start = Convert.ToInt32(LegacyCommandIndex.DataStart);
                    tmp.AddRange(_RXbinaryCommand.GetRange(start, Convert.ToInt32(RXDataLength)));
                }

                return tmp;
            }
        }

        /// <summary>
        /// This is not read from the reply. It recomputes the checksum over every received byte
        /// except the last two, giving what those two bytes should hold. Three or fewer bytes give
        /// an empty list.
        /// </summary>
        public List<byte> RXChecksum
        {
            get 
            {
                List<byte> tmp = new List<byte>();
                if (_RXbinaryCommand.Count > 3)
                {
                    tmp = CalculateChecksum(_RXbinaryCommand.GetRange(0, _RXbinaryCommand.Count - 2));
                }
                return tmp;
            }
        }

        /// <summary>
        /// Returns uppercase hex, two digits per byte, of TXMessageBin with the checksum included,
        /// e.g. "F4413E00008CFE" for a ping to address 0x41.
        /// </summary>
        public string TXMessage
        {
            get 
            { 
                StringBuilder msg = new StringBuilder();
                foreach (byte theByte in TXMessageBin)
                {
                    msg.Append(theByte.ToString("X2"));
                }
                return msg.ToString();
            }
        }

        public List<byte> TXMessageBin
        {
            get 
            {
                List<byte> tmp = new List<byte>();

                //Do a little data check before we commit to checksum calc
                if(_TXbinaryCommand.Count <= Convert.ToInt32(CommandIndex.LengthUpper))
                {
                    // A frame without its length bytes gets them as zeros, so a header with only
                    // address and command still goes out as a full header with length 0. Reading
                    // this getter can therefore change _TXbinaryCommand.
                    TXDataLength = 0;
                }

                // Worked example: F4 41 3E 00 00 sums to 0x173, and the one's complement of that
                // gives checksum bytes 8C then FE.
                tmp.AddRange(_TXbinaryCommand);
                tmp.AddRange(CalculateChecksum(_TXbinaryCommand));

                return tmp;
            }
            // The given list becomes the frame itself. Because the getter appends a checksum to
            // whatever is stored, a list that already ends in one gets a second.
            set { _TXbinaryCommand = value; }
        }

        public bool ExpectsResponse { get; set; }

        public string RXMessage
        {
            get 
            {
                StringBuilder msg = new StringBuilder();
                foreach (byte theByte in _RXbinaryCommand)
                {
                    msg.Append(theByte.ToString("X2"));
                }
                return msg.ToString();
            }
            // Over TCP the reply arrives as hex digits (as TXMessage goes out); text that is not
            // hex (the timeout marker) leaves no reply bytes.
            set
            {
                // The old reply is dropped before parsing, so a failed parse leaves an empty
                // reply. Convert.FromHexString also rejects odd-length text. An empty or null
                // value parses to no bytes and still reports progress.
                _RXbinaryCommand = new List<byte>();
                try
                {
                    _RXbinaryCommand.AddRange(Convert.FromHexString((value ?? "").Trim()));
                    ProgressReporter?.Report(1);
                }
                catch (FormatException)
                {
                }
            }
        }

        public List<byte> RXMessageBin
        {
            // Returns the stored list itself, not a copy, so changes made by the caller alter the
            // reply.
            get { return _RXbinaryCommand; }
            set { _RXbinaryCommand = value; }
        }

        public bool LegacyMessage
        {
            get { return LegacyCommand; }
        }

        public Comms.Errors TXStatus
        {
            get;
            set;
        }

        public Comms.Errors RXStatus
        {
            get;
            set;
        }

        public Comms.PacketFormat MessageFormat { get; set; }

        public bool Send()
        {
            bool isSuccessful = false;

            return isSuccessful;
        }

        /// <summary>
        /// Configures the shared Comms for serial use with TimeoutPolicy.None. Because _commsIfc is
        /// static, this changes the connection for every instance.
        /// </summary>
        public void ConfigureComms(int lineSil, string commport, int retries, int baud, List<int> timeouts, Parity parity, CancellationToken token)
        {
            _commsIfc.ConfigureComms(Comms.TimeoutPolicy.None, lineSil, commport, Comms.ConnectionType.Serial, retries, baud, timeouts, parity, token);
        }

        /// <summary>
        /// Sends this frame alone through DXMTransmitRecSync with delayTime, and the result only
        /// reports whether the connection was set up. Unlike DXMProtocol.Send, none of these
        /// overloads dispose the connection afterwards.
        /// </summary>
        public bool Send(int delayTime = 25, int numMatches = 3)
        {
            bool isSuccessful = false;
            List<ISynchronousComms> myList = new List<ISynchronousComms>();
            myList.Add(this);

            if (Transport.Contains("Ethernet"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
            else if(Transport.Contains("Serial"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);

            if(isSuccessful)
            {
                _commsIfc.DXMTransmitRecSync(myList, delayTime);
            }
            return isSuccessful;
        }

        /// <summary>
        /// Hands the whole list to DXMTransmitRecSync in one call, with 2 as the delay argument.
        /// </summary>
        public bool Send(List<ISynchronousComms> msgs)
        {
            bool isSuccessful = false;

            if (Transport.Contains("Ethernet"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
            else if (Transport.Contains("Serial"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);

            if (isSuccessful)
            {
                _commsIfc.DXMTransmitRecSync(msgs, 2);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Works like the list overload above, but passes the caller's delayTime.
        /// </summary>
        public bool Send(List<ISynchronousComms> msgs, int delayTime, int numMatches = 3)
        {
            bool isSuccessful = false;

            if (Transport.Contains("Ethernet"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
            else if (Transport.Contains("Serial"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);

            if (isSuccessful)
            {
                _commsIfc.DXMTransmitRecSync(msgs, delayTime);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Grows the frame with zero bytes until cid is a valid index, then writes val there. For
        /// example, setting the address on a one-byte frame gives F4 followed by val.
        /// </summary>
        private void CommandSetter(CommandIndex cid, byte val)
        {
            while (_TXbinaryCommand.Count < Convert.ToInt32(cid) + 1)
            {
                _TXbinaryCommand.Add(0x00);
            }
            _TXbinaryCommand[Convert.ToInt32(cid)] = val;
        }

        /// <summary>
        /// Does the same as CommandSetter, but for positions in the legacy layout.
        /// </summary>
        private void LegacyCommandSetter(LegacyCommandIndex cid, byte val)
        {
            while (_TXbinaryCommand.Count < Convert.ToInt32(cid) + 1)
            {
                _TXbinaryCommand.Add(0x00);
            }
            _TXbinaryCommand[Convert.ToInt32(cid)] = val;
        }

        /// <summary>
        /// Reads from the transmit frame when UseTX is true and from the reply otherwise. A null
        /// list, or a position past its end, gives 0 rather than throwing.
        /// </summary>
        private byte CommandGetter(CommandIndex cid, bool UseTX = true)
        {
            byte value = 0;
            List<byte> list = UseTX ? _TXbinaryCommand : _RXbinaryCommand;

            if(list != null)
            {
                if(!(list.Count < Convert.ToInt32(cid) + 1))
                {
                    value = list[Convert.ToInt32(cid)];
                }
            }
            return value;
        }

        private byte LegacyCommandGetter(LegacyCommandIndex cid, bool UseTX = true)
        {
            byte value = 0;
            List<byte> list = UseTX ? _TXbinaryCommand : _RXbinaryCommand;

            if (list != null)
            {
                if (!(list.Count < Convert.ToInt32(cid) + 1))
                {
                    value = list[Convert.ToInt32(cid)];
                }
            }
            return value;
        }

        /// <summary>
        /// Adds every byte into a 16-bit sum that wraps past 0xFFFF. It then returns the one's
        /// complement of that sum, low byte first and high byte second.
        /// </summary>
        static private List<byte> CalculateChecksum(List<byte> message)
        {
            UInt16 tmp = 0;
            foreach (byte curByte in message)
            {
                tmp += curByte;
            }

            List<byte> lTmp = new List<byte>();

            lTmp.Add(Convert.ToByte(~tmp & 0xFF));
            lTmp.Add((byte)(~tmp >> 8));
            return lTmp;
        }

        /// <summary>
        /// Returns true only for at least five bytes whose last two match the checksum recomputed
        /// over the rest, compared low byte then high byte.
        /// </summary>
        static private bool ValidateChecksum(List<byte> message)
        {
            bool isValid = false;
            if(message.Count >= 5)
            {
                List<byte> chksumIn = CalculateChecksum(message.GetRange(0, message.Count - 2));
                if ((chksumIn != null) && (chksumIn.Count == 2))
                {
                    if (chksumIn[1] == message.Last() && chksumIn[0] == message[message.Count - 2])
                    {
                        isValid = true;
                    }
                }
            }
            return isValid;
        }
    }
}
