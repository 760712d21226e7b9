/*
 * Builds text commands for a DXM device and sends them through a Comms object that every instance
 * shares. Each instance holds one command number and a body. Send or Send_wDelay opens a TCP or
 * serial connection chosen by Transport, wraps each message with Frame, and hands it alone to
 * Comms.DXMTransmitRecSync. The connection is then disposed.
 */
#pragma warning disable CS0168
#pragma warning disable CS0219

using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;
using System.Linq;

namespace CommsLibNetX
{
    public class DXMProtocol : ISynchronousComms
    {
        /// <summary>
        /// Static, so every DXMProtocol instance shares the Comms object given to the most recently
        /// constructed one that was given one.
        /// </summary>
        static Comms _commsIfc;
        public string TXMessage
        {
            get;
            set;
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

        /// <summary>
        /// Command numbers go into TXCommand, and Frame prints them with at least four digits, so
        /// 103 becomes 0103.
        /// </summary>
        public enum Commands
        {
            GetFWVers = 103,
            Reboot = 200,
            IsPasswdSet = 449,
            CloseFile = 1003,
            OpenFile = 1001,
            SendFile = 1002,
        };

        public List<byte> TXMessageBin
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
            }
        }

        public bool ExpectsResponse { get; set; }

        public string RXMessage
        {
            get;
            set;
        }

        public List<byte> RXMessageBin
        {
            get
            {
                throw new NotImplementedException();
            }

            set
            {
                throw new NotImplementedException();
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

        public DXMProtocol(Comms curComms = null)
        {

            // A null argument reuses the shared Comms, creating one only if none exists yet.
            // Transport is fixed here, and every connection type other than Serial maps to Ethernet.
            _commsIfc = curComms == null ? (_commsIfc ?? new Comms()) : curComms;
            ExpectsResponse = true;
            if (_commsIfc.Connection == Comms.ConnectionType.Serial)
                Transport = "Serial";
            else
                Transport = "Ethernet";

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
        /// Returns only whether the connection was set up, not whether any message got a reply. A
        /// Transport containing neither "Ethernet" nor "Serial" sends nothing and returns false.
        /// Every item must be a DXMProtocol; otherwise the cast throws, the catch logs the
        /// exception text to the comms buffer, and the remaining items are skipped.
        /// </summary>
        public bool Send(List<ISynchronousComms> msgs)
        {
            bool isSuccessful = false;
            List<ISynchronousComms> myList = new List<ISynchronousComms>();

            try
            {
                if (Transport.Contains("Ethernet"))
                    isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
                else if (Transport.Contains("Serial"))
                    isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);


                if (isSuccessful)
                {
                    for (int i = 0; i < msgs.Count; i++)
                    {
                        myList.Clear();
                        DXMProtocol tmpMsg = (DXMProtocol)msgs[i];
                        // Frame rewrites TXMessage in place, so sending the same object twice
                        // frames it twice, giving text such as "CMD0103CMD0103\r\r".
                        tmpMsg.TXMessage = Frame(tmpMsg.TXCommand, tmpMsg.TXMessage);
                        myList.Add(tmpMsg);

                        // Each message goes out in its own one-item list, with 2 as the delay
                        // argument.
                        _commsIfc.DXMTransmitRecSync(myList, 2);
                    }
                }
            }
            catch (Exception e)
            {
                _commsIfc.AddToCommsBuffer(e.Message);
            }

            // This runs after the catch as well, so the connection is released even when setup or
            // a send throws.
            _commsIfc.DisposeConnection();

            return isSuccessful;

        }
        /// <summary>
        /// Follows the same steps as Send, but passes the caller's delay to DXMTransmitRecSync
        /// instead of 2.
        /// </summary>
        public bool Send_wDelay(List<ISynchronousComms> msgs, int delay)
        {
            bool isSuccessful = false;
            List<ISynchronousComms> myList = new List<ISynchronousComms>();

            try
            {
                if (Transport.Contains("Ethernet"))
                    isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
                else if (Transport.Contains("Serial"))
                    isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);


                if (isSuccessful)
                {
                    for (int i = 0; i < msgs.Count; i++)
                    {
                        myList.Clear();
                        DXMProtocol tmpMsg = (DXMProtocol)msgs[i];
                        tmpMsg.TXMessage = Frame(tmpMsg.TXCommand, tmpMsg.TXMessage);
                        myList.Add(tmpMsg);

                        _commsIfc.DXMTransmitRecSync(myList, delay);
                    }
                }
            }
            catch (Exception e)
            {
                _commsIfc.AddToCommsBuffer(e.Message);
            }
            _commsIfc.DisposeConnection();

            return isSuccessful;
        }

        /// <summary>
        /// The request text of one command: "CMD", the command number as four digits, the body
        /// and a carriage return.
        /// </summary>
        public static string Frame(int command, string body)
        {
            StringBuilder msgStr = new StringBuilder();
            msgStr.AppendFormat("CMD{0:D4}{1}\r", command, body);
            // When the text would end one character short of a multiple of 64, a second carriage
            // return pads it to that multiple. For example, command 103 with a 55-character body
            // gives 7 + 55 + 1 = 63 characters, so 64 are returned.
            if (msgStr.Length % 64 == 63)
            {
                msgStr.Append("\r");
            }
            return msgStr.ToString();
        }

        private int GetCRCForString(string curSubStr)
        {
            // Returns the CRC-16 from CRCHelper over the string's ASCII bytes; characters outside
            // ASCII are encoded as '?' first.
            return CRCHelper.Calc_CRC(Encoding.ASCII.GetBytes(curSubStr));
        }

        public Comms.PacketFormat MessageFormat { get; set; }
        public bool LegacyMessage { get; set; }
    }
}
