/*
 * Pairs a display string (Item1) with a LocalRegister.LogValue (Item2), defaulting to "None" with
 * LogValue.None.
 */
using DXMXML;

namespace DXMTool
{
    public class LogValuePair
    {
        public LogValuePair()
        {
            Item1 = "None";
            Item2 = LocalRegister.LogValue.None;
        }

        public string Item1 { get; set; }          // String
        public LocalRegister.LogValue Item2 { get; set; }      // perm
    }
}
