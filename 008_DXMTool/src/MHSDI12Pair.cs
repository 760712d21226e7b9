/*
 * Item1 holds an SDI12Commands value and Item2 its text, unlike most pairs here. It defaults to M
 * with "xM!".
 */
using DXM;
using DXMXML;
using static DX80_MH.Input;

namespace DXMTool
{
    public class MHSDI12Pair
    {
        public SDI12Commands Item1 { get; set; }
        public string Item2 { get; set; }

        public MHSDI12Pair()
        {
            Item1 = DX80_MH.Input.SDI12Commands.M;
            Item2 = "xM!";
        }
    }
}
