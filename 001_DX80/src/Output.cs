/*
 * Models one output point on top of IOPoint, storing each setting in the inherited EEPROMData
 * dictionary through a guarded indexer that also sets the EEPROMDataToWrite flag. Typed properties
 * convert between raw 16-bit values and output units with the private EEPROMToUnits and
 * UnitsToEEPROM. DEFAULT_OUTPUT_VALUE reserves 0xffff as the hold-last-state marker, and
 * Zero/Threshold and Span/Hysteresis are name pairs over single parameters. Setters raise
 * PropertyChanged for the names sharing the changed parameter, and NotifyAll refreshes all of them
 * after ShallowCopy. The constructor removes three keys, so the indexer ignores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DX80
{
    public class Output : IOPoint
    {
        // IO Type
        public byte IOTypeAsByteFiltered
        {
            get
            {
                // Falls back to type 96 when IOTypeAsByte is null.
                return (byte)(IOTypeAsByte ?? 96);
            }
            set
            {
                IOTypeAsByte = value;
                OnPropertyChanged("IOTypeAsByteFiltered");
            }
        }

        // Units
        public virtual OutputUnits Units
        {
            get
            {
                return (OutputUnits)(byte)(this[IOExtendedControlParameters.UNITS] ?? 0);
            }
            set
            {
                // A code not defined in OutputUnits is ignored and the old units stay.
                if ((from x in Enum.GetValues(typeof(OutputUnits)).Cast<OutputUnits>() where x == (OutputUnits)value select x).ToList().Count != 0)
                {
                    this[IOExtendedControlParameters.UNITS] = (ushort)(byte)value;

                    // special case - no units, no mapping
                    if(value == OutputUnits.None)
                        this[IOExtendedControlParameters.INTERNAL_OUTPUT_MAP] = null;
                }

                // DefaultValue is converted using Units, so it is re-announced together with Zero
                // and Span.
                OnPropertyChanged("Units");
                OnPropertyChanged("DefaultValue");
                OnPropertyChanged("Zero");
                OnPropertyChanged("Span");
            } 
        }

        // Default Value
        public decimal DefaultValue
        {
            get
            {
                decimal dec = decimal.Zero;

                // While hold-last-state is on, the 0xffff marker is not a real level, so
                // DefaultValue reports 0.
                if (!HoldLastState)
                {
                    dec = EEPROMToUnits(this[IOExtendedControlParameters.DEFAULT_OUTPUT_VALUE], Units);
                }

                return dec;
            }
            set
            {
                // Units None yields null, which is stored as 0.
                ushort val = UnitsToEEPROM(value, Units) ?? 0;

                // A conversion that reaches full scale, such as 20 mA on FourTo20ma or 10 V on
                // ZeroTo10V, would equal the marker, so it is stored as 0xfffe instead; setting a
                // value therefore never switches hold-last-state on.
                if (val == 0xffff)  // hold last state case
                    val--;

                this[IOExtendedControlParameters.DEFAULT_OUTPUT_VALUE] = val;
                
                OnPropertyChanged("DefaultValue");
                OnPropertyChanged("HoldLastState");
            }
        }

        // Hold last state
        public bool HoldLastState
        {
            get
            {
                // Hold-last-state is simply DEFAULT_OUTPUT_VALUE equal to 0xffff; there is no
                // separate flag.
                return (this[IOExtendedControlParameters.DEFAULT_OUTPUT_VALUE] ?? 0) == 0xffff;
            }
            set
            {
                // Turning it off writes 0, so any earlier default level is lost.
                if (value)
                    this[IOExtendedControlParameters.DEFAULT_OUTPUT_VALUE] = (ushort)0xffff;
                else
                    this[IOExtendedControlParameters.DEFAULT_OUTPUT_VALUE] = (ushort)0;

                OnPropertyChanged("HoldLastState");
                OnPropertyChanged("DefaultValue");
            }
        }

        public UInt16 PulseWidth
        {
            get
            {
                return (UInt16)(this[IOExtendedControlParameters.PULSE_WIDTH] ?? 0);
            }
            set
            {
                // Just going to enforce the uint8 restriction here... 
                byte val = (byte)0xff;
              
                // Anything above 255 becomes 255 rather than wrapping, so 300 stores 255.
                if (value <= 0xff)
                    val = Convert.ToByte(value);

                this[IOExtendedControlParameters.PULSE_WIDTH] = (ushort)val;
                OnPropertyChanged("PulseWidth");
            }
        }

        public TimeSpan PulseWidthTimeSpan
        {
            get
            {
                // Each PulseWidth step is 62.5 * 1E4 ticks of 100 ns, which is 62.5 ms, so
                // PulseWidth 4 gives 250 ms.
                return new TimeSpan((Int64)((62.5 * (UInt16)PulseWidth) * 1E4)); 
            }
            set
            {
                // 15937.5 ms is 255 steps of 62.5 ms, the most a byte holds, so longer spans are
                // clamped before conversion.
                if (value.TotalMilliseconds > 15937.5)
                    value = new TimeSpan((Int64)((255 * 62.5) * 1E4)); 

                // A null result becomes a pulse width of 0.
                PulseWidth = Convert.ToByte(UshortToTimeSpanWithDirection(PulseWidth, value).GetValueOrDefault());
                OnPropertyChanged("PulseWidthTimeSpan");
            }
        }

        // Zero - unsigned analog value / current group include a base offset manually doing addition.
        public Nullable<UInt16> Zero 
        {
            get
            {
                // Zero and Threshold read and write the same THRESHOLD parameter, so each setter
                // announces both names; null reads as 0.
                return (UInt16)(this[IOExtendedControlParameters.THRESHOLD] ?? 0);
            }
            set 
            {
                this[IOExtendedControlParameters.THRESHOLD] = value;
                OnPropertyChanged("Zero");
                OnPropertyChanged("Threshold");
            } 
        }

        // Threshold - unsigned analog value / current group include a base offset manually doing addition.
        public Nullable<UInt16> Threshold 
        {
            get
            {
                return (UInt16)(this[IOExtendedControlParameters.THRESHOLD] ?? 0);
            }
            set 
            {
                this[IOExtendedControlParameters.THRESHOLD] = value;
                OnPropertyChanged("Threshold");
                OnPropertyChanged("Zero");
            } 
        }

        // Hysteresis
        public Nullable<UInt16> Hysteresis 
        {
            get
            {
                // Hysteresis and Span share the HYSTERESIS parameter the same way, and each setter
                // announces both.
                return (UInt16)(this[IOExtendedControlParameters.HYSTERESIS] ?? 0);
            }
            set 
            {
                this[IOExtendedControlParameters.HYSTERESIS] = value;
                OnPropertyChanged("Hysteresis");
                OnPropertyChanged("Span");
            } 
        }

        // Span - unsigned analog value / current group include a base offset manually doing addition.
        public Nullable<UInt16> Span 
        {
            get
            {
                return (UInt16)(this[IOExtendedControlParameters.HYSTERESIS] ?? 0);
            }
            set 
            {
                this[IOExtendedControlParameters.HYSTERESIS] = value;
                OnPropertyChanged("Span");
                OnPropertyChanged("Hysteresis");
            } 
        }

        public UInt16 FlashPattern
        {
            get 
            {
                // FlashPattern reuses the REPORT_INTERVAL slot.
                return (UInt16)(this[IOExtendedControlParameters.REPORT_INTERVAL] ?? 0);
            }
            set 
            {
                this[IOExtendedControlParameters.REPORT_INTERVAL] = value;
                OnPropertyChanged("FlashPattern");
            }
        }

        public Nullable<UInt16> this[IOExtendedControlParameters index]
        {
            get
            {
                // Returns null for any parameter this point does not hold.
                Nullable<UInt16> ret = null;
                if (EEPROMData.ContainsKey(index))
                    ret = EEPROMData[index];

                return ret;
            }

            set
            {
                // Writes to absent keys, and to the parameter whose enum value is 0, are dropped.
                if (EEPROMData.ContainsKey(index) && index != 0)
                {
                    if (index != IOExtendedControlParameters.UNITS)  // Values stored as is
                    {
                        EEPROMData[index] = value;
                        EEPROMDataToWrite[index] = value.HasValue;
                    }
                    else if (index == IOExtendedControlParameters.UNITS)  // Special handling for units
                    {
                        if (value != null)
                        {
                            // Only the low byte is validated as an OutputUnits code.
                            if (Array.IndexOf(Enum.GetValues(typeof(OutputUnits)), (OutputUnits)(byte)value) != -1)
                            {
                                EEPROMData[index] = value;
                                EEPROMDataToWrite[index] = true;
                            }
                            else  // assign the default, none
                            {
                                // Unlike Input, an unknown code is replaced by 0 but not flagged
                                // for writing.
                                EEPROMData[index] = (ushort)0;
                                EEPROMDataToWrite[index] = false;
                            }
                        }
                        else  // not supported
                        {
                            EEPROMData[index] = null;
                            EEPROMDataToWrite[index] = false;
                        }
                    }
                }
            }
        }

        public bool ContainsKey(IOExtendedControlParameters param)
        {
            return EEPROMData.ContainsKey(param);
        }

        /// <summary>
        /// Converts a raw value to output units, returning 0 when the units are None or the value
        /// is null. Every 4-20 mA variant adds the 4 mA base, so raw 32768 reads about 12.0 mA.
        /// </summary>
        private static decimal EEPROMToUnits(Nullable<UInt16> val, OutputUnits outunits)
        {
            decimal ret = decimal.Zero;

            if (outunits != OutputUnits.None)
            {
                if (val != null)
                {
                    Double cvtd = Convert.ToDouble(val);
                    switch (outunits)
                    {
                        case OutputUnits.Discrete:
                            // if the value is greater than one, set the value to one.
                            if (((int?)val ?? 0) > 0)
                                if (((int?)val ?? 0) != 1)
                                    val = 1;
                            cvtd = Convert.ToDouble(val);
                            break;
                        case OutputUnits.ZeroTo10V:
                        case OutputUnits.ZeroTo10VSignedAnalog:
                        case OutputUnits.ZeroTo10VUnsignedAnalog:
                            // Raw 65535 reads as 10 V.
                            cvtd = 10 * (cvtd / 65535);
                            break;
                        case OutputUnits.FourTo20ma:
                        case OutputUnits.FourTo20maSignedAnalogA:
                        case OutputUnits.FourTo20maSignedAnalogB:
                        case OutputUnits.FourTo20maUnsignedAnalog:
                            cvtd = 16 * (cvtd / 65535);
                            cvtd += 4;
                            break;
                        case OutputUnits.ZeroTo20ma:
                        case OutputUnits.ZeroTo20maSignedAnalog:
                        case OutputUnits.ZeroTo20maUnsignedAnalog:
                            cvtd = 20 * (cvtd / 65535);
                            break;
                        // Raw and unlisted units keep the raw number.
                        case OutputUnits.Raw:
                            break;
                        default:
                            break;
                    }
                    ret = Convert.ToDecimal(cvtd);
                }
            }

            return ret;
        }

        /// <summary>
        /// Inverse conversion: it clamps the value to each unit's range and returns null for None.
        /// Convert.ToUInt16 rounds half to even, so 5 V on ZeroTo10V (32767.5) stores 32768.
        /// </summary>
        private static ushort? UnitsToEEPROM(decimal val, OutputUnits outunits)
        {
            ushort? ret = null;
            if (outunits != OutputUnits.None)
            {
                ushort val16 = 0;
                switch (outunits)
                {
                    case OutputUnits.Discrete:
                        if ((val > 0) && (val != 1))
                            val = 1;

                        val16 = Convert.ToUInt16(val);
                        break;
                    case OutputUnits.ZeroTo10V:
                    case OutputUnits.ZeroTo10VSignedAnalog:
                    case OutputUnits.ZeroTo10VUnsignedAnalog:
                        if (val > 10)
                            val = 10;
                        else if (val < 0)
                            val = 0;

                        val16 = Convert.ToUInt16(val / 10 * 65535);
                        break;
                    case OutputUnits.FourTo20ma:
                    case OutputUnits.FourTo20maSignedAnalogA:
                    case OutputUnits.FourTo20maSignedAnalogB:
                    case OutputUnits.FourTo20maUnsignedAnalog:
                        if (val > 20)
                            val = 20;
                        else if (val < 4)
                            val = 4;

                        // The 4 mA base is removed before scaling: 12 mA gives (8/16)*65535 =
                        // 32767.5, stored as 32768.
                        val16 = Convert.ToUInt16(((val - 4) / 16) * 65535);
                        break;
                    case OutputUnits.ZeroTo20ma:
                    case OutputUnits.ZeroTo20maSignedAnalog:
                    case OutputUnits.ZeroTo20maUnsignedAnalog:
                        if (val > 20)
                            val = 20;
                        else if (val < 0)
                            val = 0;

                        val16 = Convert.ToUInt16((val) / 20 * 65535);
                        break;
                    case OutputUnits.Raw:
                    default:
                        // Clamped to the 16-bit range, so Raw never overflows Convert.ToUInt16:
                        // 70000 stores 65535.
                        if (val > 65535)
                            val = 65535;
                        else if (val < 0)
                            val = 0;

                        val16 = Convert.ToUInt16(val);
                        break;
                }
                ret = val16;
            }

            return ret;
        }

        /// <summary>
        /// Re-announces every derived Output property after the base ones, since the indexer raises
        /// no events of its own.
        /// </summary>
        public override void NotifyAll()
        {
            base.NotifyAll();
            OnPropertyChanged("Span");
            OnPropertyChanged("FlashPattern");
            OnPropertyChanged("Hysteresis");
            OnPropertyChanged("Threshold");
            OnPropertyChanged("Zero");
            OnPropertyChanged("PulseWidthTimeSpan");
            OnPropertyChanged("PulseWidth");
            OnPropertyChanged("HoldLastState");
            OnPropertyChanged("DefaultValue");
            OnPropertyChanged("Units");
            OnPropertyChanged("IOTypeAsByteFiltered");
        }

        /// <summary>
        /// Works like Input.ShallowCopy: supported fields pass through the indexer so UNITS
        /// validation and write flags apply, fields copyFrom lacks become null, and one NotifyAll
        /// refreshes bindings.
        /// </summary>
        public void ShallowCopy(Output copyFrom)
        {
            foreach (IOExtendedControlParameters idx in SupportedFields)
            {
                if (copyFrom.SupportedFields.Contains(idx))
                {
                    this[idx] = copyFrom[idx];
                }
                else
                {
                    this[idx] = null;
                }
            }
            NotifyAll();
        }

        public Output(int id, int radioID) : base(id, radioID) 
        {
            ConstructorActions(id);
        }

        //constructor actions that need to be performed by all constructors
        private void ConstructorActions(int id)
        {
             // Output ids 15 and 16 are flagged IsPlaceholder.
             if (id == 15 || id == 16)
                IsPlaceholder = true;
            else
                IsPlaceholder = false;           

             // Removing these keys from both dictionaries makes the indexer ignore later writes to
             // them and keeps them out of the write set.
             EEPROMData.Remove(IOExtendedControlParameters.BLOCK_NUM);
             EEPROMData.Remove(IOExtendedControlParameters.THRESHOLD);
             EEPROMData.Remove(IOExtendedControlParameters.HYSTERESIS);

             EEPROMDataToWrite.Remove(IOExtendedControlParameters.BLOCK_NUM);
             EEPROMDataToWrite.Remove(IOExtendedControlParameters.THRESHOLD);
             EEPROMDataToWrite.Remove(IOExtendedControlParameters.HYSTERESIS);
        }
    }
}
