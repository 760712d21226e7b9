using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DXMXML
{
    /// <summary>
    /// Constructs a set of objects holding the data found in the OneTimeEvent section of a configuration file
    /// </summary>
    public class OneTimeEventPresenter : EventBase, IDXMConfigCleanUp
    {
        #region XSD key/field strings
        protected static class XMLRoot
        {
            public static String RootElement { get { return @"cmd"; } }
            public static String NameAttribute { get { return @"event_name"; } }
            public static String RegisterAttribute { get { return @"reg"; } }
            public static String OnAttribute { get { return @"on"; } }
            public static String OffAttribute { get { return @"off"; } }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor that parses a <c>XElement</c> for event data.
        /// </summary>
        /// <param name="element"><c>XElement</c> containing event data handled by this class as defined in the XSD.</param>
        public OneTimeEventPresenter(XElement element) :
            base()
        {
            // XML to Class (Input)
            Name = "New event"; // Default name in case the value is missing

            // Whether or not event data is valid, add the event to the register
            if (RegFile.LocalRegSet.ContainsKey(Reg))
            {
                // Removing first means this event is listed at most once in the register's usage
                // list, however often it is registered.
                if (RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Contains(this))
                {
                    RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Remove(this);
                }
                RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Add(this);
            }

            // Set when the element is missing or malformed, when the start date, start time or on
            // value is absent, or when parsing throws. A missing off value, end or name does not
            // set it.
            bool useDefaults = false;
            if (element != null && element.Name == XMLRoot.RootElement && element.HasAttributes)
            {
                try
                {
                    UInt32 convertedValue = 0;

                    // Reg is parsed before On and Off because their setters clamp by the
                    // register's type and drop the value when the register is unknown. Assigning
                    // Reg also moves this event into that register's usage list.
                    Int32? n = XMLUtilities.ParseIntegerAttribute(element, XMLRoot.RegisterAttribute,
                                                               XMLUtilities.NumberToParse.FloatAndIntRegisters,
                                                               out convertedValue);
                    if (n != null)
                        Reg = n.Value;

                    if (element.Attribute(XMLRoot_EventBase.EndDayAttribute) != null)
                        EndDate = element.Attribute(XMLRoot_EventBase.EndDayAttribute).Value;
                    if (element.Attribute(XMLRoot_EventBase.EndAttribute) != null)
                        End = element.Attribute(XMLRoot_EventBase.EndAttribute).Value;
                    if (element.Attribute(XMLRoot_EventBase.StartDayAttribute) != null)
                        StartDate = element.Attribute(XMLRoot_EventBase.StartDayAttribute).Value;
                    else
                        useDefaults = true;

                    if (element.Attribute(XMLRoot_EventBase.StartAttribute) != null)
                        Start = element.Attribute(XMLRoot_EventBase.StartAttribute).Value;
                    else
                        useDefaults = true;
                    if (element.Attribute(XMLRoot.NameAttribute) != null)
                        Name = element.Attribute(XMLRoot.NameAttribute).Value;

                    double? n2 = XMLUtilities.ParseDoubleAttribute(element, XMLRoot.OnAttribute);
                    if (n2 != null)
                        On = n2.Value;
                    else
                        useDefaults = true;

                    n2 = XMLUtilities.ParseDoubleAttribute(element, XMLRoot.OffAttribute);
                    if (n2 != null)
                        Off = n2.Value;
                }
                catch (Exception)
                {
                    // Fall through and let bad values be caught by validation method
                    useDefaults = true;
                }
            }
            else
            {
                useDefaults = true;
            }

            // The end is one day before the start (today), so StartDateTime < EndDateTime fails
            // and an absolute event built here reports InUse false until it gets real dates. This
            // also overwrites any start date parsed above.
            if (useDefaults)
            {
                OnType = SCHTrigger.Absolute;
                OffType = SCHTrigger.Absolute;
                StartDateTime = DateTime.Today;
                EndDateTime = StartDateTime.Subtract(new TimeSpan(1, 0, 0, 0, 0));
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public OneTimeEventPresenter() :
            base()
        {
            Name = "New event";
            // vvvvv Parentheses for Code Fold vvvvv
            if (RegFile.LocalRegSet.ContainsKey(Reg))
            {
                if (RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Contains(this))
                {
                    RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Remove(this);
                }
                RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Add(this);
            }
        }
        #endregion
        #region Properties
        /// <summary>
        /// If that register exists in the local register file, remove this event from the
        /// old register's event set and add it to the new register's event set.
        /// </summary>
        public new int Reg
        {
            get
            {
                return base.Reg;
            }
            set
            {
                // A register missing from LocalRegSet is ignored, so Reg and the usage lists stay
                // unchanged.
                if (RegFile.LocalRegSet != null && RegFile.LocalRegSet.ContainsKey(value))
                {
                    if (RegFile.LocalRegSet.ContainsKey(base.Reg) && RegFile.LocalRegSet[base.Reg].UsedInOneTimeEvents.Contains(this))
                    {
                        RegFile.LocalRegSet[base.Reg].UsedInOneTimeEvents.Remove(this);
                    }
                    base.Reg = value;
                    RegFile.LocalRegSet[value].UsedInOneTimeEvents.Add(this);
                    OnPropertyChanged("RegisterPresenter");
                    // OnPropertyChanged won't update the On or Off fields because they're original text box
                    // value didn't change
                    On = On;    // setting up false property set to update instance
                    Off = Off;
                }
            }
        }
        /// <summary>
        /// Enforce minimum float/int range in #DN# limitations
        /// </summary>
        public new double On
        {
            get
            {
                return base.On;
            }
            set
            {
                // Can't determine size type without parent object fleshed out
                if (RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    // Ignore value setting if negative (but above XML positive integer lower bound)
                    if (RegFile.LocalRegSet[Reg].IsFloat)
                    {
                        // Float registers clamp to the single-precision range and keep six
                        // decimals, so 1.23456789 is stored as 1.234568.
                        if (value <= Single.MinValue)
                            value = Single.MinValue;
                        if (value >= Single.MaxValue)
                            value = Single.MaxValue;
                        base.On = System.Math.Round(value, 6, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // On integer registers, values below 0 or above UInt32.MaxValue are
                        // dropped and the previous value stays. In-range values round to nearest
                        // with ties to even, so 2.5 is stored as 2.
                        if (value >= UInt32.MinValue && value <= UInt32.MaxValue)
                            base.On = System.Convert.ToUInt32(value);
                    }
                }
            }
        }
        /// <summary>
        /// Enforce minimum float/int range in #DN# limitations
        /// </summary>
        public new double Off
        {
            get
            {
                return base.Off;
            }
            set
            {
                // Can't determine size type without parent object fleshed out
                if (RegFile.LocalRegSet != null && RegFile.LocalRegSet.ContainsKey(Reg))
                {
                    // Ignore value setting if negative (but above XML positive integer lower bound)
                    if (RegFile.LocalRegSet[Reg].IsFloat)
                    {
                        // Same clamping and rounding as On.
                        if (value <= Single.MinValue)
                            value = Single.MinValue;
                        if (value >= Single.MaxValue)
                            value = Single.MaxValue;
                        base.Off = System.Math.Round(value, 6, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        // Same integer range rule as On; out-of-range values keep the previous
                        // Off.
                        if (value >= UInt32.MinValue && value <= UInt32.MaxValue)
                            base.Off = System.Convert.ToUInt32(value);
                    }
                }
            }
        }

        public XElement XElementOneTimeEventPresenter
        {
            get
            {
                // G0 writes integers without decimals, and F6 always writes six decimals to match
                // the setter rounding, so 1.5 becomes "1.500000". The invariant culture keeps the
                // output independent of the machine locale.
                String numberFormat = "G0";
                if (RegisterPresenter.IsFloat) // Must ensure that no '.' characters are written in float-type events
                    numberFormat = "F6";

                return new XElement(XMLRoot.RootElement,
                        new XAttribute(XMLRoot_EventBase.EndAttribute,    End),
                        new XAttribute(XMLRoot_EventBase.EndDayAttribute, EndDate),
                        new XAttribute(XMLRoot.NameAttribute, Name),
                        new XAttribute(XMLRoot.RegisterAttribute, Reg.ToString(NumberFormatInfo.InvariantInfo)),
                        new XAttribute(XMLRoot_EventBase.StartAttribute,    Start),
                        new XAttribute(XMLRoot_EventBase.StartDayAttribute, StartDate),
                        new XAttribute(XMLRoot.OnAttribute, On.ToString(numberFormat, NumberFormatInfo.InvariantInfo)),
                        new XAttribute(XMLRoot.OffAttribute, Off.ToString(numberFormat, NumberFormatInfo.InvariantInfo)));
            }
        }
        #endregion
        #region Extra property methods
        /// <summary>
        /// Start date as a MM/dd/yyyy string; setting it keeps the existing start time of day
        /// </summary>
        public string StartDate
        {
            get
            {
                return StartDateTime.ToString(@"MM/dd/yyyy", DXMConfigUtilities.ApplicationOutputCulture);
            }
            set
            {
                // Blank or unparsable text is ignored. Only the date part is taken and the current
                // time of day is kept. Because of NoCurrentDateDefault, a time-only string gives
                // 0001-01-01 rather than today.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    DateTime result = new DateTime();
                    if (System.DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out result))
                        StartDateTime = new DateTime(result.Year, result.Month, result.Day, StartDateTime.Hour, StartDateTime.Minute, StartDateTime.Second);
                }
            }
        }

        /// <summary>
        /// End date as a MM/dd/yyyy string; setting it keeps the existing end time of day
        /// </summary>
        public string EndDate
        {
            get
            {
                return EndDateTime.ToString(@"MM/dd/yyyy", DXMConfigUtilities.ApplicationOutputCulture);
            }
            set
            {
                // Same rules as StartDate, applied to the end time of day.
                if (!String.IsNullOrWhiteSpace(value))
                {
                    DateTime result = new DateTime();
                    if (System.DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out result))
                        EndDateTime = new DateTime(result.Year, result.Month, result.Day, EndDateTime.Hour, EndDateTime.Minute, EndDateTime.Second);
                }
            }
        }

        public bool InUse
        {
            get
            {
                bool used = false;

                // An event without an end event always counts as used.
                if (!HasEndEvent)
                    used = true;
                else if (OnType == SCHTrigger.Relative || OffType == SCHTrigger.Relative)
                {
                    DateTime dtStart = new DateTime();
                    DateTime dtEnd = new DateTime();
                    // With a relative trigger only calendar dates are compared, so a start and end
                    // on the same day still count as used.
                    if (System.DateTime.TryParse(StartDate, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtStart) &&
                        System.DateTime.TryParse(EndDate, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out dtEnd))
                        used = dtStart <= dtEnd;
                }
                else
                {
                    // Absolute triggers need the start strictly before the end, and equal times
                    // count as unused.
                    used = (StartDateTime < EndDateTime);
                }

                // The base class conditions must hold as well.
                return (used && base.InUse);
            }
        }
        #endregion
        #region IDMXConfigCleanUp Members

        /// <summary>
        /// Call this when discarding the event so its register no longer lists it. An unknown
        /// register leaves nothing to remove.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            // vvvvv Parentheses for Code Fold vvvvv
            if (RegFile.LocalRegSet != null && RegFile.LocalRegSet.ContainsKey(Reg))
            {
                if (RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Contains(this))
                {
                    RegFile.LocalRegSet[Reg].UsedInOneTimeEvents.Remove(this);
                }
            }
        }
        #endregion
    }
}
