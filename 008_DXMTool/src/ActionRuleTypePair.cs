/*
 * Pairs a description string (Item1) with a DeviceVM.ActionRuleType (Item2); the parameterless
 * constructor defaults to Threshold, the other sets both from its arguments.
 */
using DXMTool.ViewModels;
using DXMXML;

namespace DXMTool
{
    public class ActionRuleTypePair
    {
        public ActionRuleTypePair()
        {
            Item1 = "Threshold";
            Item2 = DeviceVM.ActionRuleType.Threshold;
        }

        public ActionRuleTypePair(string desc, DeviceVM.ActionRuleType actionRuleType)
        {
            Item1 = desc;
            Item2 = actionRuleType;
        }

        public string Item1 { get; set; }          // Description
        public DeviceVM.ActionRuleType Item2 { get; set; }      // Rule
    }
}
