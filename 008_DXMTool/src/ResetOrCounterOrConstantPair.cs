/*
 * Pairs a display string (Item1) with a LocalRegister.ResetOrCounterOrConstant value (Item2); a
 * new instance starts as "None" with its None member.
 */
using DXMXML;

namespace DXMTool
{
    public class ResetOrCounterOrConstantPair
    {
        public ResetOrCounterOrConstantPair()
        {
            Item1 = "None";
            Item2 = LocalRegister.ResetOrCounterOrConstant.None;
        }
        public string Item1 { get; set; }          // String
        public LocalRegister.ResetOrCounterOrConstant Item2 { get; set; }      // enum
    }
}
