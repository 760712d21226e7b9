using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DX80
{
    /// <summary>
    /// One I/O channel of a radio. Each setting is kept as a nullable ushort keyed by parameter,
    /// and a parallel flag map records which settings must be written back to the device.
    /// </summary>
    public class IOPoint : INotifyPropertyChanged
    {
        private int _ID;
        protected bool _Connected;

        /// <summary>
        /// has to stay as a double.
        /// </summary>
        private double prevWarmup;

        /// <summary>
        /// Private implementation of the <see cref="Editable"/> property.
        /// </summary>
        protected bool _Editable;

        #region Public Properties
        /// <summary>
        /// A mutable map of the extended control parameters and their respecitve values for this IOPoint.
        /// Begins with the distant end's ControlData and thereafter reflects the user settings thereof.
        /// </summary>
        protected Dictionary<IOExtendedControlParameters, ushort?> EEPROMData { get; set; }

        /// <summary>
        /// A map of the extended control parameters and their corresponding "write to distant IOPoint" status.
        /// </summary>
        public Dictionary<IOExtendedControlParameters, bool> EEPROMDataToWrite { get; private set; }

        /// <summary>
        /// Indicates whether setting ought to be editable (i.e. this is a local IOPoint) or not (i.e. distant read-only values).
        /// </summary>
        public bool Editable
        {
            get
            {
                return _Editable;
            }

            set
            {
                _Editable = value;
                OnPropertyChanged("Editable");
            }
        }

        /// <summary>
        /// A collection of the supported extended control parameters for this IOPoint.
        /// </summary>
        public List<IOExtendedControlParameters> SupportedFields
        {
            // Holds every member of IOExtendedControlParameters, because ConstructorActions adds
            // each one.
            get { return (List<IOExtendedControlParameters>)this.EEPROMData.Keys.ToList(); }
        }
        #endregion

        /// <summary>
        /// Whether the point is connected.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _Connected;
            }

            set
            {
                _Connected = value;
                OnPropertyChanged("Connected");
            }
        }

        /// <summary>
        /// Sequential IOPoint identifier.
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }
        
        /// <summary>
        /// Property for the Enabled property of an IO point.
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool x = false;
                // the IOPoint can be enabled if it exists there must be a value for the parameter enabled
                // if the point doesn't exist in the database the default EEPROmData object still exists
                // but it is not enabled and the enabled data byte == 0
                // the if statement should capture any situation where the IOPoint doesn't exist.
                if (!this.IsPlaceholder)
                {
                    // A null entry compares unequal to 1 and reads as disabled. Placeholders
                    // always read false.
                    x = EEPROMData[IOExtendedControlParameters.Enabled] == (ushort)1;
                }
                return x;
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.Enabled] = (ushort)(value ? 1 : 0);
                EEPROMDataToWrite[IOExtendedControlParameters.Enabled] = true;
                OnPropertyChanged("Enabled");
            }
        }

        /// <summary>
        /// Property which inverts the IO point.
        /// </summary>
        public bool Invert
        {
            get
            {
                return EEPROMData[IOExtendedControlParameters.Invert] == (ushort)1;
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.Invert] = (ushort)(value ? 1 : 0);
                EEPROMDataToWrite[IOExtendedControlParameters.Invert] = true;
                OnPropertyChanged("Invert");
            }
        }

        /// <summary>
        /// BooleanEx
        /// </summary>
        public byte Miscellaneous
        {
            get
            {
                // A null entry reads as 0. A stored value above 255 makes Convert.ToByte throw.
                return Convert.ToByte(EEPROMData[IOExtendedControlParameters.Miscellaneous]);
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.Miscellaneous] = Convert.ToUInt16(value);
                EEPROMDataToWrite[IOExtendedControlParameters.Miscellaneous] = true;
                OnPropertyChanged("Miscellaneous");
            }
        }

        /// <summary>
        /// Property which allows one to enable/disable the PSU timer (aka "Counter").
        /// </summary>
        public CounterConfig Counter
        {
            get
            {
                // Null reads as 0, which is the CounterConfig member with value zero.
                return (CounterConfig)(EEPROMData[IOExtendedControlParameters.IOTimerConfigAction] ?? 0);
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.IOTimerConfigAction] = Convert.ToUInt16(value);
                EEPROMDataToWrite[IOExtendedControlParameters.IOTimerConfigAction] = true;
                OnPropertyChanged("Counter");
            }
        }

        /// <summary>
        /// Property which allows one to get/set the entire Counter (IOTimerSetting) backing byte wholesale.
        /// </summary>
        public byte CounterByte
        {
            get
            {
                return (byte)(EEPROMData[IOExtendedControlParameters.IOTimerConfigAction] ?? 0);
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.IOTimerConfigAction] = Convert.ToUInt16(value);
                EEPROMDataToWrite[IOExtendedControlParameters.IOTimerConfigAction] = true;
                OnPropertyChanged("CounterByte");
            }
        }

        /// <summary>
        /// Address of the RS232 port.
        /// </summary>
        public byte SerialAddress
        {
            get
            {
                // A null entry reads as 0.
                return Convert.ToByte(EEPROMData[IOExtendedControlParameters.SerialAddress]);
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.SerialAddress] = Convert.ToUInt16(value);
                EEPROMDataToWrite[IOExtendedControlParameters.SerialAddress] = true;
                OnPropertyChanged("SerialAddress");
            }
        }

        /// <summary>
        /// Getter/setter for external Power Supply
        /// </summary>
        public PowerSupply SwitchPower
        {
            get
            {
                // The supply selection sits in the low three bits. Bits 6–7 of the same entry hold
                // the warm-up time unit that SupplyWarmup uses.
                return (PowerSupply)(byte)((EEPROMData[IOExtendedControlParameters.SwitchPower] ?? 0) & 0x0007);
            }

            set
            {
                // A non-zero supply keeps the existing time-unit bits, so the stored warm-up keeps
                // its scale.
                if (value != 0)
                {
                    ushort newValue = (byte)value;
                    if (((EEPROMData[IOExtendedControlParameters.SwitchPower] ?? 0) & 0x00c0) != 0)
                    {
                        ushort scale = (ushort)((EEPROMData[IOExtendedControlParameters.SwitchPower] ?? 0) & 0x00c0);
                        newValue |= scale;
                    }
                    EEPROMData[IOExtendedControlParameters.SwitchPower] = newValue;
                    OnPropertyChanged("SwitchPower");
                }
                else
                {
                    // Switching the supply off also zeroes the time unit, boost and warm-up delay,
                    // and queues the delay for writing.
                    EEPROMData[IOExtendedControlParameters.SwitchPower] = 0;
                    this.BoostVoltage = BoostPowerSetting.off;
                    EEPROMData[IOExtendedControlParameters.SwitchPowerDelay] = 0;
                    EEPROMDataToWrite[IOExtendedControlParameters.SwitchPowerDelay] = true;
                    OnPropertyChanged("SwitchPower");
                    OnPropertyChanged("SupplyWarmup");
                }
                EEPROMDataToWrite[IOExtendedControlParameters.SwitchPower] = true;
            }
        }

        /// <summary>
        /// Getter/setter for BoostPowerSetting
        /// </summary>
        public BoostPowerSetting BoostVoltage
        {
            get
            {
                BoostPowerSetting bValue = BoostPowerSetting.off;
                // A null entry is treated as 255, which reads as off. Raw values below 3 also fall
                // through to off.
                byte pValue = Convert.ToByte(EEPROMData[IOExtendedControlParameters.BoostPower] ?? (ushort)255);
                if (pValue == 255)
                {
                    bValue = BoostPowerSetting.off;
                }
                else if (pValue < 255 && pValue >= 204)
                {
                    bValue = BoostPowerSetting.five;
                }
                else if (pValue < 204 && pValue >= 125)
                {
                    bValue = BoostPowerSetting.seven;
                }
                else if (pValue < 125 && pValue >= 69)
                {
                    bValue = BoostPowerSetting.ten;
                }
                else if (pValue < 69 && pValue >= 55)
                {
                    bValue = BoostPowerSetting.twelve;
                }
                else if (pValue < 55 && pValue >= 32)
                {
                    bValue = BoostPowerSetting.fifteen;
                }
                else if (pValue < 32 && pValue >= 12)
                {
                    bValue = BoostPowerSetting.twenty;
                }
                else if (pValue < 12 && pValue >= 3)
                {
                    bValue = BoostPowerSetting.twentyfour;
                }
                return bValue;
            }

            set
            {
                // The enum's byte value is stored raw. The getter maps raw ranges back, so only
                // the enum's own values read back as the same member.
                EEPROMData[IOExtendedControlParameters.BoostPower] = (ushort)(byte)value;
                EEPROMDataToWrite[IOExtendedControlParameters.BoostPower] = true;
                OnPropertyChanged("BoostVoltage");
            }
        }

        /// <summary>
        /// Returns an IO Type as a byte
        /// </summary>
        public byte? IOTypeAsByte
        {
            get
            {
                var x = EEPROMData[IOExtendedControlParameters.IOType];
                return x.HasValue ? (byte?)x.Value : null;
            }

            set
            {
                EEPROMData[IOExtendedControlParameters.IOType] = value != null ? (byte?)value.Value : null;
                EEPROMDataToWrite[IOExtendedControlParameters.IOType] = true;
                OnPropertyChanged("IOTypeAsByte");
            }
        }

        /// <summary>
        /// Gets/Sets the warmup period for the external PSU.
        /// </summary>
        public TimeSpan SupplyWarmup
        {
            get
            {
                // Bits 6–7 select the delay unit. Divisors 8, 4, 2 and 1 give units of 500, 250,
                // 125 and 62.5 ms.
                PowerSupplyScale powerSupplyScale = (PowerSupplyScale)Convert.ToByte((EEPROMData[IOExtendedControlParameters.SwitchPower] ?? 0) & 0x00c0);
                byte divisor = 0;
                switch (powerSupplyScale)
                {
                    case PowerSupplyScale.FiveHundred:
                        divisor = 8;
                        break;
                    case PowerSupplyScale.TwoFifty:
                        divisor = 4;
                        break;
                    case PowerSupplyScale.OneTwenty5:
                        divisor = 2;
                        break;
                    case PowerSupplyScale.SixtyTwo5:
                    default:
                        divisor = 1;
                        break;
                }

                // A missing delay defaults to 128, which on the 62.5 ms unit decodes to 0 ms.
                ushort pwrSwitch = (EEPROMData[IOExtendedControlParameters.SwitchPowerDelay] ?? 128);
                // On the zero time unit, delay bytes 128–255 are a fine encoding: four steps per
                // millisecond above 128. For example, 208 gives (208-128)/4 = 20 ms.
                if (powerSupplyScale == 0 && pwrSwitch >= 128 && pwrSwitch <= 255)
                {
                    ushort x = (ushort)(pwrSwitch - 128);
                    // The offset is rounded up to a multiple of 4, so only whole milliseconds are
                    // produced.
                    if (x % 4 != 0)
                    {
                        x += (ushort)(4 - x % 4);
                    }
                    if (x < 127)
                    {
                        prevWarmup = (double)x / 4.0;
                    }
                    else
                    {
                        // An offset of 127, from a byte of 255, reads as 62.5 ms.
                        prevWarmup = prevWarmup = 62.5;
                    }
                }
                else
                {
                    // Coarse encoding: count × unit. For example, 16 on the 62.5 ms unit is 1000
                    // ms, and 16 on the 500 ms unit is 8000 ms.
                    prevWarmup = (double)(divisor * 62.5 * (EEPROMData[IOExtendedControlParameters.SwitchPowerDelay] ?? 0));
                }
                return TimeSpan.FromMilliseconds(prevWarmup);
            }

            set
            {
                ushort? newSwitchDelay = null;

                double warmupDurationInMilliseconds = value.TotalMilliseconds;
                // The direction is judged against prevWarmup, the value the getter or setter last
                // produced. This lets a stepping control round toward the direction of travel.
                bool isAdding = (warmupDurationInMilliseconds - prevWarmup > 0.0);
                double divisor = 62.5;
                bool use_old = false;
                PowerSupplyScale tscale = PowerSupplyScale.SixtyTwo5;

                SetDivisorAndPowerSupplyScale(warmupDurationInMilliseconds, out divisor, out tscale);

                // for all this logic remember that the warmup is dependent 
                // on how the timeunit was set, which is not easily visible
                // the warmupDuration value is in milliseconds, the starting point
                if (isAdding)
                {
                    // Up to 31 ms is stored in the fine encoding, in whole milliseconds.
                    if (tscale == PowerSupplyScale.SixtyTwo5 && warmupDurationInMilliseconds <= 31)
                    {
                        use_old = true;
                    }
                    else if (warmupDurationInMilliseconds > 31.0 && warmupDurationInMilliseconds < 62.5)
                    {
                        // The gap between 31 ms and one coarse unit snaps up to 62.5 ms.
                        warmupDurationInMilliseconds = 62.5;
                    }
                    else if (Math.IEEERemainder(warmupDurationInMilliseconds, divisor) != 0)
                    {
                        // make the evenly dividing
                        warmupDurationInMilliseconds -= warmupDurationInMilliseconds % divisor;
                        warmupDurationInMilliseconds += divisor;
                    }

                    double prevT = divisor;
                    SetDivisorAndPowerSupplyScale(warmupDurationInMilliseconds, out divisor, out tscale);
                    // if changing time units, don't forget to add 62.5 X 2^tscale (unit multipliers)
                    if (divisor != prevT)
                    {
                        warmupDurationInMilliseconds += divisor;
                    }
                }
                else     // decreasing delays
                {
                    if (tscale == PowerSupplyScale.SixtyTwo5 && warmupDurationInMilliseconds <= 31.0)
                    {
                        use_old = true;
                    }
                    else if (warmupDurationInMilliseconds > 31.0 && warmupDurationInMilliseconds <= 62.5)
                    {
                        // When decreasing, anything from 31 to 62.5 ms drops to 31 ms in the fine
                        // encoding.
                        warmupDurationInMilliseconds = 31.0;
                        use_old = true;
                    }
                    else if (Math.IEEERemainder(warmupDurationInMilliseconds, divisor) != 0.0)
                    {
                        if (warmupDurationInMilliseconds < divisor)
                        {
                            warmupDurationInMilliseconds = 0.0;
                        }
                    }

                    // Decreasing truncates to a whole unit. For example, 1000 ms stays 16 × 62.5.
                    double temp = Math.Truncate(warmupDurationInMilliseconds / divisor) * divisor;
                    double prevT = divisor;

                    SetDivisorAndPowerSupplyScale(temp, out divisor, out tscale);
                    if (divisor != prevT)
                    {
                        warmupDurationInMilliseconds -= divisor;
                    }

                    if (warmupDurationInMilliseconds <= 31.0)
                    {
                        use_old = true;
                    }
                }

                if (!use_old)
                {
                    // The delay count must fit one byte, so it is clamped to 0–255.
                    double value0 = Math.Truncate(warmupDurationInMilliseconds / divisor);
                    if (value0 < 0.0)
                    {
                        value0 = 0.0;
                    }
                    else if (value0 > 255.0)
                    {
                        value0 = 255.0;
                    }
                    newSwitchDelay = Convert.ToByte(value0);
                }
                else
                {
                    byte value0 = Convert.ToByte(warmupDurationInMilliseconds);
                    // Fine encoding: ms × 4 + 128. For example, 20 ms is stored as 208, which the
                    // getter decodes back to 20 ms.
                    newSwitchDelay = Convert.ToByte(value0 * 4 + 128);
                }

                EEPROMData[IOExtendedControlParameters.SwitchPowerDelay] = newSwitchDelay;
                EEPROMDataToWrite[IOExtendedControlParameters.SwitchPowerDelay] = true;
                // Keeps the supply selection from the low bits and replaces the unit bits with the
                // scale just chosen.
                EEPROMData[IOExtendedControlParameters.SwitchPower] = Convert.ToUInt16(((byte)this.SwitchPower) | ((byte)tscale));
                EEPROMDataToWrite[IOExtendedControlParameters.SwitchPower] = true;
                OnPropertyChanged("SupplyWarmup");
            }
        }

        /// <summary>
        /// Picks the smallest unit whose range covers the time. 7937.5 = 127 × 62.5, 31875 = 255 ×
        /// 125, 63750 = 255 × 250 and 127500 = 255 × 500.
        /// </summary>
        private static void SetDivisorAndPowerSupplyScale(double timeInmS, out double divisor, out PowerSupplyScale tscale)
        {
            if (timeInmS >= 0 && timeInmS <= 7937.5) // moved to 7937.5 to make max reading 254
            {
                divisor = 62.5; tscale = PowerSupplyScale.SixtyTwo5; return;
            }
            if (timeInmS > 7937.5 && timeInmS <= 31875.0)
            {
                divisor = 125; tscale = PowerSupplyScale.OneTwenty5; return;
            }
            if (timeInmS > 31875.0 && timeInmS <= 63750.0)
            {
                divisor = 250.0; tscale = PowerSupplyScale.TwoFifty; return;
            }
            if (timeInmS > 63750.0 && timeInmS <= 127500.0)
            {
                divisor = 500.0; tscale = PowerSupplyScale.FiveHundred; return;
            }

            // max reading is 254 (* 500 = 127000)
            // 127500 - 127000 = 500
            divisor = 500.0; tscale = PowerSupplyScale.FiveHundred; return;
        }        


        /// <summary>
        /// The radio ID that "owns" this IOPoint.
        /// If this IOPoint serves as an input, the radio will "forward" the
        /// the input to one or more radios which contain an IOLink for the
        /// source and destination IOLinks with this IOPoint as the source.
        /// </summary>
        public int RadioID { get; private set; }

        /// <summary>
        /// A property to indicate this IOPoint was generated dynamically
        /// and will not be persisted if not already in the database.
        /// </summary>
        public bool IsPlaceholder { get; protected set; }

        /// <summary>
        /// A property to indicate if this IOPoint is actually used by the radio or a placeholder.
        /// </summary>
        public virtual bool InUse
        {
            get
            {
                // A non-placeholder point counts as used only while at least one setting holds a
                // value.
                bool temp = !this.IsPlaceholder;
                if (temp)
                {
                    var smth = from y in EEPROMData.Values where y != null select y;
                    temp = smth != null && smth.ToList().Count > 0;
                }
                return temp;
            }
        }

        /// <summary>
        /// Used to notify any listening objects that the underlying values of the properties
        /// that are read only with respect to the application have been modified.
        /// </summary>
        public virtual void NotifyAll()
        {
            OnPropertyChanged("SerialAddress");

            OnPropertyChanged("SupplyWarmup");

            OnPropertyChanged("IOTypeAsByte");

            OnPropertyChanged("BoostVoltage");

            OnPropertyChanged("SwitchPower");

            OnPropertyChanged("CounterByte");

            OnPropertyChanged("Counter");

            OnPropertyChanged("Miscellaneous");

            OnPropertyChanged("Invert");

            OnPropertyChanged("Enabled");

            OnPropertyChanged("Connected");

            OnPropertyChanged("Editable");
        }

        /// <summary>
        /// Empties all props
        /// results in a blank IOPoint
        /// </summary>
        public void Clear()
        {
            foreach (var item in this.SupportedFields)
            {
                // Every value becomes null and nothing stays queued for writing. The point reads
                // as unused afterwards.
                this.EEPROMData[item] = null;
                this.EEPROMDataToWrite[item] = false;
            }
            Editable = true;
        }

        /// <summary>
        /// Converts a time to a count of 62.5 ms steps. It rounds up when the time grows from
        /// param's current value and down when it shrinks.
        /// </summary>
        public static ushort? UshortToTimeSpanWithDirection(ushort? param, TimeSpan newTime)
        {
            TimeSpan currentTime = new TimeSpan((long)(param.GetValueOrDefault() * 62.5 * TimeSpan.TicksPerMillisecond));

            int valueTrunc = (int)(Math.Truncate(newTime.TotalMilliseconds)) / 62;
            double remainder = newTime.TotalMilliseconds - Math.Truncate(newTime.TotalMilliseconds);
            // A whole-millisecond time whose truncated quotient by 62 is odd gets .5 ms added. For
            // example, 62 becomes 62.5, which is one step.
            if (valueTrunc % 2 != 0 && remainder == 0)
            {
                newTime = new TimeSpan((long)((Math.Truncate(newTime.TotalMilliseconds) + .5) * TimeSpan.TicksPerMillisecond));
            }
            bool increasing = newTime > currentTime;
            double val = newTime.TotalMilliseconds;

            if (newTime != currentTime)
            {
                if (increasing)
                {
                    // An increase that is not on a step is pushed up a step before truncating. For
                    // example, 100 ms becomes 162.5 and then 2 steps.
                    if (Math.IEEERemainder(val, 62.5) != 0)
                    {
                        val += 62.5;
                    }
                }
                else
                {
                    if (val < 62.5)
                    {
                        // A decrease below one step gives 0.
                        val = 0;
                    }
                }

                val = Math.Truncate(val / 62.5);

                // The result must fit in a ushort.
                if (val > 65535)
                {
                    val = 65535;
                }
                if (val < 0)
                {
                    val = 0;
                }
            }
            else
            {
                // An unchanged time is divided exactly. A time that is not a whole number of steps
                // makes Convert.ToUInt16 round to the nearest step.
                val = (newTime.TotalMilliseconds / 62.5);
            }


            return Convert.ToUInt16(val);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public IOPoint(int id, int radioID)
        {

            ConstructorActions(id, radioID);
        }

        /// <summary>
        /// Constructor body shared with subclasses. It pre-fills every parameter with null and
        /// unflagged, so the dictionary indexers in the properties never miss a key.
        /// </summary>
        protected void ConstructorActions(int id, int radioID)
        {
            Editable = true;

            this._ID = id;
            this.RadioID = radioID;

            this.EEPROMData = new Dictionary<IOExtendedControlParameters, ushort?>();
            this.EEPROMDataToWrite = new Dictionary<IOExtendedControlParameters, bool>();

            foreach (IOExtendedControlParameters item in Enum.GetValues(typeof(IOExtendedControlParameters)))
            {
                this.EEPROMData.Add(item, null);
                this.EEPROMDataToWrite.Add(item, false);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
