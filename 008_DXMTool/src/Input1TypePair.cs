/*
 * Pairs a label (Item1) with a plain integer (Item2), defaulting to "Input Type 1" with 0.
 */
using DXMXML;

namespace DXMTool
{
    public class Input1TypePair
    {
        public string Item1 { get; set; }
        public int Item2 { get; set; }

        public Input1TypePair()
        {
            Item1 = "Input Type 1";
            Item2 = 0;
        }
    }
}
