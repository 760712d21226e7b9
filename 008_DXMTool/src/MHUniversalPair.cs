/*
 * Item1 holds a UniversalInputType and Item2 its label, unlike most pairs here. It defaults to
 * NPN.
 */
using static DX80_MH.Input;

namespace DXMTool
{
    public class MHUniversalPair
    {
        public UniversalInputType Item1 { get; set; }
        public string Item2 { get; set; }

        public MHUniversalPair()
        {
            Item1 = UniversalInputType.NPN;
            Item2 = "NPN";
        }
    }
}
