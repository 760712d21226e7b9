/*
 * Two-state flag for whether a file has changed or not.
 */
namespace DXMXML
{
    public enum FileStatus
    {
        Changed,
        Unchanged
    }
}
