using System;

namespace DX80_MH
{
    /// <summary>
    /// The inputs read while an input's switched power is on, one bit each: bit x is input x + 1.
    /// </summary>
    [Flags]
    public enum ExtendedInputRead : ushort
    {
        None = 0,
        Input1 = 1 << 0,
        Input2 = 1 << 1,
        Input3 = 1 << 2,
        Input4 = 1 << 3,
        Input5 = 1 << 4,
        Input6 = 1 << 5,
        Input7 = 1 << 6,
        Input8 = 1 << 7,
        Input9 = 1 << 8,
        Input10 = 1 << 9,
        Input11 = 1 << 10,
        Input12 = 1 << 11,
        Input13 = 1 << 12,
        Input14 = 1 << 13,
        Input15 = 1 << 14,
        Input16 = 1 << 15
    }
}
