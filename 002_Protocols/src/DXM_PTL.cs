/*
 * Builds and parses the ASCII frames of a pick-to-light protocol, framed by STX and ETX, with
 * comma-separated fields led by a sequence number and a command code. To send, the caller sets
 * TXCommand and the fields that command needs (the inherited light fields, the change list, or
 * Modbus values) and then reads TXMessage. To receive, a raw frame is assigned to RXMessage; its
 * setter checks the fields, copies them into the same properties and sets RXStatus, and reading
 * RXMessage renders them again without framing. ToString and ProcessRX both depend on those
 * statuses, and the binary forms are not supported.
 */
using System;
using System.Globalization;
using System.Linq;

using System.Text;
using System.Collections.Generic;
using CommsLibNetX;
using static CommsLibNetX.Comms;

namespace Protocols
{
    /// <summary>
    /// The inherited single-change fields serve as the first light record of a ChangeLightStatus
    /// frame and as the address fields of every other command, on both the send and the receive
    /// side.
    /// </summary>
    public class DXM_PTL : DXMPTL_ChangeStatus, ISynchronousComms
    {
        #region --- Enumerations -------------------------------------------------------  

        /// <summary>
        /// Written as decimal integers in the second field; parsing also accepts member names or
        /// any number, and an undefined number falls to the default branch of the RXMessage setter.
        /// </summary>
        public enum Command
        {
            None = 0,

            // Sent to Master
            ChangeLightStatus = 10,
            SensorChange = 20,
            ScanNotification = 21,
            Configure = 30,
            NetworkHealth = 31,

            // For Modbus chips
            ModbusWrite = 40,
            ModbusRead = 41
        }

        /// <summary>
        /// Sent as 1 to 3 in the last field of a Configure frame; None makes TXMessage drop the
        /// frame body.
        /// </summary>
        public enum ConfigureCommands
        {
            None = 0,

            TestMode,
            StartConfiguration,
            EndConfiguration
        }

        /// <summary>
        /// Parsed from the third field of SensorChange and Configure frames, where None is
        /// rejected.
        /// </summary>
        public enum UnsolictedAction
        {
            None = 0,
            
            SensorActive = 20,
            HealthPing = 21,
            ConfigSensorActivation = 22,
            HealthAlarm = 25
        }

        #endregion

        /// <summary>
        /// Fields from the fourth onward of the last NetworkHealth frame; replaced on each such
        /// frame and joined again by RXMessage.
        /// </summary>
        private List<string> networkHealth;
        private UnsolictedAction _unsolictedAction;
        private ConfigureCommands _configureCommands;

        #region --- Properties ---------------------------------------------------------

        /// <summary>
        /// ASCII STX, written at the start of each TXMessage and trimmed from both ends of received
        /// frames.
        /// </summary>
        public static char StartChar
        {
            get
            {
                return '\x02';

            }
        }

        /// <summary>
        /// ASCII ETX, closing each TXMessage, including the bodiless Configure case.
        /// </summary>
        public static char EndChar
        {
            get
            {
                return '\x03';
            }
        }

        #endregion

        /// <summary>
        /// The base constructor runs first, so JobNumber starts at 1 and Text at "0";
        /// ModbusRegisters stays null until assigned.
        /// </summary>
        public DXM_PTL()
        {
            this.SequenceNumber = 0;
            this.TXCommand = Command.None;
            this.RXCommand = Command.None;
            this.ChangeStatusCollection = new List<DXMPTL_ChangeStatus>();
            this.ExpectsResponse = false;
        }

        /// <summary>
        /// Prefers the outgoing frame while TXStatus is Success, then the rendered received frame
        /// while RXStatus is Success, and otherwise returns an empty string.
        /// </summary>
        public override string ToString()
        {
            if (TXStatus == Errors.Success)
            {
                return TXMessage;

            }
            else if (RXStatus == Errors.Success)
            {
                return RXMessage;
            }

            return string.Empty;
        }

        #region Modbus Commands

