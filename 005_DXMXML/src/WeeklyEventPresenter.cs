/*
 * Models an editable weekly schedule event tied to one register: which weekdays it runs, start and
 * end times of day, the On and Off values and which holidays exclude it. It is built empty or from
 * an "event" XML element, and it is written back out through XElementWeeklyEventPresenter.
 * Whenever Reg changes, the matching register's UsedInWeeklyEvents list is updated to follow this
 * instance, and ClearRegisterUsageLists removes the entry. On and Off are coerced to the current
 * register's float or integer type, so Reg must be set before them. Holiday exclusions are stored
 * as a bitmask string that is resolved against the static Holidays list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Xml.Linq;

namespace DXMXML
{
    public class WeeklyEventPresenter :
        EventBase,
        IDXMConfigCleanUp
    {
        /// <summary>
        /// This error is reported under the Monday property whenever no weekday bit is set.
        /// </summary>
        private static readonly string ErrorAtLeastOneDay = "At least one day must be set";
        /// <summary>
        /// These are attribute names for this event type only; the start, end and name attributes
        /// come from EventBase.XMLRoot_EventBase.
        /// </summary>
        protected static class XMLRoot
        {
            public static string RootElement => "event";
            public static string RegisterAttribute => "reg";
            public static string OnAttribute => "on";
            public static string OffAttribute => "off";
            public static string ExcludeAttribute => "exclude";
            public static string DaysAttribute => "days";
        }

        /// <summary>
        /// One bit per weekday, with names that match the day properties: S Sunday, M Monday, T
        /// Tuesday, W Wednesday, H Thursday, F Friday, R Saturday. The flag names are also the
        /// letters written to the days attribute.
        /// </summary>
        [Flags]
        public enum DaysValues
        {
            None = 0b0, S = 0b1, M = 0b10, T = 0b100, W = 0b1000, H = 0b10000, F = 0b100000, R = 0b1000000
        }
        /// <summary>
        /// This mask is the single source of truth for the day properties, the Days string and the
        /// at-least-one-day rule.
        /// </summary>
        private DaysValues _daysMask;
        /// <summary>
        /// These are the holidays that exclude this event, and Exclude turns them into a bitmask.
        /// </summary>
        ObservableCollection<Holiday> _holidaysInUse;

        public WeeklyEventPresenter() : base()
        {
            _daysMask = DaysValues.M;
            _holidaysInUse = new ObservableCollection<Holiday>();

            {
                // If the current Reg is a known register, the remove-then-add steps make sure this
                // instance appears only once in that register's usage list.
                if (RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    if (RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Remove(this);
                    }
                    if (!RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Add(this);
                    }
                }
            }
        }
        public WeeklyEventPresenter(XElement element) : base()
        {
            _daysMask = DaysValues.M;
            _holidaysInUse = new ObservableCollection<Holiday>();

            {
                if (RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    if (RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Remove(this);
                    }
                    if (!RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Add(this);
                    }
                }
            }
            // Set when a required attribute (start, days or on) is missing, the element is not a
            // usable "event", or parsing throws. End, exclude, name and off may be left out.
            bool failedToLoadSufficientData = false;
            if (element != null
                && element.Name == XMLRoot.RootElement
                && element.HasAttributes)
            {
                try
                {
                    uint tempRegWasNotFloat = 0;
                    // Reg is set first because the On and Off setters below ignore values unless
                    // Reg names a register in RegFile.LocalRegSet, and they use its type.
                    if (XMLUtilities.ParseIntegerAttribute(element, XMLRoot.RegisterAttribute, XMLUtilities.NumberToParse.FloatAndIntRegisters, out tempRegWasNotFloat) is int tempReg)
                    {
                        Reg = (int)tempReg;
                    }
                    if (element.Attribute(EventBase.XMLRoot_EventBase.EndAttribute) != null)
                    {
                        End = element.Attribute(EventBase.XMLRoot_EventBase.EndAttribute).Value;
                    }
                    if (element.Attribute(EventBase.XMLRoot_EventBase.StartAttribute) != null)
                    {
                        Start = element.Attribute(EventBase.XMLRoot_EventBase.StartAttribute).Value;
                    }
                    else
                    {
                        failedToLoadSufficientData = true;
                    }
                    if (element.Attribute(XMLRoot.ExcludeAttribute) != null)
                    {
                        // Exclude can throw when the mask names a holiday index that is not in
                        // Holidays, and the catch below turns that into a load failure.
                        Exclude = element.Attribute(XMLRoot.ExcludeAttribute).Value;
                    }
                    if (element.Attribute(XMLRoot.DaysAttribute) != null)
                    {
                        // The Days setter already falls back to Monday for a value with no known
                        // letters, but a missing attribute still counts as a failure here.
                        Days = element.Attribute(XMLRoot.DaysAttribute).Value;
                    }
                    else
                    {
                        failedToLoadSufficientData = true;
                    }
                    if (element.Attribute(EventBase.XMLRoot_EventBase.NameAttribute) != null)
                    {
                        Name = element.Attribute(EventBase.XMLRoot_EventBase.NameAttribute).Value;
                    }
                    if (XMLUtilities.ParseDoubleAttribute(element, XMLRoot.OnAttribute) is double tempOn)
                    {
                        On = tempOn;
                    }
                    else
                    {
                        failedToLoadSufficientData = true;
                    }
                    if (XMLUtilities.ParseDoubleAttribute(element, XMLRoot.OffAttribute) is double tempOff)
                    {
                        Off = tempOff;
                    }
                }
                catch (Exception)
                {
                    failedToLoadSufficientData = true;
                }
            }
            else
            {
                failedToLoadSufficientData = true;
            }
            if (failedToLoadSufficientData)
            {
                // A cleared mask makes InUse false and, once validated, flags the at-least-one-day
                // error, so the event counts as not usable instead of being dropped.
                _daysMask = DaysValues.None;
            }
        }

        public XElement XElementWeeklyEventPresenter
        {
            get
            {
                // Float registers get six fixed decimals (for example 12.5 becomes "12.500000"),
                // while other registers get general formatting (12 becomes "12"). Invariant
                // culture keeps '.' as the decimal separator whatever the machine locale.
                string decimalFormat = "G0";
                if (RegisterPresenter.IsFloat)
                {
                    decimalFormat = "F6";
                }
                return new XElement(XMLRoot.RootElement,
                    new XAttribute(EventBase.XMLRoot_EventBase.EndAttribute, End),
                    new XAttribute(EventBase.XMLRoot_EventBase.NameAttribute, Name),
                    new XAttribute(XMLRoot.RegisterAttribute, Reg.ToString(CultureInfo.InvariantCulture.NumberFormat)),
                    new XAttribute(EventBase.XMLRoot_EventBase.StartAttribute, Start),
                    new XAttribute(XMLRoot.OnAttribute, On.ToString(decimalFormat, CultureInfo.InvariantCulture.NumberFormat)),
                    new XAttribute(XMLRoot.ExcludeAttribute, Exclude),
                    new XAttribute(XMLRoot.DaysAttribute, Days),
                    new XAttribute(XMLRoot.OffAttribute, Off.ToString(decimalFormat, CultureInfo.InvariantCulture.NumberFormat))
                    );
            }
        }
        public TimeSpan EndTOD
        {
            get
            {
                return EndDateTime.TimeOfDay;
            }
            set
            {
                // Keeps the stored date and replaces only hours, minutes and seconds. TimeSpan
                // days and milliseconds are dropped, so 1.02:30:15 becomes 02:30:15 on the same
                // date.
                base.EndDateTime = new DateTime(base.EndDateTime.Year, base.EndDateTime.Month, base.EndDateTime.Day, value.Hours, value.Minutes, value.Seconds);
                Validate();
                this.OnPropertyChanged(nameof(EndTOD));
            }
        }
        public TimeSpan StartTOD
        {
            get
            {
                return StartDateTime.TimeOfDay;
            }
            set
            {
                base.StartDateTime = new DateTime(base.StartDateTime.Year, base.StartDateTime.Month, base.StartDateTime.Day, value.Hours, value.Minutes, value.Seconds);
                // Validate runs before the change notification so that handlers reacting to
                // StartTOD see updated errors.
                Validate();
                this.OnPropertyChanged(nameof(StartTOD));
            }
        }
        public DateTime StartDateTime
        {
            get
            {
                return base.StartDateTime;
            }
            set
            {
                base.StartDateTime = value;
                // Bound controls show the time-of-day view, so changing the full DateTime raises
                // StartTOD rather than StartDateTime.
                this.OnPropertyChanged(nameof(StartTOD));
            }
        }
        public DateTime EndDateTime
        {
            get
            {
                return base.EndDateTime;
            }
            set
            {
                base.EndDateTime = value;
                this.OnPropertyChanged(nameof(EndTOD));
            }
        }
        /// <summary>
        /// One list shared by every instance; Exclude resolves holiday indexes against it, and an
        /// empty or null list makes the Exclude setter do nothing.
        /// </summary>
        public static ObservableCollection<Holiday> Holidays
        {
            get; set;
        }

        public ObservableCollection<Holiday> HolidaysInUse
        {
            get
            {
                return _holidaysInUse;
            }
            set
            {
                // When the current list already has items, the incoming holidays are merged into
                // that same collection and none are removed; only an empty or null current list is
                // replaced by the given reference.
                if (_holidaysInUse != null && _holidaysInUse.Count > 0)
                {
                    foreach (Holiday holiday in value)
                    {
                        if (!_holidaysInUse.Contains(holiday))
                        {
                            _holidaysInUse.Add(holiday);
                        }
                    }
                } 
                else
                {
                    _holidaysInUse = value;
                }
                this.OnPropertyChanged(nameof(HolidaysInUse));
            }
        }
        
        
        /// <summary>
        /// These command properties are settable from outside; _AddHoliday and _RemoveHoliday below
        /// are the matching handlers.
        /// </summary>
        public ICommand AddHoliday { get; set; }
        public ICommand RemoveHoliday { get; set; }


        public string Days
        {
            get
            {
                // Letters are always emitted in the order S M T W H F R no matter how they were
                // set, so the mask M|W|F gives "MWF".
                StringBuilder sb = new StringBuilder();
                if (_daysMask.HasFlag(DaysValues.S))
                {
                    sb.Append(DaysValues.S.ToString("G"));
                }
                if (_daysMask.HasFlag(DaysValues.M))
                {
                    sb.Append(DaysValues.M.ToString("G"));
                }
                if (_daysMask.HasFlag(DaysValues.T))
                {
                    sb.Append(DaysValues.T.ToString("G"));
                }
                if (_daysMask.HasFlag(DaysValues.W))
                {
                    sb.Append(DaysValues.W.ToString("G"));
                }
                if (_daysMask.HasFlag(DaysValues.H))
                {
                    sb.Append(DaysValues.H.ToString("G"));
                }
                if (_daysMask.HasFlag(DaysValues.F))
                {
                    sb.Append(DaysValues.F.ToString("G"));
                }
                if (_daysMask.HasFlag(DaysValues.R))
                {
                    sb.Append(DaysValues.R.ToString("G"));
                }
                return sb.ToString();
            }
            set
            {
                // Each day setter below runs Validate and raises its own notification, so
                // assigning Days raises seven day notifications.
                _daysMask = DaysValues.None;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Letters are tested by Contains, so order and any other characters do not
                    // matter: "FxM" sets Monday and Friday.
                    Sunday = value.Contains(DaysValues.S.ToString("G"));
                    Monday = value.Contains(DaysValues.M.ToString("G"));
                    Tuesday = value.Contains(DaysValues.T.ToString("G"));
                    Wednesday = value.Contains(DaysValues.W.ToString("G"));
                    Thursday = value.Contains(DaysValues.H.ToString("G"));
                    Friday = value.Contains(DaysValues.F.ToString("G"));
                    Saturday = value.Contains(DaysValues.R.ToString("G"));
                }
                // Empty, whitespace or unrecognised text leaves the event on Monday only, matching
                // the constructor default.
                if (this._daysMask == DaysValues.None)
                {
                    this._daysMask |= DaysValues.M;
                }
            }
        }
        public string Exclude
        {
            get 
            {
                int exclusion = 0;
                foreach (Holiday h in _holidaysInUse)
                {
                    // Holiday index n sets bit n-1, so holidays with indexes 1 and 3 give 1 + 4 =
                    // "5".
                    exclusion += Convert.ToInt32(Math.Pow(2, (h.Index - 1)));
                }

                return exclusion.ToString();
            }
            set 
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    int i = 0;
                    // Parsing uses the application's output culture, and a negative result is
                    // clamped to 0, which selects no holidays.
                    if (int.TryParse(value, NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out i))
                    {
                        int exclusion = (i < 0) ? 0 : i;
                        if (WeeklyEventPresenter.Holidays != null && WeeklyEventPresenter.Holidays.Count > 0)
                        {
                            List<int> indexList = new List<int>();
                            // Only bits below MAX_NUM_HOLIDAYS are read, and higher bits are
                            // ignored. For "5" the set bits 0 and 2 give holiday indexes 1 and 3.
                            for (int bitIndex = 0; bitIndex < ScheduleFile.MAX_NUM_HOLIDAYS; bitIndex++)
                            {
                                if ((1 << bitIndex & exclusion) != 0)
                                {
                                    indexList.Add(bitIndex + 1);
                                }
                            }
                            // The Remove inside the filter takes each matched index off indexList,
                            // so each index matches at most one holiday. The ToList call runs the
                            // filter before the check below, so whatever stays in indexList names
                            // holidays that do not exist.
                            var queryHolidayList = WeeklyEventPresenter.Holidays.Cast<Holiday>().Where(x => indexList.Contains(x.Index) && indexList.Remove(x.Index)).ToList();
                            if (indexList != null && indexList.Count > 0)
                            {
                                throw new Exception($"Weekly event rule is referencing a non-existent holiday.  Holiday index(es) {string.Join(", ", indexList)}");
                            }
                            ObservableCollection<Holiday> resultedHolidayList = new ObservableCollection<Holiday>(queryHolidayList.ToList());
                            // Going through the HolidaysInUse setter means that, if holidays are
                            // already in use, the resolved ones are added to them and do not
                            // replace them.
                            HolidaysInUse = resultedHolidayList;
                        }
                    }
                }
            }
        }

        public bool Sunday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.S);
            }
            set
            {
                // All seven day setters follow this pattern: set or clear one bit, revalidate,
                // then notify.
                if (value)
                {
                    this._daysMask |= DaysValues.S;
                }
                else
                {
                    this._daysMask &= ~DaysValues.S;
                }
                Validate();
                this.OnPropertyChanged(nameof(Sunday));
            }
        }
        public bool Monday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.M);
            }
            set
            {
                if (value)
                {
                    this._daysMask |= DaysValues.M;
                }
                else
                {
                    this._daysMask &= ~DaysValues.M;
                }
                Validate();
                this.OnPropertyChanged(nameof(Monday));
            }
        }
        public bool Tuesday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.T);
            }
            set
            {
                if (value)
                {
                    this._daysMask |= DaysValues.T;
                }
                else
                {
                    this._daysMask &= ~DaysValues.T;
                }
                Validate();
                this.OnPropertyChanged(nameof(Tuesday));
            }
        }
        public bool Wednesday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.W);
            }
            set
            {
                if (value)
                {
                    this._daysMask |= DaysValues.W;
                }
                else
                {
                    this._daysMask &= ~DaysValues.W;
                }
                Validate();
                this.OnPropertyChanged(nameof(Wednesday));
            }
        }
        public bool Thursday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.H);
            }
            set
            {
                if (value)
                {
                    this._daysMask |= DaysValues.H;
                }
                else
                {
                    this._daysMask &= ~DaysValues.H;
                }
                Validate();
                this.OnPropertyChanged(nameof(Thursday));
            }
        }
        public bool Friday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.F);
            }
            set
            {
                if (value)
                {
                    this._daysMask |= DaysValues.F;
                }
                else
                {
                    this._daysMask &= ~DaysValues.F;
                }
                Validate();
                this.OnPropertyChanged(nameof(Friday));
            }
        }
        public bool Saturday
        {
            get
            {
                return _daysMask.HasFlag(DaysValues.R);
            }
            set
            {
                if (value)
                {
                    this._daysMask |= DaysValues.R;
                }
                else
                {
                    this._daysMask &= ~DaysValues.R;
                }
                Validate();
                this.OnPropertyChanged(nameof(Saturday));
            }
        }

        /// <summary>
        /// This hides the base InUse and also requires at least one weekday, so a load failure that
        /// clears the mask leaves the event unused.
        /// </summary>
        public bool InUse => base.InUse && _daysMask != DaysValues.None;

        #region implement_interface_commands
        public void _AddHoliday(Object x)
        {
            // Anything that is not a Holiday, or is already in the list, is ignored, so the list
            // never holds duplicates through this path.
            if (x != null && x is Holiday && !HolidaysInUse.Contains(x as Holiday))
            {
                HolidaysInUse.Add(x as Holiday);
            }
        }
        public void _RemoveHoliday(Object x)
        {
            if (x != null && x is Holiday && HolidaysInUse.Contains(x as Holiday))
            {
                HolidaysInUse.Remove(x as Holiday);
            }
        }
        #endregion

        private void ValidateTOD()
        {
            // Errors stored under StartDateTime and EndDateTime are copied to StartTOD and EndTOD
            // so controls bound to the time-of-day properties show them. This depends on
            // base.Validate having filled ErrorCollection first.
            if (this.ErrorCollection.ContainsKey(nameof(StartDateTime)))
            {
                var start = from error in ErrorCollection[nameof(StartDateTime)]
                            select error;
                if (start != null && start.Count() > 0)
                {
                    foreach (string err in start)
                    {
                        AddError(nameof(StartTOD), err);
                    }
                }
            }
            if (this.ErrorCollection.ContainsKey(nameof(EndDateTime)))
            {
                var end = from error in ErrorCollection[nameof(EndDateTime)]
                          select error;
                if (end != null && end.Count() > 0)
                {
                    foreach (string err in end)
                    {
                        AddError(nameof(EndTOD), err);
                    }
                }
            }
        }
        protected override void Validate()
        {
            // The base checks run first because ValidateTOD copies their results.
            base.Validate();
            ValidateTOD();

            if (_daysMask == DaysValues.None)
            {
                this.AddError(nameof(Monday), ErrorAtLeastOneDay);
            }
            else
            {
                this.RemoveError(nameof(Monday), ErrorAtLeastOneDay);
            }

            // HasErrors is set from InUse, so it is true whenever the base reports not in use or
            // no day is chosen.
            this.HasErrors = !InUse;

            // Refreshes the properties that carry the day error and the copied time-of-day errors
            // so bound error displays update.
            OnPropertyChanged(nameof(Monday));
            OnPropertyChanged(nameof(StartTOD));
            OnPropertyChanged(nameof(EndTOD));
        }
        public new double On 
        { 
            get 
            {
                return base.On;
            }
            set
            {
                // If Reg is not a known register the value is silently ignored, and the same holds
                // for Off.
                if (RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    if (RegFile.LocalRegSet[Reg].IsFloat)
                    {
                        // Float registers clamp to the single-precision range and then round to
                        // six decimal places, away from zero at the midpoint.
                        if (value <= float.MinValue)
                        {
                            value = float.MinValue;
                        }
                        if (value >= float.MaxValue)
                        {
                            value = float.MaxValue;
                        }
                        base.On = Math.Round(value, 6, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // Integer registers ignore negative values and values above uint.MaxValue,
                        // so the old value is kept. Convert.ToUInt32 rounds to the nearest even
                        // whole number: 2.5 becomes 2 and 3.5 becomes 4.
                        if (!(value < 0) && !(value > uint.MaxValue))
                        {
                            base.On = Convert.ToUInt32(value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same coercion as On, applied to the Off value.
        /// </summary>
        public new double Off 
        { 
            get 
            {
                return base.Off;
            }
            set 
            { 
                if (RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    if (RegFile.LocalRegSet[Reg].IsFloat)
                    {
                        if (value <= float.MinValue)
                        {
                            value = float.MinValue;
                        }
                        if (value >= float.MaxValue)
                        {
                            value = float.MaxValue;
                        }
                        base.Off = Math.Round(value, 6, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        if (!(value < 0) && !(value > uint.MaxValue))
                        {
                            base.Off = Convert.ToUInt32(value);
                        }
                    }
                }
            }
        }
        public new int Reg
        {
            get
            {
                return base.Reg;
            }
            set
            {
                // An unknown register number is ignored and Reg stays as it was. Otherwise this
                // instance moves from the old register's usage list to the new one's.
                if (RegFile.LocalRegSet.ContainsKey(value))
                {
                    if (RegFile.LocalRegSet.ContainsKey(base.Reg) && RegFile.LocalRegSet[base.Reg].UsedInWeeklyEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[base.Reg].UsedInWeeklyEvents.Remove(this);
                    }
                    base.Reg = value;
                    if (!RegFile.LocalRegSet[base.Reg].UsedInWeeklyEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[value].UsedInWeeklyEvents.Add(this);
                    }

                    OnPropertyChanged(nameof(RegisterPresenter));
                    // Setting the values again applies the new register's float or integer rules
                    // to the stored values; for example 2.7 on an integer register becomes 3.
                    On = On;// re-trigger the validation now that the reg has changed.
                    Off = Off;// re-trigger the validation now that the reg has changed.
                }
            }
        }
        /// <summary>
        /// Called through IDXMConfigCleanUp so the register stops listing this event, for example
        /// when the event is discarded.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            if (RegFile.LocalRegSet.ContainsKey(Reg))
            {
                if (RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Contains(this))
                {
                    RegFile.LocalRegSet[Reg].UsedInWeeklyEvents.Remove(this);
                }
            }
        }
    }
}
