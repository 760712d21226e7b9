/*
 * Pairs a description (Item1) with a Calculate.Operation (Item2); a new instance starts as "Add"
 * with Operation.add.
 */
using DXMXML;

namespace DXMTool
{
    public class OperationsPair
    {
        public OperationsPair()
        {
            Item1 = "Add";
            Item2 = Calculate.Operation.add;
        }

        public string Item1 { get; set; }          // Description
        public Calculate.Operation Item2 { get; set; }      // Rule
    }
}
