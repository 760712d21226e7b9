/*
 * Pairs a description (Item1) with a ControlGate.Gate (Item2), defaulting to "AND" with Gate.And.
 */
using DXMXML;

namespace DXMTool
{
    public class GatePair
    {
        public string Item1 { get; set; }  // Description
        public ControlGate.Gate Item2 { get; set; }  // Rule

        public GatePair()
        {
            Item1 = "AND";
            Item2 = ControlGate.Gate.And;
        }
    }
}
