using System.Collections.Generic;

namespace DXMXML
{
    /// <summary>
    /// The serial settings the controller's ports accept. The enum values are the numbers written to the configuration.
    /// </summary>
    public static class SerialPortValues
    {
        public enum DXMParity
        {
            None = 0,
            Odd = 1,
            Even = 2,
            Mark = 3,
            Space = 4
        }

        public enum DXMStopBits
        {
            One = 1,
            Two = 2,
            OnePointFive = 3
        }

        public enum DXMFlowControl
        {
            None = 0,
            XOnXOff = 1,
            RequestToSend = 2,
            RequestToSendXOnXOff = 3
        }

        public static readonly HashSet<uint> BaudRates = new HashSet<uint> { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };

        public static readonly HashSet<int> DataBits = new HashSet<int> { 7, 8 };
    }
}
