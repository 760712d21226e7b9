/*
 * Holds the configuration of one input channel as nullable 16-bit register values, and exposes
 * them as change-notifying properties for data binding. The InType value selects the active kind
 * of input through the Has* properties, and a static table turns it into a base register address
 * to which per-kind offset enums are added. RegistersToRead lists the addresses to fetch.
 * SetConfigurationData copies an address-to-value map back into the per-kind dictionaries, and
 * GetConfigurationData builds the address-to-value map to write, leaving out entries that are
 * still null. All three choose their sections from InType and HasTemperature, so those must be set
 * before they run. The switch-power members mask their base-class values by which outputs
 * SwitchPowerCollection says the channel has.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace DX80_MH;

/// <summary>
/// Keeps one Dictionary of nullable ushort per input kind, keyed by that kind's offset enum. A null
/// entry means "not loaded or not set". Null entries are skipped by GetConfigurationData, and their
/// getters read them as 0 or as a stated default. Properties translate between UI-friendly ints and
/// bools and the raw register words. Each FireAll*Props method re-raises PropertyChanged for a
/// whole group after a bulk load or clear.
/// </summary>
public class Input : InputBase, IMultihopParameters
{
    /// <summary>
    /// Offsets added to the base address from _TypeToRegisterStart for analog inputs, and also for
    /// universal inputs because HasAnalog includes them. For example, Analog2 has base 3320, so
    /// Threshold is read and written at 3320 + 8 = 3328.
    /// </summary>
    public enum AnalogOffset : ushort
    {
        MaxValue = 1,
        MinValue = 2,
        EnableFullScale = 3,
        Threshold = 8,
        Hysteresis = 9,
        Delta = 10,
        SampleHigh = 16,
        SampleLow = 17,
        ChangeOfStatePushEnable = 18,
        MedianFilterEnable = 19,
        TauFilter = 20
    }

    /// <summary>
    /// Kind of temperature sensor on an analog input. It lives only in _HasTemperature and is never
    /// written to a register here. Any value other than None makes TemperatureInput true, and that
    /// switches threshold handling to signed values and adds the TempOffset registers to the read,
    /// write and load sets.
    /// </summary>
    public enum AnalogTemp
    {
        [System.ComponentModel.Description("None")]
        None = 0,
        [System.ComponentModel.Description("RTD")]
        RTD = 1,
        [System.ComponentModel.Description("Thermistor")]
        thermistor = 2,
        [System.ComponentModel.Description("Thermocouple")]
        Thermocouple = 3
    }

    /// <summary>
    /// Offsets from a counter input's base address. The preset trio (SetPresetValue,
    /// CounterPresetHigh, CoutnerPresetLow) is left out of the bulk read, write and load loops, so
    /// only EnableFreqEvent travels through those maps.
    /// </summary>
    public enum CounterOffset : ushort
    {
        EnableFreqEvent = 1,
        SetPresetValue = 3,
        CounterPresetHigh = 4,
        CoutnerPresetLow = 5
    }

    /// <summary>
    /// Offsets from a discrete input's base address. HighRegForCounter and LowRegForCounter are
    /// kept out of GetConfigurationData and RegistersToRead, but SetConfigurationData still loads
    /// them if the map supplies their addresses.
    /// </summary>
    public enum DiscreteOffset : ushort
    {
        PNPorNPN = 1,
        SampleHigh = 2,
        SampleLow = 3,
        EnableLatchonChangeOfState = 4,
        EnableDiscreteInputTimeActiveCounter = 5,
        RisingEdgeCounter = 13,
        FallingEdgeCounter = 14,
        HighRegForCounter = 15,
        LowRegForCounter = 16
    }

    /// <summary>
    /// Kind and instance of the channel; None is 0. Each member has a Description attribute that
    /// the Description property reads through reflection. Each member also has an entry in
    /// _TypeToRegisterStart, so looking up the current InType in that table does not throw
    /// KeyNotFoundException.
    /// </summary>
    public enum InputType : ushort
    {
        [System.ComponentModel.Description("Unused")]
        None = 0,
        [System.ComponentModel.Description("Discrete Input 1")]
        Discrete1 = 1,
        [System.ComponentModel.Description("Discrete Input 2")]
        Discrete2 = 2,
        [System.ComponentModel.Description("Discrete Input 3")]
        Discrete3 = 3,
        [System.ComponentModel.Description("Discrete Input 4")]
        Discrete4 = 4,
        [System.ComponentModel.Description("Discrete Input 5")]
        Discrete5 = 5,
        [System.ComponentModel.Description("Discrete Input 6")]
        Discrete6 = 6,
        [System.ComponentModel.Description("Discrete Input 7")]
        Discrete7 = 7,
        [System.ComponentModel.Description("Discrete Input 8")]
        Discrete8 = 8,
        [System.ComponentModel.Description("Discrete Input 9")]
        Discrete9 = 9,
        [System.ComponentModel.Description("Discrete Input 10")]
        Discrete10 = 10,
        [System.ComponentModel.Description("Discrete Input 11")]
        Discrete11 = 11,
        [System.ComponentModel.Description("Discrete Input 12")]
        Discrete12 = 12,
        [System.ComponentModel.Description("Analog Input 1")]
        Analog1 = 13,
        [System.ComponentModel.Description("Analog Input 2")]
        Analog2 = 14,
        [System.ComponentModel.Description("Analog Input 3")]
        Analog3 = 15,
        [System.ComponentModel.Description("Analog Input 4")]
        Analog4 = 16,
        [System.ComponentModel.Description("Analog Input 5")]
        Analog5 = 17,
        [System.ComponentModel.Description("Analog Input 6")]
        Analog6 = 18,
        [System.ComponentModel.Description("Analog Input 7")]
        Analog7 = 19,
        [System.ComponentModel.Description("Analog Input 8")]
        Analog8 = 20,
        [System.ComponentModel.Description("Analog Input 9")]
        Analog9 = 21,
        [System.ComponentModel.Description("Counter Input 1")]
        Counter1 = 22,
        [System.ComponentModel.Description("Counter Input 2")]
        Counter2 = 23,
        [System.ComponentModel.Description("Counter Input 3")]
        Counter3 = 24,
        [System.ComponentModel.Description("Counter Input 4")]
        Counter4 = 25,
        [System.ComponentModel.Description("Mgage")]
        Mgage = 26,
        [System.ComponentModel.Description("Ultrasonic")]
        UltraSonic = 27,
        [System.ComponentModel.Description("Universal 1")]
        Universal1 = 28,
        [System.ComponentModel.Description("Universal 2")]
        Universal2 = 29,
        [System.ComponentModel.Description("Universal 3")]
        Universal3 = 30,
        [System.ComponentModel.Description("Universal 4")]
        Universal4 = 31,
        [System.ComponentModel.Description("Universal 5")]
        Universal5 = 32,
        [System.ComponentModel.Description("Universal 6")]
        Universal6 = 33,
        [System.ComponentModel.Description("Universal 7")]
        Universal7 = 34,
        [System.ComponentModel.Description("Universal 8")]
        Universal8 = 35,
        [System.ComponentModel.Description("Universal 9")]
        Universal9 = 36,
        [System.ComponentModel.Description("Optically Isolated 1")]
        OpticallyIsolated1 = 37,
        [System.ComponentModel.Description("Optically Isolated 2")]
        OpticallyIsolated2 = 38,
        [System.ComponentModel.Description("SDI-12 Input 1")]
        SDI_12A = 39,
        [System.ComponentModel.Description("SDI-12 Input 2")]
        SDI_12B = 40,
        [System.ComponentModel.Description("SDI-12 Input 3")]
        SDI_12C = 41,
        [System.ComponentModel.Description("SDI-12 Input 4")]
        SDI_12D = 42,
        [System.ComponentModel.Description("SDI-12 Input 5")]
        SDI_12E = 43,
        [System.ComponentModel.Description("Serial Input 1")]
        SerialInput1 = 44,
        [System.ComponentModel.Description("Serial Input 2")]
        SerialInput2 = 45,
        [System.ComponentModel.Description("Serial Input 3")]
        SerialInput3 = 46,
        [System.ComponentModel.Description("Serial Input 4")]
        SerialInput4 = 47,
        [System.ComponentModel.Description("Serial Input 5")]
        SerialInput5 = 48,
        [System.ComponentModel.Description("Serial Input 6")]
        SerialInput6 = 49,
        [System.ComponentModel.Description("Serial Input 7")]
        SerialInput7 = 50,
        [System.ComponentModel.Description("Serial Input 8")]
        SerialInput8 = 51,
        [System.ComponentModel.Description("Serial Input 9")]
        SerialInput9 = 52,
        [System.ComponentModel.Description("Serial Input 10")]
        SerialInput10 = 53,
        [System.ComponentModel.Description("Serial Input 11")]
        SerialInput11 = 54,
        [System.ComponentModel.Description("Serial Input 12")]
        SerialInput12 = 55,
        [System.ComponentModel.Description("Serial Input 13")]
        SerialInput13 = 56,
        [System.ComponentModel.Description("Serial Input 14")]
        SerialInput14 = 57,
        [System.ComponentModel.Description("Serial Input 15")]
        SerialInput15 = 58,
        [System.ComponentModel.Description("Serial Input 16")]
        SerialInput16 = 59
    }

    /// <summary>
    /// Bit flags in which a set bit turns an axis off and 0 leaves every axis on. For example,
    /// X_off | Z_off is 1 + 4 = 5, which leaves only Y active.
    /// </summary>
    [Flags]
    public enum MgageAxes : ushort
    {
        AllEnabled = 0,
        X_off = 1,
        Y_off = 2,
        Z_off = 4
    }

    /// <summary>
    /// Offsets from the Mgage base address 4500. Every member is included in the bulk read, write
    /// and load loops. For example, BaselineDriftFilterTau is at 4500 + 14 = 4514.
    /// </summary>
    public enum MgageOffset : ushort
    {
        SetBaseline = 1,
        DisableAxes = 2,
        DisableCompensationMedianFilter = 3,
        DisableSensingMedianFilter = 4,
        LowPassFilter = 5,
        SampleHigh = 6,
        SampleLow = 7,
        Delta = 8,
        Threshold = 10,
        Hysteresis = 11,
        BaselineDriftFilterTime = 12,
        BaselineDriftFilterThreshold = 13,
        BaselineDriftFilterTau = 14,
        BaselineDiffSignalValueTotal = 21,
        BaselineDiffSignalValue_X = 22,
        BaselineDiffSignalValue_Y = 23,
        BaselineDiffSignalValue_Z = 24,
        BaselineValue_X = 25,
        BaselineValue_Y = 26,
        BaselineValue_Z = 27,
        RawSignalValue_X = 28,
        RawSignalValue_Y = 29,
        RawSignalValue_Z = 30
    }

    /// <summary>
    /// Command choices for an SDI-12 input. The M group uses values 10 to 19 and the C group uses
    /// 20 to 29, and those values are stored directly in the DeviceCommand register. The
    /// SDI12Command getter maps the bare stored values 0 and 1 onto M and C.
    /// </summary>
    public enum SDI12Commands : ushort
    {
        [System.ComponentModel.Description("xM!")]
        M = 10,
        [System.ComponentModel.Description("xM1!")]
        M1 = 11,
        [System.ComponentModel.Description("xM2!")]
        M2 = 12,
        [System.ComponentModel.Description("xM3!")]
        M3 = 13,
        [System.ComponentModel.Description("xM4!")]
        M4 = 14,
        [System.ComponentModel.Description("xM5!")]
        M5 = 15,
        [System.ComponentModel.Description("xM6!")]
        M6 = 16,
        [System.ComponentModel.Description("xM7!")]
        M7 = 17,
        [System.ComponentModel.Description("xM8!")]
        M8 = 18,
        [System.ComponentModel.Description("xM9!")]
        M9 = 19,
        [System.ComponentModel.Description("xC!")]
        C = 20,
        [System.ComponentModel.Description("xC1!")]
        C1 = 21,
        [System.ComponentModel.Description("xC2!")]
        C2 = 22,
        [System.ComponentModel.Description("xC3!")]
        C3 = 23,
        [System.ComponentModel.Description("xC4!")]
        C4 = 24,
        [System.ComponentModel.Description("xC5!")]
        C5 = 25,
        [System.ComponentModel.Description("xC6!")]
        C6 = 26,
        [System.ComponentModel.Description("xC7!")]
        C7 = 27,
        [System.ComponentModel.Description("xC8!")]
        C8 = 28,
        [System.ComponentModel.Description("xC9!")]
        C9 = 29
    }

    /// <summary>
    /// Offsets from an SDI-12 input's base address. DeviceAddress and DeviceCommand are single
    /// registers. Register1 to Register12 are the starts of per-register blocks, and a field's
    /// SDI_12RegisterOffset is added to that start. For example, SDI_12B's Float flag for Register3
    /// is at 11200 + 30 + 6 = 11236. Fields use offsets 1 to 6, so blocks spaced 10 apart do not
    /// overlap.
    /// </summary>
    public enum SDI_12Offset : ushort
    {
        DeviceAddress = 1,
        DeviceCommand = 2,
        Register1 = 10,
        Register2 = 20,
        Register3 = 30,
        Register4 = 40,
        Register5 = 50,
        Register6 = 60,
        Register7 = 70,
        Register8 = 80,
        Register9 = 90,
        Register10 = 140,
        Register11 = 150,
        Register12 = 160
    }

    /// <summary>
    /// Field offsets inside one SDI-12 register block. They are added to the block start from
    /// SDI12Register.SDI12RegID, and they are the keys of each register's _SDI12RegisterValues
    /// dictionary.
    /// </summary>
    public enum SDI_12RegisterOffset : Int32
    {
        Enable = 1,
        DecimalMove = 2,
        MoveRightOrLeft = 3,
        SignedOrUnsigned = 4,
        SixteenOr32Bit = 5,
        Float = 6
    }

    /// <summary>
    /// Offsets added to the same analog base address as AnalogOffset. Their values 4 to 7 fall in
    /// the gap between AnalogOffset's 3 and 8, so the temperature and analog registers of one input
    /// never share an address.
    /// </summary>
    public enum TempOffset : ushort
    {
        TempDegreeFC = 4,
        TempScaling = 5,
        ThermocoupleType = 6,
        TempResolution = 7
    }

    /// <summary>
    /// Thermocouple letter stored as a raw register value from 0 to 14. An unset register reads
    /// back as 0, which is B.
    /// </summary>
    public enum ThermocoupleType : ushort
    {
        B = 0,
        C = 1,
        D = 2,
        E = 3,
        G = 4,
        J = 5,
        K = 6,
        L = 7,
        M = 8,
        N = 9,
        P = 10,
        R = 11,
        S = 12,
        T = 13,
        U = 14
    }

    /// <summary>
    /// Offsets from the ultrasonic base address 4809. For example, LowPassFilter, which the
    /// UltrasonicTauFilter property edits, is at 4809 + 11 = 4820.
    /// </summary>
    public enum UltrasonicOffset : ushort
    {
        MaxScaleValue = 1,
        MinScaleValue = 2,
        EnableRegisterFullScale = 3,
        Threshold = 4,
        Hysteresis = 5,
        Delta = 6,
        SampleHigh = 7,
        SampleLow = 8,
        ChangeOfStatePushEnable = 9,
        MedianFilterEnable = 10,
        LowPassFilter = 11
    }

    /// <summary>
    /// Mode stored in a universal input's InputType register. No member has value 6, and an unset
    /// register reads as NPNRawFast (8) through InputTypeUniversal.
    /// </summary>
    public enum UniversalInputType : ushort
    {
        [System.ComponentModel.Description("NPN")]
        NPN = 0,
        [System.ComponentModel.Description("PNP")]
        PNP = 1,
        [System.ComponentModel.Description("0-20ma")]
        ZeroTo20ma = 2,
        [System.ComponentModel.Description("0-10V")]
        ZeroTo10V = 3,
        [System.ComponentModel.Description("Thermistor")]
        TenKThermistor = 4,
        [System.ComponentModel.Description("Potentionometer")]
        PotSense = 5,
        [System.ComponentModel.Description("Bridge")]
        Bridge = 7,
        [System.ComponentModel.Description("NPN Raw Fast")]
        NPNRawFast = 8
    }

    /// <summary>
    /// Offsets from a universal input's base, which is the same as the analog base with the same
    /// number. InputType shares offset 6 with TempOffset.ThermocoupleType, which is why the
    /// temperature loops skip ThermocoupleType when HasUniversal is true. For example, Universal1's
    /// EnableRising is at 3300 + 1608 = 4908.
    /// </summary>
    public enum UniversalOffset : ushort
    {
        InputType = 6,
        EnableRising = 1608,
        EnableFalling = 1609,
        HighRegForCounter = 1610,
        LowRegForCounter = 1611
    }

    #region Analog

    /// <summary>
    /// True for any sensor kind other than None, whatever InType is. SetCondtionValue,
    /// GetConditionValue and Description combine it with !HasUniversal.
    /// </summary>
    public bool TemperatureInput
    {
        get
        {
            return HasTemperature != AnalogTemp.None;
        }
    }

    /// <summary>
    /// True only for thermocouples, which are the only kind that uses the AnalogTCType register.
    /// </summary>
    public bool HasThermocouple
    {
        get
        {
            return HasTemperature == AnalogTemp.Thermocouple;
        }
    }

    private AnalogTemp _HasTemperature;

    /// <summary>
    /// The setter also raises notifications for HasThermocouple and TemperatureInput, because both
    /// are computed from this field and have no setter of their own.
    /// </summary>
    public AnalogTemp HasTemperature
    {
        get
        {
            return _HasTemperature;
        }
        set
        {
            _HasTemperature = value;
            OnPropertyChanged(nameof(HasTemperature));
            OnPropertyChanged(nameof(HasThermocouple));
            OnPropertyChanged(nameof(TemperatureInput));
        }
    }

    /// <summary>
    /// Universal1 to Universal9 count as analog too. A universal input therefore goes through the
    /// analog sections of the read, write and load methods as well as the universal ones.
    /// </summary>
    public bool HasAnalog
    {
        get
        {
            return ((_InType == InputType.Analog1) || (_InType == InputType.Analog2) || (_InType == InputType.Analog3) || (_InType == InputType.Analog4) || (_InType == InputType.Analog5) || (_InType == InputType.Analog6) || (_InType == InputType.Analog7) || (_InType == InputType.Analog8) || (_InType == InputType.Analog9) || (_InType == InputType.Universal1) || (_InType == InputType.Universal2) || (_InType == InputType.Universal3) || (_InType == InputType.Universal4) || (_InType == InputType.Universal5) || (_InType == InputType.Universal6) || (_InType == InputType.Universal7) || (_InType == InputType.Universal8) || (_InType == InputType.Universal9));
        }
    }

    /// <summary>
    /// Shares the TempScaling register with AnalogTempScaling. It reads true only when that
    /// register holds exactly 1, so null and any other value read false.
    /// </summary>
    public bool AnalogDouble
    {
        get
        {
            return _TemperatureParameters[TempOffset.TempScaling] == 1;
        }
        set
        {
            if (value)
            {
                _TemperatureParameters[TempOffset.TempScaling] = 1;
            }
            else
            {
                _TemperatureParameters[TempOffset.TempScaling] = 0;
            }
            OnPropertyChanged(nameof(AnalogDouble));
        }
    }

    /// <summary>
    /// Like the other bool wrappers, it compares a nullable ushort with 1. A null register is not
    /// equal to 1, so an unloaded flag reads false rather than throwing.
    /// </summary>
    public bool AnalogChangeOfStatePushEnable
    {
        get
        {
            return _AnalogParameters[AnalogOffset.ChangeOfStatePushEnable] == 1;
        }
        set
        {
            if (value)
            {
                _AnalogParameters[AnalogOffset.ChangeOfStatePushEnable] = 1;
            }
            else
            {
                _AnalogParameters[AnalogOffset.ChangeOfStatePushEnable] = 0;
            }
            OnPropertyChanged(nameof(AnalogChangeOfStatePushEnable));
        }
    }

    /// <summary>
    /// Clamps the int into the ushort range before storing. For example, 70000 is stored as 65535,
    /// and -5 or 0 is stored as 0. A null register reads as 0.
    /// </summary>
    public int AnalogDelta
    {
        get
        {
            return _AnalogParameters[AnalogOffset.Delta].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            // Values above 65535 would make Convert.ToUInt16 throw OverflowException, so they are
            // capped first. Negative values skip both branches and stay 0.
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _AnalogParameters[AnalogOffset.Delta] = newValue;
            OnPropertyChanged(nameof(AnalogDelta));
        }
    }

    /// <summary>
    /// Goes through GetConditionValue and SetCondtionValue so that a temperature input on a
    /// non-universal channel can hold a negative threshold as a 16-bit two's-complement word.
    /// </summary>
    public int AnalogThreshold
    {
        get
        {
            return GetConditionValue(_AnalogParameters[AnalogOffset.Threshold]);
        }
        set
        {
            _AnalogParameters[AnalogOffset.Threshold] = SetCondtionValue(value);
            OnPropertyChanged(nameof(AnalogThreshold));
        }
    }

    /// <summary>
    /// Same signed or unsigned conversion as AnalogThreshold. The way the value is read back
    /// depends on HasTemperature and InType at the moment of reading, not at the moment of writing.
    /// </summary>
    public int AnalogHysteresis
    {
        get
        {
            return GetConditionValue(_AnalogParameters[AnalogOffset.Hysteresis]);
        }
        set
        {
            _AnalogParameters[AnalogOffset.Hysteresis] = SetCondtionValue(value);
            OnPropertyChanged(nameof(AnalogHysteresis));
        }
    }

    /// <summary>
    /// Stores 1 or 0. Reads true only when the register holds exactly 1.
    /// </summary>
    public bool AnalogEnableFullScale
    {
        get
        {
            return _AnalogParameters[AnalogOffset.EnableFullScale] == 1;
        }
        set
        {
            if (value)
            {
                _AnalogParameters[AnalogOffset.EnableFullScale] = 1;
            }
            else
            {
                _AnalogParameters[AnalogOffset.EnableFullScale] = 0;
            }
            OnPropertyChanged(nameof(AnalogEnableFullScale));
        }
    }

    /// <summary>
    /// Uses the condition conversion, so on a non-universal temperature input the full-scale bounds
    /// may be negative. On other inputs they are clamped to 0 to 65535.
    /// </summary>
    public int AnalogMaxValue
    {
        get
        {
            return GetConditionValue(_AnalogParameters[AnalogOffset.MaxValue]);
        }
        set
        {
            _AnalogParameters[AnalogOffset.MaxValue] = SetCondtionValue(value);
            OnPropertyChanged(nameof(AnalogMaxValue));
        }
    }

    public int AnalogMinValue
    {
        get
        {
            return GetConditionValue(_AnalogParameters[AnalogOffset.MinValue]);
        }
        set
        {
            _AnalogParameters[AnalogOffset.MinValue] = SetCondtionValue(value);
            OnPropertyChanged(nameof(AnalogMinValue));
        }
    }

    /// <summary>
    /// Same clamping as AnalogDelta: values above 65535 become 65535, and zero or negative values
    /// become 0.
    /// </summary>
    public int AnalogSampleHigh
    {
        get
        {
            return _AnalogParameters[AnalogOffset.SampleHigh].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _AnalogParameters[AnalogOffset.SampleHigh] = newValue;
            OnPropertyChanged(nameof(AnalogSampleHigh));
        }
    }

    public int AnalogSampleLow
    {
        get
        {
            return _AnalogParameters[AnalogOffset.SampleLow].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _AnalogParameters[AnalogOffset.SampleLow] = newValue;
            OnPropertyChanged(nameof(AnalogSampleLow));
        }
    }

    /// <summary>
    /// 1 or 0 flag. A null register reads false.
    /// </summary>
    public bool AnalogMedianFilter
    {
        get
        {
            return _AnalogParameters[AnalogOffset.MedianFilterEnable] == 1;
        }
        set
        {
            if (value)
            {
                _AnalogParameters[AnalogOffset.MedianFilterEnable] = 1;
            }
            else
            {
                _AnalogParameters[AnalogOffset.MedianFilterEnable] = 0;
            }
            OnPropertyChanged(nameof(AnalogMedianFilter));
        }
    }

    /// <summary>
    /// Only 0 to 6 is accepted. A value outside that range leaves the register unchanged.
    /// </summary>
    public int AnalogTauFilter
    {
        get
        {
            return _AnalogParameters[AnalogOffset.TauFilter].GetValueOrDefault();
        }
        set
        {
            if ((value >= 0) && (value <= 6))
            {
                _AnalogParameters[AnalogOffset.TauFilter] = System.Convert.ToUInt16(value);
            }
            // Raised even when the value was rejected, so a bound control re-reads the old value
            // and drops the rejected entry.
            OnPropertyChanged(nameof(AnalogTauFilter));
        }
    }

    /// <summary>
    /// Only 1 is kept as 1, and every other int is stored as 0, so the register never holds
    /// anything but 0 or 1 through this setter.
    /// </summary>
    public int AnalogDegreeFC
    {
        get
        {
            return _TemperatureParameters[TempOffset.TempDegreeFC].GetValueOrDefault();
        }
        set
        {
            if (value == 1)
            {
                _TemperatureParameters[TempOffset.TempDegreeFC] = 1;
            }
            else
            {
                _TemperatureParameters[TempOffset.TempDegreeFC] = 0;
            }
            OnPropertyChanged(nameof(AnalogDegreeFC));
        }
    }

    /// <summary>
    /// Same 1-or-0 narrowing as AnalogDegreeFC. A null register reads as 0.
    /// </summary>
    public int AnalogTempResolution
    {
        get
        {
            return _TemperatureParameters[TempOffset.TempResolution].GetValueOrDefault();
        }
        set
        {
            if (value == 1)
            {
                _TemperatureParameters[TempOffset.TempResolution] = 1;
            }
            else
            {
                _TemperatureParameters[TempOffset.TempResolution] = 0;
            }
            OnPropertyChanged(nameof(AnalogTempResolution));
        }
    }

    /// <summary>
    /// Writes the same TempScaling register as AnalogDouble, with the same 1-or-0 rule, so the two
    /// properties stay equal in value.
    /// </summary>
    public int AnalogTempScaling
    {
        get
        {
            return _TemperatureParameters[TempOffset.TempScaling].GetValueOrDefault();
        }
        set
        {
            if (value == 1)
            {
                _TemperatureParameters[TempOffset.TempScaling] = 1;
            }
            else
            {
                _TemperatureParameters[TempOffset.TempScaling] = 0;
            }
            OnPropertyChanged(nameof(AnalogTempScaling));
        }
    }

    /// <summary>
    /// Casts the raw register to ThermocoupleType without checking the range. A null register reads
    /// as B (0).
    /// </summary>
    public ThermocoupleType AnalogTCType
    {
        get
        {
            return (ThermocoupleType)_TemperatureParameters[TempOffset.ThermocoupleType].GetValueOrDefault();
        }
        set
        {
            _TemperatureParameters[TempOffset.ThermocoupleType] = (ushort)value;
            OnPropertyChanged(nameof(AnalogTCType));
        }
    }

    /// <summary>
    /// HasTemperature is reset first. That also makes GetConditionValue and SetCondtionValue treat
    /// values as unsigned until a sensor kind is chosen again. Then both dictionaries are nulled
    /// and the whole group is notified.
    /// </summary>
    protected void ClearAnalog()
    {
        HasTemperature = AnalogTemp.None;
        // Assigning through the indexer keeps every key present, so later reads through the
        // indexer still find an entry.
        foreach (AnalogOffset ao in Enum.GetValues(typeof(AnalogOffset)))
        {
            _AnalogParameters[ao] = null;
        }
        foreach (TempOffset to in Enum.GetValues(typeof(TempOffset)))
        {
            _TemperatureParameters[to] = null;
        }
        FireAllAnalogProps();
    }

    /// <summary>
    /// Turns an int from the UI into the register word. On a non-universal temperature input, the
    /// int's low two bytes are kept as-is, so -10 becomes 0xFFF6 (65526), and values outside -32768
    /// to 32767 keep only their low 16 bits. On other inputs, positive values are clamped to 65535,
    /// and zero or negative values become 0.
    /// </summary>
    protected System.UInt16 SetCondtionValue(int possiblyNegative)
    {
        System.UInt16 value = 0;
        if (!HasUniversal && TemperatureInput)
        {
            // threshold and hysterisis can only be negative if the input is a temperature
            // and the input is not a universal input.
            byte[] bytes = System.BitConverter.GetBytes(possiblyNegative);
            // should only be 4 bytes, otherwise, there is a potentional overflow problem
            int byteLength = bytes.Count<byte>();
            if (byteLength <= 4)
            {
                // BitConverter uses the machine's byte order for both GetBytes and ToUInt16, so
                // taking bytes 0 and 1 gives the low 16 bits on a little-endian host.
                value = System.BitConverter.ToUInt16(bytes, 0);
            }
        }
        else if (possiblyNegative > 0)
        {
            // Handle 0 as the default condition.
            if (possiblyNegative < UInt16.MaxValue)
            {
                value = System.Convert.ToUInt16(possiblyNegative);
            }
            else
            {
                value = UInt16.MaxValue;
            }
        }
        return value;
    }

    /// <summary>
    /// Inverse of SetCondtionValue. A null register is taken as 0. On a non-universal temperature
    /// input the word is read as signed, so 65526 becomes -10. Otherwise it is read unsigned in the
    /// range 0 to 65535.
    /// </summary>
    protected int GetConditionValue(System.UInt16? eepromValue)
    {
        int value = 0;
        System.Byte[] bytes = System.BitConverter.GetBytes(eepromValue.GetValueOrDefault());
        if (!HasUniversal && TemperatureInput)
        {
            value = System.BitConverter.ToInt16(bytes, 0);
        }
        else
        {
            value = System.BitConverter.ToUInt16(bytes, 0);
        }
        return value;
    }

    /// <summary>
    /// Raised after bulk changes such as ClearAnalog and SetConfigurationData, which write the
    /// dictionaries directly and so bypass each setter's own notification.
    /// </summary>
    protected void FireAllAnalogProps()
    {
        OnPropertyChanged(nameof(AnalogChangeOfStatePushEnable));
        OnPropertyChanged(nameof(AnalogDelta));
        OnPropertyChanged(nameof(AnalogThreshold));
        OnPropertyChanged(nameof(AnalogHysteresis));
        OnPropertyChanged(nameof(AnalogEnableFullScale));
        OnPropertyChanged(nameof(AnalogMaxValue));
        OnPropertyChanged(nameof(AnalogMinValue));
        OnPropertyChanged(nameof(AnalogMedianFilter));
        OnPropertyChanged(nameof(AnalogTauFilter));
        OnPropertyChanged(nameof(AnalogDegreeFC));
        OnPropertyChanged(nameof(AnalogTempResolution));
        OnPropertyChanged(nameof(AnalogTempScaling));
        OnPropertyChanged(nameof(AnalogTCType));
        OnPropertyChanged(nameof(AnalogSampleLow));
        OnPropertyChanged(nameof(AnalogSampleHigh));
        OnPropertyChanged(nameof(AnalogDouble));
    }

    #endregion Analog

    #region Counter

    /// <summary>
    /// True only for Counter1 to Counter4. It gates the counter sections and the counter preset
    /// members.
    /// </summary>
    public bool HasCounter
    {
        get
        {
            return ((_InType == InputType.Counter1) || (_InType == InputType.Counter2) || (_InType == InputType.Counter3) || (_InType == InputType.Counter4));
        }
    }

    /// <summary>
    /// Any nonzero int is stored as 1, so the register holds only 0 or 1 through this setter. A
    /// null register reads as 0.
    /// </summary>
    public int CounterEventOrFreq
    {
        get
        {
            return _CounterParameters[CounterOffset.EnableFreqEvent].GetValueOrDefault();
        }
        set
        {
            if (value == 0)
            {
                _CounterParameters[CounterOffset.EnableFreqEvent] = 0;
            }
            else
            {
                _CounterParameters[CounterOffset.EnableFreqEvent] = 1;
            }
        }
    }

    /// <summary>
    /// Address of the SetPresetValue register, which the bulk maps leave out, or 0 when the input
    /// is not a counter. For example, Counter2 gives 3520 + 3 = 3523.
    /// </summary>
    public ushort CounterPresetRegister
    {
        get
        {
            ushort value = 0;
            if (HasCounter)
            {
                value = (ushort)(_TypeToRegisterStart[_InType] + (ushort)CounterOffset.SetPresetValue);
            }
            return value;
        }
    }

    /// <summary>
    /// Joins the high and low preset words into one number. For example, high 1 and low 2 give
    /// 65536 + 2 = 65538.
    /// </summary>
    public long CounterPresetValue
    {
        get
        {
            int high = _CounterParameters[CounterOffset.CounterPresetHigh].GetValueOrDefault();
            int low = _CounterParameters[CounterOffset.CoutnerPresetLow].GetValueOrDefault();
            return (long)((high << 16) | low);
        }
        set
        {
            // Only bits 16 to 31 of the value reach the high word, and only bits 0 to 15 reach the
            // low word. For example, 70000 is stored as high 1 and low 4464.
            _CounterParameters[CounterOffset.CounterPresetHigh] = System.Convert.ToUInt16((value & 0xFFFF0000) >> 16);
            _CounterParameters[CounterOffset.CoutnerPresetLow] = System.Convert.ToUInt16(value & 0xFFFF);
            OnPropertyChanged(nameof(CounterPresetValue));
        }
    }

    /// <summary>
    /// The stored flag only counts while the input is a counter, so the binding reads false on
    /// every other InType without the flag being cleared.
    /// </summary>
    public bool SendPresetEnabled { get { return _SendPresetEnabled && HasCounter; } set { _SendPresetEnabled = value; OnPropertyChanged(nameof(SendPresetEnabled)); } }

    /// <summary>
    /// Same gating as SendPresetEnabled. ClearCounter resets the stored flag to true.
    /// </summary>
    public bool PresetControlEnabled { get { return _PresetControlEnabled && HasCounter; } set { _PresetControlEnabled = value; OnPropertyChanged(nameof(PresetControlEnabled)); } }

    /// <summary>
    /// Nulls the counter registers, turns preset control back on, and then re-raises the whole
    /// counter group.
    /// </summary>
    protected void ClearCounter()
    {
        foreach (CounterOffset counOff in Enum.GetValues(typeof(CounterOffset)))
        {
            _CounterParameters[counOff] = null;
        }
        PresetControlEnabled = true;
        FireAllCounterProps();
    }

    protected void FireAllCounterProps()
    {
        OnPropertyChanged(nameof(CounterEventOrFreq));
        OnPropertyChanged(nameof(CounterPresetValue));
        OnPropertyChanged(nameof(CounterPresetRegister));
        OnPropertyChanged(nameof(PresetControlEnabled));
        OnPropertyChanged(nameof(SendPresetEnabled));
    }

    #endregion Counter

    #region Discrete

    /// <summary>
    /// Also true for the two optically isolated inputs. Those use the Discrete1 and Discrete2 base
    /// addresses and the discrete parameter dictionary.
    /// </summary>
    public bool HasDigital
    {
        get
        {
            return ((_InType == InputType.Discrete1) || (_InType == InputType.Discrete2) || (_InType == InputType.Discrete3) || (_InType == InputType.Discrete4) || (_InType == InputType.Discrete5) || (_InType == InputType.Discrete6) || (_InType == InputType.Discrete7) || (_InType == InputType.Discrete8) || (_InType == InputType.Discrete9) || (_InType == InputType.Discrete10) || (_InType == InputType.Discrete11) || (_InType == InputType.Discrete12) || (_InType == InputType.OpticallyIsolated1) || (_InType == InputType.OpticallyIsolated2));
        }
    }

    /// <summary>
    /// Stores 0 for 0 and 1 for any other int. A null register reads as 0.
    /// </summary>
    public int DiscretePNPorNPN { get { return _DiscreteParameters[DiscreteOffset.PNPorNPN].GetValueOrDefault(); } set { if (value == 0) { _DiscreteParameters[DiscreteOffset.PNPorNPN] = 0; } else { _DiscreteParameters[DiscreteOffset.PNPorNPN] = 1; } OnPropertyChanged(nameof(DiscretePNPorNPN)); } }

    /// <summary>
    /// Only 0 to 255 is stored. Out-of-range input leaves the register unchanged but still
    /// notifies. In the getter, a register above 255, such as one loaded by SetConfigurationData,
    /// makes Convert.ToByte throw OverflowException.
    /// </summary>
    public int DiscreteSampleHigh
    {
        get
        {
            return System.Convert.ToByte(_DiscreteParameters[DiscreteOffset.SampleHigh].GetValueOrDefault());
        }
        set
        {
            if ((value >= 0) && (value <= 255))
            {
                _DiscreteParameters[DiscreteOffset.SampleHigh] = System.Convert.ToUInt16((byte)value);
            }
            OnPropertyChanged(nameof(DiscreteSampleHigh));
        }
    }

    /// <summary>
    /// Same 0 to 255 window and byte conversion as DiscreteSampleHigh.
    /// </summary>
    public int DiscreteSampleLow
    {
        get
        {
            return System.Convert.ToByte(_DiscreteParameters[DiscreteOffset.SampleLow].GetValueOrDefault());
        }
        set
        {
            if ((value >= 0) && (value <= 255))
            {
                _DiscreteParameters[DiscreteOffset.SampleLow] = System.Convert.ToUInt16((byte)value);
            }
            OnPropertyChanged(nameof(DiscreteSampleLow));
        }
    }

    /// <summary>
    /// 1 or 0 flag. A null register reads false.
    /// </summary>
    public bool DiscreteLatchOnCOS
    {
        get
        {
            return _DiscreteParameters[DiscreteOffset.EnableLatchonChangeOfState] == 1;
        }
        set
        {
            if (value)
            {
                _DiscreteParameters[DiscreteOffset.EnableLatchonChangeOfState] = 1;
            }
            else
            {
                _DiscreteParameters[DiscreteOffset.EnableLatchonChangeOfState] = 0;
            }
            OnPropertyChanged(nameof(DiscreteLatchOnCOS));
        }
    }

    /// <summary>
    /// 1 or 0 flag for the active-time counter. A null register reads false.
    /// </summary>
    public bool DiscreteInputTimeCounter
    {
        get
        {
            return _DiscreteParameters[DiscreteOffset.EnableDiscreteInputTimeActiveCounter] == 1;
        }
        set
        {
            if (value)
            {
                _DiscreteParameters[DiscreteOffset.EnableDiscreteInputTimeActiveCounter] = 1;
            }
            else
            {
                _DiscreteParameters[DiscreteOffset.EnableDiscreteInputTimeActiveCounter] = 0;
            }
            OnPropertyChanged(nameof(DiscreteInputTimeCounter));
        }
    }

    /// <summary>
    /// 1 or 0 flag at offset 13, which GetConfigurationData includes, unlike the counter value
    /// registers at 15 and 16.
    /// </summary>
    public bool DiscreteEnableRisingEdgeCounter
    {
        get
        {
            return _DiscreteParameters[DiscreteOffset.RisingEdgeCounter] == 1;
        }
        set
        {
            if (value)
            {
                _DiscreteParameters[DiscreteOffset.RisingEdgeCounter] = 1;
            }
            else
            {
                _DiscreteParameters[DiscreteOffset.RisingEdgeCounter] = 0;
            }
            OnPropertyChanged(nameof(DiscreteEnableRisingEdgeCounter));
        }
    }

    public bool DiscreteEnableFallingEdgeCounter
    {
        get
        {
            return _DiscreteParameters[DiscreteOffset.FallingEdgeCounter] == 1;
        }
        set
        {
            if (value)
            {
                _DiscreteParameters[DiscreteOffset.FallingEdgeCounter] = 1;
            }
            else
            {
                _DiscreteParameters[DiscreteOffset.FallingEdgeCounter] = 0;
            }
            OnPropertyChanged(nameof(DiscreteEnableFallingEdgeCounter));
        }
    }

    /// <summary>
    /// Same packing as CounterPresetValue. For example, high 2 and low 5 give 131072 + 5 = 131077.
    /// The setter keeps bits 0 to 31 only.
    /// </summary>
    public long DiscretePresetCounterValue
    {
        get
        {
            int high = _DiscreteParameters[DiscreteOffset.HighRegForCounter].GetValueOrDefault();
            int low = _DiscreteParameters[DiscreteOffset.LowRegForCounter].GetValueOrDefault();
            return (long)((high << 16) | low);
        }
        set
        {
            _DiscreteParameters[DiscreteOffset.HighRegForCounter] = System.Convert.ToUInt16((value & 0xFFFF0000) >> 16);
            _DiscreteParameters[DiscreteOffset.LowRegForCounter] = System.Convert.ToUInt16(value & 0xFFFF);
            OnPropertyChanged(nameof(DiscretePresetCounterValue));
        }
    }

    /// <summary>
    /// Address of the high counter word, or 0 for a non-discrete input. For example, Discrete3
    /// gives 3040 + 15 = 3055, and the low word follows at 3056.
    /// </summary>
    public ushort DiscreteCounterPresetRegister
    {
        get
        {
            ushort value = 0;
            if (HasDigital)
            {
                value = (ushort)(_TypeToRegisterStart[_InType] + (ushort)DiscreteOffset.HighRegForCounter);
            }
            return value;
        }
    }

    /// <summary>
    /// Stored flag ANDed with HasDigital, so it reads false for any non-discrete InType.
    /// </summary>
    public bool SendDiscretePresetControlEnabled { get { return _SendDiscretePresetControlEnabled && HasDigital; } set { _SendDiscretePresetControlEnabled = value; OnPropertyChanged(nameof(SendDiscretePresetControlEnabled)); } }

    /// <summary>
    /// Nulls every discrete register, including the counter value words, and notifies the group.
    /// </summary>
    protected void ClearDiscrete()
    {
        foreach (DiscreteOffset discOff in Enum.GetValues(typeof(DiscreteOffset)))
        {
            _DiscreteParameters[discOff] = null;
        }
        FireAllDiscreteProps();
    }

    protected void FireAllDiscreteProps()
    {
        OnPropertyChanged(nameof(DiscretePNPorNPN));
        OnPropertyChanged(nameof(DiscreteSampleHigh));
        OnPropertyChanged(nameof(DiscreteSampleLow));
        OnPropertyChanged(nameof(DiscreteLatchOnCOS));
        OnPropertyChanged(nameof(DiscreteInputTimeCounter));
        OnPropertyChanged(nameof(DiscreteEnableFallingEdgeCounter));
        OnPropertyChanged(nameof(DiscreteEnableRisingEdgeCounter));
        OnPropertyChanged(nameof(DiscretePresetCounterValue));
        OnPropertyChanged(nameof(SendDiscretePresetControlEnabled));
    }

    #endregion Discrete

    #region Common

    /// <summary>
    /// Base register address for each input kind and number. Universal inputs share the Analog
    /// bases with the same number, and the optically isolated inputs share the Discrete1 and
    /// Discrete2 bases. Serial inputs step down by 50 from 1750. The table is static, so it is
    /// shared by all instances.
    /// </summary>
    private static Dictionary<InputType, ushort> _TypeToRegisterStart = new Dictionary<InputType, ushort>()
        {
            {InputType.None, 0 },
            {InputType.Discrete1, 3000 },
            {InputType.Discrete2, 3020 },
            {InputType.Discrete3, 3040 },
            {InputType.Discrete4, 3060 },
            {InputType.Discrete5, 3080 },
            {InputType.Discrete6, 3100 },
            {InputType.Discrete7, 3120 },
            {InputType.Discrete8, 3140 },
            {InputType.Discrete9, 3160 },
            {InputType.Discrete10, 3180 },
            {InputType.Discrete11, 3200 },
            {InputType.Discrete12, 3220 },
            {InputType.Analog1, 3300 },
            {InputType.Analog2, 3320 },
            {InputType.Analog3,  3340 },
            {InputType.Analog4, 3360 },
            {InputType.Analog5, 3380 },
            {InputType.Analog6, 3400 },
            {InputType.Analog7, 3420 },
            {InputType.Analog8, 3440 },
            {InputType.Analog9, 3460 },
            {InputType.Counter1, 3500 },
            {InputType.Counter2, 3520 },
            {InputType.Counter3,  3540 },
            {InputType.Counter4, 3560 },
            {InputType.Mgage, 4500 },
            {InputType.UltraSonic, 4809 },
            {InputType.SDI_12A, 11000 },
            {InputType.SDI_12B, 11200 },
            {InputType.SDI_12C, 11400 },
            {InputType.SDI_12D, 11600 },
            {InputType.SDI_12E, 11800 },
            {InputType.SerialInput1, 1750 },
            {InputType.SerialInput2, 1700 },
            {InputType.SerialInput3, 1650 },
            {InputType.SerialInput4, 1600 },
            {InputType.SerialInput5, 1550 },
            {InputType.SerialInput6, 1500 },
            {InputType.SerialInput7, 1450 },
            {InputType.SerialInput8, 1400 },
            {InputType.SerialInput9, 1350 },
            {InputType.SerialInput10, 1300 },
            {InputType.SerialInput11, 1250 },
            {InputType.SerialInput12, 1200 },
            {InputType.SerialInput13, 1150 },
            {InputType.SerialInput14, 1100 },
            {InputType.SerialInput15, 1050 },
            {InputType.SerialInput16, 1000 },
            {InputType.Universal1, 3300 },
            {InputType.Universal2, 3320 },
            {InputType.Universal3, 3340 },
            {InputType.Universal4, 3360 },
            {InputType.Universal5, 3380 },
            {InputType.Universal6, 3400 },
            {InputType.Universal7, 3420 },
            {InputType.Universal8, 3440 },
            {InputType.Universal9, 3460 },
            {InputType.OpticallyIsolated1, 3000 },
            {InputType.OpticallyIsolated2, 3020 }
        };

    /// <summary>
    /// Every dictionary is filled with all of its keys before Clear runs. Clear's notifications can
    /// make bound getters read through the indexer, and a missing key there would throw
    /// KeyNotFoundException.
    /// </summary>
    public Input()
    {
        AvailableInputs = new List<Int32> { 1 };
        // Goes through the setter, so HasSwitchPower starts false and the SP1 to SP4 availability
        // bindings are notified.
        SwitchPowerCollection = SwitchPowerEnable.None;

        // Only DeviceCommand and DeviceAddress are added as keys. The Register1 to Register12
        // offsets never appear here, which is why the SDI-12 loops test ContainsKey before
        // indexing.
        _SDI12Parameters = new();
        _SDI12Parameters.Add(SDI_12Offset.DeviceCommand, null);
        _SDI12Parameters.Add(SDI_12Offset.DeviceAddress, null);
        SDI12Registers = new ObservableCollection<SDI12Register>();
        // Builds registers with IDs 1 to 12. Each ID maps to the matching RegisterN block in the
        // SDI12Register constructor.
        for (int i = 1; i < 13; i++)
        {
            SDI12Registers.Add(new SDI12Register(i));
        }

        _UltrasonicParameters = new Dictionary<UltrasonicOffset, System.UInt16?>();
        _MgageParameters = new Dictionary<MgageOffset, System.UInt16?>();
        _CounterParameters = new Dictionary<CounterOffset, System.UInt16?>();
        _TemperatureParameters = new Dictionary<TempOffset, System.UInt16?>();
        _AnalogParameters = new Dictionary<AnalogOffset, System.UInt16?>();
        _DiscreteParameters = new Dictionary<DiscreteOffset, System.UInt16?>();
        _UniversalParameters = new Dictionary<UniversalOffset, System.UInt16?>();

        foreach (UltrasonicOffset o in Enum.GetValues(typeof(UltrasonicOffset)))
        {
            _UltrasonicParameters.Add(o, null);
        }
        foreach (MgageOffset o in Enum.GetValues(typeof(MgageOffset)))
        {
            _MgageParameters.Add(o, null);
        }
        foreach (CounterOffset o in Enum.GetValues(typeof(CounterOffset)))
        {
            _CounterParameters.Add(o, null);
        }
        foreach (TempOffset o in Enum.GetValues(typeof(TempOffset)))
        {
            _TemperatureParameters.Add(o, null);
        }
        foreach (AnalogOffset o in Enum.GetValues(typeof(AnalogOffset)))
        {
            _AnalogParameters.Add(o, null);
        }
        foreach (DiscreteOffset o in Enum.GetValues(typeof(DiscreteOffset)))
        {
            _DiscreteParameters.Add(o, null);
        }

        foreach (UniversalOffset o in Enum.GetValues(typeof(UniversalOffset)))
        {
            _UniversalParameters.Add(o, null);
        }
        // Runs after all the dictionaries exist, because Clear assigns into them and notifies
        // properties that read them.
        Clear();
    }

    private Dictionary<TempOffset, System.UInt16?> _TemperatureParameters;
    private Dictionary<AnalogOffset, System.UInt16?> _AnalogParameters;
    private Dictionary<CounterOffset, System.UInt16?> _CounterParameters;
    private Dictionary<DiscreteOffset, System.UInt16?> _DiscreteParameters;
    private System.Boolean _SendDiscretePresetControlEnabled;
    private InputType _InType;
    private System.Boolean _IsEnabled;
    private System.Boolean _PresetControlEnabled;
    private System.Boolean _SendPresetEnabled;

    /// <summary>
    /// The command fields and properties below are only stored and notified here. Whatever runs
    /// them is set from outside this class.
    /// </summary>
    private ICommand _SendConfigurationDataCommand;

    public ICommand GetConfigurationDataCommand
    {
        get
        {
            return _GetConfigurationDataCommand;
        }
        set
        {
            _GetConfigurationDataCommand = value;
            OnPropertyChanged(nameof(GetConfigurationDataCommand));
        }
    }

    public ICommand SendConfigurationDataCommand
    {
        get
        {
            return _SendConfigurationDataCommand;
        }
        set
        {
            _SendConfigurationDataCommand = value;
            OnPropertyChanged(nameof(SendConfigurationDataCommand));
        }
    }

    private ICommand _GetConfigurationDataCommand;

    public ICommand WriteCounterPresetCommand
    {
        get
        {
            return _WriteCounterPresetCommand;
        }
        set
        {
            _WriteCounterPresetCommand = value;
            OnPropertyChanged(nameof(WriteCounterPresetCommand));
        }
    }

    private ICommand _WriteCounterPresetCommand;

    public ICommand WriteUniversalPresetCommand
    {
        get
        {
            return _WriteUniversalPresetCommand;
        }
        set
        {
            _WriteUniversalPresetCommand = value;
            OnPropertyChanged(nameof(WriteUniversalPresetCommand));
        }
    }

    private ICommand _WriteUniversalPresetCommand;

    public Boolean IsEnabled
    {
        get
        {
            return _IsEnabled;
        }
        set
        {
            _IsEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));
        }
    }

    /// <summary>
    /// Only notifies the Has* family and InType. The parameter dictionaries keep their current
    /// contents until Clear or SetConfigurationData replaces them.
    /// </summary>
    public InputType InType
    {
        get { return _InType; }
        set
        {
            _InType = value;
            OnPropertyChanged(nameof(HasCounter));
            OnPropertyChanged(nameof(HasDigital));
            OnPropertyChanged(nameof(HasAnalog));
            OnPropertyChanged(nameof(HasMgage));
            OnPropertyChanged(nameof(HasUltrasonic));
            OnPropertyChanged(nameof(HasSDITwelve));
            OnPropertyChanged(nameof(HasUniversal));
            OnPropertyChanged(nameof(InType));
        }
    }

    /// <summary>
    /// A non-universal temperature input is named after its sensor kind, and other inputs use the
    /// InputType Description attribute. For an RTD or thermocouple, only Analog1 to Analog4 set a
    /// number, so for example Analog6 gives "RTD 0".
    /// </summary>
    public string Description
    {
        get
        {
            string returnValue = "";

            if ((!HasUniversal) && TemperatureInput)
            {
                if (HasTemperature == AnalogTemp.thermistor)
                {
                    returnValue = "Thermister";
                }
                else
                {
                    int inputNumber = 0;
                    switch (InType)
                    {
                        case InputType.Analog1:
                            inputNumber = 1;
                            break;

                        case InputType.Analog2:
                            inputNumber = 2;
                            break;

                        case InputType.Analog3:
                            inputNumber = 3;
                            break;

                        case InputType.Analog4:
                            inputNumber = 4;
                            break;
                    }
                    if (HasTemperature == AnalogTemp.RTD)
                    {
                        returnValue = $"RTD {inputNumber}";
                    }
                    else
                    {
                        returnValue = $"Thermocouple {inputNumber}";
                    }
                }
            }
            else
            {
                InputType currentType = InType;
                // GetMember finds the enum field by its name, and index 0 of GetCustomAttributes
                // is the Description attribute that each InputType member carries. An int cast to
                // InputType that is not a defined member has no field, so the [0] index on
                // GetMember would throw.
                returnValue = ((DescriptionAttribute)typeof(InputType).GetMember(currentType.ToString())[0].GetCustomAttributes(typeof(DescriptionAttribute), false)[0]).Description;
                if (String.IsNullOrWhiteSpace(returnValue))
                {
                    returnValue = "Input";
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Child groups are cleared before InType is set to None, so the Has* notifications raised by
    /// that assignment are seen alongside values that are already cleared.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        ClearSwitchPower();
        ClearDiscrete();
        ClearAnalog();
        ClearCounter();
        ClearMgage();
        ClearUltrasonic();
        ClearSDI12();
        ClearUniversal();
        ClearOpticallyIsolated();
        InType = InputType.None;
        IsEnabled = true;
    }

    /// <summary>
    /// Builds the address-to-value map to write to the device. The base settings come first; then,
    /// only while Enabled is true, come the switch-power registers and each active kind's
    /// registers. Null entries are skipped. Dictionary.Add throws ArgumentException on a repeated
    /// address, so the address sets of the sections that run together must stay disjoint.
    /// </summary>
    public Dictionary<ushort, ushort> GetConfigurationData()
    {
        Dictionary<ushort, ushort> returnValue = new();
        // Each IONumber owns a block of 50 addresses from 1000. For example, IONumber 2 starts at
        // 1100.
        ushort startAddress = (ushort)((IONumber * 50) + 1000);

        // visible for all input types.
        foreach (InputOffset inputOffset in Enum.GetValues(typeof(InputOffset)))
        {
            if (_BaseIOSettings[inputOffset] != null)
            {
                returnValue.Add((ushort)(startAddress + (ushort)inputOffset), _BaseIOSettings[inputOffset].GetValueOrDefault());
            }
        }
        if (Enabled)
        {
            if (HasSwitchPower)
            {
                // Switch-power registers start 3 past the channel block, so with IONumber 2 an
                // offset of 1 lands on 1104.
                startAddress = (ushort)((IONumber * 50) + 1003);
                foreach (InputSwitchPowerOffset inputOffset in Enum.GetValues(typeof(InputSwitchPowerOffset)))
                {
                    if (_SwitchPowerParameters[inputOffset] != null)
                    {
                        returnValue.Add((ushort)(startAddress + (ushort)inputOffset), _SwitchPowerParameters[inputOffset].GetValueOrDefault());
                    }
                }
            }
            if (HasDigital)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (DiscreteOffset val in Enum.GetValues(typeof(DiscreteOffset)))
                {
                    if (_DiscreteParameters[val] != null)
                    {
                        // don't try to send them discrete high and low counter registers.  They have different valid address ranges
                        // and will generate an error if we try to send these two addresses to the aribtrary eeprom registers.
                        if ((val != DiscreteOffset.HighRegForCounter) && (val != DiscreteOffset.LowRegForCounter))
                        {
                            returnValue.Add((ushort)(startAddress + (ushort)val), _DiscreteParameters[val].GetValueOrDefault());
                        }
                    }
                }
            }
            // Runs for universal inputs as well. Their analog offsets (1 to 20), their temperature
            // offsets other than 6, and their universal offsets (6, 1608, 1609) do not collide, so
            // Add sees no duplicate.
            if (HasAnalog)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (AnalogOffset val in Enum.GetValues(typeof(AnalogOffset)))
                {
                    if (_AnalogParameters[val] != null)
                    {
                        returnValue.Add((ushort)(startAddress + (ushort)val), _AnalogParameters[val].GetValueOrDefault());
                    }
                }
                if (TemperatureInput)
                {
                    foreach (TempOffset val in Enum.GetValues(typeof(TempOffset)))
                    {
                        if (_TemperatureParameters[val] != null)
                        {
                            if (!HasUniversal)
                            {
                                returnValue.Add((ushort)(startAddress + (ushort)val), _TemperatureParameters[val].GetValueOrDefault());
                            }
                            else
                            {
                                // UniversalOffset.InputType is written at offset 6. Sending
                                // ThermocoupleType there too would make Add throw on the duplicate
                                // address and would overwrite the mode register.
                                if (val != TempOffset.ThermocoupleType)
                                {
                                    returnValue.Add((ushort)(startAddress + (ushort)val), _TemperatureParameters[val].GetValueOrDefault());
                                }
                            }
                        }
                    }
                }
            }
            if (HasCounter)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (CounterOffset val in Enum.GetValues(typeof(CounterOffset)))
                {
                    if (_CounterParameters[val] != null)
                    {
                        // The preset value and its trigger register are skipped here, so a bulk
                        // write never changes the counter's preset.
                        if ((val != CounterOffset.CounterPresetHigh) && (val != CounterOffset.CoutnerPresetLow) && (val != CounterOffset.SetPresetValue))
                        {
                            returnValue.Add((ushort)(startAddress + (ushort)val), _CounterParameters[val].GetValueOrDefault());
                        }
                    }
                }
            }
            if (HasMgage)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (MgageOffset val in Enum.GetValues(typeof(MgageOffset)))
                {
                    if (_MgageParameters[val] != null)
                    {
                        returnValue.Add((ushort)(startAddress + (ushort)val), _MgageParameters[val].GetValueOrDefault());
                    }
                }
            }
            if (HasUltrasonic)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (UltrasonicOffset val in Enum.GetValues(typeof(UltrasonicOffset)))
                {
                    if (_UltrasonicParameters[val] != null)
                    {
                        returnValue.Add((ushort)(startAddress + (ushort)val), _UltrasonicParameters[val].GetValueOrDefault());
                    }
                }
            }
            if (HasUniversal)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (UniversalOffset val in Enum.GetValues(typeof(UniversalOffset)))
                {
                    if (_UniversalParameters[val] != null)
                    {
                        // don't try to send them universal high and low counter registers.  They have different valid address ranges than what is supported here.
                        if ((val != UniversalOffset.HighRegForCounter) && (val != UniversalOffset.LowRegForCounter))
                        {
                            returnValue.Add((ushort)(startAddress + (ushort)val), _UniversalParameters[val].GetValueOrDefault());
                        }
                    }
                }
            }
            // Writes the address and command registers that are set, and then each register
            // block's non-null fields at start + block offset + field offset. For example,
            // SDI_12A's Register10 Enable goes to 11000 + 140 + 1 = 11141.
            if (HasSDITwelve)
            {
                startAddress = _TypeToRegisterStart[_InType];
                foreach (SDI_12Offset val in Enum.GetValues(typeof(SDI_12Offset)))
                {
                    if (_SDI12Parameters.ContainsKey(val))
                    {
                        if (_SDI12Parameters[val] != null)
                        {
                            returnValue.Add((ushort)(startAddress + (ushort)val), _SDI12Parameters[val].GetValueOrDefault());
                        }
                    }
                }
                foreach (SDI12Register scdiReg in SDI12Registers)
                {
                    foreach (SDI_12RegisterOffset val in Enum.GetValues(typeof(SDI_12RegisterOffset)))
                    {
                        if (scdiReg._SDI12RegisterValues[val] != null)
                        {
                            System.UInt16 ioOffset = startAddress;
                            ioOffset += (ushort)scdiReg.SDI12RegID;
                            ioOffset += (ushort)val;
                            returnValue.Add(ioOffset, scdiReg._SDI12RegisterValues[val].GetValueOrDefault());
                        }
                    }
                }
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Lists every address this channel would use, whether or not the values are null and
    /// regardless of Enabled. It follows the same per-kind choices and exclusions as
    /// GetConfigurationData, so that SetConfigurationData later finds its keys.
    /// </summary>
    public List<UInt16> RegistersToRead()
    {
        List<UInt16> returnValue = new();
        ushort startAddress = (ushort)((IONumber * 50) + 1000);

        foreach (InputOffset inputOffset in Enum.GetValues(typeof(InputOffset)))
        {
            returnValue.Add((ushort)(startAddress + (ushort)(inputOffset)));
        }

        if (HasSwitchPower)
        {
            startAddress = (ushort)((IONumber * 50) + 1003);
            foreach (InputSwitchPowerOffset offset in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                returnValue.Add((ushort)(startAddress + (ushort)offset));
            }
        }
        // HasDigital already includes the optically isolated types, so both kinds read the
        // discrete offsets from their shared Discrete1 and Discrete2 bases.
        if (HasDigital || HasOpticallyIsolated)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (DiscreteOffset discOff in Enum.GetValues(typeof(DiscreteOffset)))
            {
                // don't try to read the discrete high and low counter registers.  They have a different range of valid addresses
                // and will just cause problems if we try to read these two addresses using the aribtrary eeprom reading commands.
                if ((discOff != DiscreteOffset.HighRegForCounter) && (discOff != DiscreteOffset.LowRegForCounter))
                {
                    returnValue.Add((ushort)(startAddress + (ushort)discOff));
                }
            }
        }
        if (HasAnalog)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (AnalogOffset val in Enum.GetValues(typeof(AnalogOffset)))
            {
                returnValue.Add((ushort)(startAddress + (ushort)val));
            }
            if (TemperatureInput)
            {
                foreach (TempOffset val in Enum.GetValues(typeof(TempOffset)))
                {
                    if (!HasUniversal)
                    {
                        returnValue.Add((ushort)(startAddress + (ushort)val));
                    }
                    else
                    {
                        if (val != TempOffset.ThermocoupleType)
                        {
                            returnValue.Add((ushort)(startAddress + (ushort)val));
                        }
                    }
                }
            }
        }
        if (HasCounter)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (CounterOffset counOff in Enum.GetValues(typeof(CounterOffset)))
            {
                if ((counOff != CounterOffset.CounterPresetHigh) && (counOff != CounterOffset.CoutnerPresetLow) && (counOff != CounterOffset.SetPresetValue))
                {
                    returnValue.Add((ushort)(startAddress + (ushort)counOff));
                }
            }
        }
        if (HasMgage)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (MgageOffset val in Enum.GetValues(typeof(MgageOffset)))
            {
                returnValue.Add((ushort)(startAddress + (ushort)val));
            }
        }
        if (HasUltrasonic)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (UltrasonicOffset val in Enum.GetValues(typeof(UltrasonicOffset)))
            {
                returnValue.Add((ushort)(startAddress + (ushort)val));
            }
        }
        if (HasUniversal)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (UniversalOffset val in Enum.GetValues(typeof(UniversalOffset)))
            {
                // don't try to send them universal high and low counter registers.  They have different valid address ranges than what is supported here.
                if ((val != UniversalOffset.HighRegForCounter) && (val != UniversalOffset.LowRegForCounter))
                {
                    returnValue.Add((ushort)(startAddress + (ushort)val));
                }
            }
        }
        if (HasSDITwelve)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (SDI_12Offset val in Enum.GetValues(typeof(SDI_12Offset)))
            {
                if (_SDI12Parameters.ContainsKey(val))
                {
                    returnValue.Add((ushort)(startAddress + (ushort)val));
                }
            }
            foreach (SDI12Register scdiReg in SDI12Registers)
            {
                foreach (SDI_12RegisterOffset val in Enum.GetValues(typeof(SDI_12RegisterOffset)))
                {
                    // The sum is kept in an int and then narrowed with a cast. With the table's
                    // largest SDI-12 base of 11800, the highest field is 11800 + 160 + 6 = 11966,
                    // which fits in a ushort.
                    System.Int32 ioOffset = startAddress;
                    ioOffset += (ushort)scdiReg.SDI12RegID;
                    ioOffset += (ushort)val;
                    returnValue.Add((ushort)ioOffset);
                }
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Copies the values read from the device into the dictionaries. An address missing from
    /// configData leaves its entry as it was, and a null value in configData sets the entry to
    /// null. Sections are chosen from the current InType and HasTemperature, so those must be set
    /// before the call. Each section re-raises its own property group.
    /// </summary>
    public void SetConfigurationData(Dictionary<ushort, ushort?> configData)
    {
        ushort startAddress = (ushort)((IONumber * 50) + 1000);
        ushort data = 0;

        // visible for all input types.
        foreach (InputOffset inputOffset in Enum.GetValues(typeof(InputOffset)))
        {
            data = (ushort)(startAddress + (ushort)inputOffset);
            if (_BaseIOSettings.ContainsKey(inputOffset) && configData.ContainsKey(data))
            {
                _BaseIOSettings[inputOffset] = configData[data];
            }
        }
        // Base settings are notified before the switch-power check, so any bound view updates even
        // when the channel has no switch power.
        FireAllBaseProps();
        if (HasSwitchPower)
        {
            startAddress = (ushort)((IONumber * 50) + 1003);
            foreach (InputSwitchPowerOffset inputOffset in Enum.GetValues(typeof(InputSwitchPowerOffset)))
            {
                data = (ushort)(startAddress + (ushort)inputOffset);
                if (_SwitchPowerParameters.ContainsKey(inputOffset) && configData.ContainsKey(data))
                {
                    _SwitchPowerParameters[inputOffset] = configData[data];
                    if (inputOffset == InputSwitchPowerOffset.Voltage)
                    {
                        // Also keeps the loaded voltage converted to volts in
                        // _prevSwitchPowerValueInvolts. A null register is replaced by
                        // BoostValues.Off_RegisterValue before the conversion.
                        _prevSwitchPowerValueInvolts = BoostValues.UshortVoltage(configData[data].GetValueOrDefault(BoostValues.Off_RegisterValue), false);
                    }
                }
            }
            FireAllSwitchPowerProps();
            FireAllSwitchPower();
        }
        if (HasDigital || HasOpticallyIsolated)
        {
            startAddress = _TypeToRegisterStart[_InType];
            // Unlike the read and write lists, this loop does not skip the counter value words, so
            // they are loaded whenever the map holds their addresses.
            foreach (DiscreteOffset discOff in Enum.GetValues(typeof(DiscreteOffset)))
            {
                data = (ushort)(startAddress + (ushort)discOff);
                if (_DiscreteParameters.ContainsKey(discOff) && configData.ContainsKey(data))
                {
                    _DiscreteParameters[discOff] = configData[data];
                }
            }
            FireAllDiscreteProps();
        }
        if (HasAnalog)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (AnalogOffset val in Enum.GetValues(typeof(AnalogOffset)))
            {
                data = (ushort)(startAddress + (ushort)val);
                if (_AnalogParameters.ContainsKey(val) && configData.ContainsKey(data))
                {
                    _AnalogParameters[val] = configData[data];
                }
            }
            {
                // Checks the universal edge-enable addresses even when InType is a plain analog
                // input. For example, Analog1 looks at 3300 + 1609 = 4909 and 3300 + 1608 = 4908,
                // and loads any value found there.
                bool gotUniversal = false;
                // Universal input overrides
                // use ushort.value directly just to be sure we get it if one is present.
                // It doesn't always match up with the input type, but use it to deside if this is a universal input
                //irrespective if the corresponding universal inputType is set.
                data = (ushort)(startAddress + (ushort)UniversalOffset.EnableFalling);
                if (configData.ContainsKey(data))
                {
                    _UniversalParameters[UniversalOffset.EnableFalling] = configData[data];
                    gotUniversal = true;
                }
                data = (ushort)(startAddress + (ushort)UniversalOffset.EnableRising);
                if (configData.ContainsKey(data))
                {
                    _UniversalParameters[UniversalOffset.EnableRising] = configData[data];
                    gotUniversal = true;
                }
                if (gotUniversal)
                {
                    FireAllUniversalProps();
                }
                // Temperature registers are loaded only when a sensor kind is already chosen. With
                // HasTemperature at None, values at offsets 4 to 7 in configData are ignored.
                if (TemperatureInput)
                {
                    foreach (TempOffset val in Enum.GetValues(typeof(TempOffset)))
                    {
                        data = (ushort)(startAddress + (ushort)val);
                        if (_TemperatureParameters.ContainsKey(val) && configData.ContainsKey(data))
                        {
                            if (!HasUniversal)
                            {
                                _TemperatureParameters[val] = configData[data];
                            }
                            else
                            {
                                // ignore this register, since we are a universal input.
                                if (val != TempOffset.ThermocoupleType)
                                {
                                    _TemperatureParameters[val] = configData[data];
                                }
                            }
                        }
                    }
                }
                FireAllAnalogProps();
            }
        }
        if (HasCounter)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (CounterOffset couOff in Enum.GetValues(typeof(CounterOffset)))
            {
                // Keeps the preset registers untouched by a bulk load, matching their exclusion
                // from the read list.
                if ((couOff != CounterOffset.SetPresetValue) && (couOff != CounterOffset.CoutnerPresetLow) && (couOff != CounterOffset.CounterPresetHigh))
                {
                    data = (ushort)(startAddress + (ushort)couOff);
                    if (_CounterParameters.ContainsKey(couOff) && configData.ContainsKey(data))
                    {
                        _CounterParameters[couOff] = configData[data];
                    }
                }
            }
            FireAllCounterProps();
        }
        if (HasMgage)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (MgageOffset val in Enum.GetValues(typeof(MgageOffset)))
            {
                data = (ushort)(startAddress + (ushort)val);
                if (_MgageParameters.ContainsKey(val) && configData.ContainsKey(data))
                {
                    _MgageParameters[val] = configData[data];
                }
            }
            FireAllMgageProps();
        }
        if (HasUltrasonic)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (UltrasonicOffset val in Enum.GetValues(typeof(UltrasonicOffset)))
            {
                data = (ushort)(startAddress + (ushort)val);
                if (_UltrasonicParameters.ContainsKey(val) && configData.ContainsKey(data))
                {
                    _UltrasonicParameters[val] = configData[data];
                }
            }
            FireAllUltrasonicProps();
        }
        // Loads InputType and the two edge-enable flags. For universal inputs the flags may
        // already have been loaded by the analog override block above, and here they are set again
        // from the same addresses.
        if (HasUniversal)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (UniversalOffset val in Enum.GetValues(typeof(UniversalOffset)))
            {
                if ((val != UniversalOffset.LowRegForCounter) && (val != UniversalOffset.HighRegForCounter))
                {
                    data = (ushort)(startAddress + (ushort)val);
                    if (_UniversalParameters.ContainsKey(val) && configData.ContainsKey(data))
                    {
                        _UniversalParameters[val] = configData[data];
                    }
                }
            }
            FireAllUniversalProps();
        }
        if (HasSDITwelve)
        {
            startAddress = _TypeToRegisterStart[_InType];
            foreach (SDI_12Offset val in Enum.GetValues(typeof(SDI_12Offset)))
            {
                data = (ushort)(startAddress + (ushort)val);
                if (_SDI12Parameters.ContainsKey(val) && configData.ContainsKey(data))
                {
                    _SDI12Parameters[val] = configData[data];
                }
            }
            // Field addresses are computed as in GetConfigurationData. Each register then notifies
            // its own bindings, because SDI12Register raises its own PropertyChanged separately
            // from this class.
            foreach (SDI12Register sdiReg in SDI12Registers)
            {
                foreach (SDI_12RegisterOffset val in Enum.GetValues(typeof(SDI_12RegisterOffset)))
                {
                    data = startAddress;
                    data += (ushort)sdiReg.SDI12RegID;
                    data += (ushort)val;
                    if (sdiReg._SDI12RegisterValues.ContainsKey(val) && configData.ContainsKey(data))
                    {
                        sdiReg._SDI12RegisterValues[val] = configData[data];
                    }
                }
                sdiReg.FireAllSDI12RegisterProps();
            }
            FireAllSDI12Props();
        }
    }

    #endregion Common

    #region Mgage

    /// <summary>
    /// True only for the single Mgage InputType.
    /// </summary>
    public bool HasMgage
    {
        get
        {
            return (_InType == InputType.Mgage);
        }
    }

    /// <summary>
    /// 1 or 0 flag. A stored 1 disables the sensing median filter, and a null register reads false.
    /// </summary>
    public bool MgageDisableMedianSensingFilter
    {
        get
        {
            return _MgageParameters[MgageOffset.DisableSensingMedianFilter] == 1;
        }
        set
        {
            if (value)
            {
                _MgageParameters[MgageOffset.DisableSensingMedianFilter] = 1;
            }
            else
            {
                _MgageParameters[MgageOffset.DisableSensingMedianFilter] = 0;
            }
            OnPropertyChanged(nameof(MgageDisableMedianSensingFilter));
        }
    }

    /// <summary>
    /// Only 0 to 6 is stored, and any other value is ignored.
    /// </summary>
    public int MgageLowPassFilter
    {
        get
        {
            return _MgageParameters[MgageOffset.LowPassFilter].GetValueOrDefault();
        }
        set
        {
            if ((value >= 0) && (value <= 6))
            {
                _MgageParameters[MgageOffset.LowPassFilter] = System.Convert.ToUInt16(value);
            }
        }
    }

    /// <summary>
    /// Clamped to 0 to 65535 like the analog sample counts. For example, 100000 is stored as 65535.
    /// </summary>
    public int MgageSampleHigh
    {
        get
        {
            return _MgageParameters[MgageOffset.SampleHigh].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.SampleHigh] = newValue;
            OnPropertyChanged(nameof(MgageSampleHigh));
        }
    }

    public int MgageSampleLow
    {
        get
        {
            return _MgageParameters[MgageOffset.SampleLow].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.SampleLow] = newValue;
            OnPropertyChanged(nameof(MgageSampleLow));
        }
    }

    public int MgageDelta
    {
        get
        {
            return _MgageParameters[MgageOffset.Delta].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.Delta] = newValue;
            OnPropertyChanged(nameof(MgageDelta));
        }
    }

    /// <summary>
    /// Unlike AnalogThreshold, this is always unsigned: negative input becomes 0, whatever
    /// HasTemperature is.
    /// </summary>
    public int MgageThreshold
    {
        get
        {
            return _MgageParameters[MgageOffset.Threshold].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.Threshold] = newValue;
            OnPropertyChanged(nameof(MgageThreshold));
        }
    }

    public int MgageHyesteresis
    {
        get
        {
            return _MgageParameters[MgageOffset.Hysteresis].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.Hysteresis] = newValue;
            OnPropertyChanged(nameof(MgageHyesteresis));
        }
    }

    /// <summary>
    /// Clamped to 0 to 65535 in the same way as the other Mgage counts.
    /// </summary>
    public int MgageBaselineThreshold
    {
        get
        {
            return _MgageParameters[MgageOffset.BaselineDriftFilterThreshold].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.BaselineDriftFilterThreshold] = newValue;
            OnPropertyChanged(nameof(MgageBaselineThreshold));
        }
    }

    /// <summary>
    /// Clamped to 0 to 15 instead of the full ushort range. For example, 20 is stored as 15 and -1
    /// as 0.
    /// </summary>
    public int MgageBaselineTau
    {
        get
        {
            return _MgageParameters[MgageOffset.BaselineDriftFilterTau].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > 15)
            {
                newValue = 15;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _MgageParameters[MgageOffset.BaselineDriftFilterTau] = newValue;
            OnPropertyChanged(nameof(MgageBaselineTau));
        }
    }

    /// <summary>
    /// Nulls every Mgage register, including the read-only baseline and raw-signal offsets, and
    /// notifies the editable group.
    /// </summary>
    protected void ClearMgage()
    {
        foreach (MgageOffset val in Enum.GetValues(typeof(MgageOffset)))
        {
            _MgageParameters[val] = null;
        }

        FireAllMgageProps();
    }

    protected void FireAllMgageProps()
    {
        OnPropertyChanged(nameof(MgageDisableMedianSensingFilter));
        OnPropertyChanged(nameof(MgageLowPassFilter));
        OnPropertyChanged(nameof(MgageSampleHigh));
        OnPropertyChanged(nameof(MgageSampleLow));
        OnPropertyChanged(nameof(MgageDelta));
        OnPropertyChanged(nameof(MgageThreshold));
        OnPropertyChanged(nameof(MgageHyesteresis));
        OnPropertyChanged(nameof(MgageBaselineThreshold));
        OnPropertyChanged(nameof(MgageBaselineTau));
    }

    #endregion Mgage

    #region OptInput

    /// <summary>
    /// These inputs have no parameter dictionary of their own. Their settings go through the
    /// discrete members, because HasDigital is also true for them.
    /// </summary>
    public bool HasOpticallyIsolated
    {
        get
        {
            return (_InType == InputType.OpticallyIsolated1) || (_InType == InputType.OpticallyIsolated2);
        }
    }

    protected void ClearOpticallyIsolated()
    {
        FireAllOpticallyIsolatedInputProps();
    }

    protected void FireAllOpticallyIsolatedInputProps()
    {
    }

    #endregion OptInput

    #region SDI-12

    /// <summary>
    /// True for SDI_12A to SDI_12E, whose bases are 200 apart starting at 11000.
    /// </summary>
    public bool HasSDITwelve
    {
        get
        {
            return ((_InType == InputType.SDI_12A) || (_InType == InputType.SDI_12B) || (_InType == InputType.SDI_12C) || (_InType == InputType.SDI_12D) || (_InType == InputType.SDI_12E));
        }
    }

    /// <summary>
    /// One SDI-12 register block with its own change notification. Its public _SDI12RegisterValues
    /// dictionary is read and written directly by the outer class's read, write and load loops,
    /// which then call FireAllSDI12RegisterProps.
    /// </summary>
    public class SDI12Register : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// IDs 1 to 12 pick the matching block offset. Any other ID leaves SDI12RegID at the enum
        /// default of 0, which has no named member.
        /// </summary>
        public SDI12Register(int id)
        {
            ID = id;
            switch (id)
            {
                case 1:
                    SDI12RegID = SDI_12Offset.Register1;
                    break;

                case 2:
                    SDI12RegID = SDI_12Offset.Register2;
                    break;

                case 3:
                    SDI12RegID = SDI_12Offset.Register3;
                    break;

                case 4:
                    SDI12RegID = SDI_12Offset.Register4;
                    break;

                case 5:
                    SDI12RegID = SDI_12Offset.Register5;
                    break;

                case 6:
                    SDI12RegID = SDI_12Offset.Register6;
                    break;

                case 7:
                    SDI12RegID = SDI_12Offset.Register7;
                    break;

                case 8:
                    SDI12RegID = SDI_12Offset.Register8;
                    break;

                case 9:
                    SDI12RegID = SDI_12Offset.Register9;
                    break;

                case 10:
                    SDI12RegID = SDI_12Offset.Register10;
                    break;

                case 11:
                    SDI12RegID = SDI_12Offset.Register11;
                    break;

                case 12:
                    SDI12RegID = SDI_12Offset.Register12;
                    break;
            }
            _SDI12RegisterValues = new Dictionary<SDI_12RegisterOffset, UInt16?>();
            foreach (SDI_12RegisterOffset val in Enum.GetValues(typeof(SDI_12RegisterOffset)))
            {
                _SDI12RegisterValues.Add(val, null);
            }
            Clear();
        }

        public SDI_12Offset SDI12RegID { get; private set; }

        public int ID { get; private set; }

        /// <summary>
        /// A null register reads as 1. Setting 1 also forces BitWidth to 1, and any other int
        /// stores 0 without changing BitWidth.
        /// </summary>
        public int IsFloat
        {
            get
            {
                return _SDI12RegisterValues[SDI_12RegisterOffset.Float].GetValueOrDefault(1);
            }
            set
            {
                _SDI12RegisterValues[SDI_12RegisterOffset.Float] = (value == 1) ? (ushort)1 : (ushort)0;
                if (value == 1)
                {
                    BitWidth = 1;
                }
                OnPropertyChanged(nameof(IsFloat));
            }
        }

        public bool Enable
        {
            get
            {
                return _SDI12RegisterValues[SDI_12RegisterOffset.Enable] == 1;
            }
            set
            {
                if (value)
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.Enable] = 1;
                }
                else
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.Enable] = 0;
                }
                OnPropertyChanged(nameof(Enable));
            }
        }

        public bool Signed
        {
            get
            {
                return _SDI12RegisterValues[SDI_12RegisterOffset.SignedOrUnsigned] == 1;
            }
            set
            {
                if (value)
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.SignedOrUnsigned] = 1;
                }
                else
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.SignedOrUnsigned] = 0;
                }
                OnPropertyChanged(nameof(Signed));
            }
        }

        /// <summary>
        /// A null register reads as 1. A setter value of 0 stores 0, and any other value stores 1.
        /// </summary>
        public int BitWidth
        {
            get
            {
                return _SDI12RegisterValues[SDI_12RegisterOffset.SixteenOr32Bit].GetValueOrDefault(1);
            }
            set
            {
                if (value == 0)
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.SixteenOr32Bit] = 0;
                }
                else
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.SixteenOr32Bit] = 1;
                }
                OnPropertyChanged(nameof(BitWidth));
            }
        }

        /// <summary>
        /// 0 or 1. Any nonzero input is stored as 1, and a null register reads as 0.
        /// </summary>
        public int MoveLeftRight
        {
            get
            {
                return _SDI12RegisterValues[SDI_12RegisterOffset.MoveRightOrLeft].GetValueOrDefault();
            }
            set
            {
                if (value == 0)
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.MoveRightOrLeft] = 0;
                }
                else
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.MoveRightOrLeft] = 1;
                }
                OnPropertyChanged(nameof(MoveLeftRight));
            }
        }

        /// <summary>
        /// Only 0 to 7 is stored. Out-of-range input keeps the old value but still notifies, so
        /// bound controls re-read it.
        /// </summary>
        public int DecimalMove
        {
            get
            {
                return _SDI12RegisterValues[SDI_12RegisterOffset.DecimalMove].GetValueOrDefault();
            }
            set
            {
                if ((value >= 0) && (value <= 7))
                {
                    _SDI12RegisterValues[SDI_12RegisterOffset.DecimalMove] = System.Convert.ToUInt16(value);
                }
                OnPropertyChanged(nameof(DecimalMove));
            }
        }

        /// <summary>
        /// Nulls the six fields without raising PropertyChanged. Callers that need the view
        /// refreshed call FireAllSDI12RegisterProps afterwards.
        /// </summary>
        public void Clear()
        {
            foreach (SDI_12RegisterOffset val in Enum.GetValues(typeof(SDI_12RegisterOffset)))
            {
                _SDI12RegisterValues[val] = null;
            }
        }

        public void FireAllSDI12RegisterProps()
        {
            OnPropertyChanged(nameof(Enable));
            OnPropertyChanged(nameof(Signed));
            OnPropertyChanged(nameof(BitWidth));
            OnPropertyChanged(nameof(MoveLeftRight));
            OnPropertyChanged(nameof(DecimalMove));
            OnPropertyChanged(nameof(IsFloat));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed, and
        /// nothing is raised while no handler is attached.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            if (PropertyChanged is not null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Dictionary<SDI_12RegisterOffset, UInt16?> _SDI12RegisterValues;
    }

    /// <summary>
    /// The register holds the character code of a one-character address. For example, "b" is stored
    /// as 98 and read back as "b", and a null register reads as "0". The setter uses only the first
    /// character and accepts it only if it is a letter or digit after ASCII encoding. Non-ASCII
    /// characters encode as '?', so they are rejected. An empty string changes nothing.
    /// </summary>
    public string SDI12Address
    {
        get
        {
            string returnValue = "";
            if (_SDI12Parameters[SDI_12Offset.DeviceAddress] != null)
            {
                returnValue += ((char)_SDI12Parameters[SDI_12Offset.DeviceAddress].Value);
            }
            else
            {
                returnValue = "0";
            }
            return returnValue;
        }
        set
        {
            if (value.Length >= 1)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(value);
                if (Char.IsLetterOrDigit((char)bytes[0]))
                {
                    _SDI12Parameters[SDI_12Offset.DeviceAddress] = (ushort)bytes[0];
                }
            }
            OnPropertyChanged(nameof(SDI12Address));
        }
    }

    /// <summary>
    /// A null register reads as M (10). Stored values 0 and 1 are rewritten in place to M (10) and
    /// C (20), so reading this property can change the dictionary. Any other value is cast to
    /// SDI12Commands as-is.
    /// </summary>
    public SDI12Commands SDI12Command
    {
        get
        {
            var val = SDI12Commands.M;
            var res = _SDI12Parameters[SDI_12Offset.DeviceCommand].GetValueOrDefault((ushort)SDI12Commands.M);
            if (res == 0)
            {
                val = SDI12Commands.M;
                _SDI12Parameters[SDI_12Offset.DeviceCommand] = (ushort)val;
            }
            else if (res == 1)
            {
                val = SDI12Commands.C;
                _SDI12Parameters[SDI_12Offset.DeviceCommand] = (ushort)val;
            }
            else
            {
                val = (SDI12Commands)res;
            }
            return val;
        }
        set
        {
            _SDI12Parameters[SDI_12Offset.DeviceCommand] = (ushort)value;
            OnPropertyChanged(nameof(SDI12Command));
        }
    }

    /// <summary>
    /// Filled once in the constructor with the twelve registers. ClearSDI12 clears their contents
    /// but does not remove or replace them.
    /// </summary>
    public ObservableCollection<SDI12Register> SDI12Registers { get; private set; }

    /// <summary>
    /// Clears register contents and both device fields but raises no PropertyChanged.
    /// SetConfigurationData's FireAllSDI12Props and each register's FireAllSDI12RegisterProps later
    /// refresh the bindings.
    /// </summary>
    protected void ClearSDI12()
    {
        foreach (SDI12Register scdiReg in SDI12Registers)
        {
            scdiReg.Clear();
        }
        _SDI12Parameters[SDI_12Offset.DeviceAddress] = null;
        _SDI12Parameters[SDI_12Offset.DeviceCommand] = null;
    }

    protected void FireAllSDI12Props()
    {
        OnPropertyChanged(nameof(SDI12Address));
        OnPropertyChanged(nameof(SDI12Command));
    }

    #endregion SDI-12

    #region SwitchPower

    /// <summary>
    /// Which switch-power outputs this channel offers. The SwitchPowerInUse setter masks its
    /// requests by these flags, and HasSwitchPower is false only when this is None.
    /// </summary>
    public SwitchPowerEnable SwitchPowerCollection
    {
        get
        {
            return _SwitchPowerCollection;
        }
        set
        {
            _SwitchPowerCollection = value;
            OnPropertyChanged(nameof(HasSP1));
            OnPropertyChanged(nameof(HasSP2));
            OnPropertyChanged(nameof(HasSP3));
            OnPropertyChanged(nameof(HasSP4));
            OnPropertyChanged(nameof(HasSwitchPower));
            OnPropertyChanged(nameof(ExtendedInRead));
            OnPropertyChanged(nameof(ExtendedInReadBitField));
        }
    }

    /// <summary>
    /// Computed from SwitchPowerCollection. The setter ignores its value and only re-raises the
    /// notification.
    /// </summary>
    public bool HasSwitchPower
    {
        get
        {
            return (SwitchPowerCollection != SwitchPowerEnable.None);
        }
        set
        {
            OnPropertyChanged(nameof(HasSwitchPower));
        }
    }

    public List<int> AvailableInputs
    {
        get
        {
            return _AvailableInputs;
        }
        set
        {
            _AvailableInputs = value;
            OnPropertyChanged(nameof(AvailableInputs));
        }
    }

    /// <summary>
    /// Reading this while no output is in use also resets BoostPowerSetting to the off voltage.
    /// Setting false requests CompleteMaskAndVoltage, which the SwitchPowerInUse override resolves
    /// to the first output this channel offers.
    /// </summary>
    public bool SPNone
    {
        get
        {
            if (SwitchPowerInUse == SwitchPowerEnable.None)
            {
                BoostPowerSetting = BoostValues.Off_Voltage;
            }
            return SwitchPowerInUse == SwitchPowerEnable.None;
        }
        set
        {
            SwitchPowerInUse = value ? SwitchPowerEnable.None : SwitchPowerEnable.CompleteMaskAndVoltage;
        }
    }

    /// <summary>
    /// Adds or removes SP1 from the in-use set through the SwitchPowerInUse override. There, SP1 is
    /// dropped again if SwitchPowerCollection lacks it.
    /// </summary>
    public bool SP1
    {
        get
        {
            return (SwitchPowerInUse != SwitchPowerEnable.None) && SwitchPowerInUse.HasFlag(SwitchPowerEnable.SP1);
        }
        set
        {
            if (value)
            {
                SwitchPowerInUse |= SwitchPowerEnable.SP1;
            }
            else
            {
                SwitchPowerInUse &= ~SwitchPowerEnable.SP1;
            }
        }
    }

    public bool SP2
    {
        get
        {
            return (SwitchPowerInUse != SwitchPowerEnable.None) && SwitchPowerInUse.HasFlag(SwitchPowerEnable.SP2);
        }
        set
        {
            if (value)
            {
                SwitchPowerInUse |= SwitchPowerEnable.SP2;
            }
            else
            {
                SwitchPowerInUse &= ~SwitchPowerEnable.SP2;
            }
        }
    }

    public bool SP3
    {
        get
        {
            return (SwitchPowerInUse != SwitchPowerEnable.None) && SwitchPowerInUse.HasFlag(SwitchPowerEnable.SP3);
        }
        set
        {
            if (value)
            {
                SwitchPowerInUse |= SwitchPowerEnable.SP3;
            }
            else
            {
                SwitchPowerInUse &= ~SwitchPowerEnable.SP3;
            }
        }
    }

    public bool SP4
    {
        get
        {
            return (SwitchPowerInUse != SwitchPowerEnable.None) && SwitchPowerInUse.HasFlag(SwitchPowerEnable.SP4);
        }
        set
        {
            if (value)
            {
                SwitchPowerInUse |= SwitchPowerEnable.SP4;
            }
            else
            {
                SwitchPowerInUse &= ~SwitchPowerEnable.SP4;
            }
        }
    }

    /// <summary>
    /// Whether SP1 is offered at all, as opposed to SP1, which says whether it is selected.
    /// </summary>
    public bool HasSP1
    {
        get { return _SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP1); }
    }

    public bool HasSP2
    {
        get { return _SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP2); }
    }

    public bool HasSP3
    {
        get { return _SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP3); }
    }

    public bool HasSP4
    {
        get { return _SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP4); }
    }

    private SwitchPowerEnable _SwitchPowerCollection;
    private List<int> _AvailableInputs;

    /// <summary>
    /// Without switch power the stored value is forced to None. A None request also turns boost off
    /// and clears ExtendedInRead. CompleteMaskAndVoltage picks the first non-None member, in
    /// Enum.GetValues order, whose flags are all in SwitchPowerCollection. Any other request keeps
    /// only the SP1 to SP4 bits that the collection offers. For example, SP1|SP3 against an SP1|SP2
    /// collection gives SP1.
    /// </summary>
    public override SwitchPowerEnable SwitchPowerInUse
    {
        get
        {
            return base.SwitchPowerInUse;
        }
        set
        {
            SwitchPowerEnable val = SwitchPowerEnable.None;
            if (HasSwitchPower)
            {
                if (value == SwitchPowerEnable.None)
                {
                    BoostPowerSetting = BoostValues.Off_Voltage;
                    ExtendedInRead = ExtendedInputRead.None;
                    val = SwitchPowerEnable.None;
                }
                else if (value == SwitchPowerEnable.CompleteMaskAndVoltage)
                {
                    foreach (SwitchPowerEnable spe in Enum.GetValues(typeof(SwitchPowerEnable)))
                    {
                        if (spe != SwitchPowerEnable.None)
                        {
                            if (SwitchPowerCollection.HasFlag(spe))
                            {
                                val = spe;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    if ((value.HasFlag(SwitchPowerEnable.SP1)) && (SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP1)))
                    {
                        val |= SwitchPowerEnable.SP1;
                    }
                    if ((value.HasFlag(SwitchPowerEnable.SP2)) && (SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP2)))
                    {
                        val |= SwitchPowerEnable.SP2;
                    }
                    if ((value.HasFlag(SwitchPowerEnable.SP3)) && (SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP3)))
                    {
                        val |= SwitchPowerEnable.SP3;
                    }
                    if ((value.HasFlag(SwitchPowerEnable.SP4)) && (SwitchPowerCollection.HasFlag(SwitchPowerEnable.SP4)))
                    {
                        val |= SwitchPowerEnable.SP4;
                    }
                }
            }
            base.SwitchPowerInUse = val;
            OnPropertyChanged(nameof(SPNone));
            OnPropertyChanged(nameof(SP1));
            OnPropertyChanged(nameof(SP2));
            OnPropertyChanged(nameof(SP3));
            OnPropertyChanged(nameof(SP4));
        }
    }

    /// <summary>
    /// Reads as the off voltage whenever the channel has no switch power, and any value set then is
    /// replaced by the off voltage before it reaches the base.
    /// </summary>
    public override int BoostPowerSetting
    {
        get
        {
            int voltage = BoostValues.Off_Voltage;
            if (HasSwitchPower)
            {
                voltage = base.BoostPowerSetting;
            }
            return voltage;
        }
        set
        {
            if (HasSwitchPower)
            {
                base.BoostPowerSetting = value;
            }
            else
            {
                base.BoostPowerSetting = BoostValues.Off_Voltage;
            }
        }
    }

    /// <summary>
    /// Same gating as BoostPowerSetting: without switch power, it reads and stores None.
    /// </summary>
    public override ExtendedInputRead ExtendedInRead
    {
        get
        {
            ExtendedInputRead value = ExtendedInputRead.None;
            if (HasSwitchPower)
            {
                value = base.ExtendedInRead;
            }
            return value;
        }
        set
        {
            if (HasSwitchPower)
            {
                base.ExtendedInRead = value;
            }
            else
            {
                base.ExtendedInRead = ExtendedInputRead.None;
            }
        }
    }

    /// <summary>
    /// Raw ushort view of ExtendedInRead for binding. Writes go through the gated ExtendedInRead
    /// setter.
    /// </summary>
    public ushort ExtendedInReadBitField
    {
        get
        {
            return (ushort)ExtendedInRead;
        }
        set
        {
            ExtendedInRead = (ExtendedInputRead)value;
            OnPropertyChanged(nameof(ExtendedInReadBitField));
        }
    }

    /// <summary>
    /// Without switch power the warm-up reads as zero, and any value set is stored as
    /// TimeSpan.Zero.
    /// </summary>
    public override TimeSpan Warmup
    {
        get
        {
            TimeSpan value;
            if (HasSwitchPower)
            {
                value = base.Warmup;
            }
            else
            {
                value = TimeSpan.Zero;
            }
            return value;
        }
        set
        {
            if (HasSwitchPower)
            {
                base.Warmup = value;
            }
            else
            {
                base.Warmup = TimeSpan.Zero;
            }
        }
    }

    /// <summary>
    /// Runs the base reset first and then removes all offered outputs, which turns HasSwitchPower
    /// false and gates the overrides above.
    /// </summary>
    protected override void ClearSwitchPower()
    {
        base.ClearSwitchPower();
        SwitchPowerCollection = SwitchPowerEnable.None;
    }

    /// <summary>
    /// Re-raises every switch-power binding after SetConfigurationData loads those registers.
    /// </summary>
    protected void FireAllSwitchPower()
    {
        OnPropertyChanged(nameof(BoostPowerSetting));
        OnPropertyChanged(nameof(SwitchPowerInUse));
        OnPropertyChanged(nameof(Warmup));
        OnPropertyChanged(nameof(ExtendedInRead));
        OnPropertyChanged(nameof(HasSP1));
        OnPropertyChanged(nameof(HasSP2));
        OnPropertyChanged(nameof(HasSP3));
        OnPropertyChanged(nameof(HasSP4));
        OnPropertyChanged(nameof(HasSwitchPower));
        OnPropertyChanged(nameof(SPNone));
        OnPropertyChanged(nameof(SP1));
        OnPropertyChanged(nameof(SP2));
        OnPropertyChanged(nameof(SP3));
        OnPropertyChanged(nameof(SP4));
        OnPropertyChanged(nameof(ExtendedInReadBitField));
    }

    #endregion SwitchPower

    #region Ultrasonic

    /// <summary>
    /// True only for the single UltraSonic InputType.
    /// </summary>
    public bool HasUltrasonic
    {
        get
        {
            return (_InType == InputType.UltraSonic);
        }
    }

    /// <summary>
    /// Clamped to 0 to 65535. For example, -1 is stored as 0.
    /// </summary>
    public int UltrasonicDelta
    {
        get
        {
            return _UltrasonicParameters[UltrasonicOffset.Delta].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _UltrasonicParameters[UltrasonicOffset.Delta] = newValue;
            OnPropertyChanged(nameof(UltrasonicDelta));
        }
    }

    /// <summary>
    /// Uses the shared condition conversion. Because HasUniversal is false here, a HasTemperature
    /// left at a non-None value makes the stored word signed.
    /// </summary>
    public int UltrasonicThreshold
    {
        get
        {
            return GetConditionValue(_UltrasonicParameters[UltrasonicOffset.Threshold]);
        }
        set
        {
            _UltrasonicParameters[UltrasonicOffset.Threshold] = SetCondtionValue(value);
            OnPropertyChanged(nameof(UltrasonicThreshold));
        }
    }

    public int UltrasonicHysteresis
    {
        get
        {
            return GetConditionValue(_UltrasonicParameters[UltrasonicOffset.Hysteresis]);
        }
        set
        {
            _UltrasonicParameters[UltrasonicOffset.Hysteresis] = SetCondtionValue(value);
            OnPropertyChanged(nameof(UltrasonicHysteresis));
        }
    }

    /// <summary>
    /// 1 or 0 flag. A null register reads false.
    /// </summary>
    public bool UltrasonicEnableFullScale
    {
        get
        {
            return _UltrasonicParameters[UltrasonicOffset.EnableRegisterFullScale] == 1;
        }
        set
        {
            if (value)
            {
                _UltrasonicParameters[UltrasonicOffset.EnableRegisterFullScale] = 1;
            }
            else
            {
                _UltrasonicParameters[UltrasonicOffset.EnableRegisterFullScale] = 0;
            }
            OnPropertyChanged(nameof(UltrasonicEnableFullScale));
        }
    }

    /// <summary>
    /// Same condition conversion as UltrasonicThreshold, applied to the full-scale bounds.
    /// </summary>
    public int UltrasonicMaxValue
    {
        get
        {
            return GetConditionValue(_UltrasonicParameters[UltrasonicOffset.MaxScaleValue]);
        }
        set
        {
            _UltrasonicParameters[UltrasonicOffset.MaxScaleValue] = SetCondtionValue(value);
            OnPropertyChanged(nameof(UltrasonicMaxValue));
        }
    }

    public int UltrasonicMinValue
    {
        get
        {
            return GetConditionValue(_UltrasonicParameters[UltrasonicOffset.MinScaleValue]);
        }
        set
        {
            _UltrasonicParameters[UltrasonicOffset.MinScaleValue] = SetCondtionValue(value);
            OnPropertyChanged(nameof(UltrasonicMinValue));
        }
    }

    /// <summary>
    /// Clamped into the ushort range before storing.
    /// </summary>
    public int UltrasonicSampleHigh
    {
        get
        {
            return _UltrasonicParameters[UltrasonicOffset.SampleHigh].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _UltrasonicParameters[UltrasonicOffset.SampleHigh] = newValue;
            OnPropertyChanged(nameof(UltrasonicSampleHigh));
        }
    }

    public int UltrasonicSampleLow
    {
        get
        {
            return _UltrasonicParameters[UltrasonicOffset.SampleLow].GetValueOrDefault();
        }
        set
        {
            ushort newValue = 0;
            if (value > UInt16.MaxValue)
            {
                newValue = UInt16.MaxValue;
            }
            else if (value > 0)
            {
                newValue = System.Convert.ToUInt16(value);
            }
            _UltrasonicParameters[UltrasonicOffset.SampleLow] = newValue;
            OnPropertyChanged(nameof(UltrasonicSampleLow));
        }
    }

    public bool UltrasonicMedianFilter
    {
        get
        {
            return _UltrasonicParameters[UltrasonicOffset.MedianFilterEnable] == 1;
        }
        set
        {
            if (value)
            {
                _UltrasonicParameters[UltrasonicOffset.MedianFilterEnable] = 1;
            }
            else
            {
                _UltrasonicParameters[UltrasonicOffset.MedianFilterEnable] = 0;
            }
            OnPropertyChanged(nameof(UltrasonicMedianFilter));
        }
    }

    /// <summary>
    /// Edits the LowPassFilter register. Only 0 to 6 is stored, and out-of-range input keeps the
    /// old value but still notifies.
    /// </summary>
    public int UltrasonicTauFilter
    {
        get
        {
            return _UltrasonicParameters[UltrasonicOffset.LowPassFilter].GetValueOrDefault();
        }
        set
        {
            if ((value >= 0) && (value <= 6))
            {
                _UltrasonicParameters[UltrasonicOffset.LowPassFilter] = System.Convert.ToUInt16(value);
            }
            OnPropertyChanged(nameof(UltrasonicTauFilter));
        }
    }

    /// <summary>
    /// Nulls every ultrasonic register and notifies the group.
    /// </summary>
    protected void ClearUltrasonic()
    {
        foreach (UltrasonicOffset val in Enum.GetValues(typeof(UltrasonicOffset)))
        {
            _UltrasonicParameters[val] = null;
        }
        FireAllUltrasonicProps();
    }

    protected void FireAllUltrasonicProps()
    {
        OnPropertyChanged(nameof(UltrasonicDelta));
        OnPropertyChanged(nameof(UltrasonicThreshold));
        OnPropertyChanged(nameof(UltrasonicHysteresis));
        OnPropertyChanged(nameof(UltrasonicEnableFullScale));
        OnPropertyChanged(nameof(UltrasonicMaxValue));
        OnPropertyChanged(nameof(UltrasonicMinValue));
        OnPropertyChanged(nameof(UltrasonicSampleHigh));
        OnPropertyChanged(nameof(UltrasonicSampleLow));
        OnPropertyChanged(nameof(UltrasonicMedianFilter));
        OnPropertyChanged(nameof(UltrasonicTauFilter));
    }

    #endregion Ultrasonic

    #region Universal

    /// <summary>
    /// True for Universal1 to Universal9. It decides the ThermocoupleType skip and the unsigned
    /// handling in GetConditionValue and SetCondtionValue.
    /// </summary>
    public bool HasUniversal
    {
        get
        {
            return ((_InType == InputType.Universal1) || (_InType == InputType.Universal2) || (_InType == InputType.Universal3) || (_InType == InputType.Universal4) || (_InType == InputType.Universal5) || (_InType == InputType.Universal6) || (_InType == InputType.Universal7) || (_InType == InputType.Universal8) || (_InType == InputType.Universal9));
        }
    }

    /// <summary>
    /// A null register reads as NPNRawFast. The setter stores the enum's raw value without a range
    /// check.
    /// </summary>
    public UniversalInputType InputTypeUniversal
    {
        get
        {
            return (UniversalInputType)_UniversalParameters[UniversalOffset.InputType].GetValueOrDefault((ushort)UniversalInputType.NPNRawFast);
        }
        set
        {
            _UniversalParameters[UniversalOffset.InputType] = (ushort)value;
            OnPropertyChanged(nameof(InputTypeUniversal));
        }
    }

    /// <summary>
    /// Stores 1 or 0. SetConfigurationData can also fill this register while InType is a plain
    /// analog input.
    /// </summary>
    public bool UniversalEnableRising
    {
        get
        {
            return _UniversalParameters[UniversalOffset.EnableRising] == 1;
        }
        set
        {
            _UniversalParameters[UniversalOffset.EnableRising] = (ushort)((value) ? 1 : 0);
            OnPropertyChanged(nameof(UniversalEnableRising));
        }
    }

    public bool UniversalEnableFalling
    {
        get
        {
            return _UniversalParameters[UniversalOffset.EnableFalling] == 1;
        }
        set
        {
            _UniversalParameters[UniversalOffset.EnableFalling] = (ushort)((value) ? 1 : 0);
            OnPropertyChanged(nameof(UniversalEnableFalling));
        }
    }

    /// <summary>
    /// Same 32-bit high and low packing as the counter and discrete presets, kept at offsets 1610
    /// and 1611, which the bulk maps leave out.
    /// </summary>
    public long UniversalPresetCounterValue
    {
        get
        {
            int high = _UniversalParameters[UniversalOffset.HighRegForCounter].GetValueOrDefault();
            int low = _UniversalParameters[UniversalOffset.LowRegForCounter].GetValueOrDefault();
            return (long)((high << 16) | low);
        }
        set
        {
            _UniversalParameters[UniversalOffset.HighRegForCounter] = System.Convert.ToUInt16((value & 0xFFFF0000) >> 16);
            _UniversalParameters[UniversalOffset.LowRegForCounter] = System.Convert.ToUInt16(value & 0xFFFF);
            OnPropertyChanged(nameof(UniversalPresetCounterValue));
        }
    }

    /// <summary>
    /// Address of the high preset word for universal and analog inputs, or 0 otherwise. For
    /// example, Universal2 gives 3320 + 1610 = 4930.
    /// </summary>
    public ushort UniversalCounterPresetRegister
    {
        get
        {
            ushort value = 0;
            if (HasUniversal || HasAnalog)
            {
                value = (ushort)(_TypeToRegisterStart[_InType] + (ushort)UniversalOffset.HighRegForCounter);
            }
            return value;
        }
    }

    /// <summary>
    /// Stored flag ANDed with HasUniversal || HasAnalog. Since HasAnalog already covers universal
    /// inputs, this reads true for any analog or universal InType while the flag is set.
    /// </summary>
    public bool SendUniversalPresetControlEnabled { get { return _SendPresetUniversalControl && (HasUniversal || HasAnalog); } set { _SendPresetUniversalControl = value; OnPropertyChanged(nameof(SendUniversalPresetControlEnabled)); } }

    private bool _SendPresetUniversalControl;

    /// <summary>
    /// The control flag is turned back on after the group is notified, and its own setter raises
    /// its notification.
    /// </summary>
    protected void ClearUniversal()
    {
        foreach (UniversalOffset val in Enum.GetValues(typeof(UniversalOffset)))
        {
            _UniversalParameters[val] = null;
        }
        FireAllUniversalProps();
        SendUniversalPresetControlEnabled = true;
    }

    protected void FireAllUniversalProps()
    {
        OnPropertyChanged(nameof(UniversalCounterPresetRegister));
        OnPropertyChanged(nameof(UniversalPresetCounterValue));
        OnPropertyChanged(nameof(UniversalEnableFalling));
        OnPropertyChanged(nameof(UniversalEnableRising));
        OnPropertyChanged(nameof(InputTypeUniversal));
    }

    #endregion Universal

    private Dictionary<UltrasonicOffset, System.UInt16?> _UltrasonicParameters;
    private Dictionary<MgageOffset, System.UInt16?> _MgageParameters;
    /// <summary>
    /// Holds only the DeviceAddress and DeviceCommand keys. The per-register fields live in each
    /// SDI12Register.
    /// </summary>
    private Dictionary<SDI_12Offset, System.UInt16?> _SDI12Parameters;
    private Dictionary<UniversalOffset, System.UInt16?> _UniversalParameters;
}
