/*
 * Holds one scheduled event that drives a register: a start time and an optional end time, each
 * either a clock time or an offset from dawn or dusk, plus on/off values and a name. The string
 * properties Start and End parse and print the schedule text form, and they write through to the
 * DateTime and trigger properties. Those setters rerun Validate and raise change notifications.
 * Validate refills a per-property error dictionary exposed through INotifyDataErrorInfo, while
 * HasErrors is taken from InUse. Every property notification also raises FileChanged, and the
 * static RegFile supplies the register set used to check and present Reg.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Globalization;

namespace DXMXML
{
    /// <summary>
    /// Base class for scheduled event
    /// </summary>
    public class EventBase : INotifyPropertyChanged, INotifyDataErrorInfo, IMinFirmwareVersion, IFileChanged
    {
        #region Error handling

        /// <summary>
        /// AddError skips a message already stored for a property, so each of these messages
        /// appears at most once per property.
        /// </summary>
        private static readonly string ErrorInvalidReg = "Invalid register";
        private static readonly string ErrorStartMustComeFirst = "Start time must come before end time";

        /// <summary>
        /// Errors indexed by property
        /// </summary>
        protected Dictionary<string, List<string>> ErrorCollection;

        /// <summary>
        /// Clears all errors
        /// </summary>
        protected void ClearAllErrors()
        {
            // Only the lists are emptied and the keys stay, which leaves the dictionary itself
            // unchanged while the foreach walks its keys; as a result GetErrors returns an empty
            // list, not null, for a property that had errors before.
            foreach (string prop in ErrorCollection.Keys)
            {
                if (ErrorCollection.ContainsKey(prop))
                    ErrorCollection[prop].Clear();
            }
        }

        /// <summary>
        /// Rebuilds the errors from scratch. Without an end event only Reg is checked: 0, or a key
        /// missing from a loaded LocalRegSet, is an error. With an end event only the start/end
        /// order is checked. When both sides are Absolute the full DateTimes must be strictly
        /// ordered. Otherwise only the calendar dates are compared, because a Relative side keeps a
        /// minute offset in its hour and minute rather than a real clock time.
        /// </summary>
        protected virtual void Validate()
        {
            ClearAllErrors();
            if (!HasEndEvent)
            {
                if (Reg == 0 || (RegFile.LocalRegSet != null && !RegFile.LocalRegSet.ContainsKey(Reg)))
                    AddError("Reg", ErrorInvalidReg);
            }
            else
            {
                if (OnType == SCHTrigger.Absolute && OffType == SCHTrigger.Absolute)
                {
                    // Example: start today 08:00 and end today 08:00 gives an error, while end
                    // today 08:01 passes.
                    if (!(_startDateTime < _endDateTime))
                    {
                        AddError("Start", ErrorStartMustComeFirst);
                        AddError("StartDateTime", ErrorStartMustComeFirst);
                    }
                }
                else
                {
                    // Example: start DUSK+600 and end DAWN+30 on the same day pass, since the
                    // times of day are not compared here.
                    if (!(_startDateTime.Date <= _endDateTime.Date))
                    {
                        AddError("Start", ErrorStartMustComeFirst);
                        AddError("StartDateTime", ErrorStartMustComeFirst);
                    }
                }
            }
            // HasErrors mirrors InUse, not whether ErrorCollection holds messages, so a subclass
            // that overrides InUse also changes HasErrors.
            HasErrors = !InUse;
            // Raised for all three checked properties whatever the outcome, so bound views query
            // GetErrors again; each of these calls also raises FileChanged.
            OnPropertyChanged("Reg");
            OnPropertyChanged("Start");
            OnPropertyChanged("StartDateTime");
        }

        /// <summary>
        /// Gets errors associated with a given property
        /// </summary>
        public IEnumerable GetErrors(string prop)
        {
            // Returns null, not an empty list, for blank names and for properties that never had
            // an error.
            if ((string.IsNullOrWhiteSpace(prop)) || (!ErrorCollection.ContainsKey(prop)))
                return null;
            else
                return ErrorCollection[prop];
        }

        /// <summary>
        /// True if this object has errors
        /// </summary>
        public bool HasErrors { get; protected set; }

        /// <summary>
        /// Raised when errors change
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Adds an error to the collection so it can be displayed to the user
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="errorMessage"></param>
        /// <param name="isWarning"></param>
        protected void AddError(string prop, string errorMessage, bool isWarning = false)
        {
            // A property's list is created the first time it gets an error.
            if (!ErrorCollection.ContainsKey(prop))
                ErrorCollection[prop] = new List<string>();

            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                // Errors go to the front and warnings to the back, so for one property an error is
                // listed before any warning.
                if (isWarning)
                    ErrorCollection[prop].Add(errorMessage);
                else
                    ErrorCollection[prop].Insert(0, errorMessage);
                RaiseErrorsChanged(prop);
            }
        }

        /// <summary>
        /// Removes an error message from the collection
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="errorMessage"></param>
        protected void RemoveError(string prop, string errorMessage)
        {
            // A missing property or message is ignored and raises no event.
            if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
            {
                ErrorCollection[prop].Remove(errorMessage);
                // Dropping the empty list makes GetErrors return null again for that property.
                if (ErrorCollection[prop].Count == 0)
                    ErrorCollection.Remove(prop);
                RaiseErrorsChanged(prop);
            }
        }

        /// <summary>
        /// Raises the errors changed event
        /// </summary>
        /// <param name="prop"></param>
        protected void RaiseErrorsChanged(string prop)
        {
            // Copies the delegate first so a handler removed between the check and the call cannot
            // leave a null delegate to invoke.
            var handler = ErrorsChanged;
            if (null != handler)
                handler(this, new DataErrorsChangedEventArgs(prop));
        }

        #endregion

        /// <summary>
        /// Initializes an event with default settings
        /// </summary>
        public EventBase()
        {
            // Must come first: the property setters below call Validate, which walks
            // ErrorCollection.
            ErrorCollection = new Dictionary<string, List<string>>();

            _name = "New event";
            // These go through the setters, so Validate runs several times here; the early runs
            // still see _reg as 0 and record a register error, which later runs clear.
            OnType = SCHTrigger.Absolute;
            OffType = SCHTrigger.Absolute;
            On = 0d;
            Off = 0d;
            // The Reg setter reads RegFile and its LocalRegSet with no null check, so RegFile must
            // be assigned before any event is created; a rejected value is still stored as 1.
            Reg = 1;
            // Set through the fields, so no Validate or notification runs for them; the default
            // end is one minute after midnight today.
            _startDateTime = DateTime.Today; 
            _endDateTime = DateTime.Today.AddMinutes(1);
            // Forced to false after the setters above, which had set it from InUse.
            HasErrors = false;
        }

        private string _name;

        /// <summary>
        /// A name with characters outside the standard set throws, and null becomes an empty
        /// string. A longer name is cut to MainFile.MAX_NAME_LENGTH characters after a round trip
        /// through StringEncoding.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value != null)
                {
                    if (!value.LegalCharacters(DXMConfigUtilities.CharactersToCheck.Standard))
                        throw new Exception("Invalid characters in name.");

                    //Make sure it's not too long.
                    byte[] data = DXMConfigUtilities.StringEncoding.GetBytes(value);
                    _name = new string(DXMConfigUtilities.StringEncoding.GetString(data).Take(MainFile.MAX_NAME_LENGTH).ToArray());
                }
                else
                    _name = String.Empty;
                //Record name change
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// General register set
        /// </summary>
        public static RegisterFile RegFile { get; internal set; }

        /// <summary>
        /// Chooses how Start or End is kept: Absolute stores a clock time, and Relative stores a
        /// minute offset from the sun point in the DateTime's hour and minute.
        /// </summary>
        public enum SCHTrigger
        {
            /// <summary>
            /// Schedule event happens at a specific time of day
            /// based on the DXM clock
            /// </summary>
            [Description("Specific Time")]
            Absolute,

            /// <summary>
            /// Scheduled event happens at dawn or dusk
            /// based on the DXM clock and location
            /// </summary>
            [Description("Relative Time")]
            Relative
        }

        public enum SCHSunState
        {
            /// <summary>
            /// Event starts off sunrise
            /// </summary>
            [Description("Sunrise")]
            Dawn,

            /// <summary>
            /// Event starts off sunset
            /// </summary>
            [Description("Sunset")]
            Dusk
        }

        /// <summary>
        /// Sign of a Relative offset: After prints as '+' and Before prints as '-'.
        /// </summary>
        public enum SCHPeriTime
        {
            /// <summary>
            /// Event starts after sun position
            /// </summary>
            After,

            /// <summary>
            /// Event starts before sun position
            /// </summary>
            Before
        }

        /// <summary>
        /// Gets the register presenter.
        /// </summary>
        public LocalRegisterPresenter RegisterPresenter
        {
            // Falls back to RegisterFile.NullRegister when no register set is loaded, when the set
            // is empty, or when Reg is not in it, so no failed lookup reaches the caller.
            get
            {
                LocalRegisterPresenter ret = RegisterFile.NullRegister;

                if (RegFile.LocalRegSet != null && RegFile.LocalRegSet.Keys.Count > 0 && RegFile.LocalRegSet.ContainsKey(Reg))
                    ret = RegFile.LocalRegSet[Reg];

                return ret;
            }
        }

        #region Checking and setting

        /// <summary>
        /// Besides the day, these DateTimes hold either the clock time or, for a Relative trigger,
        /// the offset in minutes spread over hour and minute.
        /// </summary>
        protected DateTime _startDateTime;
        protected DateTime _endDateTime;
        protected int _reg;
        protected double _on;
        protected double _off;

        /// <summary>
        /// On-side trigger settings, read by Start.
        /// </summary>
        protected SCHTrigger _onTimeIs;
        protected SCHSunState _relativeOnPoint;
        protected SCHPeriTime _onBeforeAfter;

        /// <summary>
        /// Off-side counterparts, read by End.
        /// </summary>
        protected SCHTrigger _offTimeIs;
        protected SCHSunState _relativeOffPoint;
        protected SCHPeriTime _offBeforeAfter;
        private bool _hasEndEvent;

        public virtual string Start
        {
            // Relative prints the sun point, the sign and the minutes since midnight of
            // StartDateTime; for example 01:30 with Dawn and After gives DAWN+90. Absolute prints
            // the clock time with seconds fixed at zero, so 07:05 gives 07:05:00.
            get
            {
                StringBuilder val = new StringBuilder();
                if (OnType == SCHTrigger.Relative)
                {
                    val.Append(OnSunUpDown == SCHSunState.Dawn ? "DAWN" : "DUSK");
                    val.Append(OnPeriTime == SCHPeriTime.After ? "+" : "-");
                    val.Append((StartDateTime.Hour * 60 + StartDateTime.Minute).ToString());
                }
                else if (OnType == SCHTrigger.Absolute)
                {
                    val.Append(string.Format("{0}:00", StartDateTime.ToString("HH:mm", DXMConfigUtilities.ApplicationOutputCulture)));
                }
                return val.ToString();
            }
            set
            {
                // Blank text throws, and so does text that is neither a sun reference nor a
                // parsable time.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime time;
                    time = new DateTime();

                    // The sun reference test ignores case; only a '-' anywhere in the text selects
                    // Before, and anything else gives After.
                    if (value.ToLower().Contains("dusk") || value.ToLower().Contains("dawn"))
                    {
                        OnType = SCHTrigger.Relative;

                        OnSunUpDown = (value.ToLower().Contains("dusk")) ? DXMXML.EventBase.SCHSunState.Dusk : DXMXML.EventBase.SCHSunState.Dawn;

                        OnPeriTime = (value.Contains("-")) ? DXMXML.EventBase.SCHPeriTime.Before : DXMXML.EventBase.SCHPeriTime.After;

                        Int32 savedMinutes = 0;

                        // Moves the time back to midnight of the same day, leaving the seconds,
                        // before the offset is added.
                        StartDateTime = StartDateTime.AddMinutes(-StartDateTime.Minute);
                        StartDateTime = StartDateTime.AddHours(-StartDateTime.Hour);
                        // Skips the five-character prefix such as 'dusk-' and parses the rest as
                        // minutes; 'dusk-45' gives Dusk, Before and a stored time of 00:45. If the
                        // number does not parse, the time stays at midnight.
                        if (Int32.TryParse(value.Substring(5), System.Globalization.NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out savedMinutes))
                        {
                            StartDateTime = StartDateTime.AddMinutes(savedMinutes);
                        }
                    }
                    else if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat,
                                                System.Globalization.DateTimeStyles.NoCurrentDateDefault, out time))
                    {
                        OnType = SCHTrigger.Absolute;

                        // Keeps the stored day and takes only hour and minute from the parsed
                        // text, so '18:30:15' is stored as 18:30:00.
                        StartDateTime = new DateTime(StartDateTime.Year, StartDateTime.Month, StartDateTime.Day, time.Hour, time.Minute,0);
                    }
                    else
                    {
                        throw new System.InvalidOperationException("Invalid Start in schedule rule");
                    }

                    // Runs once more after type, sun point, sign and time are all set, because
                    // each of those setters validated against partly updated values.
                    Validate();
                    OnPropertyChanged("Start");
                }
                else
                {
                    throw new System.InvalidOperationException("Invalid Start in schedule rule");
                }
            }
        }

        /// <summary>
        /// Toggling it switches Validate between the register check and the start/end order check,
        /// and it changes End's text, hence both notifications.
        /// </summary>
        public bool HasEndEvent
        {
            get => _hasEndEvent;
            set
            {
                _hasEndEvent = value;
                Validate();
                OnPropertyChanged("HasEndEvent");
                OnPropertyChanged("End");
            }
        }

        public virtual string End
        {
            get
            {
                StringBuilder val = new StringBuilder();
                if (!HasEndEvent)
                {
                    // Without an end event End reads NONE, whatever end values are stored.
                    val.Append("NONE");
                }
                else
                {
                    // Same format as Start, built from the off-side settings, such as DUSK-15 or
                    // 22:00:00.
                    if (OffType == SCHTrigger.Relative)
                    {
                        val.Append(OffSunUpDown == SCHSunState.Dawn ? "DAWN" : "DUSK");
                        val.Append(OffPeriTime == SCHPeriTime.After ? "+" : "-");
                        val.Append((EndDateTime.Hour * 60 + EndDateTime.Minute).ToString());
                    }
                    else if (OffType == SCHTrigger.Absolute)
                    {
                        val.Append(EndDateTime.ToString("HH:mm", DXMConfigUtilities.ApplicationOutputCulture) + ":00");
                    }
                }
                return val.ToString();
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime time;
                    time = new DateTime();
                    // Any text containing 'none', in any case, clears the end event; the stored
                    // end time and trigger stay as they were.
                    if (value.ToLower().Contains("none"))
                        HasEndEvent = false;
                    else if (value.ToLower().Contains("dusk") || value.ToLower().Contains("dawn"))
                    {
                        OffType = SCHTrigger.Relative;
                        OffSunUpDown = (value.ToLower().Contains("dusk")) ? DXMXML.EventBase.SCHSunState.Dusk : DXMXML.EventBase.SCHSunState.Dawn;
                        OffPeriTime = (value.Contains("-")) ? DXMXML.EventBase.SCHPeriTime.Before : DXMXML.EventBase.SCHPeriTime.After;

                        Int32 savedMinutes = 0;

                        EndDateTime = EndDateTime.AddMinutes(-EndDateTime.Minute);
                        EndDateTime = EndDateTime.AddHours(-EndDateTime.Hour);
                        // Same parse as Start: the prefix is skipped, and a number that does not
                        // parse leaves midnight.
                        if (Int32.TryParse(value.Substring(5), System.Globalization.NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out savedMinutes))
                        {
                            EndDateTime = EndDateTime.AddMinutes(savedMinutes);
                        }

                        // Set after the end time is filled in, so the validation it triggers sees
                        // the new values.
                        HasEndEvent = true;
                    }
                    else if (DateTime.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.DateTimeFormat,
                                                System.Globalization.DateTimeStyles.NoCurrentDateDefault, out time))
                    {
                        OffType = SCHTrigger.Absolute;

                        // Keeps the stored day and takes hour and minute from the text; seconds
                        // become zero.
                        EndDateTime = new DateTime(EndDateTime.Year, EndDateTime.Month, EndDateTime.Day, time.Hour, time.Minute,0);
                        HasEndEvent = true;
                    }
                    else
                    {
                        throw new System.InvalidOperationException("Invalid End in schedule rule");
                    }

                    Validate();
                    OnPropertyChanged("End");
                }
                else
                {
                    throw new System.InvalidOperationException("Invalid End in schedule rule");
                }
            }
        }

        /// <summary>
        /// Both DateTime setters validate and also refresh the matching text property, which is
        /// derived from them.
        /// </summary>
        public virtual DateTime StartDateTime
        {
            get { return _startDateTime; }
            set
            {
                _startDateTime = value;
                Validate();
                OnPropertyChanged("StartDateTime");
                OnPropertyChanged("Start");
            }
        }
        public virtual DateTime EndDateTime
        {
            get { return _endDateTime; }
            set
            {
                _endDateTime = value;
                Validate();
                OnPropertyChanged("EndDateTime");
                OnPropertyChanged("End");
            }
        }

        public virtual int Reg
        {
            get
            {
                return _reg;
            }
            set
            {
                // Negative, unmapped, virtual or unlisted register numbers are replaced by 1
                // instead of being rejected, so Reg = -5 stores 1.
                if (value < 0 || (RegFile.InRange(value) == RegisterFile.RegisterGroup.None)
                              || (RegFile.InRange(value) == RegisterFile.RegisterGroup.Virtual) ||
                                !RegFile.LocalRegSet.ContainsKey(value))
                {
                    _reg = 1;
                }
                else
                {
                    _reg = value;
                }
                Validate();
                OnPropertyChanged("Reg");
            }
        }
        /// <summary>
        /// On and Off only store and notify; they take no part in validation.
        /// </summary>
        public double On
        {
            get
            {
                return _on;
            }
            set
            {
                _on = value;
                OnPropertyChanged("On");
            }
        }
        public double Off
        {
            get
            {
                return _off;
            }
            set
            {
                _off = value;
                OnPropertyChanged("Off");
            }
        }
        /// <summary>
        /// A trigger type change reruns Validate, because the types decide between full-DateTime
        /// and date-only ordering.
        /// </summary>
        public SCHTrigger OnType
        {
            get
            {
                return _onTimeIs;
            }
            set
            {
                _onTimeIs = value;
                Validate();
                OnPropertyChanged("Start");
                OnPropertyChanged("OnType");
            }
        }
        public SCHTrigger OffType
        {
            get
            {
                return _offTimeIs;
            }
            set
            {
                _offTimeIs = value;
                Validate();
                OnPropertyChanged("End");
                OnPropertyChanged("OffType");
            }
        }
        public SCHSunState OnSunUpDown
        {
            get
            {
                return _relativeOnPoint;
            }
            set
            {
                _relativeOnPoint = value;
                Validate();
                OnPropertyChanged("OnSunUpDown");
                OnPropertyChanged("Start");
            }
        }

        public SCHSunState OffSunUpDown
        {
            get
            {
                return _relativeOffPoint;
            }
            set
            {
                _relativeOffPoint = value;
                Validate();
                OnPropertyChanged("OffSunUpDown");
                OnPropertyChanged("End");
            }
        }

        public SCHPeriTime OnPeriTime
        {
            get
            {
                return _onBeforeAfter;
            }
            set
            {
                _onBeforeAfter = value;
                Validate();
                OnPropertyChanged("OnPeriTime");
                OnPropertyChanged("Start");
            }
        }
        public SCHPeriTime OffPeriTime
        {
            get
            {
                return _offBeforeAfter;
            }
            set
            {
                _offBeforeAfter = value;
                Validate();
                OnPropertyChanged("OffPeriTime");
                OnPropertyChanged("End");
            }
        }

        /// <summary>
        /// True if contents are valid, and can be used.
        /// </summary>
        public virtual bool InUse
        {
            get
            {
                // Register 0 is never in use. Without an end event any other register counts. With
                // one, the start date must not be after the end date. When both sides are
                // Absolute, the start clock time must also be earlier than the end clock time, so
                // 08:00 to 08:00 is not in use.
                bool retVal = Reg != 0;
                if (retVal)
                {
                    if (!HasEndEvent)
                        retVal = true;
                    else
                    {
                        retVal = StartDateTime.Date <= EndDateTime.Date;

                        if (retVal && OnType == SCHTrigger.Absolute && OffType == SCHTrigger.Absolute)
                            retVal = StartDateTime.TimeOfDay < EndDateTime.TimeOfDay;
                    }
                }
                return retVal;
            }

        }

        /// <summary>
        /// Protected XML Root for this object
        /// </summary>
        protected static class XMLRoot_EventBase
        {
            /// <summary>
            /// XML attribute containing name of this schedule
            /// </summary>
            public static string NameAttribute
            {
                // Attribute names shared with subclasses that write events to XML, such as
                // Holiday.
                get
                {
                    return "name";
                }
            }
            /// <summary>
            /// XML attribute containing start time of this schedule
            /// </summary>
            public static string StartAttribute
            {
                get
                {
                    return "start";
                }
            }
            /// <summary>
            /// XML attribute containing end time of this schedule
            /// </summary>
            public static string EndAttribute
            {
                get
                {
                    return "end";
                }
            }
            /// <summary>
            /// XML attribute containing end point of this schedule
            /// </summary>
            public static string EndDayAttribute
            {
                get
                {
                    return "endday";
                }
            }
            /// <summary>
            /// XML attribute containing start point of this schedule
            /// </summary>
            public static string StartDayAttribute
            {
                get
                {
                    return "startday";
                }
            }
        }


        #endregion


        #region INotifyProperty implementation

        /// <summary>
        /// Event for properties changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handles the property changed event
        /// </summary>
        /// <param name="name"></param>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            // FileChanged gets null rather than EventArgs.Empty, so its handlers receive no args
            // object.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            //Cause file to need to be resaved
            OnFileChanged(null);
        }

        #endregion

        #region IFileChanged Implementation

        public event EventHandler FileChanged;

        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }

        #endregion

        #region IMinFirmwareVersion Implementation

        public virtual Version MinFirmwareVersion
        {
            // Base events report firmware 1.0.0; subclasses can override these members to report
            // other requirements.
            get { return new Version(1, 0, 0); }
        }

        public virtual FirmwareNotification.Reason SourceOfConcern { get { return FirmwareNotification.Reason.Value; } }

        public virtual List<string> Verbiage => new List<string> { "Scheduled events supported since 1.0" };

        public virtual List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var ret = new List<FirmwareNotification.DXMPrefix>();
                // Lists every value of the DXMPrefix enum, so a base event is marked compatible
                // with each prefix; a new list is built on each read.
                ret.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));

                return ret;
            }
        }
        #endregion
    }  
}
