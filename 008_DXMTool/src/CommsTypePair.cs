/*
 * Holds two strings, Item1 and Item2, which a new instance sets to "RS-485" and "485".
 */
using DX80;
using DXM;
using DXMXML;

namespace DXMTool
{
    public class CommsTypePair
    {
        public string Item1 { get; set; }
        public string Item2 { get; set; }

        public CommsTypePair()
        {
            Item1 = "RS-485";
            Item2 = "485";
        }
    }
}
