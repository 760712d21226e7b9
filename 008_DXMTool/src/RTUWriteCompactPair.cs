/*
 * Pairs a description (Item1) with an RTUWrite.CompactRemoteType value (Item2); a new instance
 * starts as "Coil" with CompactRemoteType.coil.
 */
using DXMXML;

namespace DXMTool
{
    public class RTUWriteCompactPair
    {
        public RTUWriteCompactPair()
        {
            Item1 = "Coil";
            Item2 = RTUWrite.CompactRemoteType.coil;
        }

        public string Item1 { get; set; }          // Description
        public RTUWrite.CompactRemoteType Item2 { get; set; }      // Rule
    }
}
