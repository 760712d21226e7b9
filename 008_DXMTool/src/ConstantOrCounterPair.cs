/*
 * Pairs a display string (Item1) with a LocalRegister.ConstantOrCounter value (Item2); a new
 * instance starts as "None" with ConstantOrCounter.None.
 */
using DXMXML;

namespace DXMTool
{
    public class ConstantOrCounterPair
    {
        public ConstantOrCounterPair()
        {
            Item1 = "None";
            Item2 = LocalRegister.ConstantOrCounter.None;
        }

        public string Item1 { get; set; }          // String
        public LocalRegister.ConstantOrCounter Item2 { get; set; }      // enum
    }
}
