/*
 * Two firewall actions, Block or Pass, as a plain enum.
 */
namespace DXMXML
{
    public enum FirewallFlags
    {
        Block,
        Pass
    }
}
