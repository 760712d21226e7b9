/*
 * Pairs a display string (Item1) with a ResetEnum (Item2), defaulting to "None" with
 * ResetEnum.Never.
 */
using DXMXML;

namespace DXMTool
{
    public class TrendResetPair
    {
        public string Item1 { get; set; }  // String
        public ResetEnum Item2 { get; set; }  // enum

        public TrendResetPair()
        {
            Item1 = "None";
            Item2 = ResetEnum.Never;
        }
    }
}
