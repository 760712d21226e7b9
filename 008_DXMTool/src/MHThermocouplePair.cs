/*
 * Item1 holds a ThermocoupleType and Item2 its label, unlike most pairs here. It defaults to type
 * B.
 */
using static DX80_MH.Input;

namespace DXMTool
{
    public class MHThermocouplePair
    {
        public ThermocoupleType Item1 { get; set; }
        public string Item2 { get; set; }

        public MHThermocouplePair()
        {
            Item1 = ThermocoupleType.B;
            Item2 = "B";
        }
    }
}
