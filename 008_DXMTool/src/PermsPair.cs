/*
 * Pairs a description (Item1) with a LocalRegister.Perms value (Item2); the parameterless
 * constructor gives "None" with Perms.None, the other takes both from its arguments.
 */
using DXMXML;

namespace DXMTool
{
    public class PermsPair
    {
        public PermsPair()
        {
            Item1 = "None";
            Item2 = LocalRegister.Perms.None;
        }

        public PermsPair(string desc, LocalRegister.Perms perm)
        {
            Item1 = desc;
            Item2 = perm;
        }

        public string Item1 { get; set; }          // Description
        public LocalRegister.Perms Item2 { get; set; }      // Perm
    }
}
