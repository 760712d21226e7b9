/*
 * Pairs a display string (Item1) with a LocalRegister.ProtocolIO value (Item2); a new instance
 * starts as "None" with ProtocolIO.None.
 */
using DXMXML;

namespace DXMTool
{
    public class ProtocolPair
    {
        public ProtocolPair()
        {
            Item1 = "None";
            Item2 = LocalRegister.ProtocolIO.None;
        }

        public string Item1 { get; set; }          // String
        public LocalRegister.ProtocolIO Item2 { get; set; }      // Protocol
    }
}
