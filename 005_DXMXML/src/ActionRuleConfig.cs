namespace DXMXML
{
    /// <summary>
    /// The largest number of action rules of each kind a configuration may hold.
    /// </summary>
    public class ActionRuleConfig
    {
        public int MaxConstant { get; set; }
        public int MaxMathLogic { get; set; }
        public int MaxControlRules { get; set; }
        public int MaxPropagate { get; set; }
        public int MaxThreshold { get; set; }
        public int MaxTrackers { get; set; }
        public int MaxTrendRules { get; set; }
        public int MaxDecoderRules { get; set; }
        public int MaxDelayRules { get; set; }
        public int MaxScalerRules { get; set; }
    }
}
