/*
 * Models one input point on top of IOPoint. Every setting lives in the inherited EEPROMData
 * dictionary keyed by IOExtendedControlParameters, and the indexer is the gate that writes it and
 * sets the matching EEPROMDataToWrite flag. Typed properties read and write through that indexer,
 * packing bit fields (filter mode and tau share FILTER_SCALE) and converting between raw 16-bit
 * values and engineering units with EEPROMToUnits and UnitsToEEPRPOM, which depend on the current
 * Units. Setters raise PropertyChanged, and NotifyAll refreshes every derived property after bulk
 * changes such as ShallowCopy. The constructor removes two keys, so the indexer ignores them
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DX80
{
    public class Input : IOPoint
    {
        /// <summary>
        /// Returns null for any parameter this point does not hold. Writes to keys absent from
        /// EEPROMData are dropped, so parameters removed in ConstructorActions can never be set or
        /// flagged.
        /// </summary>
        public Nullable<UInt16> this[IOExtendedControlParameters index]
        {
            get
            {
                Nullable<UInt16> ret = null;
                if (EEPROMData.ContainsKey(index))
                    ret = EEPROMData[index];

                return ret;
            }

            set
            {
                if (EEPROMData.ContainsKey(index))
                {
                    // Ordinary parameters are stored as given, and the write flag follows whether
                    // a value was supplied, so assigning null clears both the value and the
                    // pending write.
                    if (index != IOExtendedControlParameters.UNITS)
                    {
                        EEPROMData[index] = value;
                        EEPROMDataToWrite[index] = value.HasValue;
                    }
                    else if (index == IOExtendedControlParameters.UNITS)  // Special handling for units
                    {
                        if (value != null)
                        {
                            // Only the low byte is checked as an InputUnits code, because the
                            // (byte) cast drops the high byte: 0x0103 is checked as 0x03.
                            if (Array.IndexOf(Enum.GetValues(typeof(InputUnits)), (InputUnits)(byte)value) != -1)
                            {
                                EEPROMData[index] = value;
                                EEPROMDataToWrite[index] = true;
                            }
                            else // assign the Input Default, none
                            {
                                // The replacement 0 is flagged in EEPROMDataToWrite just as a
                                // valid code would be.
                                EEPROMData[index] = (ushort)0;
                                EEPROMDataToWrite[index] = true;
                            }
                        }
                        else  // not supported
                        {
                            // Null units are kept as null and left unflagged.
                            EEPROMData[index] = value;
                            EEPROMDataToWrite[index] = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lets callers test whether a parameter is supported before using the indexer, which
        /// otherwise just returns null for unsupported keys.
        /// </summary>
        public bool ContainsKey(IOExtendedControlParameters param)
        {
            return EEPROMData.ContainsKey(param);
        }

        // Input configuration parameter
        public byte IOTypeAsByteFiltered
        {
            get
            {
                // Falls back to type 1 when IOTypeAsByte is null, so bindings always get a byte.
                return (byte)(IOTypeAsByte ?? 1);
            }
            set
            {
                IOTypeAsByte = value;
                OnPropertyChanged("IOTypeAsByteFiltered");
            }
        }


        // Input configuration parameter
        public byte IOConfigParameter
        {
            get
            {
                // An unset BACKGROUND_THRESHOLD reads as 0. The byte setter widens to ushort, so
                // the indexer stores it unchanged and flags it.
                return (byte)(this[IOExtendedControlParameters.BACKGROUND_THRESHOLD] ?? 0);
            }
            set
            {
                this[IOExtendedControlParameters.BACKGROUND_THRESHOLD] = value;
                OnPropertyChanged("IOConfigParameter");
            }
        }

        // Analog Input configuration parameter
        public byte AnalogConfigParameter
        {
            get
            {
                return (byte)(this[IOExtendedControlParameters.BACKGROUND_SCALE] ?? 0);
            }
            set
            {
                this[IOExtendedControlParameters.BACKGROUND_SCALE] = value;
                OnPropertyChanged("AnalogConfigParameter");
            }
        }

        public bool MedianFilter
        {
            get
            {
                // Bit 7 of FILTER_SCALE selects median when set and average when clear; the low
                // nibble holds the tau value read by TauFilter.
                return ((this[IOExtendedControlParameters.FILTER_SCALE] ?? 0) & 0x80) == 0x80;
            
            }
            set
            {
                if (value) // median
                {
                    // OR keeps every other bit: 0x05 becomes 0x85.
                    this[IOExtendedControlParameters.FILTER_SCALE] = (ushort)((this[IOExtendedControlParameters.FILTER_SCALE] ?? 0) | 0x80);
                }
                else  // average
                {
                    // Masking with 0x7f clears only bit 7 and keeps the tau bits: 0x85 becomes
                    // 0x05.
                    this[IOExtendedControlParameters.FILTER_SCALE] = (ushort)((this[IOExtendedControlParameters.FILTER_SCALE] ?? 0) & 0x7f);
                }

                OnPropertyChanged("MedianFilter");
            }
        }

        public byte TauFilter
        {
            get
            {
                // Tau is the low nibble of FILTER_SCALE, so a stored 0x85 reads as 5.
                return (byte)((this[IOExtendedControlParameters.FILTER_SCALE] ?? 0) & 0x0f);
            }
            set
            {
                // A value above 15 would spill into the high nibble and could change the median
                // bit, hence the clamp.
                if (value > 15)
                    value = 15;
                byte v = 0;
                // Keep the high nibble, including the median bit, and replace the low one: with
                // 0x83 stored, setting 5 gives 0x80 | 5 = 0x85.
                v = (byte)((this[IOExtendedControlParameters.FILTER_SCALE] ?? 0) & 0xf0);
                v = (byte)(v | value);
                this[IOExtendedControlParameters.FILTER_SCALE] = (byte)v;
                OnPropertyChanged("TauFilter");
            }
        }
        
        // Delta 
        public decimal Delta
        {
            get
            {
                // Delta is a difference, so IsThreshold is false and 4-20 mA units get no 4 mA
                // base: with FourTo20ma, a raw 32768 reads about 8.0 mA.
                return EEPROMToUnits(this[IOExtendedControlParameters.DELTA], Units, false);
            }

            set
            {
                // With Units None, the conversion returns null, which the indexer stores as null
                // and leaves unflagged.
                this[IOExtendedControlParameters.DELTA] = (ushort?)UnitsToEEPRPOM(value, Units, false);
                OnPropertyChanged("Delta");
            }
        }

        // Threshold - unsigned analog value / current group include a base offset manually doing addition.
        public decimal Threshold
        {
            get
            {
                // Threshold is an absolute level, so FourTo20ma adds the 4 mA base: raw 0 reads 4
                // mA and raw 65535 reads 20 mA.
                return EEPROMToUnits(this[IOExtendedControlParameters.THRESHOLD], Units, true);
            }

            set
            {
                this[IOExtendedControlParameters.THRESHOLD] = (ushort?)UnitsToEEPRPOM(value, Units, true);
                OnPropertyChanged("Threshold");
            }
        }

        // Hysteresis
        public decimal Hysteresis
        {
            get
            {
                // Converted like Delta, as a span without the 4 mA base.
                return EEPROMToUnits(this[IOExtendedControlParameters.HYSTERESIS], Units, false);
            }
            set
            {
                this[IOExtendedControlParameters.HYSTERESIS] = (ushort?)UnitsToEEPRPOM(value, Units, false);
                OnPropertyChanged("Hysteresis");
            }
        }

        // High Speed Sample Rate
        public Nullable<ushort> SampleRate
        {
            get
            {
                return this[IOExtendedControlParameters.SAMPLE_INTERVAL];
            }

            set
            {
                // Writes are ignored while Enabled is false, yet PropertyChanged still fires, so a
                // bound view re-reads the unchanged value.
                if (Enabled)
                    this[IOExtendedControlParameters.SAMPLE_INTERVAL] = value;
                OnPropertyChanged("SampleRate");
            }
        }

        public TimeSpan SampleRateTimeSpan
        {
            get
            {
                // A null rate counts as 0; at 62.5 µs per raw step, a raw 16 is 1 ms.
                UInt16 val = SampleRate ?? 0;

                // 16MHz with timer 0 -> 62.5 uS scale factor
                return TimeSpan.FromMicroseconds(val * 62.5);
            }

            set
            {
                // Assigning through SampleRate keeps the Enabled check for edits made as a time
                // span too.
                SampleRate = UshortToTimeSpanWithDirection(SampleRate, value);
                OnPropertyChanged("SampleRateTimeSpan");
            }
        }

        public TimeSpan ReportRateTimeSpan
        {
            get
            {
                // Uses the same 62.5 µs step as the sample rate, so a raw 16000 is exactly 1
                // second.
                UInt16 val = ReportRate ?? 0;

                // 16MHz with timer 0 -> 62.5 uS scale factor
                return TimeSpan.FromMicroseconds(val * 62.5);
            }

            set
            {
                // Routed through ReportRate, so the Enabled check applies here too.
                ReportRate = UshortToTimeSpanWithDirection(ReportRate, value);
                OnPropertyChanged("ReportRateTimeSpan");
            }
        }
        
        // Report Rate
        public Nullable<ushort> ReportRate
        {
            get
            {
                return this[IOExtendedControlParameters.REPORT_INTERVAL];
            }

            set 
            {
                // As with SampleRate, the write is ignored while Enabled is false.
                if (Enabled)
                    this[IOExtendedControlParameters.REPORT_INTERVAL] = value;
                OnPropertyChanged("ReportRate");
            }
        }

        // Units
        public InputUnits Units
        {
            get
            {
                // Only the low byte of UNITS is the unit code; an unset value reads as the
                // InputUnits member whose value is 0.
                return (InputUnits)(byte)(this[IOExtendedControlParameters.UNITS] ?? 0);
            }

            set
            {
                // A code not defined in InputUnits is ignored and the old units stay, though the
                // event still fires.
                if ((from x in Enum.GetValues(typeof(InputUnits)).Cast<InputUnits>() where x == (InputUnits)value select x).ToList().Count != 0)
                {
                    this[IOExtendedControlParameters.UNITS] = (ushort)(byte)value;
                    // Choosing None also sets INTERNAL_OUTPUT_MAP to null, which takes it out of
                    // the pending writes.
                    if (value == InputUnits.None)
                        this[IOExtendedControlParameters.INTERNAL_OUTPUT_MAP] = null;
                }
                OnPropertyChanged("Units");
            }
        }

        // Send Report type
        public ReportType Report
        {
            get
            {
                // REPORT_TYPE is cast straight to ReportType with no range check; an unset value
                // reads as 0.
                return (ReportType)(this[IOExtendedControlParameters.REPORT_TYPE] ?? 0);
            }

            set
            {
                this[IOExtendedControlParameters.REPORT_TYPE] = (ushort)value;
                OnPropertyChanged("Report");
            }
        }        

        public byte SampleHigh
        {
            get
            {
                // SampleHigh and SampleLow map to DEMOD_RISING and DEMOD_FALLING; the byte type
                // limits them to 0-255 although the stored slot is 16 bits.
                return (byte)(this[IOExtendedControlParameters.DEMOD_RISING] ?? 0);
            }
            set
            {
                this[IOExtendedControlParameters.DEMOD_RISING] = value;
                OnPropertyChanged("SampleHigh");
            }
        }

        public byte SampleLow
        {
            get
            {
                return (byte)(this[IOExtendedControlParameters.DEMOD_FALLING] ?? 0);
            }
            set
            {
                this[IOExtendedControlParameters.DEMOD_FALLING] = value;
                OnPropertyChanged("SampleLow");
            }
        }

        public UInt16 MultipleInReport
        {
            get
            {
                return (UInt16)(this[IOExtendedControlParameters.PULSE_WIDTH] ?? 0);
            }
            set
            {
                this[IOExtendedControlParameters.PULSE_WIDTH] = value;
                OnPropertyChanged("MultipleInReport");
            }
        }

        // Internal map
        public InternalMapValues InternalMap
        {
            get
            {
                // Any stored byte that is not an InternalMapValues member reads back as None, so
                // bindings never see an undefined value.
                InternalMapValues val = InternalMapValues.None;
                byte b = (byte)(this[IOExtendedControlParameters.INTERNAL_OUTPUT_MAP] ?? 0) ;

                if (internalMapList.Contains((InternalMapValues)b))
                {
                    val = (InternalMapValues)b;
                }

                return val;
            }
            set
            {
                // The setter does no range check; an undefined value is stored as given and only
                // filtered when read.
                this[IOExtendedControlParameters.INTERNAL_OUTPUT_MAP] = (ushort)(byte)value;
                OnPropertyChanged("InternalMap");
            }
        }

        /// <summary>
        /// Copies each parameter this point supports through the indexer, so UNITS validation and
        /// write flags apply as for normal sets; parameters copyFrom lacks are set to null and
        /// unflagged. The indexer raises no events, so the closing NotifyAll is what refreshes
        /// bindings.
        /// </summary>
        public void ShallowCopy(Input copyFrom)
        {
            foreach (IOExtendedControlParameters idx in SupportedFields)
            {
                if (copyFrom.SupportedFields.Contains(idx))
                {
                    this[idx] = copyFrom[idx];
                }
                else
                {
                    this[idx] = (ushort?)null;
                }
            }
            NotifyAll();
        }

        /// <summary>
        /// Converts a raw 16-bit value to engineering units, returning 0 when the units are None or
        /// the value is null. IsThreshold matters only for FourTo20ma, where it adds the 4 mA base
        /// for absolute levels.
        /// </summary>
        public static decimal EEPROMToUnits(ushort? val, InputUnits inunits, bool IsThreshold=true)
        {
            decimal ret = decimal.Zero;

            if (inunits != InputUnits.None)
            {
                if (val != null)
                {
                    Double cvtd = 0;
                    Double d = Convert.ToDouble(val);
                    switch (inunits)
                    {
                        case InputUnits.Discrete:
                            // if the value is greater than one, set the value to one.  
                            if (((int?)val ?? 0) > 0)
                                if (((int?)val ?? 0) != 1)
                                    val = 1;
                            // Since val is unsigned, Discrete reads only 0 or 1.
                            cvtd = Convert.ToDouble(val);
                            break;
                        case InputUnits.ZeroTo20ma:
                            // Full scale 65535 maps to 20 mA, so raw 16384 gives about 5.0 mA.
                            cvtd = 20 * (d / 65535);
                            break;
                        case InputUnits.FourTo20ma:
                            cvtd = 16 * (d / 65535);
                            if (IsThreshold)
                                cvtd += 4;
                            break;
                        case InputUnits.ZeroTo10V:
                            // Raw 32768 gives about 5.0 V.
                            cvtd = 10 * (d / 65535);
                            break;
                        case InputUnits.TempC:
                        case InputUnits.TempF:
                            {
                                // Reinterprets the raw value as signed 16-bit in 0.05-degree
                                // steps: raw 500 is 25.0, and raw 65516 (-20 signed) is -1.0.
                                cvtd = Convert.ToDouble(BitConverter.ToInt16(BitConverter.GetBytes((Int16)val), 0) / 20.0);
                                break;
                            }

                        case InputUnits.LowResTempC:
                        case InputUnits.LowResTempF:
                            {
                                // Uses the same signed reinterpretation in 0.5-degree steps: raw
                                // 50 is 25.0, and raw 65535 (-1 signed) is -0.5.
                                cvtd = Convert.ToDouble(BitConverter.ToInt16(BitConverter.GetBytes((Int16)val), 0) / 2.0 );
                                break;
                            }
                        // Percentage
                        case InputUnits.Humidity:
                            // Humidity is stored in hundredths, so raw 4550 is 45.5.
                            cvtd = d / 100;
                            break;                        
                        case InputUnits.Raw:
                        case InputUnits.AsyncCounter16:
                            cvtd = d;
                            break;
                        default:
                            cvtd = d;
                            break;
                    }
                    ret = Convert.ToDecimal(cvtd);
                }
            }

            return ret;
        }

        /// <summary>
        /// Inverse of EEPROMToUnits: it clamps the value to each unit's range, scales it to 16
        /// bits, and returns null for None. Convert.ToUInt16 rounds half to even, so 10 mA on
        /// ZeroTo20ma (32767.5) stores 32768.
        /// </summary>
        public static ushort? UnitsToEEPRPOM(decimal val, InputUnits unit, bool IsThreshold=true)
        {
            ushort? ret = null;

            if (unit != InputUnits.None)
            {
                ushort b = 0;
                switch (unit)
                {
                    case InputUnits.Discrete:
                        // Any positive value becomes 1, matching the read side.
                        if ((val > (decimal)0) && (val != (decimal)1))
                            val = (decimal)1;
                        b = Convert.ToUInt16(val);
                        break;
                    case InputUnits.ZeroTo20ma:
                        if (val > new decimal((double)20))
                            val = new decimal((double)20);
                        else
                            if (val < 0)
                                val = 0;
                        b = Convert.ToUInt16((val / Convert.ToDecimal(20)) * new decimal((double)65535));
                        break;
                    case InputUnits.FourTo20ma:
                        // Absolute levels are clamped to 4-20 mA and shifted down by the 4 mA
                        // base; spans are clamped to 0-16 mA with no shift. A threshold of 12 mA
                        // gives (8/16)*65535 = 32767.5, stored as 32768.
                        if (IsThreshold)
                        {
                            if (val > new decimal((double)20))
                                val = new decimal((double)20);
                            else
                                if (val < new decimal((double)4))
                                    val = new decimal((double)4);
                            val = val - Convert.ToDecimal(4);
                            b = Convert.ToUInt16((val / Convert.ToDecimal(16)) * new decimal((double)65535));
                        }
                        else
                        {
                            if (val > new decimal((double)16))
                                val = new decimal((double)16);
                            else
                                if (val < 0)
                                    val = 0;
                            b = Convert.ToUInt16((val / Convert.ToDecimal(16)) * new decimal((double)65535));
                        }
                        break;
                    case InputUnits.ZeroTo10V:
                        if (val > new decimal((double)10))
                            val = new decimal((double)10);
                        else
                            if (val < 0)
                                val = 0;
                        b = Convert.ToUInt16((val / Convert.ToDecimal(10)) * new decimal((double)65535));
                        break;
                    case InputUnits.TempC:
                    case InputUnits.TempF:
                        {
                            // At the upper bound, 1638.4 / 0.05 = 32768, one past Int16.MaxValue,
                            // which is why the step count is clamped again below.
                            if (val > 1638.4m)
                                val = 1638.4m;
                            else
                                if (val < -1638.3m)
                                    val = -1638.3m;

                            decimal d = (val / 0.05m);
                            if (d > new decimal((double)32767))
                                d = new decimal((double)32767);
                            if (d < new decimal((double)-32768))
                                d = new decimal((double)-32768);
                            // The (int) cast truncates toward zero, so 25.03 (500.6 steps) stores
                            // 500. The Int16 bytes are reread as unsigned, so -1.0 (-20 steps)
                            // stores 65516.
                            b = BitConverter.ToUInt16(BitConverter.GetBytes(Convert.ToInt16((int)d)), 0);
                            break;
                        }
                    case InputUnits.LowResTempC:
                    case InputUnits.LowResTempF:
                        {
                            // Here 16384 / 0.5 = 32768 also overshoots Int16, and the second clamp
                            // catches it.
                            if (val > new decimal((double)16384))
                                val = new decimal((double)16384);
                            else
                                if (val < new decimal((double)-16383))
                                    val = new decimal((double)-16383);

                            decimal d = (val / 0.5m);
                            if (d > new decimal((double)32767))
                                d = new decimal((double)32767);
                            if (d < new decimal((double)-32768))
                                d = new decimal((double)-32768);

                            b = BitConverter.ToUInt16(BitConverter.GetBytes(Convert.ToInt16((int)d)), 0);
                            break;
                        }
                    case InputUnits.Humidity:
                        if (val > new decimal((double)100))
                            val = new decimal((double)100);
                        else
                            if (val < 0)
                                val = 0;
                        // Scaled to hundredths, so 45.5 stores 4550.
                        b = Convert.ToUInt16((val / new decimal((double)100)) * new decimal((double)10000));
                        break;
                    case InputUnits.Raw:
                    case InputUnits.AsyncCounter16:
                        // No clamp here, so values that round outside 0 to 65535 make
                        // Convert.ToUInt16 throw OverflowException.
                        b = Convert.ToUInt16(val);
                        break;
                    default:
                        b = Convert.ToUInt16(val);
                        break;
                }
                ret = b;
            }

            return ret;
        }

        /// <summary>
        /// Raises PropertyChanged for every derived Input property after the base notifications,
        /// because the indexer itself raises none.
        /// </summary>
        public override void NotifyAll()
        {
            base.NotifyAll();
            OnPropertyChanged("MultipleInReport");
            OnPropertyChanged("SampleLow");
            OnPropertyChanged("SampleHigh");
            OnPropertyChanged("Report");
            OnPropertyChanged("Units");
            OnPropertyChanged("IOTypeAsByteFiltered");
            OnPropertyChanged("IOConfigParameter");
            OnPropertyChanged("AnalogConfigParameter");
            OnPropertyChanged("MedianFilter");
            OnPropertyChanged("TauFilter");
            OnPropertyChanged("Delta");
            OnPropertyChanged("Threshold");
            OnPropertyChanged("Hysteresis");
            OnPropertyChanged("SampleRate");
            OnPropertyChanged("SampleRateTimeSpan");
            OnPropertyChanged("ReportRateTimeSpan");
            OnPropertyChanged("ReportRate");
            OnPropertyChanged("InternalMap");
        }

        /// <summary>
        /// Holds every InternalMapValues member; the static constructor fills it once, and the
        /// InternalMap getter uses it to reject undefined codes.
        /// </summary>
        static private List<InternalMapValues> internalMapList;

        static Input()
        {
            internalMapList = new List<InternalMapValues>();
            internalMapList.AddRange((InternalMapValues[])System.Enum.GetValues(typeof(InternalMapValues)));
        }

        public Input(int id, int radioID)
            : base(id, radioID)
        {
            ConstructorActions(id);
        }

        //constructor actions that need to be performed by all constructors
        private void ConstructorActions(int id)
        {
             // Points 7 and 8 are flagged IsPlaceholder, and all other ids are not.
             if (id == 7 || id == 8)
                IsPlaceholder = true;
            else
                IsPlaceholder = false;           

             // no filter or output config as inputs
             EEPROMData.Remove(IOExtendedControlParameters.OUTPUT_FORMAT);
             // Removing these keys from both dictionaries makes the indexer drop later writes to
             // them and keeps them out of the write set.
             EEPROMData.Remove(IOExtendedControlParameters.PULSE_WIDTH);
             EEPROMDataToWrite.Remove(IOExtendedControlParameters.OUTPUT_FORMAT);
             EEPROMDataToWrite.Remove(IOExtendedControlParameters.PULSE_WIDTH);
        }
    }
}
