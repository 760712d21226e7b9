namespace DXMXML
{
    /// <summary>
    /// Outcomes of saving or loading an XML configuration: two success kinds, then the failure
    /// kinds.
    /// </summary>
    public enum XMLSaveLoadResult
    {
        Success,
        Success_OldConfigFormat,
        Fail_UnableToOpen,
        Fail_MalformedXML,
        Fail_DeviceModelMismatch,
        Fail
    }
}
