/*
 * Pairs a description (Item1) with a Threshold.TFState (Item2); a new instance starts as "Local
 * Register" with TFState.Register.
 */
using DXMXML;

namespace DXMTool
{
    public class TFStatePair
    {
        public TFStatePair()
        {
            Item1 = "Local Register";
            Item2 = Threshold.TFState.Register;
        }

        public string Item1 { get; set; }          // Description
        public Threshold.TFState Item2 { get; set; }      // Rule
    }
}
