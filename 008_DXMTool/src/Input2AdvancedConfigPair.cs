/*
 * Pairs a label (Item1) with an IOLinkBus.IOLinkInput2AdvancedConfig value (Item2), defaulting to
 * "Normal" with its Normal member.
 */
using DXMXML;

namespace DXMTool
{
    public class Input2AdvancedConfigPair
    {
        public string Item1 { get; set; }
        public IOLinkBus.IOLinkInput2AdvancedConfig Item2 { get; set; }

        public Input2AdvancedConfigPair()
        {
            Item1 = "Normal";
            Item2 = IOLinkBus.IOLinkInput2AdvancedConfig.Normal;
        }
    }
}
