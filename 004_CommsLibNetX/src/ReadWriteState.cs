namespace CommsLibNetX
{
    using System;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// This class implements the State Object that is passed in between the read
    /// and write asynchronous state machine for the async read/write operation.
    /// </summary>
    public class ReadWriteState
    {
        private SerialPort thePort;
        private ISynchronousComms theMessage;
        private byte[] writeArray; //data to be transmitted
        private byte[] readArray; //array to store read data
        private ManualResetEvent manEvent;

        /// <summary>
        /// The bytes to send are copied once here, so later changes to the message do not alter
        /// this write.
        /// </summary>
        public ReadWriteState(SerialPort port, ISynchronousComms msg, ManualResetEvent evt)
        {
            thePort = port;
            theMessage = msg;
            manEvent = evt;
            writeArray = theMessage.TXMessageBin.ToArray();
            // Fixed at 1000 bytes; a longer reply cannot fit in one read buffer.
            readArray = new byte[1000];
        }

        public byte[] ReadArray
        {
            get { return readArray; }
        }

        public SerialPort Port
        {
            get { return thePort; }
        }

        public ISynchronousComms Message
        {
            get { return theMessage; }
        }

        public ManualResetEvent ManualEvent
        {
            get { return manEvent; }
        }
    }

}
