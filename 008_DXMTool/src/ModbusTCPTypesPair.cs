/*
 * Pairs a description (Item1) with a ModbusTCP.ModbusTCPRule.ModbusTCPRemoteTypes value (Item2); a
 * new instance starts as "Holding register" with hold_reg.
 */
using DXMXML;

namespace DXMTool
{
    public class ModbusTCPTypesPair
    {
        public ModbusTCPTypesPair()
        {
            Item1 = "Holding register";
            Item2 = ModbusTCP.ModbusTCPRule.ModbusTCPRemoteTypes.hold_reg;
        }

        public string Item1 { get; set; }          // Description
        public ModbusTCP.ModbusTCPRule.ModbusTCPRemoteTypes Item2 { get; set; }      // Rule
    }
}
