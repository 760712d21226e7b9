using System;
using System.ComponentModel;

namespace DX80
{
    /// <summary>
    /// Parameter byte sent with the I/O point codes 0xA0 + point (read) and 0x80 + point (write).
    /// Each value is the point's EEPROM offset of the same setting (EEPROMLocations). OUTPUT_FORMAT
    /// and BLOCK_NUM have no offset there and take the next free numbers.
    /// </summary>
    public enum IOExtendedControlParameters : byte
    {
        Enabled = 0x01,
        IOType = 0x02,
        SAMPLE_INTERVAL = 0x03,
        REPORT_INTERVAL = 0x05,
        SwitchPowerDelay = 0x07,
        DEMOD_RISING = 0x08,
        DEMOD_FALLING = 0x09,
        THRESHOLD = 0x0a,
        HYSTERESIS = 0x0c,
        PULSE_WIDTH = 0x0e,
        BoostPower = 0x0f,
        UNITS = 0x10,
        SwitchPower = 0x11,
        REPORT_TYPE = 0x12,
        DELTA = 0x13,
        Invert = 0x15,
        DEFAULT_OUTPUT_VALUE = 0x16,
        FILTER_SCALE = 0x18,
        BACKGROUND_THRESHOLD = 0x19,
        BACKGROUND_SCALE = 0x1a,
        Miscellaneous = 0x1b,
        IOTimerConfigAction = 0x1c,
        SerialAddress = 0x1d,
        INTERNAL_OUTPUT_MAP = 0x1e,
        OUTPUT_FORMAT = 0x1f,
        BLOCK_NUM = 0x20
    }

    /// <summary>
    /// The radio a link points at: nodes are their IDs 1–47 (cast from the number), the gateway is
    /// 100, and 0 is no radio.
    /// </summary>
    public enum LinkedRadio : byte
    {
        None = 0,
        gateway = 100
    }

    /// <summary>
    /// High byte of the command word written to a radio's control register (code &lt;&lt; 8 | param).
    /// The I/O point codes add the point number to their base.
    /// </summary>
    public enum ExtendedControlCodes : byte
    {
        RebootRadio = 0x01,
        ResetSystemParameters = 0x02,
        ResetIOPoints = 0x03,
        ClearIOLinks = 0x07,
        SiteSurvey = 0x20,
        WriteIOPointBase = 0x80,
        WriteBindingCode = 0x91,
        WriteNodeParameter = 0x92,
        WriteGatewayParameter = 0x93,
        WriteGatewayLCDParameter = 0x94,
        ReadIOPointBase = 0xA0,
        ReadBindingCode = 0xB1,
        ReadNodeParameter = 0xB2,
        ReadGatewayParameter = 0xB3,
        ReadGatewayLCDParameter = 0xB4
    }

    /// <summary>
    /// Node parameter numbers for codes 0xB2/0x92. Each is the parameter's first column in the
    /// legacy RF block 0x11; the last three are not in that block and follow it.
    /// </summary>
    public enum NodeSystemParameters : byte
    {
        LinkCodeLSB = 0x00,
        LinkCode = 0x01,
        LedControl = 0x02,
        RangeTestTimeout = 0x03,
        MinPowerLevel = 0x05,
        MaxPowerLevel = 0x06,
        DefaultPowerLevel = 0x07,
        RtestTimeout = 0x08,
        ExtendedDisconnectTimeout = 0x09,
        FastDisconnectTimeout = 0x0A,
        Compatibility_P1P2 = 0x0B,
        P3Direction = 0x0D,
        BlinkRate = 0x0E,
        NetworkID = 0x0F,
        NetworkIDGroup = 0x10,
        SoftwareSwitchRDL = 0x11,
        pADSThreshold = 0x12,
        ReStorTimeout = 0x13,
        rADSThreshold = 0x14,
        LoopDownHold = 0x16,
        pADSturn = 0x17,
        rADSturn = 0x19,
        PowerLevelAtStartup = 0x1B,
        InvalidParamterNumber = 0x1D,
        NumberOfParameters = 0x1E,
        DatalinkStrength = 0x1F,
        RXModeToggleTimer = 0x20,
        DefaultParameters = 0x21
    }

    /// <summary>
    /// Gateway parameter numbers for codes 0xB3/0x93.
    /// </summary>
    public enum GatewaySystemParameters : byte
    {
        NodeHeartbeat = 0,
        GatewayHeartbeat = 1,
        PollingInterval = 2,
        TDMASettings = 3,
        TDMABehavior = 4,
        RelinkTimer = 5,
        MaxBadNodeCount = 6,
        DefaultParameters = 7
    }

