/*
 * Builds Modbus RTU request frames (slave ID, function code, payload and a CRC-16) and sends them
 * through a Comms object shared by all instances. Send opens a connection, sends each message
 * alone and then disposes the connection. Start, Send_NoOpenDispose and Stop split those steps so
 * that several batches can go over one connection, and they are meant to be called in that order.
 * Each method logs its elapsed time with Debug.WriteLine.
 */
#pragma warning disable CS0168
#pragma warning disable CS0219

using System;
using System.Collections.Generic;
using System.Text;

using System.Xml.Serialization;
using System.Linq;
using System.Diagnostics;

namespace CommsLibNetX
{
    public class ModbusProto : ISynchronousComms
    {
        /// <summary>
        /// Static, so all instances share the Comms object from the latest constructor call that passed one.
        /// </summary>
        static Comms _commsIfc;
        /// <summary>
        /// Starts null, and only the RXMessageBin setter stores a reply. Until then, the RXMessage
        /// getter throws NullReferenceException.
        /// </summary>
        List<byte> _rxMessageBin;

        public byte SlaveID
        {
            get;
            set;
        }

        /// <summary>
        /// Returns uppercase hex of TXMessageBin, e.g. "010300000001840A" for the frame in that
        /// property's example.
        /// </summary>
        public string TXMessage
        {
            get
            {
                StringBuilder msg = new StringBuilder("");

                foreach (byte theByte in TXMessageBin)
                {
                    msg.AppendFormat("{0:X2}", theByte);
                }
                return msg.ToString();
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

        /// <summary>
        /// Values go into TXCommand, which TXMessageBin casts to a byte.
        /// </summary>
        public enum Commands //Modbus Function codes
        {
            ReadCoil = 1,
            ReadDiscreteInput = 2,
            ReadHoldingRegs = 3,
            ReadInputRegs = 4,
            WriteCoil = 5,
            WriteHoldingReg = 6,
            WriteCoils = 15,
            WriteHoldingRegs = 16
        };

        /// <summary>
        /// Bytes placed between the function code and the CRC; the constructor starts the list
        /// empty.
        /// </summary>
        public List<byte> Payload
        {
            get;
            set;
        }

        public ModbusProto(Comms curComms = null)
        {

            // A null curComms reuses the shared Comms and creates one only if none exists. Any
            // connection other than TCP maps to Serial.
            _commsIfc = curComms ?? _commsIfc ?? new Comms();
            ExpectsResponse = true;
            if (_commsIfc.Connection == Comms.ConnectionType.TCP)
                Transport = "Ethernet";
            else
                Transport = "Serial";
            Payload = new List<byte>();

        }

        /// <summary>
        /// Example: SlaveID 1, TXCommand 3 and payload 00 00 00 01 give 01 03 00 00 00 01 84 0A,
        /// with the CRC 0x0A84 sent low byte first. A TXCommand above 255 keeps only its low byte.
        /// </summary>
        public List<byte> TXMessageBin
        {
            get 
            { 
                List<byte> tmp = new List<byte>();
                tmp.Add(SlaveID);
                tmp.Add((byte)TXCommand);
                for (int i = 0; i < Payload.Count; i++)
                {
                    tmp.Add(Payload[i]);
                }
                // ModbusChecksum appends to tmp itself, so the returned list already ends with the
                // two CRC bytes.
                ModbusChecksum(tmp);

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
                StringBuilder msg = new StringBuilder("");

                foreach (byte theByte in RXMessageBin)
                {
                    msg.AppendFormat("{0:X2}", theByte);
                }
                return msg.ToString();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public List<byte> RXMessageBin
        {
            get
            {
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
        /// Opens the connection that Send_NoOpenDispose relies on; the result of SetupConnection is
        /// discarded.
        /// </summary>
        public void Start()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            if (Transport.Contains("Ethernet"))
                _commsIfc.SetupConnection(Comms.ConnectionType.TCP); 
            else if (Transport.Contains("Serial"))
                _commsIfc.SetupConnection(Comms.ConnectionType.Serial);
            Debug.WriteLine("Modbus Start took: {0}ms", stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();
            stopwatch = null;
        }

        /// <summary>
        /// Sends each message alone over the connection Start opened, with 25 as the delay
        /// argument, and leaves the connection open for Stop. A message whose ExpectsResponse is
        /// false is judged on TXStatus alone. An empty list returns true, except when DEBUG is
        /// defined: then the msgs[0] in the log line throws ArgumentOutOfRangeException, since
        /// Debug calls and their arguments are removed from other builds.
        /// </summary>
        public bool Send_NoOpenDispose(List<ISynchronousComms> msgs)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            List<ISynchronousComms> myList = new List<ISynchronousComms>();
            bool response = true;
            for (int i = 0; i < msgs.Count; i++)
            {
                myList.Clear();
                ModbusProto tmpMsg = (ModbusProto)msgs[i];
                myList.Add(tmpMsg);
                _commsIfc.DXMTransmitRecSync(myList, 25);


                string msg = string.Format("RXStatus: {0}, TXStatus: {1}", tmpMsg.RXStatus, tmpMsg.TXStatus);
                Debug.WriteLine(msg);

                if (tmpMsg.ExpectsResponse)
                {
                    if ((tmpMsg.RXStatus != Comms.Errors.Success) || (tmpMsg.TXStatus != Comms.Errors.Success))
                    {
                        response = false;
                    }
                }
                else
                {
                    if (tmpMsg.TXStatus != Comms.Errors.Success)
                    {
                        response = false;
                    }
                }
            }

            Debug.WriteLine("Modbus Send_NoOpenDispose took: {0}ms for sending {1}", stopwatch.ElapsedMilliseconds, msgs[0].TXMessage);
            stopwatch.Stop();
            stopwatch = null;
            return response;
        }

        /// <summary>
        /// Ends a Start and Send_NoOpenDispose sequence by disposing the shared connection.
        /// </summary>
        public void Stop()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            _commsIfc.DisposeConnection();
            Debug.WriteLine("Modbus Stop took: {0}ms", stopwatch.ElapsedMilliseconds);
            stopwatch.Stop();
            stopwatch = null;
        }

        /// <summary>
        /// Opens, sends and disposes in one call, and returns false when setup fails. Unlike
        /// Send_NoOpenDispose, it requires both RXStatus and TXStatus to be Success for every
        /// message, whatever ExpectsResponse says. The log lines read msgs[0], so an empty list
        /// throws in DEBUG builds.
        /// </summary>
        public bool Send(List<ISynchronousComms> msgs)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            bool isSuccessful = false;
            List<ISynchronousComms> myList = new List<ISynchronousComms>();

            if (Transport.Contains("Ethernet"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.TCP);
            else if (Transport.Contains("Serial"))
                isSuccessful = _commsIfc.SetupConnection(Comms.ConnectionType.Serial);


            if (isSuccessful)
            {
                for(int i = 0; i < msgs.Count; i++)
                {
                    myList.Clear();
                    ModbusProto tmpMsg = (ModbusProto)msgs[i];
                    myList.Add(tmpMsg);
                    _commsIfc.DXMTransmitRecSync(myList, 25);

                    if ((tmpMsg.RXStatus != Comms.Errors.Success) || (tmpMsg.TXStatus != Comms.Errors.Success))
                    {
                        isSuccessful = false;
                    }
                }
            }
            Debug.WriteLine("Modbus Send Just Before Dispose: {0}ms for sending {1}", stopwatch.ElapsedMilliseconds, msgs[0].TXMessage);
            // This runs whether or not setup succeeded.
            _commsIfc.DisposeConnection();

            Debug.WriteLine("Modbus Send took: {0}ms for sending {1}", stopwatch.ElapsedMilliseconds, msgs[0].TXMessage);
            stopwatch.Stop();
            stopwatch = null;
            return isSuccessful;
        }

        public Comms.PacketFormat MessageFormat { get; set; }
        public bool LegacyMessage { get; set; }

        /// <summary>
        /// This function calculates the Modbus checksum that is attached to the end of it's protocol
        /// It will get the message in a byte array with no checksum, calculate it, and add the two checksum
        /// bytes in the proper order
        /// </summary>
        /// <param name="bytes"></param>
        public void ModbusChecksum(List<byte> bytes)
        {
            UInt16 message16bit = Checksum(bytes.ToArray());
            bytes.Add(Convert.ToByte(message16bit & 0x00FF)); //byte[lenArr] = LSB of ushort chk
            bytes.Add(Convert.ToByte(message16bit >> 8)); //byte[lenArr + 1] = MSB of ushort chk
        }

        /// <summary>
        /// Computes the same CRC-16 as CRCHelper.Calc_CRC: start value 0xFFFF, reflected polynomial
        /// 0xA001, eight shift rounds per byte. The frame example above gives 0x0A84.
        /// </summary>
        private UInt16 Checksum(byte[] bytes)
        {
            UInt16 chk = 0xFFFF;
            for (int i = 0; i < bytes.Length; i++)
            {
                chk = (UInt16)(chk ^ bytes[i]);
                for (int j = 0; j < 8; j++)
                {
                    if ((chk & 0x0001) != 0)
                    {
                        chk >>= 1;
                        chk ^= 0xA001;
                    }
                    else
                    {
                        chk >>= 1;
                    }
                }
            }
            return chk;
        }

    }
}
