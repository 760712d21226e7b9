/*
 * Specializes the scheduled event for holidays: a dated start and end kept as clock times, which
 * round-trip to a 'day' XML element with index, name, start and end times and start and end days.
 * Times are kept to the minute by hiding StartDateTime and EndDateTime with versions that drop
 * seconds. The XElement constructor applies defaults and then reads each attribute through the
 * string setters. If any attribute is missing or any step throws, it marks the holiday unusable
 * with index -1. InUse requires a positive index and a start before the end.
 */
using System.Globalization;
using System;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// Holiday event
    /// </summary>
    public class Holiday : EventBase
    {
        /// <summary>
        /// Internal XML Representation of a holiday
        /// </summary>
        public XElement XElementHoliday
        {
            get
            {
                // Writes the text forms of the properties, so times come out as HH:mm:00 and days
                // as MM/dd/yyyy, while the index is formatted with the invariant culture.
                return new XElement(XMLRoot.RootElement,
                    new XAttribute(XMLRoot_EventBase.EndAttribute, End),
                    new XAttribute(XMLRoot_EventBase.EndDayAttribute, EndDay),
                    new XAttribute(XMLRoot.IndexAttribute, Index.ToString(CultureInfo.InvariantCulture.NumberFormat)),
                    new XAttribute(XMLRoot_EventBase.NameAttribute, Name),
                    new XAttribute(XMLRoot_EventBase.StartAttribute, Start),
                    new XAttribute(XMLRoot_EventBase.StartDayAttribute, StartDay));
            }
        }
        
        
        private int _index;
        /// <summary>
        /// Holiday index
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                // Zero and negative values are ignored, so inside this class only the XML
                // constructor's failure path sets index -1.
                if (value > 0)
                    _index = value;
            }
        }

        public override string Start
        {
            // Unlike the base getter, this ignores OnType and always prints a clock time.
            get => _startDateTime.ToString("HH:mm", DXMConfigUtilities.ApplicationOutputCulture) + ":00";
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime time;
                    time = new DateTime();

                    // Text that does not parse is ignored instead of throwing, and the trigger
                    // type is left as it is; parsed seconds are then removed by the StartDateTime
                    // setter.
                    if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out time))
                    {
                        StartDateTime = new DateTime(_startDateTime.Year, _startDateTime.Month, _startDateTime.Day, time.Hour, time.Minute, time.Second);
                    }
                }
            }
        }

        public override string End
        {
            get => EndDateTime.ToString("HH:mm", DXMConfigUtilities.ApplicationOutputCulture) + ":00";
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime time;
                    time = new DateTime();
                    if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out time))
                    {
                        // As with Start, bad text is ignored and seconds are dropped by
                        // EndDateTime.
                        EndDateTime = new DateTime(_endDateTime.Year, _endDateTime.Month, _endDateTime.Day, time.Hour, time.Minute, time.Second);
                    }
                }
            }
        }

        public string StartDay
        {
            // Prints only the day as month/day/year; the setter replaces the day and keeps the
            // stored hour, minute and second.
            get => StartDateTime.ToString("MM/dd/yyyy", DXMConfigUtilities.ApplicationOutputCulture);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime date;
                    date = new DateTime();
                    if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out date))
                    {
                        StartDateTime = new DateTime(date.Year, date.Month, date.Day, _startDateTime.Hour, _startDateTime.Minute, _startDateTime.Second);
                    }
                }
            }
        }

        public string EndDay
        {
            get => EndDateTime.ToString("MM/dd/yyyy", DXMConfigUtilities.ApplicationOutputCulture);
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime date;
                    date = new DateTime();
                    if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out date))
                    {
                        // Replaces only the date part of the end and keeps its clock time.
                        EndDateTime = new DateTime(date.Year, date.Month, date.Day, _endDateTime.Hour, _endDateTime.Minute, _endDateTime.Second);
                    }
                }
            }
        }

        public new DateTime StartDateTime
        {
            get => base.StartDateTime;
            // Subtracts the seconds component, so 08:15:42 becomes 08:15:00, while milliseconds
            // remain. These hide the base properties rather than override them, so an assignment
            // through an EventBase reference skips this step.
            set => base.StartDateTime = value.Subtract(new TimeSpan(value.Second * TimeSpan.TicksPerSecond));
        }

        public new DateTime EndDateTime
        {
            get => base.EndDateTime;
            set => base.EndDateTime = value.Subtract(new TimeSpan(value.Second * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Compares full DateTimes, so a holiday spanning several days counts whatever its clock
        /// times, as long as it ends later than it starts.
        /// </summary>
        public override bool InUse => _index > 0 && StartDateTime < EndDateTime;

        /// <summary>
        /// Initializes an instance of a holiday
        /// </summary>
        public Holiday(XElement element)
        {
            // Defaults match the parameterless constructor, so an element that fails to parse
            // still leaves a complete object.
            _index = 0;
            Name = "New Holiday";
            StartDateTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            EndDateTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 1, 0);
            OnType = SCHTrigger.Absolute;
            OffType = SCHTrigger.Absolute;
            // Set last among the defaults, so the base Validate uses its start/end order branch.
            HasEndEvent = true;

            bool isBad = false;

            try
            {
                if (element != null && element.Name == XMLRoot.RootElement && element.HasAttributes)
                {
                    UInt32 tempu = 0;

                    // A null result leaves the index at 0; the out value is not used.
                    Int32? retVal = XMLUtilities.ParseIntegerAttribute(element, XMLRoot.IndexAttribute, XMLUtilities.NumberToParse.Int32, out tempu);

                    if (retVal != null)
                        _index = (int)retVal;

                    // Attributes are applied in the order end day, end, start day, start, name,
                    // and a value applied before a failure stays set.
                    if (element.Attribute(XMLRoot_EventBase.EndDayAttribute) != null)
                        EndDay = element.Attribute(XMLRoot_EventBase.EndDayAttribute).Value;
                    else
                        isBad = true;

                    if (element.Attribute(XMLRoot_EventBase.EndAttribute) != null)
                        End = element.Attribute(XMLRoot_EventBase.EndAttribute).Value;
                    else
                        isBad = true;

                    if (element.Attribute(XMLRoot_EventBase.StartDayAttribute) != null)
                        StartDay = element.Attribute(XMLRoot_EventBase.StartDayAttribute).Value;
                    else
                        isBad = true;

                    if (element.Attribute(XMLRoot_EventBase.StartAttribute) != null)
                        Start = element.Attribute(XMLRoot_EventBase.StartAttribute).Value;
                    else
                        isBad = true;

                    if (element.Attribute(XMLRoot_EventBase.NameAttribute) != null)
                        Name = element.Attribute(XMLRoot_EventBase.NameAttribute).Value;
                    else
                        isBad = true;
                }
                else
                    isBad = true;
            }
            catch (Exception)
            {
                // Any exception counts as a bad element, including the one the Name setter throws
                // for illegal characters.
                isBad = true;
            }
            // Index -1 keeps InUse false.
            if (isBad)
                _index = -1;
        }

        /// <summary>
        /// Blank initalizer
        /// </summary>
        public Holiday()
        {
            _index = 0;
            Name = "New Holiday";
            StartDateTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            EndDateTime = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 1, 0);
            OnType = SCHTrigger.Absolute;
            OffType = SCHTrigger.Absolute;
            HasEndEvent = true;
        }

        /// <summary>
        /// Protected XML Root for this object
        /// </summary>
        protected static class XMLRoot
        {
            /// <summary>
            /// XML root of this element
            /// </summary>
            public static string RootElement
            {
                get
                {
                    // Element name written and expected for each holiday.
                    return "day";
                }
            }
            /// <summary>
            /// XML attribute containing the index of this holiday
            /// </summary>
            public static string IndexAttribute
            {
                get
                {
                    return "index";
                }
            }
        }
    }
}
