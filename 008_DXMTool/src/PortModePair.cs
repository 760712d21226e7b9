/*
 * Pairs a label (Item1) with an IOLinkBus.IOLinkPortMode (Item2), defaulting to "IO-Link -
 * Autostart" with the Autostart mode.
 */
using DXMXML;

namespace DXMTool
{
    public class PortModePair
    {
        public string Item1 { get; set; }
        public IOLinkBus.IOLinkPortMode Item2 { get; set; }

        public PortModePair()
        {
            Item1 = "IO-Link - Autostart";
            Item2 = IOLinkBus.IOLinkPortMode.Autostart;
        }
    }
}
