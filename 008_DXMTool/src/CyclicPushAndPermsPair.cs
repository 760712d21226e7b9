/*
 * Pairs a description (Item1) with a LocalRegister.CyclicPushAndPerms value (Item2); the
 * parameterless constructor gives "None" with CyclicPushAndPerms.None, the other takes both from
 * its arguments.
 */
using DXMXML;

namespace DXMTool
{
    public class CyclicPushAndPermsPair
    {
        public CyclicPushAndPermsPair()
        {
            Item1 = "None";
            Item2 = LocalRegister.CyclicPushAndPerms.None;
        }

        public CyclicPushAndPermsPair(string desc, LocalRegister.CyclicPushAndPerms perm)
        {
            Item1 = desc;
            Item2 = perm;
        }

        public string Item1 { get; set; }          // Description
        public LocalRegister.CyclicPushAndPerms Item2 { get; set; }      // Perm
    }
}
