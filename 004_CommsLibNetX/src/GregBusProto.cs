/*
 * Builds five-byte request frames for a bus protocol, made of four fields and an XOR check value,
 * and sends them through a Comms object shared by all instances. TXMessageBin renders the fields
 * and check value as bytes, and TXMessage renders them as decimal text. Send opens a TCP or serial
 * connection chosen by Transport and passes each message alone to Comms.DXMTransmitRecSync. It
 * then checks the message statuses and disposes the connection.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;
using System.Linq;

namespace CommsLibNetX
{
    public class GregBusProto : ISynchronousComms
    {
        /// <summary>
        /// Static, so all instances share the Comms object from the latest constructor call that passed one.
        /// </summary>
        static Comms _commsIfc;
        /// <summary>
        /// Starts null, so RXMessage and RXMessageBin have nothing to give until a reply is stored.
        /// Before then, the RXMessage getter throws NullReferenceException.
        /// </summary>
        List<byte> _rxMessageBin;
        private const byte GBParity = 0xA1;
        private const byte GBBaudRate = 0xA0;
        private const byte GBSlid = 0xA5;
        private const byte GBReset = 0xFF;

        /// <summary>
        /// These four getters expose the private data codes read-only.
        /// </summary>
        public static byte GregBusParityDataCode
        {
            get { return GBParity; }
        }

        public static byte GregBusBaudRateDataCode
        {
            get { return GBBaudRate; }
        }

        public static byte GregBusSlidDataCode
        {
            get { return GBSlid; }
        }

        public static byte GregBusResetDataCode
        {
            get { return GBReset; }
        }

        public string TXMessage
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Fields are written as decimal with at least two digits, not as hex, so their
                // widths vary. For example, CommandCode 3, DataCode 0xA0, Data1 0 and Data0 5 give
                // "031600005", and the check value 0xFC adds "252".
                sb.AppendFormat("{0}{1}{2}{3}", CommandCode.ToString("D2"), DataCode.ToString("D2"), Data1.ToString("D2"), Data0.ToString("D2"));

                List<byte> tmp = new List<byte>();
                tmp.Add(CommandCode);
                tmp.Add(DataCode);
                tmp.Add(Data1);
                tmp.Add(Data0);
                int crcCalc = GetCRCForString(tmp);
                sb.Append(crcCalc.ToString("D2"));
                return sb.ToString();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public int TXCommand
        {
            get;
            set;
        }

        public int PercentDone
        {
            get;
            set;
        }

        public string Transport
        {
            get;
            set;
        }

        public enum Commands
        {
            WriteIO = 1,
            ReadIO = 2,
            WriteConfig = 3,
            ReadConfig = 4,
            DX80InputUnits = 11,
            DX80OutputUnits = 12,
            WriteCalByte = 13,
            ReadCalByte = 14,
            WriteManufactureByte = 23,
            TestInfo = 30,
            Read32bitIO = 42,
            GetFWVers = 103,
            Reboot = 200,
            IsPasswdSet = 449,
            CloseFile = 1003,
            OpenFile = 1001,
            SendFile = 1002,
        };

        public byte CommandCode
        {
            get;
            set;
        }

        public byte DataCode
        {
            get;
            set;
        }

        public byte Data1
        {
            get;
            set;
        }

        public byte Data0
        {
            get;
            set;
        }

        /// <summary>
        /// A null curComms reuses the shared Comms and creates one only if none exists. Any
        /// connection type other than TCP maps to Serial.
        /// </summary>
        public GregBusProto(Comms curComms = null)
        {

            _commsIfc = curComms ?? _commsIfc ?? new Comms();
            ExpectsResponse = true;
            if (_commsIfc.Connection == Comms.ConnectionType.TCP)
                Transport = "Ethernet";
            else
                Transport = "Serial";

        }

        /// <summary>
        /// The check value is the XOR of 0x5A and the four fields, so the same example gives bytes
        /// 03 A0 00 05 FC.
        /// </summary>
        public List<byte> TXMessageBin
        {
            get
            {
                List<byte> tmp = new List<byte>();
                tmp.Add(CommandCode);
                tmp.Add(DataCode);
                tmp.Add(Data1);
                tmp.Add(Data0);
                int crcCalc = GetCRCForString(tmp);
                tmp.Add((byte)crcCalc);
                return tmp;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool ExpectsResponse { get; set; }

        public string RXMessage
        {
            get
            {
                StringBuilder msg = new StringBuilder();
                foreach (byte theByte in RXMessageBin)
                {
                    msg.Append(theByte.ToString("X2"));
                }
                return msg.ToString();
            }
            // Over TCP the reply arrives as hex digits; text that is not hex (the timeout marker)
            // leaves no reply bytes.
            set
            {
                try
                {
                    // Convert.FromHexString throws FormatException on odd-length text or non-hex
                    // characters. In either case the reply becomes empty rather than keeping the
                    // old one.
                    _rxMessageBin = new List<byte>(Convert.FromHexString((value ?? "").Trim()));
                }
                catch (FormatException)
                {
                    _rxMessageBin = new List<byte>();
                }
            }
        }

        public List<byte> RXMessageBin
        {
            get
            {
                // Returns the stored list itself, not a copy.
                return _rxMessageBin;
            }
            set
            {
                _rxMessageBin = value;
            }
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

        public void Disconnect()
        {
            if (Transport.Contains("Serial"))
            {
                _commsIfc.DisposeSerialPort();
            }
            else if (Transport.Contains("Ethernet"))
            {
                _commsIfc.DisposeTcpConn();
            }
        }
        /// <summary>
        /// Returns false if setup fails, or if any message ends with an RXStatus or TXStatus other
        /// than Success; later messages are still sent after a failure. Every item must be a
        /// GregBusProto. There is no catch here, so a failed cast or a throwing transmit leaves the
        /// method before DisposeConnection runs.
        /// </summary>
        public bool Send(List<ISynchronousComms> msgs)
        {
            bool isSuccessful = false;
            List<ISynchronousComms> myList = new List<ISynchronousComms>();

            if (Transport.Contains("Ethernet"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
            else if (Transport.Contains("Serial"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);


            if (isSuccessful)
            {
                for (int i = 0; i < msgs.Count; i++)
                {
                    myList.Clear();
                    GregBusProto tmpMsg = (GregBusProto)msgs[i];
                    myList.Add(tmpMsg);
                    // Sends one message per call, with 5 as the delay argument; the statuses are
                    // read right after it returns.
                    _commsIfc.DXMTransmitRecSync(myList, 5);

                    if ((tmpMsg.RXStatus != Comms.Errors.Success) || (tmpMsg.TXStatus != Comms.Errors.Success))
                    {
                        isSuccessful = false;
                    }
                }
            }

            _commsIfc.DisposeConnection();

            return isSuccessful;
        }

        /// <summary>
        /// XORs only the first four bytes into the 0x5A start value; fewer than four bytes give 0.
        /// </summary>
        private int GetCRCForString(List<byte> vals)
        {
            List<byte> tmp = new List<byte>();

            if (vals.Count >= 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    tmp.Add(vals[i]);
                }
                return CRCHelper.Calc_GregBusXORVal(tmp.ToArray());
            }
            return 0;
        }

        public Comms.PacketFormat MessageFormat { get; set; }
        public bool LegacyMessage { get; set; }
    }
}
