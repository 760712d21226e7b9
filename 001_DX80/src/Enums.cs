/*
 * Enumerations for the DX80 code: byte codes for boost power levels, counter modes, the RF and LCD
 * micro choices, flag bits for default-output conditions, and the byte offsets of per-point EEPROM
 * parameters. Where a stored code differs from its label, a Description attribute carries the
 * text.
 */
using System;
using System.ComponentModel;

namespace DX80
{
    // Backup and battery boost control enum
    public enum BoostPowerSetting : byte
    {
        /// <summary>
        /// Each member's byte is a code and not the voltage itself (off is 0xff and 24V is 0x03),
        /// so the Description text is the only readable voltage.
        /// </summary>
        [Description("0V")]
        off = 0xff,

        [Description("5V")]
        five = 0xcc,

        [Description("7V")]
        seven = 0x7d,

        [Description("10V")]
        ten = 0x45,

        [Description("12V")]
        twelve = 0x37,

        [Description("15V")]
        fifteen = 0x20,

        [Description("20V")]
        twenty = 0x0c,

        [Description("24V")]
        twentyfour = 0x03
    }

    /// <summary>
    /// The enum is backed by ushort although every value fits in a byte; the values 0 to 4 are
    /// single modes, not combinable flags.
    /// </summary>
    public enum CounterConfig : ushort
    {
        [Description("None")]
        None = 0x00,
        [Description("16 bit")]
        SixteenBit = 0x01,
        [Description("32 bit")]
        ThirtyTwoBit = 0x02,
        [Description("Toggle")]
        Toggle = 0x03,
        [Description("Latch")]
        Latch = 0x04
    }

    public enum DX80Micro : byte
    {
        RF,
        LCD
    }

    /// <summary>
    /// Each condition is its own bit, so several can be combined: PowerUp | HostLinkFail is 0x09,
    /// and None (0) means no condition is set.
    /// </summary>
    [Flags]
    public enum DefaultOutputConditions : ushort
    {
        None = 0x00,
        PowerUp = 0x01,
        OutOfSync = 0x02,
        NodeLinkFail = 0x04,
        HostLinkFail = 0x08,
        GatewayLinkFail = 0x10,
    }

    /// <summary>
    /// Each member is a byte offset from 0x00 to 0x1e. Sixteen-bit values are split into Low and
    /// High members at consecutive offsets, such as SampleIntervalLow 0x03 and SampleIntervalHigh
    /// 0x04.
    /// </summary>
    public enum EEPROMLocations : byte
    {
        HighSpeedMask = 0x00,
        Enabled = 0x01,
        IOType = 0x02,
        SampleIntervalLow = 0x03,
        SampleIntervalHigh = 0x04,
        ReportIntervalLow = 0x05,
        ReportIntervalHigh = 0x06,
        WarmupTime = 0x07,
        SampleRising = 0x08,
        SampleFalling = 0x09,
        ActiveThresholdLow = 0x0a,
        ActiveThresholdHigh = 0x0b,
        HysteresisLow = 0x0c,
        HysteresisHigh = 0x0d,
        MultipleInReport = 0x0e,
        Voltage = 0x0f,
        Units = 0x10,
        PowerSupplyNumber = 0x11,
        ReportType = 0x12,
        DeltaLow = 0x13,
        DeltaHigh = 0x14,
        InvertIO = 0x15,
        DefaultValueLow = 0x16,
        DefaultValueHigh = 0x17,
        FilterSetting = 0x18, 
        BaselineThresh_SerialConfig = 0x19,   
        BaselineFilter = 0x1a,
        Misc = 0x1b,
        CounterEnable = 0x1c,
        SerialMemoryAddress = 0x1d,
        InternalMapping = 0x1e
    }

}
