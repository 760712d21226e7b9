/*
 * Pairs a label (Item1) with an IOLinkBus.IOLinkIQBehavior value (Item2), defaulting to "Disabled"
 * with its Disabled member.
 */
using DXMXML;

namespace DXMTool
{
    public class Input2IQBehaviorPair
    {
        public string Item1 { get; set; }
        public IOLinkBus.IOLinkIQBehavior Item2 { get; set; }

        public Input2IQBehaviorPair()
        {
            Item1 = "Disabled";
            Item2 = IOLinkBus.IOLinkIQBehavior.Disabled;
        }
    }
}
