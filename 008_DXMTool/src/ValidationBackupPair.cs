/*
 * Pairs a label (Item1) with an IOLinkBus.IOLinkValidationBackup (Item2), defaulting to "No Device
 * Check" with NoCheck.
 */
using DXMXML;

namespace DXMTool
{
    public class ValidationBackupPair
    {
        public string Item1 { get; set; }
        public IOLinkBus.IOLinkValidationBackup Item2 { get; set; }

        public ValidationBackupPair()
        {
            Item1 = "No Device Check";
            Item2 = IOLinkBus.IOLinkValidationBackup.NoCheck;
        }
    }
}
