/*
 * Pairs a display string (Item1) with a TrendRule.Filter (Item2), defaulting to "No filter" with
 * Filter.NoFilter.
 */
using DXMXML;

namespace DXMTool
{
    public class FilterPair
    {
        public string Item1 { get; set; }  // String
        public TrendRule.Filter Item2 { get; set; }  // enum

        public FilterPair()
        {
            Item1 = "No filter";
            Item2 = TrendRule.Filter.NoFilter;
        }
    }
}