        /// <summary>
        /// Start register and count used by the Modbus frames; the Modbus branches of the RXMessage
        /// setter overwrite both.
        /// </summary>
        public ushort StartReg { get; set; } = 0;

        public ushort Qty { get; set; } = 0;

        #endregion

        #region ASCII

        public ushort SequenceNumber { get; set; }

        public Command TXCommand { get; set; }

        public Command RXCommand { get; set; }

        /// <summary>
        /// Must be set before reading a ModbusWrite TXMessage, whose loop reads it; a successful
        /// ModbusRead parse replaces it.
        /// </summary>
        public List<ushort> ModbusRegisters { get; set; }

        /// <summary>
        /// Count of light records written into a ChangeLightStatus frame, recomputed each time
        /// TXMessage is read.
        /// </summary>
        ushort MsgCount { get; set; }

        /// <summary>
        /// Returns the stored value only while TXCommand is Configure and None otherwise, so
        /// TXCommand has to be set before this is relied on.
        /// </summary>
        public ConfigureCommands ConfigureParameter
        {
            get
            {
                ConfigureCommands tmpReturn = ConfigureCommands.None;

                if(TXCommand == Command.Configure)
                {
                    tmpReturn = _configureCommands;
                }

               
                return tmpReturn;
            }
            set => _configureCommands = value;
        }

        public List<DXMPTL_ChangeStatus> ChangeStatusCollection { get; set; }

        /// <summary>
        /// Returns the stored action only while RXCommand is SensorChange; under any other command,
        /// Configure included, it reads None even after a Configure parse stored an action.
        /// </summary>
        public UnsolictedAction RXUnsolictedAction
        {
            get
            {
                UnsolictedAction tmpReturn = UnsolictedAction.None; 
                if(RXCommand == Command.SensorChange)
                {
                    tmpReturn =  _unsolictedAction;
                }

                return tmpReturn;
            }
            set => _unsolictedAction = value;
        }

