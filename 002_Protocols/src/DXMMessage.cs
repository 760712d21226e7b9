using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using CommsLibNetX;
using static CommsLibNetX.Comms;

namespace Protocols
{
    /// <summary>
    /// One command of the controller's text API. The request is framed by DXMProtocol: "CMD", the
    /// command number as four digits, the payload fields joined by FieldSeparator, and a carriage
    /// return. The reply is "RSP", the four-digit command number and the payload fields joined the
    /// same way, or "ERR", the four-digit command number and an error name of Comms.DXMErrors.
    /// </summary>
    public class DXMMessage : ISynchronousComms
    {
        #region --- Enumerations -------------------------------------------------------

        /// <summary>
        /// Command numbers of the controller API. The numbers are sent on the wire, so renumbering
        /// a member changes the protocol. 103, 200, 449 and 1001 to 1003 are the numbers
        /// DXMProtocol.Commands also holds.
        /// </summary>
        public enum APICommand
        {
            None = 0,

            // Identity, network and device settings
            Local_Get_RTC = 102,
            Comms_Get_FW_Version = 103,
            Comms_Get_Device_IP = 104,
            Comms_Get_Device_Subnet = 105,
            Comms_Get_Device_Gateway = 106,
            Comms_Get_MAC = 107,
            Comms_Get_MODEL = 113,
            Comms_Get_SN = 114,
            Comms_Factory_Reset = 120,
            Comms_WEB_Enable = 121,
            Device_Set_Baudrate = 130,

            // Internal radio
            ModuleType = 140,
            GetSLID = 141,
            SetSLID = 142,

            // Management
            Local_Send_Boot_Command = 200,
            Local_Send_Cfg_File_Bypass = 201,
            Local_Load_Dynamic_Schedule = 202,
            Local_Set_RTC = 210,
            Local_Set_RTC_UTC = 211,

            // Registers
            Local_Register_Read = 300,
            Local_Register_Write = 301,
            Remote_Register_Read = 310,
            Remote_Register_Write = 311,
            Modbus_Server_InternalID_Read = 320,
            Modbus_Server_Configure = 321,

            // J1939 port
            PRT_Get_Address = 330,
            PRT_Get_Name = 331,
            PRT_Get_Traffic = 332,
            PRT_Get_Stats = 333,
            PRT_Clear = 334,

            // Credentials
            Local_Set_Push_Auth = 440,
            Local_Set_Alarm_MQTTPass = 441,
            Local_Set_Alarm_SMTPPass = 442,
            Local_Set_LCD_Pass = 443,
            Local_Set_Device_Pass = 444,
            Local_Device_Unlock = 445,
            Local_Clear_Device_Pass = 446,
            Local_Is_Authentication_Set = 449,

            // File system
            Local_File_Open_Read = 1001,
            Local_Get_Line = 1002,
            Local_Close_File = 1003,
            Local_File_Delete = 1004,
            Local_File_Check = 1005,
            Local_Directory_List = 1006,
            Local_Listing = 1007,
            Local_File_Listing_Block = 1008,
            Local_File_Listing_Block_Request = 1009,
            Local_File_Listing_Entry = 1010,
            Local_File_Reformat_Save = 1011,
            Local_Delete_Web_Log = 1012,
        }

        /// <summary>
        /// Radio inside the controller, as the ModuleType reply numbers it.
        /// </summary>
        public enum RFType
        {
            None = 0,
            DX80 = 1,
            Multihop = 2,
        }

        /// <summary>
        /// Attribute bits of a directory entry, as the listing replies carry them in hexadecimal.
        /// A long file name entry has the four low bits set together.
        /// </summary>
        [Flags]
        public enum FileSystemAttributes
        {
            ReadOnly = 0x01,
            Hidden = 0x02,
            System = 0x04,
            VolumeLabel = 0x08,
            LongFileName = 0x0F,
            Directory = 0x10,
            File = 0x20,
        }

        #endregion

        #region --- Properties ---------------------------------------------------------

