using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace DXMXML
{
    /// <summary>
    /// Threshold action rule: compares the test register with a value or a register and, on true or false, sets a
    /// register to a value, another register or a copy. The stored fields hold what the configuration file holds;
    /// ThresholdPresenter adds the bindings and register tracking.
    /// </summary>
    public class Threshold : NotifyDataErrorBase, IMinFirmwareVersion
    {
        public enum ThresholdOperations
        {
            [Description("equals")] eq,
            [Description("not equal to")] ne,
            [Description("greater than")] gt,
            [Description("greater than or equal to")] ge,
            [Description("less than")] lt,
            [Description("less than or equal to")] le,
            [Description("has changed by")] rate
        }

        /// <summary>What the test register is compared with.</summary>
        public enum CondState { Value, Register }

        /// <summary>What the result register receives in the true or false case.</summary>
        public enum TFState { Value, Register, Copy }

        /// <summary>Which of the true and false cases copy the test register.</summary>
        protected enum ThreshCopy { none, True, False, both }

        /// <summary>
        /// Notification bits: when to notify, and one bit for each e-mail and SMS recipient slot of the configuration.
        /// </summary>
        [Flags]
        public enum EmailOptions : uint
        {
            None = 0,
            [Description("Notify on true")] NotifyOnTrue = 0x0001,
            [Description("Notify on false")] NotifyOnFalse = 0x0002,
            [Description("E-mail recipient 1")] EMailRecipient1 = 0x0010,
            [Description("E-mail recipient 2")] EMailRecipient2 = 0x0020,
            [Description("E-mail recipient 3")] EMailRecipient3 = 0x0040,
            [Description("E-mail recipient 4")] EMailRecipient4 = 0x0080,
            [Description("E-mail recipient 5")] EMailRecipient5 = 0x0100,
            [Description("SMS recipient 1")] SMSRecipient1 = 0x1000,
            [Description("SMS recipient 2")] SMSRecipient2 = 0x2000,
            [Description("SMS recipient 3")] SMSRecipient3 = 0x4000,
            [Description("SMS recipient 4")] SMSRecipient4 = 0x8000,
            [Description("SMS recipient 5")] SMSRecipient5 = 0x10000
        }

        /// <summary>What the controller does with the rule's result besides setting the register.</summary>
        [Flags]
        public enum LogValue : uint
        {
            None = 0,
            SaveToEventLog = 0x01,
            SaveToCloud = 0x02,
            PushWhenActive = 0x04,
            MQTTPublishOnTrue = 0x08,
            AfterTriggerZeroDest = 0x10,
            VerboseEmailQualifier = 0x20
        }

        /// <summary>
        /// Shared by every instance; ActionRuleFile points it at the live register file.
        /// </summary>
        static public RegisterFile RegFile { get; internal set; }

        protected ThresholdOperations _test;
        protected EmailOptions _email;
        protected TFState _trueState;
        protected TFState _falseState;
        protected LogValue _logFile;
        protected CondState _condState;
        protected double _condVal;
        protected double _trueVal;
        protected double _falseVal;
        protected ThreshCopy _copy;

        private string _name;
        private float _hyst;
        private int _testReg;
        private int _condReg;
        private int _trueReg;
        private int _falseReg;
        private int _onTimeReg;
        private int _resultReg;
        private TimeSpan _onTimeSpan;
        private TimeSpan _offTimeSpan;

        public Threshold()
        {
            _name = "New threshold";
            _test = ThresholdOperations.eq;
            _testReg = 1;
            _resultReg = 2;
            _condState = CondState.Value;
            _trueState = TFState.Value;
            _falseState = TFState.Register;
            _trueVal = 1;
            _copy = ThreshCopy.none;
            _onTimeSpan = TimeSpan.Zero;
            _offTimeSpan = TimeSpan.Zero;
            Erep = string.Empty;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value == null)
                {
                    _name = string.Empty;
                    return;
                }
                if (!DXMConfigUtilities.LegalCharacters(value, DXMConfigUtilities.CharactersToCheck.Standard))
                    throw new Exception("Invalid characters in name.");

                byte[] bytes = DXMConfigUtilities.StringEncoding.GetBytes(value);
                _name = new string(DXMConfigUtilities.StringEncoding.GetString(bytes).Take(MainFile.MAX_NAME_LENGTH).ToArray());
            }
        }

        /// <summary>Hysteresis around the compared value.</summary>
        public float Hyst
        {
            get { return _hyst; }
            set { _hyst = value < 0 ? 0 : value; }
        }

        public int TestReg { get { return _testReg; } set { _testReg = value; } }
        public int CondReg { get { return _condReg; } set { _condReg = value; } }
        public int TrueReg { get { return _trueReg; } set { _trueReg = value; } }
        public int FalseReg { get { return _falseReg; } set { _falseReg = value; } }
        public int OnTimeReg { get { return _onTimeReg; } set { _onTimeReg = value; } }
        public int ResultReg { get { return _resultReg; } set { _resultReg = value; } }

        public double CondVal { get { return _condVal; } set { _condVal = value; } }
        public double TrueVal { get { return _trueVal; } set { _trueVal = value; } }
        public double FalseVal { get { return _falseVal; } set { _falseVal = value; } }

        /// <summary>Minimum time the condition must hold before the rule turns true, and false again.</summary>
        public TimeSpan OnTimeSpan { get { return _onTimeSpan; } set { _onTimeSpan = value < TimeSpan.Zero ? TimeSpan.Zero : value; } }
        public TimeSpan OffTimeSpan { get { return _offTimeSpan; } set { _offTimeSpan = value < TimeSpan.Zero ? TimeSpan.Zero : value; } }

        /// <summary>
        /// The comparison by its file name (eq, ne, gt, ge, lt, le, rate). Unknown text gives eq.
        /// </summary>
        public string Test
        {
            get { return _test.ToString(); }
            set
            {
                if (!Enum.TryParse(value, true, out ThresholdOperations op) || !Enum.IsDefined(typeof(ThresholdOperations), op))
                    op = ThresholdOperations.eq;
                _test = op;
            }
        }

        /// <summary>The notification bits as a decimal number. Unreadable text clears them.</summary>
        public string Email
        {
            get { return ((uint)_email).ToString(CultureInfo.InvariantCulture); }
            set { _email = uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint v) ? (EmailOptions)v : EmailOptions.None; }
        }

        /// <summary>The log and push bits as a decimal number. Unreadable text clears them.</summary>
        public string LogFile
        {
            get { return ((uint)_logFile).ToString(CultureInfo.InvariantCulture); }
            set { _logFile = uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint v) ? (LogValue)v : LogValue.None; }
        }

        /// <summary>The e-mail repeat setting, kept as the file gives it.</summary>
        public string Erep { get; set; }

        public ThresholdOperations CurrentOperation { get { return _test; } set { _test = value; } }
        public CondState TestCondition { get { return _condState; } set { _condState = value; } }
        public TFState TrueState { get { return _trueState; } set { _trueState = value; } }
        public TFState FalseState { get { return _falseState; } set { _falseState = value; } }

        /// <summary>
        /// The rule is set up when its test and result registers are registers of the current file.
        /// </summary>
        public bool InUse
        {
            get
            {
                return RegFile != null
                    && RegFile.InRange(_testReg, false, true) != RegisterFile.RegisterGroup.None
                    && RegFile.InRange(_resultReg, false, true) != RegisterFile.RegisterGroup.None;
            }
        }

        protected void AddError(string prop, string errorMessage)
        {
            AddError(prop, errorMessage, false);
        }

        public override bool AssignRegisterNumbersFromDataStores()
        {
            TestReg = DataStoreInStart?.LocalRegister?.ID ?? 1;
            ResultReg = DataStoreOutStart?.LocalRegister?.ID ?? 2;
            return true;
        }

        public override bool AssignDataStoresFromRegisterNumber(int regNum, DataStore dataStore)
        {
            if (TestReg == regNum) DataStoreInStart = dataStore;
            if (ResultReg == regNum) DataStoreOutStart = dataStore;
            return true;
        }

        #region IMinFirmwareVersion
        public Version MinFirmwareVersion
        {
            get { return new Version("1.0.0"); }
        }

        public FirmwareNotification.Reason SourceOfConcern
        {
            get { return FirmwareNotification.Reason.Value; }
        }

        public List<string> Verbiage
        {
            get { return new List<string>() { "Thresholds supported since 1.0" }; }
        }

        public List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility
        {
            get
            {
                var listReturn = new List<FirmwareNotification.DXMPrefix>();
                listReturn.AddRange((FirmwareNotification.DXMPrefix[])Enum.GetValues(typeof(FirmwareNotification.DXMPrefix)));
                return listReturn;
            }
        }
        #endregion IMinFirmwareVersion
    }
}
