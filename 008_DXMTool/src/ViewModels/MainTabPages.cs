namespace DXMTool.ViewModels
{
    /// <summary>
    /// Main tab indices the device view models select. Index 0 is the connection tab; Config is the
    /// first configuration tab, the one the model view models open on their first selection.
    /// </summary>
    public enum MainTabPages
    {
        Config = 1
    }
}
