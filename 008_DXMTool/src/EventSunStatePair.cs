/*
 * Pairs a label (Item1) with an EventBase.SCHSunState (Item2), defaulting to "Sunrise" with
 * SCHSunState.Dawn.
 */
using DXMXML;

namespace DXMTool
{
    public class EventSunStatePair
    {
        public string Item1 { get; set; }
        public EventBase.SCHSunState Item2 { get; set; }

        public EventSunStatePair()
        {
            Item2 = EventBase.SCHSunState.Dawn;
            Item1 = "Sunrise";
        }
    }
}
