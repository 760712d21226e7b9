/*
 * Pairs a description (Item1) with a J1939CommsBase.RegisterWidth (Item2); a new instance starts
 * as "One, 1" with RegisterWidth.One.
 */
using DXMXML;

namespace DXMTool
{
    public class RegisterWidthPair
    {
        public RegisterWidthPair()
        {
            Item1 = "One, 1";
            Item2 = J1939CommsBase.RegisterWidth.One;
        }

        public string Item1 { get; set; }          // Description
        public J1939CommsBase.RegisterWidth Item2 { get; set; }      // Rule
    }
}
