using System.Collections.Generic;

namespace DX80_MH
{
    /// <summary>
    /// Something whose settings live in a multihop device's holding registers: the registers to
    /// read, the known values to write, and the values read back.
    /// </summary>
    public interface IMultihopParameters
    {
        Dictionary<ushort, ushort> GetConfigurationData();
        List<ushort> RegistersToRead();
        void SetConfigurationData(Dictionary<ushort, ushort?> configData);
    }
}
