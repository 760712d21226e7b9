/*
 * Pass-through view-model over a LogFile. Every property reads and writes the wrapped object
 * directly and raises PropertyChanged so that bound views refresh. Setters that affect other
 * values also announce those names; for example, a register number change announces its presenter.
 * FireAll announces everything at once. Nothing is cached, so the LogFile alone holds the state.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DXMXML;

namespace DXMTool
{
    /// <summary>
    /// Wraps a <see cref="LogFile"/> and raises change notifications for its settings.
    /// </summary>
    public class LogFileFix : INotifyPropertyChanged
    {
        /// <summary>
        /// Set once in the constructor. A null LogFile is accepted there, but any later property
        /// access then throws.
        /// </summary>
        private LogFile backing;

        public LogFileFix(LogFile logFile)
        {
            backing = logFile;
            OnPropertyChanged("LogFileName");
        }

        public int SendReg
        {
            get => backing.SendReg;
            set
            {
                // The presenter is only re-announced when the register number really changes. The
                // property itself is always announced, so a view re-reads the stored value even
                // when the same number is entered again.
                if (value != backing.SendReg)
                {
                    backing.SendReg = value;
                    OnPropertyChanged(nameof(SendRegisterPresenter));
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only and computed by the LogFile; it is refreshed through the SendReg setter and
        /// FireAll.
        /// </summary>
        public LocalRegisterPresenter SendRegisterPresenter => backing.SendRegisterPresenter;

        public int Reg
        {
            get => backing.Reg;
            set
            {
                // Same pattern as SendReg: ConditionalLoggingRegister is re-announced only on a
                // real change.
                if (value != backing.Reg)
                {
                    backing.Reg = value;
                    OnPropertyChanged(nameof(ConditionalLoggingRegister));
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Read-only and computed by the LogFile; it is refreshed through the Reg setter and
        /// FireAll.
        /// </summary>
        public LocalRegisterPresenter ConditionalLoggingRegister => backing.ConditionalLoggingRegister;

        /// <summary>
        /// No setter and no method here ever announces this name, so bindings read it once.
        /// </summary>
        public string DisplayName => backing.LogFileName;

        /// <summary>
        /// Plain setters like this one write through and announce the change even when the value is
        /// unchanged.
        /// </summary>
        public bool EnabledBool
        {
            get => backing.EnabledBool;
            set
            {
                backing.EnabledBool = value;
                OnPropertyChanged();
            }
        }

        public bool TimeStampBool
        {
            get => backing.TimeStampBool;
            set
            {
                backing.TimeStampBool = value;
                OnPropertyChanged();
            }
        }

        public bool RecordLogsInLocalTime
        {
            get => backing.RecordLogsInLocalTime;
            set
            {
                backing.RecordLogsInLocalTime = value;
                OnPropertyChanged();
                // Both time settings are announced, so a view bound to the other one re-reads
                // whatever the LogFile now reports for it.
                OnPropertyChanged(nameof(RecordLogsInUTCTime));
            }
        }

        public bool RecordLogsInUTCTime
        {
            get => backing.RecordLogsInUTCTime;
            set
            {
                backing.RecordLogsInUTCTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(RecordLogsInLocalTime));
            }
        }

        public string Prefix
        {
            get => backing.Prefix;
            set
            {
                backing.Prefix = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan LogRateTimeSpan
        {
            get => backing.LogRateTimeSpan;
            set
            {
                backing.LogRateTimeSpan = value;
                OnPropertyChanged();
            }
        }

        public bool LogHasRate
        {
            get => backing.LogHasRate;
            set
            {
                backing.LogHasRate = value;
                OnPropertyChanged();
            }
        }

        public LogFile.LogHeaderDescription HeaderStyleDescription
        {
            get => backing.HeaderStyleDescription;
            set
            {
                backing.HeaderStyleDescription = value;
                OnPropertyChanged();
            }
        }

        public bool SuppressScalingAndOffset
        {
            get => backing.SuppressScalingAndOffset;
            set
            {
                backing.SuppressScalingAndOffset = value;
                OnPropertyChanged();
            }
        }

        public int Digits
        {
            get => backing.Digits;
            set
            {
                backing.Digits = value;
                OnPropertyChanged();
            }
        }

        public LogFile.EmailConditions EmailTriggers
        {
            get => backing.EmailTriggers;
            set
            {
                backing.EmailTriggers = value;
                OnPropertyChanged();
                // HasEmailRegister, HasSize and HasEmail are read-only flags taken from the
                // LogFile. They are re-announced here so their bindings follow a new trigger set.
                OnPropertyChanged(nameof(HasEmailRegister));
                OnPropertyChanged(nameof(HasSize));
                OnPropertyChanged("HasDaily");
                OnPropertyChanged(nameof(HasEmail));
            }
        }

        /// <summary>
        /// Read-only; it is refreshed by EmailTriggers and FireAll.
        /// </summary>
        public bool HasEmailRegister => backing.HasEmailRegister;

        public bool HasSize => backing.HasSize;

        public bool HasEmail => backing.HasEmail;

        public int Size
        {
            get => backing.Size;
            set
            {
                backing.Size = value;
                OnPropertyChanged();
            }
        }

        public string EMail
        {
            get => backing.EMail;
            set
            {
                backing.EMail = value;
                OnPropertyChanged();
            }
        }

        public string Subject
        {
            get => backing.Subject;
            set
            {
                backing.Subject = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => backing.Message;
            set
            {
                backing.Message = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Announces every exposed property except DisplayName. This wrapper only announces changes
        /// made through its own setters, so call this after the wrapped LogFile was edited
        /// directly.
        /// </summary>
        public void FireAll()
        {
            OnPropertyChanged(nameof(SendReg));
            OnPropertyChanged(nameof(Reg));
            OnPropertyChanged(nameof(EnabledBool));
            OnPropertyChanged(nameof(TimeStampBool));
            OnPropertyChanged(nameof(RecordLogsInLocalTime));
            OnPropertyChanged(nameof(RecordLogsInUTCTime));
            OnPropertyChanged(nameof(Prefix));
            OnPropertyChanged(nameof(LogRateTimeSpan));
            OnPropertyChanged(nameof(LogHasRate));
            OnPropertyChanged(nameof(HeaderStyleDescription));
            OnPropertyChanged(nameof(SuppressScalingAndOffset));
            OnPropertyChanged(nameof(Digits));
            OnPropertyChanged(nameof(EmailTriggers));
            OnPropertyChanged(nameof(HasEmailRegister));
            OnPropertyChanged(nameof(HasSize));
            OnPropertyChanged(nameof(HasEmail));
            OnPropertyChanged(nameof(Size));
            OnPropertyChanged(nameof(EMail));
            OnPropertyChanged(nameof(Subject));
            OnPropertyChanged(nameof(Message));
            OnPropertyChanged(nameof(ConditionalLoggingRegister));
            OnPropertyChanged(nameof(SendRegisterPresenter));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument. With no subscribers, the null-conditional makes it a no-op.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
