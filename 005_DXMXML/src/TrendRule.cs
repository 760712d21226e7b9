/*
 * Holds one trend rule's configuration: a tracked register, optional filter, average, minimum,
 * maximum and switch registers, a slice count, a reset mode, a period and a filter choice. Setters
 * silently keep the old value when the new one fails a range check against the shared static
 * RegFile, and 0 is accepted for the optional registers. InUse decides whether the combination is
 * usable, and the data-store methods map six store slots onto the six registers. The firmware
 * members raise the minimum to 2.0.0 once a filter register is involved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

namespace DXMXML
{
    public class TrendRule : NotifyDataErrorBase, IMinFirmwareVersion
    {
        /// <summary>
        /// Fields are assigned directly, so building a rule needs no RegFile. With these defaults
        /// and a 10 second period, InUse is true.
        /// </summary>
        public TrendRule()
        {
            _name       = "New trend rule";
            _Track      = 1;
            _FilterReg  = 0;
            _Slice      = 10;
            _Avg        = 2;
            _Min        = 3;
            _Max        = 4;
            _SwitchReg  = 0;
            _Reset      = ResetEnum.Never;
            _Period     = new TimeSpan(00, 00, 10);
            FilterEnum  = Filter.NoFilter;
        }

        /// <summary>
        /// Read together with FilterReg by the firmware members, which treat either as a reason to
        /// require 2.0.0.
        /// </summary>
        public bool FilterRegAttributePresent { get; set; }


        public enum Filter
        {
            [Description("No filter")]
            NoFilter        = 1,
            [Description("Lulu smoother")]
            LuluSmoother    = 2,
            [Description("Median average")]
            MedianAverage   = 3,
            [Description("Simple moving average")]
            MovingAverageSimple = 4,
            [Description("Cumulative moving average")]
            MovingAverageCumulative = 5,
            [Description("Exponential moving average")]
            MovingAverageExponential = 6,
            [Description("Weighted moving average")]
            MovingAverageWeighted = 7,
            [Description("Recursive filter")]
            RecursiveFilter = 8,
        }

        public Filter FilterEnum { get; set; }

        private string _name;
        int _Track;
        int _FilterReg;
        int _Slice;
        ResetEnum _Reset;
        TimeSpan _Period;
        int _Min;
        int _Max;
        int _Avg;
        int _SwitchReg;


        /// <summary>
        /// Zero is always accepted, and other values only when RegFile places them in a register
        /// group.
        /// </summary>
        public int SwitchReg
        {
            get => _SwitchReg;
            set
            {
                if( value == 0 || RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _SwitchReg = value;
                }
            }
        }

        /// <summary>
        /// Illegal characters throw. The text is round-tripped through StringEncoding and cut to
        /// MainFile.MAX_NAME_LENGTH characters. Null becomes an empty string.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value != null)
                {
                    if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    {
                        throw new Exception("Invalid characters in name.");
                    }
                    var r = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    var n = DXMConfigUtilities.StringEncoding.GetString(r).Take(MainFile.MAX_NAME_LENGTH).ToArray();
                    _name = new string(n);
                }
                else
                {
                    _name = string.Empty;
                }
            }
        }

        /// <summary>
        /// Unlike the optional registers, 0 is not accepted here unless RegFile itself reports it
        /// in range.
        /// </summary>
        public int Track
        {
            get => _Track;
            set
            {
                if (RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _Track = value;
                }
            }
        }

        public int FilterReg
        {
            get => _FilterReg;
            set
            {
                if (value == 0 || RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _FilterReg = value;
                }
            }

        }

        public int Avg
        {
            get => _Avg;
            set
            {
                if (value == 0 || RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _Avg = value;
                }
            }
        }

        public int Min
        {
            get => _Min;
            set
            {
                if (value == 0 || RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _Min = value;
                }
            }
        }

        public int Max
        {
            get => _Max;
            set
            {
                if (value == 0 || RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    _Max = value;
                }
            }
        }

        /// <summary>
        /// Accepts 1 to 65535; zero, negatives and larger values leave the slice unchanged.
        /// </summary>
        public int Slice
        {
            get => _Slice;
            set
            {
                if (value > 0 && value <= UInt16.MaxValue)
                {
                    _Slice = value;
                }
            }
        }

        /// <summary>
        /// Exposed as an integer and cast to ResetEnum. Only 0, 1 and 2 are stored; anything else
        /// is ignored.
        /// </summary>
        public int Reset
        {
            get => Convert.ToInt32(_Reset);
            set
            {
                if (value >= 0 && value <= 2)
                {
                    _Reset = (ResetEnum)value;
                }
            }
        }

        public string Period
        {
            // The custom "hh" shows the hours component only, so a 25 hour period reads
            // "01:00:00".
            get => _Period.ToString(@"hh\:mm\:ss");
            set
            {
                TimeSpan TS = new TimeSpan();

                // Parsed with the application output culture. Text that fails to parse leaves the
                // period unchanged.
                if(TimeSpan.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out TS))
                {
                    PeriodTimeSpan = TS;
                }
            }
        }

        public TimeSpan PeriodTimeSpan
        {
            get => _Period;
            set => _Period = value;
        }

        /// <summary>
        /// Track must differ from every other register. At least one of Min, Max, Avg or FilterReg
        /// must be non-zero. Each non-zero Min, Max and Avg must differ from the registers after
        /// it, since &amp;&amp; binds tighter than ||. The period must have at least one whole
        /// second, so 0.5 seconds fails.
        /// </summary>
        public bool InUse => (Track != Min) && (Track != Max) && (Track != Avg) 
            && (Track != SwitchReg) && (Track != FilterReg) 
            && (Min != 0 || Max != 0 || Avg != 0 || FilterReg != 0)
            && (Min == 0 || Min != Max && Min != Avg && Min != SwitchReg && Min != FilterReg)
            && (Max == 0 || Max != Avg && Max != SwitchReg && Max != FilterReg)
            && (Avg == 0 || Avg != SwitchReg && (Avg != FilterReg))
            && (System.Math.Truncate(PeriodTimeSpan.TotalSeconds) > 0);


        #region Uses Data Stores

        /// <summary>
        /// Slot mapping: InStart to Track, OutStart to FilterReg, OutEnd to Avg, WriteValueStart to
        /// Min, WriteValueEnd to Max, InEnd to SwitchReg. Fallbacks equal the constructor defaults.
        /// An out-of-range ID keeps the previous value through the setters.
        /// </summary>
        public override bool AssignRegisterNumbersFromDataStores()
        {
            Track       = DataStoreInStart?.LocalRegister?.ID       ?? 1;
            FilterReg   = DataStoreOutStart?.LocalRegister?.ID      ?? 0;
            Avg         = DataStoreOutEnd?.LocalRegister?.ID        ?? 2;
            Min         = DataStoreWriteValueStart?.LocalRegister?.ID ?? 3;
            Max         = DataStoreWriteValueEnd?.LocalRegister?.ID   ?? 4;
            SwitchReg   = DataStoreInEnd?.LocalRegister?.ID         ?? 0;
            return true;
        }

        /// <summary>
        /// Uses the same slot mapping. Every register equal to regNum gets the store, so with
        /// regNum 0 both FilterReg and SwitchReg slots are linked when both are unset.
        /// </summary>
        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if(Track == regNum)
            {
                DataStoreInStart = dataStore;
            }

            if(FilterReg == regNum)
            {
                DataStoreOutStart = dataStore;
            }

            if(Avg == regNum)
            {
                DataStoreOutEnd = dataStore;
            }

            if(Min == regNum)
            {
                DataStoreWriteValueStart = dataStore;
            }

            if(Max == regNum)
            {
                DataStoreWriteValueEnd = dataStore;
            }

            if(SwitchReg == regNum)
            {
                DataStoreInEnd = dataStore;
            }

            return true;
        }



        #endregion

        public Version MinFirmwareVersion
        {
            get
            {
                var theVersion = new Version("1.0.0");
                // The same condition drives SourceOfConcern and Verbiage, so changing it here
                // means changing all three.
                if (FilterReg != 0 || FilterRegAttributePresent)
                {
                    theVersion = new Version("2.0.0");
                }

                return theVersion;
            }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get
            {
                var ReasonValue = FirmwareNotification.Reason.Value;
                if (FilterReg != 0 || FilterRegAttributePresent)
                {
                    ReasonValue = FirmwareNotification.Reason.Attribute;
                }

                return ReasonValue;
            }
        }

        public List<string> Verbiage
        {
            get
            {
                var theVerbiage = new List<string>();
                if (FilterReg == 0 && !FilterRegAttributePresent)
                {
                    theVerbiage.Add("Trend rules supported since 1.0");
                }
                else
                {
                    theVerbiage.Add("Trend rule filter register supported since 2.0");
                }

                return theVerbiage;
            }
        }

        /// <summary>
        /// A new list on every call holding every DXMPrefix value.
        /// </summary>
        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var compatibleModels = new List<FirmwareNotification.DXMPrefix>();
                compatibleModels.AddRange(Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)) as FirmwareNotification.DXMPrefix[]);
                return compatibleModels;
            }
        }

        /// <summary>
        /// Shared by all trend rules. Every register setter dereferences it, so it must be assigned
        /// before any setter runs.
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }
    }
}