        /// <summary>
        /// Rebuilt from the current properties on every read: STX, sequence number, command code, a
        /// body chosen by the command, then ETX.
        /// </summary>
        public string TXMessage
        {
            get
            {
                StringBuilder bld = new StringBuilder();
                bld.AppendFormat("{0}{1},{2},", StartChar, SequenceNumber, (int)this.TXCommand);

                switch (this.TXCommand)
                {
                    case Command.ChangeLightStatus:
                        // Counts this object's own record plus each list entry, so an empty or
                        // null list still sends 1.
                        MsgCount = 1;

                        if (ChangeStatusCollection != null)
                        {
                            MsgCount += (ushort)ChangeStatusCollection.Count;
                        }
                        else
                        {
                            MsgCount = 1;
                        }

                        bld.AppendFormat("{0},", MsgCount);

                        // The inherited record always goes first; with sequence 5 and one list
                        // entry the frame is STX, "5,10,2,", this record, a comma, the entry's
                        // record, then ETX.
                        bld.Append(GetStringRepresentation());

                        if (MsgCount > 0)
                        {
                            if (ChangeStatusCollection != null && ChangeStatusCollection.Count > 0)
                            {
                                foreach (var item in ChangeStatusCollection)
                                {
                                    bld.AppendFormat(",{0}", item.GetStringRepresentation());
                                }
                            }
                        }

                        break;
                    case Command.ModbusRead:
                        // The mux/channel slot is always 0 on send; PTL 7, start 100 and quantity
                        // 2 give "0,7,100,2".
                        bld.AppendFormat("0,{0},{1},{2}", PTLAddress, StartReg, Qty);
                        break;
                    case Command.ModbusWrite:
                        bld.AppendFormat("0,{0},{1},{2},", PTLAddress, StartReg, Qty);


                        // Values are comma-separated with no trailing comma, and how many are
                        // written comes from the list length, not from Qty.
                        for (int i = 0; i < ModbusRegisters.Count; i++)
                        {

                            bld.Append(ModbusRegisters[i].ToString(CultureInfo.InvariantCulture.NumberFormat));
                            if (i != ModbusRegisters.Count - 1)
                            {
                                bld.Append(",");
                            }

                        }

                        break;
                    case Command.Configure:
                        if (ConfigureParameter != ConfigureCommands.None)
                        {
                            // Same byte packing as in GetStringRepresentation, here zero-padded to
                            // four digits, with the light address padded to eight.
                            var MuxChannelAddress = BitConverter.ToUInt16(new byte[] { this.MuxBoardAddress, this.ChannelAddress });

                            bld.AppendFormat("{0},{1},{2}", MuxChannelAddress.ToString("D4", CultureInfo.InvariantCulture.NumberFormat), PTLAddress.ToString("D8", CultureInfo.InvariantCulture.NumberFormat), ((int)ConfigureParameter).ToString(CultureInfo.InvariantCulture.NumberFormat));
                        }
                        else
                        {
                            // Clearing also drops STX and the header, so without a parameter the
                            // frame is the ETX character alone.
                            bld.Clear();
                        }
                        break;
                    // Other commands, such as None, send only STX, the sequence number, the
                    // command code and a trailing comma before ETX.
                    default:

                        break;
                }

                bld.Append(EndChar);
                return bld.ToString();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Binary framing is not supported; both accessors throw.
        /// </summary>
        public List<byte> TXMessageBin
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool ExpectsResponse { get; set; }

        /// <summary>
        /// Set only by a successful SensorChange or Configure parse: the seventh field when present
        /// and numeric, otherwise 0.
        /// </summary>
        public uint RXSerialNumber { get; private set; } = 0;

        public string RXMessage
        {
            // Renders the last successfully parsed frame without STX and ETX; it stays empty when
            // RXCommand is None or RXStatus is not Success.
            get
            {
                StringBuilder bld = new StringBuilder();

                if (this.RXCommand != Command.None && this.RXStatus == Errors.Success)
                {
                    switch (this.RXCommand)
                    {
                        case Command.SensorChange:
                        case Command.Configure:
                            // The slot between job and address is always printed as 0.
                            ushort dup = 0;
                            // Placeholder 7 (channel) sits between 4 and 5, so mux 1, channel 2
                            // and PTL 42 print as "01020042", the same layout the setter splits.
                            // Field order as the setter reads it: action, job, dup, address, serial.
                            bld.AppendFormat("{0},{1},{3},{8},{2},{4}{7}{5},{6}", SequenceNumber.ToString(CultureInfo.InvariantCulture.NumberFormat), 
                                                                        ((int)this.RXCommand).ToString(CultureInfo.InvariantCulture.NumberFormat), 
                                                                        dup.ToString(CultureInfo.InvariantCulture.NumberFormat), 
                                                                        ((int)this.RXUnsolictedAction).ToString(CultureInfo.InvariantCulture.NumberFormat), 
                                                                        MuxBoardAddress.ToString("D2", CultureInfo.InvariantCulture.NumberFormat), 
                                                                        PTLAddress.ToString("D4", CultureInfo.InvariantCulture.NumberFormat),
                                                                        this.RXSerialNumber.ToString(CultureInfo.InvariantCulture.NumberFormat),
                                                                        ChannelAddress.ToString("D2", CultureInfo.InvariantCulture.NumberFormat),
                                                                        JobNumber.ToString(CultureInfo.InvariantCulture.NumberFormat));
                            break;
                        // Writes only the stored trailing fields, without sequence number or
                        // command code.
                        case Command.NetworkHealth:
                            if (this.networkHealth != null && this.networkHealth.Count > 0)
                            {
                                bld.Append(string.Join(",", this.networkHealth));
                            }
                            break;
                        case Command.ModbusRead:
                            if (ModbusRegisters != null && ModbusRegisters.Count >= 0)
                            {
                                ushort dup2 = 0;
                                // Rebuilds the combined mux/channel number that the setter split,
                                // using the same machine byte order.
                                dup2 = BitConverter.ToUInt16(new byte[] {MuxBoardAddress, ChannelAddress }, 0);
                                // The comma after Qty is always written, so a read holding no
                                // registers ends in a comma.
                                bld.AppendFormat("{0},{1},{2},{3},{4},{5},", this.SequenceNumber.ToString(CultureInfo.InvariantCulture.NumberFormat), ((int)this.RXCommand).ToString(CultureInfo.InvariantCulture.NumberFormat), dup2.ToString(CultureInfo.InvariantCulture.NumberFormat), this.PTLAddress.ToString(CultureInfo.InvariantCulture.NumberFormat), this.StartReg.ToString(CultureInfo.InvariantCulture.NumberFormat), this.Qty.ToString(CultureInfo.InvariantCulture.NumberFormat));

                                for (int i = 0; i < ModbusRegisters.Count; i++)
                                {
                                  
                                    bld.Append(ModbusRegisters[i].ToString(CultureInfo.InvariantCulture.NumberFormat));
                                    if (i != ModbusRegisters.Count - 1)
                                    {
                                        bld.Append(",");
                                    }

                                }
                            }
                            break;
                        case Command.ModbusWrite:
                            // Only the header is written, with 0 in the mux/channel slot; the
                            // register list merely gates output, and the ModbusWrite parse leaves
                            // it as it was.
                            if (ModbusRegisters != null && ModbusRegisters.Count > 0)
                            {
                                ushort dup2 = 0;
                                bld.AppendFormat("{0},{1},{2},{3},{4},{5}", this.SequenceNumber.ToString(CultureInfo.InvariantCulture.NumberFormat), ((int)this.RXCommand).ToString(CultureInfo.InvariantCulture.NumberFormat), dup2.ToString(CultureInfo.InvariantCulture.NumberFormat), this.PTLAddress.ToString(CultureInfo.InvariantCulture.NumberFormat), this.StartReg.ToString(CultureInfo.InvariantCulture.NumberFormat), Qty.ToString(CultureInfo.InvariantCulture.NumberFormat));
                            }
                            break;
                    }
                }

               

                return bld.ToString();
            }
            // Parses a received frame after trimming STX and ETX from both ends and splitting on
            // commas. Fewer than five fields, a sequence number that is not a ushort or a command
            // that does not parse gives BadData.
            set 
            {
                List<string> parsed = new List<string>(value.Trim(StartChar, EndChar).Split(','));

                ushort seqNumber = 0;
                Command command;

                uint address = 0;

                if(parsed.Count >= 5 )
                {
                    if(ushort.TryParse(parsed[0], out seqNumber) && Enum.TryParse(parsed[1], out command))
                    {
                        // Set before the switch so that any branch whose checks fail ends as
                        // BadData; each accepting branch overwrites it.
                        this.RXStatus = Errors.BadData;
                        switch (command)
                        {
                            case Command.SensorChange:
                            case Command.Configure:
                                ushort jobNumber = 0;
                                byte muxBoardAddress = 0;
                                byte channelAddress = 0;

                                UnsolictedAction action;

                                // The frame "3,20,20,12,0,01020042,9" yields action SensorActive,
                                // job 12, mux 1, channel 2, PTL 42 and serial 9.
                                if (Enum.TryParse(parsed[2], out action) && ushort.TryParse(parsed[3], out jobNumber) && action != UnsolictedAction.None)
                                {
                                    bool success = false;
                                    // With exactly five fields the address is the fifth; with
                                    // more, the fifth is passed over and the sixth is read.
                                    if (parsed.Count() == 5)
                                    {
                                        // Enhanced Addressing Byte
                                        if (parsed[4].Length >= 8)
                                        {
                                            // The first two characters are the mux board, the next
                                            // two the channel and the rest the light address; all
                                            // three have to parse.
                                            success = uint.TryParse(parsed[4].Substring(4).ToString(CultureInfo.InvariantCulture.NumberFormat), out address) && byte.TryParse(parsed[4].Substring(0, 2).ToString(CultureInfo.InvariantCulture.NumberFormat), out muxBoardAddress) && byte.TryParse(parsed[4].Substring(2, 2).ToString(CultureInfo.InvariantCulture.NumberFormat), out channelAddress);
                                        }
                                        else
                                        {
                                            // A shorter field is the light address alone, so mux
                                            // and channel become 0.
                                            success = uint.TryParse(parsed[4].ToString(CultureInfo.InvariantCulture.NumberFormat), out address);
                                        }
                                    }
                                    else if (parsed.Count() > 5)
                                    {
                                        if (parsed[5].Length >= 8)
                                        {
                                            success = uint.TryParse(parsed[5].Substring(4).ToString(CultureInfo.InvariantCulture.NumberFormat), out address) && byte.TryParse(parsed[5].Substring(0, 2).ToString(CultureInfo.InvariantCulture.NumberFormat), out muxBoardAddress) && byte.TryParse(parsed[5].Substring(2, 2).ToString(CultureInfo.InvariantCulture.NumberFormat), out channelAddress);
                                        }
                                        else
                                        {
                                            success = uint.TryParse(parsed[5].ToString(CultureInfo.InvariantCulture.NumberFormat), out address);
                                        }
                                    }

                                    // On failure no field is assigned, so values from an earlier
                                    // message stay in place and RXStatus stays BadData.
                                    if (success)
                                    {

                                        this.RXCommand = command;
                                        this.SequenceNumber = seqNumber;
                                        this.RXUnsolictedAction = action;
                                        this.PTLAddress = address;
                                        this.MuxBoardAddress = muxBoardAddress;
                                        this.ChannelAddress = channelAddress;
                                        this.RXStatus = Errors.Success;
                                        this.JobNumber = jobNumber;

                                        uint serialNumber = 0;

                                        if (parsed.Count() >= 7 && uint.TryParse(parsed[6], out serialNumber))
                                        {
                                            this.RXSerialNumber = serialNumber;
                                        }
                                        else this.RXSerialNumber = 0;

                                        // Leaves the switch with RXStatus Success and all fields
                                        // updated together.
                                        break;
                                    }
                                }

                                break;

                            // Accepted without checking the contents, given the five-field
                            // minimum; the third field is not kept.
                            case Command.NetworkHealth:
                                this.RXStatus = Errors.Success;
                                this.RXCommand = command;
                                // The sequence number is the first field, as in every frame. A
                                // non-numeric value becomes 0.
                                if (!ushort.TryParse(parsed[0].ToString(CultureInfo.InvariantCulture.NumberFormat), out seqNumber))
                                {
                                    seqNumber = 0;
                                }
                                this.SequenceNumber = seqNumber;

                                this.networkHealth = new List<string>();
                                // For "4,31,0,a,b" the stored fields are "a" and "b".
                                this.networkHealth.AddRange(parsed.Skip(3));

                                break;


                            // Needs exactly Qty register values after six header fields:
                            // "1,41,0,7,100,2,10,20" has eight fields and Qty 2 and fills
                            // registers 10 and 20.
                            case Command.ModbusRead:
                                ushort dupMuxChannelAddress = 0;
                                // These locals are scoped to the whole switch block and are reused
                                // by the ModbusWrite case; this Qty hides the property, hence
                                // this.Qty below.
                                int Qty = 0;
                                int StartRegister = 1;

                                if (parsed.Count >= 6 && ushort.TryParse(parsed[2].ToString(CultureInfo.InvariantCulture.NumberFormat), out dupMuxChannelAddress) && uint.TryParse(parsed[3].ToString(CultureInfo.InvariantCulture.NumberFormat), out address) && int.TryParse(parsed[4].ToString(CultureInfo.InvariantCulture.NumberFormat), out StartRegister) && int.TryParse(parsed[5].ToString(CultureInfo.InvariantCulture.NumberFormat), out Qty) && parsed.Count == Qty + 6)
                                {
                                    this.SequenceNumber = seqNumber;

                                    // A zero combined address leaves the earlier mux and channel
                                    // in place; otherwise, on a little-endian host, the low byte
                                    // becomes the mux.
                                    if (dupMuxChannelAddress != 0)
                                    {
                                        var muxChannelAddress = BitConverter.GetBytes(dupMuxChannelAddress);
                                        this.MuxBoardAddress = muxChannelAddress[0];
                                        this.ChannelAddress = muxChannelAddress[1];
                                    }

                                    this.RXCommand = command;
                                    this.PTLAddress = address;
                                    // Both values are cast to ushort without a range check.
                                    this.Qty = (ushort)Qty;
                                    this.StartReg = (ushort)StartRegister;

                                    ModbusRegisters = new List<ushort>();
                                    RXStatus = Errors.Success;
                                    foreach (var item in parsed.Skip(6).ToList())
                                    {
                                        ushort reg = 0;
                                        if(ushort.TryParse(item.ToString(CultureInfo.InvariantCulture.NumberFormat), out reg))
                                        {
                                            ModbusRegisters.Add(reg);
                                        }
                                        else
                                        {
                                            // The header fields are already stored at this point,
                                            // so a non-numeric register leaves them updated, with
                                            // an empty list and BadData.
                                            ModbusRegisters.Clear();
                                            RXStatus = Errors.BadData;
                                            return;
                                        }
                                    }
                                }

                                break;

                            case Command.ModbusWrite:
                                // Same header checks as a read, without the count match; fields
                                // after the sixth are ignored and ModbusRegisters is not touched.
                                if (parsed.Count >= 6 && ushort.TryParse(parsed[2].ToString(CultureInfo.InvariantCulture.NumberFormat), out dupMuxChannelAddress) && uint.TryParse(parsed[3].ToString(CultureInfo.InvariantCulture.NumberFormat), out address) && Int32.TryParse(parsed[4].ToString(CultureInfo.InvariantCulture.NumberFormat), out StartRegister) && int.TryParse(parsed[5].ToString(CultureInfo.InvariantCulture.NumberFormat), out Qty))
                                {
                                    this.SequenceNumber = seqNumber;
                                    if (dupMuxChannelAddress != 0)
                                    {
                                        var muxChannelAddress = BitConverter.GetBytes(dupMuxChannelAddress);
                                        this.MuxBoardAddress = muxChannelAddress[0];
                                        this.ChannelAddress = muxChannelAddress[1];
                                    }

                                    this.RXCommand = command;
                                    this.PTLAddress = address;
                                    this.Qty = (ushort)Qty;
                                    this.StartReg = (ushort)StartRegister;
                               
                                    RXStatus = Errors.Success;
                                }
                                break;
                            default:
                                // Reached by commands with no receive branch, such as
                                // ChangeLightStatus, ScanNotification, None or an undefined
                                // number.
                                this.RXStatus = Errors.InvalidOperation;
                                break;
                        }
                    }
                    else
                    {
                        this.RXStatus = Errors.BadData;
                    }
                  
                }
                else
                {
                    this.RXStatus = Errors.BadData;
                }
            }
        }

        /// <summary>
        /// Binary receive is not supported either; both accessors throw.
        /// </summary>
        public List<byte> RXMessageBin { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }


        #endregion

        #region --- ISynchronousComms Implementation -----------------------------------


        public Errors TXStatus { get; set; }

        /// <summary>
        /// Set only by the RXMessage setter here; it gates both RXMessage rendering and ToString.
        /// </summary>
        public Errors RXStatus { get; set; }

        /// <summary>
        /// Always ASCII; assigning a format throws.
        /// </summary>
        public PacketFormat MessageFormat
        {
            get
            {
                return PacketFormat.ASCII;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Returns Proceed when RXMessage renders any non-blank text, which needs a set RXCommand
        /// and RXStatus Success, and Repeat otherwise; so a failed parse gives Repeat, as does a
        /// parsed ModbusWrite with no stored registers.
        /// </summary>
        public ConnectionAction ProcessRX()
        {
            var connectionAction = ConnectionAction.Repeat;

            if(string.IsNullOrWhiteSpace(this.RXMessage))
            {
                connectionAction = ConnectionAction.Repeat;
            }
            else
            {
                connectionAction = ConnectionAction.Proceed;
            }

            return connectionAction;
        }
        #endregion



    }
}
