/*
 * Pairs a label (Item1) with an EventBase.SCHPeriTime (Item2), defaulting to "After" with
 * SCHPeriTime.After.
 */
using DXMXML;

namespace DXMTool
{
    public class PeriTimePair
    {
        public string Item1 { get; set; }
        public EventBase.SCHPeriTime Item2 { get; set; }

        public PeriTimePair()
        {
            Item1 = "After";
            Item2 = EventBase.SCHPeriTime.After;
        }
    }
}