        /// <summary>
        /// Separates the payload fields of requests and replies.
        /// </summary>
        public static char FieldSeparator
        {
            get
            {
                return '|';
            }
        }

        /// <summary>
        /// Told 1 for each reply that arrives. Static, so set it only around one exchange.
        /// </summary>
        public static IProgress<int> ProgressReporter { get; set; }

        public APICommand TXCommandEnum { get; set; }

        public APICommand RXCommandEnum { get; private set; }

        public List<string> TXPayload { get; set; }

        public List<string> RXPayload { get; private set; }

        /// <summary>
        /// Marks a file line exchange of a binary file, whose data travels as hexadecimal pairs.
        /// </summary>
        public bool IsBinaryDownload { get; set; }

        #endregion

        public DXMMessage()
        {
            TXCommandEnum = APICommand.None;
            RXCommandEnum = APICommand.None;
            TXPayload = new List<string>();
            RXPayload = null;
            ExpectsResponse = true;
        }

        /// <summary>
        /// CRC-16 of one file line as sent with it. A binary line is hexadecimal text and its CRC
        /// is taken over the bytes it stands for; a text line's over its characters.
        /// </summary>
        public static string ModbusCRC(string line, bool isBinary)
        {
            byte[] bytes = isBinary ? Convert.FromHexString(line) : Encoding.ASCII.GetBytes(line);
            return CRCHelper.Calc_CRC(bytes).ToString("X4", CultureInfo.InvariantCulture);
        }

        #region --- ISynchronousComms Implementation -----------------------------------

        public string TXMessage
        {
            get
            {
                return DXMProtocol.Frame((int)TXCommandEnum, string.Join(FieldSeparator, TXPayload ?? new List<string>()));
            }
        }

        public List<byte> TXMessageBin { get => throw new NotSupportedException(); }

        private string _rxMessage;

        /// <summary>
        /// The reply as received. Setting it parses it: a "RSP" reply gives RXCommandEnum and
        /// RXPayload (a file line reply keeps separators inside its data, the third field); an
        /// "ERR" reply or other text sets RXStatus to the error and leaves RXPayload null.
        /// </summary>
        public string RXMessage
        {
            get
            {
                return _rxMessage;
            }
            set
            {
                _rxMessage = value;
                RXPayload = null;
                RXCommandEnum = APICommand.None;
                if (value == null)
                {
                    return;
                }
                string reply = value.TrimEnd('\r', '\n');
                int command = 0;
                bool framed = reply.Length >= 7 &&
                    int.TryParse(reply.Substring(3, 4), NumberStyles.None, CultureInfo.InvariantCulture, out command);
                if (framed && reply.StartsWith("RSP"))
                {
                    RXCommandEnum = (APICommand)command;
                    string body = reply.Substring(7);
                    int fields = RXCommandEnum == APICommand.Local_Get_Line ? 3 : int.MaxValue;
                    RXPayload = body.Length == 0 ? new List<string>() : body.Split(FieldSeparator, fields).ToList();
                    ProgressReporter?.Report(1);
                }
                else if (framed && reply.StartsWith("ERR"))
                {
                    RXCommandEnum = (APICommand)command;
                    switch (reply.Substring(7))
                    {
                        case "QFULL":
                            RXStatus = Errors.QFull;
                            break;
                        case "TIME_OUT":
                        case "IPC_TIMEOUT":
                            RXStatus = Errors.Timeout;
                            break;
                        case "NO_RESPONSE":
                            RXStatus = Errors.NoResponse;
                            break;
                        default:
                            RXStatus = Errors.BadData;
                            break;
                    }
                    ProgressReporter?.Report(1);
                }
                else if (RXStatus == Errors.Success)
                {
                    RXStatus = Errors.BadData;
                }
            }
        }

        public List<byte> RXMessageBin { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public Errors TXStatus { get; set; }

        public Errors RXStatus { get; set; }

        public bool ExpectsResponse { get; set; }

        public PacketFormat MessageFormat
        {
            get
            {
                return PacketFormat.ASCII;
            }
        }

        #endregion
    }
}
