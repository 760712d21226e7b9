/*
 * Pairs a display string (Item1) with a LocalRegister.CounterValues value (Item2); a new instance
 * starts as "100 ms" with CounterValues.onehundredms.
 */
using DXMXML;

namespace DXMTool
{
    public class CounterValuesPair
    {
        public CounterValuesPair()
        {
            Item1 = "100 ms";
            Item2 = LocalRegister.CounterValues.onehundredms;
        }

        public string Item1 { get; set; }          // String
        public LocalRegister.CounterValues Item2 { get; set; }      // enum
    }
}
