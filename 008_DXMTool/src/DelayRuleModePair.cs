/*
 * Pairs a description (Item1) with a DelayRule.DelayRuleMode (Item2); a new instance starts as
 * "Rule Disabled" with DelayRuleMode.Disabled.
 */
using DXMXML;

namespace DXMTool
{
    public class DelayRuleModePair
    {
        public DelayRuleModePair()
        {
            Item1 = "Rule Disabled";
            Item2 = DelayRule.DelayRuleMode.Disabled;
        }

        public string Item1 { get; set; }          // Description
        public DelayRule.DelayRuleMode Item2 { get; set; }      // Rule
    }
}
