using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace DXMXML
{
    /// <summary>
    /// Binding wrapper over Threshold. Members are hidden with new rather than overridden, so code
    /// that holds the object as a Threshold reaches the base members and skips notifications and
    /// register tracking.
    /// </summary>
    public class ThresholdPresenter : Threshold, IDXMConfigCleanUp, INotifyPropertyChanged, IFileChanged
    {
        /// <summary>
        /// This same text is used to add and to remove the value errors. RemoveAllErrors matches on
        /// it, so both sides must use this field.
        /// </summary>
        public static readonly string ValueOutOfRange = "Value is out of range for the result register";

        private static readonly string _Equal = "equals";
        private static readonly string _NotEqual = "not equal to";
        private static readonly string _GreaterThan = "greater than";
        private static readonly string _LessThan = "less than";
        private static readonly string _GreaterThanEqual = "greater than or equal to";
        private static readonly string _LessThanEqual = "less than or equal to";
        private static readonly string _Rate = "has changed by";
        private static readonly string _NotRate = "has not changed by";

        private bool _UseResult;
        private bool _UseFalseCase;

        private static bool _supportsLogging;
        private static bool _supportsNotifications;

        #region Constructor New
        /// <summary>
        /// ThresholdPresenter is basically a binding class. It's job is to provide an interface between <see cref="Recipe"/> and <see cref="Threshold"/> used for the WPF Menu implementation
        /// Various properties are overloaded such that they give more detail and/or inside information to help with implementing the menu functionality
        /// ThresholdPresenter controls when and what values you see while in the Wizard.
        /// </summary>
        /// <see cref="Recipe"/>
        /// <see cref="Threshold"/>
        public ThresholdPresenter() : base()
        {
            // The static EmailRecipients and SMSRecipients must be assigned before any presenter
            // is created, since the query enumerates them. Each presenter gets its own wrappers,
            // so the SendTo ticks belong to this threshold while the recipients are shared.
            // Recipients added to the static collections later do not appear here.
            IEnumerable<EmailRecipientWithBool> temp1 = from x in EmailRecipients
                                                        select new EmailRecipientWithBool(x);

            IEnumerable<SMSRecipientWithBool> temp2 = from x in SMSRecipients
                                                      select new SMSRecipientWithBool(x);
            EMailRecipientCollection = new List<EmailRecipientWithBool>(temp1.ToList());
            SMSRecipientCollection = new List<SMSRecipientWithBool>(temp2.ToList());

            #region BaseClass
            // These go through the presenter setters, so register tracking and FixCopy run for the
            // defaults.
            TestCondition = CondState.Value;                                            // the test is normally just straight comparison
            #endregion

            #region Derived
            UseResult = false;
            UseFalseCase = false;   // normal is to only emit when the result register changes value, the false case just copies the result register to false register

            TrueState = TFState.Value;                                                  // the action is normally to set value             
            FalseState = TFState.Register;                                              // false case delivers a result to a register
            #endregion

            // Clearing first and then repopulating rebuilds this threshold's entries from its
            // current state.
            if (RegFile.LocalRegSet.Keys.Count > 0)
            {
                ClearRegisterUsageLists();
                PopulateRegisterUsageLists();
            }
        }

        #endregion

        #region Thresh Implementations
        new public float Hyst
        {
            get { return base.Hyst; }
            set
            {
                base.Hyst = value;
                OnPropertyChanged("Hyst");
            }
        }
        new public int TestReg
        {
            get { return base.TestReg; }
            set
            {
                // The old register is released before the assignment so that RegsInUse still
                // counts it. The new register is then added.
                RemoveFromRegisterThresholdList(base.TestReg);
                base.TestReg = value;
                AddToRegisterThresholdList(value);
                OnPropertyChanged("TestReg");
                OnPropertyChanged("TestRegisterPresenter");
            }
        }
        /// <summary>
        /// Write-only. Releases the old test register but does not add the new one to any
        /// UsedInThresholds list.
        /// </summary>
        public int TestRegTemporary
        {
            set
            {
                RemoveFromRegisterThresholdList(base.TestReg);
                base.TestReg = value;
                OnPropertyChanged("TestRegTemporary");
                OnPropertyChanged("TestRegisterPresenter");
            }
        }
        /// <summary>
        /// Both eq and any unrecognized operation read as "equals".
        /// </summary>
        new public string Test
        {
            get
            {
                string interimstr=  string.Empty;
                switch (this._test)                                     //Tree dependant on the current test operation of the threshold, this returns a logical interpretation.
                {
                    case ThresholdOperations.gt:                //if TestOperation is set to greater than. 
                        {
                            interimstr = ThresholdPresenter._GreaterThan;
                            break;
                        }
                    case ThresholdOperations.ge:                //if TestOperation is set to greater than or equal to.
                        {
                            interimstr = ThresholdPresenter._GreaterThanEqual;
                            break;
                        }
                    case ThresholdOperations.lt:                //if TestOperation is set to less than.
                        {
                            interimstr = ThresholdPresenter._LessThan;
                            break;
                        }
                    case ThresholdOperations.le:                //if TestOperation is set to less than or equal to.
                        {
                            interimstr = ThresholdPresenter._LessThanEqual;
                            break;
                        }
                    case ThresholdOperations.eq:                //if TestOperation is set to equal.
                    default:
                        {
                            interimstr = ThresholdPresenter._Equal;
                            break;
                        }
                    case ThresholdOperations.ne:                //if TestOperation is set to Not equal.
                        {
                            interimstr = ThresholdPresenter._NotEqual;
                            break;
                        }
                    case ThresholdOperations.rate:              //if TestOperation is set to Rate of Change.
                        {
                            interimstr = ThresholdPresenter._Rate;
                            break;
                        }
                }
                return interimstr;
            }                                                   //End of getter for Test.
            set
            {
                base.Test = value;
                // CurrentOperation and NotTest read the same operation field, so they change with
                // it.
                OnPropertyChanged("CurrentOperation");
                OnPropertyChanged("Test");
                OnPropertyChanged("NotTest");
            }
        }
        /// <summary>
        /// Gives the opposite phrase for the false branch. For example, "greater than" 10 reads
        /// "less than or equal to" 10. "not equal to" and unrecognized operations give "equals",
        /// and rate gives "has not changed by".
        /// </summary>
        new public string NotTest
        {
            get
            {
                switch (this._test)
                {
                    case ThresholdOperations.gt:
                        return _LessThanEqual;
                    case ThresholdOperations.ge:
                        return _LessThan;
                    case ThresholdOperations.lt:
                        return _GreaterThanEqual;
                    case ThresholdOperations.le:
                        return _GreaterThan;
                    case ThresholdOperations.eq:
                        return _NotEqual;
                    case ThresholdOperations.ne:
                    default:
                        return _Equal;
                    case ThresholdOperations.rate:
                        return _NotRate;
                }
            }
        }

        //Property FalseReg returns 0 if the UseResult is set to false. 
        // Sets FalseReg 'base' to value.
        new public int FalseReg
        {
            // Returns 0 unless results are used and the false branch writes to a register. The
            // setter releases the stored base value, not this masked one.
            get
            {
                int result = 0;
                if (UseResult & this._falseState == TFState.Register)
                {
                    result = base.FalseReg;
                }
                return result;
            }
            set
            {
                RemoveFromRegisterThresholdList(base.FalseReg);
                base.FalseReg = value;
                AddToRegisterThresholdList(value);
                OnPropertyChanged("FalseReg");
                OnPropertyChanged("FalseRegisterPresenter");
            }
        }

        //Property FalseVal.
        // Sets FalseVal 'base' to value.
        new public double FalseVal
        {
            get
            {
                return base.FalseVal;
            }
            set
            {
                // Validation may rewrite the stored value to the register's width. For example,
                // 3.9 for an integer result register is kept as 3.
                RemoveAllErrors();
                base.FalseVal = value;
                ValidateAllValues();
                OnPropertyChanged("FalseVal");
            }                                                   //End of setter method for property FalseVal.
        }                                                       //End of property FalseVal.

        //Property TrueReg returns 0 if the UseResult is set to false. 
        // Sets TrueReg 'base' to value.
        new public int TrueReg
        {
            get
            {
                int result = 0;
                // Returns 0 unless results are used and the true branch writes to a register.
                if (UseResult & this._trueState == TFState.Register) result = base.TrueReg;
                return result;
            }
            set
            {
                // Changing the true register also re-runs every value check and rebuilds the
                // errors.
                RemoveAllErrors();
                RemoveFromRegisterThresholdList(base.TrueReg);
                base.TrueReg = value;
                AddToRegisterThresholdList(value);
                ValidateAllValues();
                OnPropertyChanged("TrueReg");
                OnPropertyChanged("TrueRegisterPresenter");
            }
        }

        //Property TrueVal.
        // Sets TrueVal 'base' to value.
        new public double TrueVal
        {
            get
            {
                return base.TrueVal;
            }
            set
            {
                RemoveAllErrors();
                base.TrueVal = value;
                ValidateAllValues();
                OnPropertyChanged("TrueVal");
            }                                                   //End of setter method for property TrueVal.
        }                                                       //End of property TrueVal.

        //Property OnTimeReg.
        // Sets OnTimeReg 'base' to value.
        new public int OnTimeReg
        {
            get
            {
                return base.OnTimeReg;
            }
            set
            {
                RemoveFromRegisterThresholdList(base.OnTimeReg);
                base.OnTimeReg = value;
                AddToRegisterThresholdList(value);
                OnPropertyChanged("OnTimeReg");                 //Notify the UI that the value from this property has changed.
                OnPropertyChanged("OnTimeRegisterPresenter");
            }
        }                                                   //End of property OnTimeReg.

        //Property ResultReg returns 0 if the UseResult is set to false. 
        // Sets ResultReg 'base' to value.
        new public int ResultReg
        {
            get
            {
                // Returns 0 while UseResult is off. The stored register is kept in the base class.
                int result = base.ResultReg;
                if (UseResult == false) result = 0;
                return result;
            }
            set
            {
                RemoveFromRegisterThresholdList(base.ResultReg);
                base.ResultReg = value;

                // While the false case is unused, including whenever UseResult is off, the false
                // register follows the result register so both branches write to the same place.
                if (UseFalseCase == false) FalseReg = value;

                AddToRegisterThresholdList(value);
                OnPropertyChanged("ResultReg");
                OnPropertyChanged("ResultRegisterPresenter");
            }
        }

        /// <summary>
        /// The getter rebuilds the recipient bits of _email from the checkboxes on every read. A
        /// checked recipient sets its bit and an unchecked one clears it. NotifyOnTrue and
        /// NotifyOnFalse are both set if any recipient is checked and both cleared if none is.
        /// </summary>
        new public string Email
        {
            get
            {
                bool sendTo = false;
                foreach (EmailRecipientWithBool rec in EMailRecipientCollection)
                {
                    if (rec.SendTo)
                    {
                        _email = _email | rec.Recipient.RecipientValue;
                        sendTo = true;
                    }
                    else
                    {
                        _email = _email & ~rec.Recipient.RecipientValue;
                    }
                }

                foreach (SMSRecipientWithBool rec in SMSRecipientCollection)
                {
                    if (rec.SendTo)
                    {
                        _email = _email | rec.Recipient.RecipientValue;
                        sendTo = true;
                    }
                    else
                    {
                        _email = _email & ~rec.Recipient.RecipientValue;
                    }
                }
                EmailOnFalse = sendTo;
                EMailOnTrue = sendTo;
                return base.Email;
            }
            set
            {
                base.Email = value;
                // Marks every recipient whose bit is present in the new value. The lists are
                // materialized first so the flags can be set in a loop.
                IEnumerable<SMSRecipientWithBool> tempSMSbools = from x in this.SMSRecipientCollection
                                                                 where this._email.HasFlag(x.Recipient.RecipientValue)
                                                                 select x;

                IEnumerable<EmailRecipientWithBool> tempEmailbools = from x in this.EMailRecipientCollection
                                                                     where this._email.HasFlag(x.Recipient.RecipientValue)
                                                                     select x;

                List<SMSRecipientWithBool> sms = tempSMSbools.ToList();
                List<EmailRecipientWithBool> email = tempEmailbools.ToList();

                foreach (SMSRecipientWithBool rec in sms)
                {
                    rec.SendTo = true;
                }

                foreach (EmailRecipientWithBool rec in email)
                {
                    rec.SendTo = true;
                }
                // Either notify flag turns both on, and the two are always kept equal. For
                // example, a value carrying only NotifyOnTrue ends with both flags set.
                EmailOnFalse = (this._email.HasFlag(EmailOptions.NotifyOnFalse) || this._email.HasFlag(EmailOptions.NotifyOnTrue)) ? true : false;
                EMailOnTrue = EmailOnFalse;
            }
        }

        public bool VerboseEmailMessage
        {
            get
            {
                return this._logFile.HasFlag(LogValue.VerboseEmailQualifier);
            }
            set
            {
                if (value)
                {
                    this._logFile |= LogValue.VerboseEmailQualifier;
                }
                else
                {
                    // Clears only the verbose bit and leaves the other log flags as they were.
                    this._logFile &= (LogValue)~(uint) LogValue.VerboseEmailQualifier;
                }
                OnPropertyChanged("VerboseEmailMessage");
            }
        }

        //Property CondVal.
        // Sets CondVal 'base' to value.
        new public double CondVal
        {
            get
            {
                return base.CondVal;
            }
            set
            {
                RemoveAllErrors();
                base.CondVal = value;
                ValidateAllValues();
                OnPropertyChanged("CondVal");
            }                                                   //End of setter method for property CondVal.
        }                                                       //End of property CondVal.

        //Property CondReg.
        // Sets CondReg 'base' to value.
        new public int CondReg
        {
            get
            {
                int result = 0;
                // Returns 0 when the test compares against a value rather than a register.
                if (_condState == CondState.Register) result = base.CondReg;
                return result;
            }
            set
            {
                RemoveAllErrors();
                RemoveFromRegisterThresholdList(base.CondReg);
                base.CondReg = value;
                AddToRegisterThresholdList(value);
                ValidateAllValues();
                OnPropertyChanged("CondReg");
                OnPropertyChanged("CondRegisterPresenter");
            }
        }
        #endregion

        #region Mostly Thresh Implementation
        new public string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                OnPropertyChanged("Name");

            }
        }

        new public string LogFile
        {
            get
            {
                return base.LogFile;
            }
            set
            {
                base.LogFile = value;

                // The four flag properties all read _logFile, so each needs a notification when it
                // is replaced.
                OnPropertyChanged("SaveToEventLog");
                OnPropertyChanged("SaveToCloud");
                OnPropertyChanged("PushWhenActive");
                OnPropertyChanged("ZeroDestAfterTrigger");

            }
        }


        new public TimeSpan OnTimeSpan
        {
            get
            {
                return base.OnTimeSpan;
            }
            set
            {
                base.OnTimeSpan = value;
                OnPropertyChanged("OnTimeSpan");
            }
        }
        new public TimeSpan OffTimeSpan
        {
            get
            {
                return base.OffTimeSpan;
            }
            set
            {
                base.OffTimeSpan = value;
                OnPropertyChanged("OffTimeSpan");
            }
        }

        //Property UseResult.
        //Just keeps track of whether or not the menu has the check box enabled for using the result register compared against the test register.
        public bool UseResult
        {
            get
            {
                return _UseResult;
            }
            set
            {                
                // When turning on, the field is assigned first because the ResultReg getter returns
                // 0 while UseResult is false. Adding ResultReg below needs the stored register.
                // When turning off, the registers in use are compared before and after clearing it.
                if (value)
                {
                    _UseResult = value;
                    AddToRegisterThresholdList(ResultReg);

                    if (_trueState == TFState.Register)
                    {
                        AddToRegisterThresholdList(base.TrueReg);
                        OnPropertyChanged("TrueRegisterPresenter");
                    }
                    if (_UseFalseCase && _falseState == TFState.Register)
                    {
                        AddToRegisterThresholdList(base.FalseReg);
                        OnPropertyChanged("FalseRegisterPresenter");
                    }
                    else if (_UseFalseCase == false) 
                    { 
                        // With no separate false case, the false branch is forced to write to the
                        // result register. The field is set directly, so FixCopy and the
                        // FalseState notifications do not run here.
                        _falseState = TFState.Register; 
                        FalseReg = ResultReg;
                    }

                }
                else
                {
                    // The result, true and false slots read 0 once the field is cleared. A register
                    // they held is released unless a slot that stays active still holds it; the
                    // false slot often holds the result register too, so the count of one that
                    // RemoveFromRegisterThresholdList needs can't be used here.
                    int[] regsBefore = RegsInUse;
                    _UseResult = value;
                    foreach (int reg in regsBefore.Where(x => x != 0 && !RegsInUse.Contains(x)).Distinct())
                    {
                        if (RegFile.LocalRegSet.ContainsKey(reg))
                            RegFile.LocalRegSet[reg].UsedInThresholds.Remove(this);
                        if (RegFile.VirtualRegisters.ContainsKey(reg))
                            RegFile.VirtualRegisters[reg].UsedInThresholds.Remove(this);
                    }
                    OnPropertyChanged("TrueRegisterPresenter");
                    OnPropertyChanged("FalseRegisterPresenter");
                }
                OnPropertyChanged("UseResult");
                OnPropertyChanged("ResultReg");
                OnPropertyChanged("ResultRegisterPresenter");
                
                // The UseFalseCase getter depends on UseResult, so its value changes with this
                // property.
                OnPropertyChanged("UseFalseCase");
            }
        }

        //Property UseFalseCase.
        //Sets and determines whether a user is using the "else" clause of the Threshold test. This is how Thresholds determine what register output data should go to if the test is false.
        public bool UseFalseCase
        {
            // Reads false whenever UseResult is off. The stored choice is kept, so it comes back
            // when UseResult is turned on again.
            get
            {
                bool result = false;
                if (UseResult)
                {
                    result = _UseFalseCase;
                }
                return result;
            }
            set
            {
                // Register tracking uses the stored false register and runs before _UseFalseCase
                // changes.
                if (_falseState == TFState.Register)
                {
                    if (value)
                    {
                        AddToRegisterThresholdList(base.FalseReg);
                    }
                    else
                    {
                        RemoveFromRegisterThresholdList(base.FalseReg);
                    }
                }                

                // Turning the false case off while results are used links the false branch back to
                // the result register. This goes through the FalseState setter, so FixCopy and the
                // register lists are updated.
                if (value == false && UseResult)
                {
                    FalseState = TFState.Register;
                    FalseReg = ResultReg;
                }
                _UseFalseCase = value;
                OnPropertyChanged("UseFalseCase");
            }
        }

        public List<EmailRecipientWithBool> EMailRecipientCollection { get; set; }
        public List<SMSRecipientWithBool> SMSRecipientCollection { get; set; }


        #region Derived
        //Property SaveToEventLog derived from its corresponding LogFile value.
        // Sets LogFile to the bit mask 'LogValue.SaveToEventLog'.
        // Gets the bit mask 'LogValue.SaveToEventLog' in LogFile.
        public bool SaveToEventLog
        {
            get
            {
                return _logFile.HasFlag(LogValue.SaveToEventLog);
            }                                                   //End of getter method for SaveToEventLog
            set
            {
                if (value == true)
                {
                    _logFile |= LogValue.SaveToEventLog;
                }
                else
                {
                    _logFile &= ~LogValue.SaveToEventLog;
                }
                OnPropertyChanged("SaveToEventLog");
            }                                                   //End of setter method for SaveToEventLog
        }

        //Property SaveToCloud derived from its corresponding LogFile value.
        // Sets LogFile to the bit mask 'LogValue.SaveToCloud'.
        // Gets the bit mask 'LogValue.SaveToCloud' in LogFile.
        public bool SaveToCloud
        {
            get
            {
                return _logFile.HasFlag(LogValue.SaveToCloud);
            }                                                   //End of getter method for SaveToCloud
            set
            {
                if (value == true)
                {
                    _logFile |= LogValue.SaveToCloud;
                }
                else
                {
                    _logFile &= ~LogValue.SaveToCloud;
                }
                OnPropertyChanged("SaveToCloud");
            }                                                   //End of setter method for SaveToCloud
        }

        //Property PushWhenActive derived from its corresponding LogFile value.
        // Sets LogFile to the bit mask 'LogValue.PushWhenActive'.
        // Gets the bit mask 'LogValue.PushWhenActive' in LogFile.
        public bool PushWhenActive
        {
            get
            {
                return _logFile.HasFlag(LogValue.PushWhenActive);
            }                                                   //End of getter method for PushWhenActive
            set
            {
                if (value == true)
                {
                    // Turning push on also sets MQTTPublishOnTrue. Turning it off clears both
                    // flags and ZeroDestAfterTrigger, so zero-after-trigger is never left on
                    // without push.
                    _logFile |= LogValue.PushWhenActive;
                    _logFile |= LogValue.MQTTPublishOnTrue;
                }
                else
                {
                    _logFile &= ~LogValue.PushWhenActive;
                    _logFile &= ~LogValue.MQTTPublishOnTrue;
                    ZeroDestAfterTrigger = false;
                }
                OnPropertyChanged("PushWhenActive");
            }                                                   //End of setter method for PushWhenActive
        }

        //Property ZeroDestAfterTrigger derived from its corresponding LogFile value.
        // Sets LogFile to the bit mask 'LogValue.AfterTriggerZeroDest'.
        // Gets the bit mask 'LogValue.AfterTriggerZeroDest' in LogFile.
        public bool ZeroDestAfterTrigger
        {
            get
            {
                return _logFile.HasFlag(LogValue.AfterTriggerZeroDest);
            }                                                   //End of getter method for ZeroDestAfterTrigger
            set
            {
                if (value == true)
                {
                    _logFile |= LogValue.AfterTriggerZeroDest;
                }
                else
                {
                    _logFile &= ~LogValue.AfterTriggerZeroDest;
                }
                OnPropertyChanged("ZeroDestAfterTrigger");
            }                                                   //End of setter method for ZeroDestAfterTrigger
        }
        

        //Property EMailOnTrue derived from its corresponding column in Email.
        // Sets Email to the bit mask EmailOptions.NotifyOnTrue .
        // Gets the bit mask EmailOptions.NotifyOnTrue  in Email.
        private bool EMailOnTrue
        {
            // Private. It is changed only through Email, which keeps it equal to EmailOnFalse.
            get
            {
                return _email.HasFlag(EmailOptions.NotifyOnTrue);
            }                                                   //End of getter method for EMailOnTrue.
            set
            {
                if (value == true)
                {
                    _email |= EmailOptions.NotifyOnTrue;
                }
                else
                {
                    _email &= ~EmailOptions.NotifyOnTrue;
                }
            }                                                   // End of setter method for EMailOnTrue.
        }

        //EmailOnFalse derived from its corresponding column in Email.
        // Sets Email to the bit mask EmailOptions.NotifyOnFalse.
        // Gets the bit mask EmailOptions.NotifyOnFalse in Email.
        private bool EmailOnFalse
        {
            get
            {
                return _email.HasFlag(EmailOptions.NotifyOnFalse);
            }                                                   //End of getter method for EmailOnFalse.
            set
            {
                if (value == true)
                {
                    _email |= EmailOptions.NotifyOnFalse;
                }
                else
                {
                    _email &= ~EmailOptions.NotifyOnFalse;
                }
            }                                                   //End of setter method for EmailOnFalse.
        }     
        
        /// <summary>
        /// Static and shared by every presenter, so it raises the static change event.
        /// </summary>
        public static bool SupportsLogging
        {
            get
            { return _supportsLogging; }
            set
            {
                _supportsLogging = value;
                OnStaticPropertyChanged("SupportsLogging");
            }
        }
        public static bool SupportsNotifications
        {
            get
            { return _supportsNotifications; }
            set
            {
                _supportsNotifications = value;
                OnStaticPropertyChanged("SupportsNotifications");
            }
        }
        #endregion
        #endregion

        #region changes 4/30/18

        public static ObservableCollection<EMailRecipient> EmailRecipients { get; set; }
        public static ObservableCollection<SMSRecipient> SMSRecipients { get; set; }

        //This is for XAML exclusive use. Unfortunately I have to use names such as this to get the compiler to do what I want.
        public new ThresholdOperations CurrentOperation
        {
            get
            {
                return this._test; //will give back the ThresholdsOperations enum such as ThresholdsOperations.eq
            }
            set
            {
                this._test = value;                          //This is the only place applicable
                OnPropertyChanged("CurrentOperation");
                OnPropertyChanged("Test");
                OnPropertyChanged("NotTest");
            }
        }
        //#######################################################################################################################
        //#######################################################################################################################

        //This is for XAML exclusive use. Unfortunately I have to use names such as this to get the compiler to do what I want.
        public new CondState TestCondition
        {
            get
            {
                return _condState;
            }
            set
            {
                // Removal runs before _condState changes, because the CondReg getter returns 0
                // unless the state is Register. After the change, RegsInUse would no longer see
                // the register. Adding needs no such guard because it ignores duplicates.
                if (value == CondState.Value && _condState == CondState.Register)
                {
                    RemoveFromRegisterThresholdList(base.CondReg);
                }

                _condState = value;

                if (value == CondState.Register)
                {
                    AddToRegisterThresholdList(base.CondReg);
                    OnPropertyChanged("CondReg");
                    OnPropertyChanged("CondRegisterPresenter");
                }
                OnPropertyChanged("TestCondition");
            }
        }
        //#######################################################################################################################
        //#######################################################################################################################

        //This is for XAML exclusive use. Unfortunately I have to use names such as this to get the compiler to do what I want.
        public new TFState TrueState
        {
            get
            {
                return _trueState;
            }
            set
            {
                // remove
                switch (this._trueState)
                {
                    case TFState.Register:
                        RemoveFromRegisterThresholdList(base.TrueReg);
                        break;
                    case TFState.Value:
                        break;
                    case TFState.Copy:
                        break;
                }

                // Called with the new state while _trueState still holds the old one. FixCopy
                // reads only the new state and _copy.
                FixCopy(value, true);                                   // keep the copy field in step

                _trueState = value;

                switch (value)
                {
                    case TFState.Register:
                        AddToRegisterThresholdList(base.TrueReg);
                        break;
                    case TFState.Value:
                        break;
                    case TFState.Copy:
                        break;
                }

                OnPropertyChanged("TrueState");
                OnPropertyChanged("TrueReg");
                OnPropertyChanged("TrueVal");
                OnPropertyChanged("TrueRegisterPresenter");

            }
        }
        //#######################################################################################################################
        //#######################################################################################################################


        //This is for XAML exclusive use. Unfortunately I have to use names such as this to get the compiler to do what I want.
        public new TFState FalseState
        {
            get
            {
                return _falseState;
            }
            set
            {
                //remove
                switch (this._falseState)
                {
                    case TFState.Register:
                        RemoveFromRegisterThresholdList(base.FalseReg);
                        break;
                    case TFState.Value:
                        break;
                    case TFState.Copy:
                        break;
                }

                FixCopy(value, false);          // keep the copy field in step

                _falseState = value;

                switch (value)
                {
                    case TFState.Register:
                        AddToRegisterThresholdList(base.FalseReg);
                        break;
                    case TFState.Value:
                        break;
                    case TFState.Copy:
                        break;
                }
                
                OnPropertyChanged("FalseState");
                OnPropertyChanged("FalseReg");
                OnPropertyChanged("FalseVal");
                OnPropertyChanged("FalseRegisterPresenter");

            }
        }


        #region ThresholdPresentor Implementation 
        /// <summary>
        /// HasErrors is true if there are any validation rules failed. 
        /// </summary>
        public bool HasErrors
        {
            // Reads base.InUse, not the presenter's InUse, which is itself defined as !HasErrors.
            // ValidateAllValues adds errors and rewrites the stored values, so reading HasErrors
            // or InUse can change state.
            get
            { return !base.InUse || !ValidateAllValues(); }
        }

        /// <summary>
        /// InUse reports back that this threshold has actually been setup. This seems obvious but comes into play as many DXMConfig classes access the DataStore while ignoring unconfigured value.
        /// </summary>
        public bool InUse
        {
            get { return !HasErrors; }
        }

        /// <summary>
        /// returns an array of int register values for all the ones in use. used for enumerating the total number.
        /// </summary>
        
        protected int[] RegsInUse
        {
            // Built from the presenter getters, which return 0 for inactive slots. A register held
            // only by an unused slot therefore does not count, and zeros are ignored by the
            // removal check. A register used by two slots appears twice.
            get
            {
                return new int[] { TestReg, CondReg, OnTimeReg, ResultReg, TrueReg, FalseReg };
            }
        }

        /// <summary>
        /// Due to the tree like structure of the threshold presenters and the configuration choices being made some choices need
        /// to take care of themselves. This is once of those choice. If the threshold's false register equals the TestRegister there is no reason
        /// to actually have the check box checked for UseFalseCase. So we remove the checkbox by setting UseFalseCase to false.
        /// </summary>
        /// <returns>returns true if the UseFalseCase check box was unchecked.</returns>
        public bool UpdateFalseCase()
        {
            // Assigns the field directly, so no register lists change and the false register is
            // not relinked.
            if (UseResult && FalseReg == TestReg && FalseState == TFState.Register)
            {
                _UseFalseCase = false;
                OnPropertyChanged("UseFalseCase");
                return true;
            }

            return false;
        }
        #region Validation
        private bool ValidateAllValues()                            // based on TF selections, validate the validatable
        { 
            bool goodValues = true;

            if (_condState == CondState.Value)
            {
                // This is the first check, so goodValues is still true and ValidateCondValue
                // always runs.
                goodValues = goodValues && ValidateCondValue();   // test value OK?
            }

            // ValidateResultValue stays on the left of && so that both the true and false checks
            // always run and each records its own error, even after an earlier check has failed.
            if (TrueState == TFState.Value)                       // True case value
            { 
                goodValues = ValidateResultValue(true) && goodValues;
            }

            if (FalseState == TFState.Value)                       // False case value
            {
                goodValues = ValidateResultValue(false) && goodValues;
            }

            return goodValues;
        }

        public bool ValidateCondValue()
        { 
            bool goodValues = true;
            uint testRes = new uint();
            ushort testResI = new ushort();

            if (RegFile.InRange(TestReg) == RegisterFile.RegisterGroup.Integer ||
                RegFile.InRange(TestReg) == RegisterFile.RegisterGroup.Integer2 ||
                RegFile.InRange(TestReg, false, true) == RegisterFile.RegisterGroup.Virtual)
            {
                // Integer, Integer2 and virtual test registers accept 0 to 4294967295. The cast
                // and round trip truncate fractions before storing, so 12.7 is saved as 12. A
                // negative value fails the range check before any cast.
                if ((this.CondVal < 0) || (this.CondVal > 4294967295) || (!uint.TryParse(((uint)CondVal).ToString(), NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out testRes)))
                {
                    AddError("CondVal", ValueOutOfRange);
                    goodValues = false;
                }
                else
                {
                    _condVal = testRes;
                }
            }
            else if (RegFile.InRange(TestReg) == RegisterFile.RegisterGroup.Float)
            {
                if ((this.CondVal < float.MinValue) || (this.CondVal > float.MaxValue))      // no tryparse for floats?
                {
                    AddError("CondVal", ValueOutOfRange);
                    goodValues = false;
                }
                else
                {
                    _condVal = Convert.ToSingle(_condVal);
                }
            }
            else if (RegFile.InRange(TestReg) == RegisterFile.RegisterGroup.IOLink)
            {
                // IOLink test registers accept 0 to 65535, and fractions are truncated the same
                // way. For example, 70000 fails here but would pass for an integer register.
                if ((this.CondVal < 0) || (this.CondVal > 65535) || (!ushort.TryParse(((ushort)CondVal).ToString(), NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out testResI)))
                {
                    AddError("CondVal", ValueOutOfRange);
                    goodValues = false;
                }
                else
                {
                    _condVal = testResI;
                }
            }
            else
            { goodValues = false; }

            return goodValues;
        }

        private bool ValidateResultValue(bool TFValue)                  // validate the TF selections for value types, true and false
        {
            bool goodValues = true;
            uint testRes = new uint();
            ushort testResI = new ushort();

            double value = TFValue ? this.TrueVal : this.FalseVal;

            // A result register missing from the local table skips all checks and counts as valid.
            if (RegFile.LocalRegSet != null && RegFile.LocalRegSet.ContainsKey(base.ResultReg))
            {
                if (!RegFile.LocalRegSet[base.ResultReg].IsFloat)
                {
                    // The width of a non-float result value depends on the test register's group,
                    // not the result register's. IOLink gives 16 bits and anything else gives 32
                    // bits.
                    if (RegFile.InRange(TestReg) != RegisterFile.RegisterGroup.IOLink)
                    {
                        if ((value < 0) || (value > 4294967295) || (!uint.TryParse(((uint)value).ToString(), NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out testRes)))
                        {
                            goodValues = false;
                        }
                        else
                        {
                            if (TFValue) _trueVal = testRes;
                            else _falseVal = testRes;
                        }
                    }
                    else
                    {
                        if ((value < 0) || (value > 65535) || (!ushort.TryParse(((ushort)value).ToString(), NumberStyles.Integer, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out testResI)))
                        {
                            goodValues = false;
                        }
                        else
                        {
                            if (TFValue) _trueVal = testResI;
                            else _falseVal = testResI;
                        }
                    }
                }
                else
                {
                    if ((value < float.MinValue) || (this.TrueVal > float.MaxValue))
                    {
                        goodValues = false;
                    }
                    else
                    {
                        if (TFValue) _trueVal = Convert.ToSingle(_trueVal);
                        else _falseVal = Convert.ToSingle(_falseVal);
                    }
                }
                // Reports one error on whichever field, TrueVal or FalseVal, was being checked.
                if (!goodValues)
                {
                    if (TFValue) AddError("TrueVal", ValueOutOfRange);
                    else AddError("FalseVal", ValueOutOfRange);
                }
            }
            return goodValues;
        }

        /// <summary>
        /// Clears only the out-of-range messages on these three fields. Setters call this first and
        /// then ValidateAllValues, so the errors are rebuilt from the current values on every
        /// change.
        /// </summary>
        private void RemoveAllErrors()                      // remove any and every validation error referencing the value checks, normal cleanup function over on validation.
        {
            RemoveError("CondVal", ValueOutOfRange);
            RemoveError("TrueVal", ValueOutOfRange);
            RemoveError("FalseVal", ValueOutOfRange);
        }

        #endregion
        #region Copy handling 
        /// <summary>
        /// _copy records which branches use Copy: none, True, False or both. For example, with the
        /// false branch already on Copy, setting the true branch to Copy gives both. Moving the
        /// true branch off Copy while both are set leaves False. A "from" value of true means the
        /// true branch is changing.
        /// </summary>
        protected void FixCopy(TFState newState, bool from)                                   // keep the copy field in step with the TF selections
        {
            if (from)				// from true field
            {
                if (newState == TFState.Copy)                   // new TF option is copy, need to know which one for copy field value
                {
                    if (_copy == ThreshCopy.False)
                        _copy = ThreshCopy.both;
                    else if (_copy == ThreshCopy.none)
                        _copy = ThreshCopy.True;
                    else
                        _copy = ThreshCopy.True;
                }
                else if ((newState == TFState.Register) || (newState == TFState.Value))
                {
                    if (_copy == ThreshCopy.True)
                        _copy = ThreshCopy.none;
                    else if (_copy == ThreshCopy.both)
                        _copy = ThreshCopy.False;
                }
            }
            else                    // from false field
            {
                if (newState == TFState.Copy)                   
                {
                    if (_copy == ThreshCopy.True)
                        _copy = ThreshCopy.both;
                    else if (_copy == ThreshCopy.none)
                        _copy = ThreshCopy.False;
                    else
                        _copy = ThreshCopy.False;
                }
                else if ((newState == TFState.Register) || (newState == TFState.Value))
                {
                    if (_copy == ThreshCopy.False)
                        _copy = ThreshCopy.none;
                    else if (_copy == ThreshCopy.both)
                        _copy = ThreshCopy.True;
                }
            }
            return;
        }
        #endregion Copy handling

        /// <summary>
        /// This method is  a helper for what register this threshold is actively using. this helps ensure that several registers cannot be selected at once if they are the only one specfied by not used.
        /// </summary>
        /// <param name="currentReg">the current register being questioned</param>
        protected void RemoveFromRegisterThresholdList(int currentReg)
        {
            // Removes this threshold from the register's UsedInThresholds only when the register
            // occurs exactly once among the non-zero entries of RegsInUse. A register that another
            // slot still holds stays listed. For example, with TestReg 3 and ResultReg 3 active,
            // moving TestReg away finds two 3s, so register 3 keeps this threshold. Callers must
            // call this while the slot being released still holds the old register, or the count
            // will not see it. Register 0 is never removed.
            if (RegsInUse.Count<int>(x => x == currentReg && x != 0) == 1)
            {
                if (RegFile.LocalRegSet.ContainsKey(currentReg))
                {
                    if (RegFile.LocalRegSet[currentReg].UsedInThresholds.Contains(this))
                    {
                        RegFile.LocalRegSet[currentReg].UsedInThresholds.Remove(this);
                    }
                }
                if (RegFile.VirtualRegisters.ContainsKey(currentReg))
                {
                    if (RegFile.VirtualRegisters[currentReg].UsedInThresholds.Contains(this))
                    {
                        RegFile.VirtualRegisters[currentReg].UsedInThresholds.Remove(this);
                    }
                }
            }
        }

        ///  Helper function for the propertyChanged statements regarding which threshold registers are affected by a change. Used to calculate dirty registers when doing low level Threshold guts -- deviating from the above function
        protected void AddToRegisterThresholdList(int changedReg)
        {
            // Adds this threshold to each table that holds the register. The Contains check keeps
            // one entry per threshold, and a register absent from both tables is ignored.
            if (RegFile.LocalRegSet.ContainsKey(changedReg))
            {
                if (!RegFile.LocalRegSet[changedReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[changedReg].UsedInThresholds.Add(this);
                }
            }
            if (RegFile.VirtualRegisters.ContainsKey(changedReg))
            {
                if (!RegFile.VirtualRegisters[changedReg].UsedInThresholds.Contains(this))
                {
                    RegFile.VirtualRegisters[changedReg].UsedInThresholds.Add(this);
                }
            }
        }

        /// <summary>
        /// To be called on the creation of the threshold whence the register table becomes valid. Checks to make sure the register table contains the register specified
        /// and if the register table is valid and contains this - fix it
        /// </summary>
        public void PopulateRegisterUsageLists()
        {
            // Reads through the masked getters, so true, false and result registers are listed
            // only when active. The condition and test registers try the local table first and the
            // virtual table otherwise. The remaining registers use only the local table.
            if (RegFile.LocalRegSet != null)
            {
                if (_trueState == TFState.Register && RegFile.LocalRegSet.ContainsKey(this.TrueReg) && !RegFile.LocalRegSet[this.TrueReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.TrueReg].UsedInThresholds.Add(this);
                }
                if (_falseState == TFState.Register && RegFile.LocalRegSet.ContainsKey(this.FalseReg) && !RegFile.LocalRegSet[this.FalseReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.FalseReg].UsedInThresholds.Add(this);
                }
                if (_condState == CondState.Register)
                {
                    if (RegFile.LocalRegSet.ContainsKey(this.CondReg) && !RegFile.LocalRegSet[this.CondReg].UsedInThresholds.Contains(this))
                    {
                        RegFile.LocalRegSet[this.CondReg].UsedInThresholds.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(this.CondReg) && !RegFile.VirtualRegisters[this.CondReg].UsedInThresholds.Contains(this))
                    {
                        RegFile.VirtualRegisters[this.CondReg].UsedInThresholds.Add(this);
                    }
                }
                if (RegFile.LocalRegSet.ContainsKey(this.OnTimeReg) && !RegFile.LocalRegSet[this.OnTimeReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.OnTimeReg].UsedInThresholds.Add(this);
                }
                if (RegFile.LocalRegSet.ContainsKey(this.ResultReg) && !RegFile.LocalRegSet[this.ResultReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.ResultReg].UsedInThresholds.Add(this);
                }
                if (RegFile.LocalRegSet.ContainsKey(this.TestReg) && !RegFile.LocalRegSet[this.TestReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.TestReg].UsedInThresholds.Add(this);
                }
                else if (RegFile.VirtualRegisters.ContainsKey(this.TestReg) && !RegFile.VirtualRegisters[this.TestReg].UsedInThresholds.Contains(this))
                {
                    RegFile.VirtualRegisters[this.TestReg].UsedInThresholds.Add(this);
                }
            }
        }

        /// <summary>
        /// To be called on the loss of register validity and during deconstruction
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            // Mirrors PopulateRegisterUsageLists, removing instead of adding. It uses the same
            // masked getters.
            if (RegFile.LocalRegSet != null)
            {
                if (_trueState == TFState.Register && RegFile.LocalRegSet.ContainsKey(this.TrueReg) && RegFile.LocalRegSet[this.TrueReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.TrueReg].UsedInThresholds.Remove(this);
                }
                if (_falseState == TFState.Register && RegFile.LocalRegSet.ContainsKey(this.FalseReg) && RegFile.LocalRegSet[this.FalseReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.FalseReg].UsedInThresholds.Remove(this);
                }
                if (_condState == CondState.Register)
                {
                    if (RegFile.LocalRegSet.ContainsKey(this.CondReg) && RegFile.LocalRegSet[this.CondReg].UsedInThresholds.Contains(this))
                    {
                        RegFile.LocalRegSet[this.CondReg].UsedInThresholds.Remove(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(this.CondReg) && RegFile.VirtualRegisters[this.CondReg].UsedInThresholds.Contains(this))
                    {
                        RegFile.VirtualRegisters[this.CondReg].UsedInThresholds.Remove(this);
                    }
                }
                if (RegFile.LocalRegSet.ContainsKey(this.OnTimeReg) && RegFile.LocalRegSet[this.OnTimeReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.OnTimeReg].UsedInThresholds.Remove(this);
                }
                if (RegFile.LocalRegSet.ContainsKey(this.ResultReg) && RegFile.LocalRegSet[this.ResultReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.ResultReg].UsedInThresholds.Remove(this);
                }
                if (RegFile.LocalRegSet.ContainsKey(this.TestReg) && RegFile.LocalRegSet[this.TestReg].UsedInThresholds.Contains(this))
                {
                    RegFile.LocalRegSet[this.TestReg].UsedInThresholds.Remove(this);
                }
                else if (RegFile.VirtualRegisters.ContainsKey(this.TestReg) && RegFile.VirtualRegisters[this.TestReg].UsedInThresholds.Contains(this))
                {
                    RegFile.VirtualRegisters[this.TestReg].UsedInThresholds.Remove(this);
                }
            }
        }

        #region Presenters
        /// <summary>
        /// Every presenter falls back to NullRegister so bindings always get an object. The on-time
        /// and result registers look only in the local table.
        /// </summary>
        public LocalRegisterPresenter OnTimeRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(this.OnTimeReg))
                {
                    return RegFile.LocalRegSet[this.OnTimeReg];
                }
                else
                {
                    return RegisterFile.NullRegister;
                }
            }
        }

        public LocalRegisterPresenter ResultRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(this.ResultReg))
                {
                    return RegFile.LocalRegSet[this.ResultReg];
                }
                else
                {
                    return RegisterFile.NullRegister;
                }
            }
        }

        public LocalRegisterPresenter TestRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(this.TestReg))
                {
                    return RegFile.LocalRegSet[this.TestReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(this.TestReg))
                {
                    return RegFile.VirtualRegisters[this.TestReg];
                }
                else
                {
                    return RegisterFile.NullRegister;
                }
            }
        }

        public LocalRegisterPresenter TrueRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(this.TrueReg))
                {
                    return RegFile.LocalRegSet[this.TrueReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(this.TrueReg))
                {
                    return RegFile.VirtualRegisters[this.TrueReg];
                }
                else
                {
                    return RegisterFile.NullRegister;
                }
            }
        }

        public LocalRegisterPresenter FalseRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(this.FalseReg))
                {
                    return RegFile.LocalRegSet[this.FalseReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(this.FalseReg))
                {
                    return RegFile.VirtualRegisters[this.FalseReg];
                }
                else
                {
                    return RegisterFile.NullRegister;
                }
            }
        }

        public LocalRegisterPresenter CondRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(this.CondReg))
                {
                    return RegFile.LocalRegSet[this.CondReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(this.CondReg))
                {
                    return RegFile.VirtualRegisters[this.CondReg];
                }
                else
                {
                    return RegisterFile.NullRegister;
                }
            }
        }

       
     
        #endregion
        #endregion
        #endregion

        #region Helper SMSEmailRecipient classes
        /// <summary>
        /// Pairs a shared recipient with this threshold's checkbox. SendTo raises a change so
        /// checkboxes refresh when the Email setter ticks them.
        /// </summary>
        public class EmailRecipientWithBool : INotifyPropertyChanged
        {
            private bool _SendTo = false;
            public EMailRecipient Recipient { get; private set; }

            public bool SendTo
            {
                get
                {
                    return _SendTo;
                }
                set
                {
                    _SendTo = value;
                    OnPropertyChanged("SendTo");
                }
            }

            public EmailRecipientWithBool(EMailRecipient recip)
            {
                Recipient = recip;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public class SMSRecipientWithBool : INotifyPropertyChanged
        {
            private bool _SendTo = false;
            public SMSRecipient Recipient { get; private set; }

            public bool SendTo
            {
                get
                {
                    return _SendTo;
                }
                set
                {
                    _SendTo = value;
                    OnPropertyChanged("SendTo");
                }
            }

            public SMSRecipientWithBool(SMSRecipient recip)
            {
                Recipient = recip;
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(string name)
            {
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }

}
