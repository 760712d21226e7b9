/*
 * Pairs a label (Item1) with a plain integer (Item2), defaulting to "Push-Pull" with 0.
 */
using DXMXML;

namespace DXMTool
{
    public class Input1OutputTypePair
    {
        public string Item1 { get; set; }
        public int Item2 { get; set; }

        public Input1OutputTypePair()
        {
            Item1 = "Push-Pull";
            Item2 = 0;
        }
    }
}
