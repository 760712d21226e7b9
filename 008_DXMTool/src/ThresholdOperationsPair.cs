/*
 * Pairs an operator symbol (Item1) with a Threshold.ThresholdOperations value (Item2); a new
 * instance starts as ">" with ThresholdOperations.gt.
 */
using DXMXML;

namespace DXMTool
{
    public class ThresholdOperationsPair
    {
        public ThresholdOperationsPair()
        {
            Item1 = ">";
            Item2 = DXMXML.Threshold.ThresholdOperations.gt;
        }

        public string Item1 { get; set; }          // Description
        public Threshold.ThresholdOperations Item2 { get; set; }      // Rule
    }
}
