/*
 * Pairs a description (Item1) with a Threshold.CondState value (Item2); a new instance starts as
 * "Local Register" with CondState.Register.
 */
using DXMXML;

namespace DXMTool
{
    public class CondStatePair
    {
        public CondStatePair()
        {
            Item1 = "Local Register";
            Item2 = Threshold.CondState.Register;
        }

        public string Item1 { get; set; }          // Description
        public Threshold.CondState Item2 { get; set; }      // Rule
    }
}
