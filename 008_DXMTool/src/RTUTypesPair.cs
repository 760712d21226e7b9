/*
 * Pairs a description (Item1) with an RTUBase.RemoteTypes value (Item2); a new instance starts as
 * "Holding register" with hold_reg.
 */
using DXMXML;

namespace DXMTool
{
    public class RTUTypesPair
    {
        public RTUTypesPair()
        {
            Item1 = "Holding register";
            Item2 = RTUBase.RemoteTypes.hold_reg;
        }

        public string Item1 { get; set; }          // Description
        public RTUBase.RemoteTypes Item2 { get; set; }      // Rule
    }
}
