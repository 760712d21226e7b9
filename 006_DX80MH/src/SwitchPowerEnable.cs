using System;

namespace DX80_MH
{
    /// <summary>
    /// The switched power outputs an input may use, one bit each, as held in the register at
    /// IONumber * 50 + 1004. CompleteMaskAndVoltage is no real mask: it asks an input for the first
    /// output of its collection, with the voltage.
    /// </summary>
    [Flags]
    public enum SwitchPowerEnable : ushort
    {
        None = 0,
        SP1 = 1,
        SP2 = 2,
        SP3 = 4,
        SP4 = 8,
        CompleteMaskAndVoltage = 0xFFFF
    }
}
