/*
 * Item1 holds the DACOutputType and Item2 its label, unlike most pairs here. It defaults to
 * Current0To20.
 */
using static DX80_MH.Output;

namespace DXMTool
{
    public class MHDacPair
    {
        public DACOutputType Item1 { get; set; }
        public string Item2 { get; set; }

        public MHDacPair()
        {
            Item1 = DACOutputType.Current0To20;
            Item2 = "Current 0 - 20mA";
        }
    }
}
