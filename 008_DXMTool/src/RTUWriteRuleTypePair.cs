/*
 * Pairs a description (Item1) with an RTUWrite.RTUWriteRuleType (Item2); a new instance starts as
 * "Cyclical" with RTUWriteRuleType.Polling.
 */
using DXMXML;

namespace DXMTool
{
    public class RTUWriteRuleTypePair
    {
        public RTUWriteRuleTypePair()
        {
            Item1 = "Cyclical";
            Item2 = RTUWrite.RTUWriteRuleType.Polling;
        }

        public string Item1 { get; set; }          // Description
        public RTUWrite.RTUWriteRuleType Item2 { get; set; }      // Rule
    }
}
