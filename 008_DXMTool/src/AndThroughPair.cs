/*
 * Holds a description (Item1) and a Calculate.AndThrough value (Item2), defaulting to "And" with
 * AndThrough.And.
 */
using DXMXML;

namespace DXMTool
{
    public class AndThroughPair
    {
        public string Item1 { get; set; }          // Description
        public Calculate.AndThrough Item2 { get; set; }      // Rule

        public AndThroughPair()
        {
            Item1 = "And";
            Item2 = Calculate.AndThrough.And;
        }
    }
}
