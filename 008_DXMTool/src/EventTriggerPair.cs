/*
 * Pairs a trigger type label (Item1) with an EventBase.SCHTrigger (Item2), defaulting to "Specific
 * Time" with SCHTrigger.Absolute.
 */
using DXMXML;

namespace DXMTool
{
    public class EventTriggerPair
    {
        public string Item1 { get; set; }  // Type
        public EventBase.SCHTrigger Item2 { get; set; }  // Trigger

        public EventTriggerPair()
        {
            Item1 = "Specific Time";
            Item2 = EventBase.SCHTrigger.Absolute;
        }
    }
}