    /// <summary>
    /// Gateway LCD parameter numbers for codes 0xB4/0x94. 32 (server ID), 33 (baud code) and 36
    /// (parity) are read by number and have no name here.
    /// </summary>
    public enum GatewayLCDParameters : byte
    {
        HostTimeout = 0,
        AutoRecovery = 1,
        APSetting = 2,
        NetIDSetting = 3,
        PollingInterval = 4
    }

    /// <summary>
    /// Bits 6–7 of the switch power byte: the unit of the warm-up delay.
    /// </summary>
    public enum PowerSupplyScale : byte
    {
        SixtyTwo5 = 0x00,
        OneTwenty5 = 0x40,
        TwoFifty = 0x80,
        FiveHundred = 0xC0
    }

    /// <summary>
    /// Low three bits of the switch power byte: the supply number, 0 is off.
    /// </summary>
    public enum PowerSupply : byte
    {
    }

    /// <summary>
    /// Gateway polling interval codes. Each Description is the interval in seconds.
    /// </summary>
    public enum PollingIntervals : byte
    {
        [Description("0.0625")]
        SixtyTwo5ms = 0,
        [Description("0.125")]
        OneTwenty5ms = 1,
        [Description("0.25")]
        TwoFiftyms = 2,
        [Description("0.5")]
        FiveHundredms = 3,
        [Description("1")]
        OneSecond = 4,
        [Description("2")]
        TwoSeconds = 5,
        [Description("4")]
        FourSeconds = 6,
        [Description("8")]
        EightSeconds = 7,
        [Description("16")]
        SixteenSeconds = 8,
        [Description("32")]
        ThirtyTwoSeconds = 9,
        [Description("64")]
        SixtyFourSeconds = 10
    }

    /// <summary>
    /// Gateway TDMA byte; the low nibble is the exponent of the heartbeat formula.
    /// </summary>
    public enum TDMASettings : byte
    {
    }

    /// <summary>
    /// Stored gateway TDMA behaviour word.
    /// </summary>
    public enum TDMAType : byte
    {
    }

    /// <summary>
    /// Stored node RX mode toggle word.
    /// </summary>
    public enum RXInterval : ushort
    {
    }

    /// <summary>
    /// Stored node data link strength word.
    /// </summary>
    public enum NodeHealth : ushort
    {
    }

    /// <summary>
    /// Stored input report type word.
    /// </summary>
    public enum ReportType : ushort
    {
    }

    public enum InputUnits : byte
    {
        None = 0,
        Discrete = 1,
        ZeroTo20ma = 2,
        FourTo20ma = 3,
        ZeroTo10V = 4,
        TempC = 5,
        TempF = 6,
        LowResTempC = 7,
        LowResTempF = 8,
        Humidity = 9,
        Raw = 10,
        AsyncCounter16 = 11
    }

    public enum OutputUnits : byte
    {
        None = 0,
        Discrete = 1,
        ZeroTo10V = 2,
        ZeroTo10VSignedAnalog = 3,
        ZeroTo10VUnsignedAnalog = 4,
        FourTo20ma = 5,
        FourTo20maSignedAnalogA = 6,
        FourTo20maSignedAnalogB = 7,
        FourTo20maUnsignedAnalog = 8,
        ZeroTo20ma = 9,
        ZeroTo20maSignedAnalog = 10,
        ZeroTo20maUnsignedAnalog = 11,
        Raw = 12
    }

    public enum InternalMapValues : byte
    {
        None = 0
    }

    /// <summary>
    /// 1-based gateway holding registers with a fixed meaning.
    /// </summary>
    public enum GatewaySpecialRegisters : ushort
    {
        /// <summary>
        /// First of the three bit-packed registers (319–321) marking the radios in the system.
        /// </summary>
        BitPackedStatusBegin = 319
    }

    /// <summary>
    /// Second payload byte of a system configuration (EEPROM read) request.
    /// </summary>
    public enum SystemControlReadSubcommand : byte
    {
        ReadEEPROM = 0x01
    }

    /// <summary>
    /// Second payload byte of a system control (EEPROM write) request.
    /// </summary>
    public enum SystemControlWriteSubcommand : byte
    {
        WriteEEPROM = 0x02
    }
}
