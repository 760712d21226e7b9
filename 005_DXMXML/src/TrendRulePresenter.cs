/*
 * Wraps a trend rule for editing: each register-number property (track, filter, min, max, average,
 * switch) is hidden by a setter that checks the number, records validation errors, moves this rule
 * from the old register's UsedInTrendRules list in RegFile to the new one's, and raises change
 * notifications. Matching ...RegisterPresenter getters resolve the same numbers back to register
 * objects, falling back to RegisterFile.NullRegister. Two checks drive the errors:
 * ValidateRegisters (no two roles share a register, 0 exempt except for Track) and
 * ValidDataRecording (at least one of min, max, average and filter is non-zero).
 * RemoveAllIdentityErrors re-runs both after every register change, and ClearRegisterUsageLists
 * undoes list membership before a rule is dropped.
 */
using DXMXML;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    /// <summary>
    /// Hides the base register, name, period and reset members with `new` so every write through
    /// this type adds a notification and, for registers, validation and usage-list bookkeeping;
    /// writes made through a TrendRule-typed reference bypass all of that.
    /// </summary>
    public class TrendRulePresenter : TrendRule, IDXMConfigCleanUp, INotifyPropertyChanged, IFileChanged
    {
        /// <summary>
        /// A null, empty or whitespace name keeps whatever name the base already holds.
        /// </summary>
        public TrendRulePresenter(string name = "")
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                base.Name = name;
            }
            // Each self-assignment goes through the presenter setter, so the stored numbers are
            // revalidated and this rule is added to the UsedInTrendRules list of every register it
            // already names; the setter removes then re-adds, and the Contains check keeps one
            // entry. Track is assigned first, so its check sees the other fields as the base left
            // them.
            Track = base.Track;
            FilterReg = base.FilterReg;
            Min = base.Min;
            Avg = base.Avg;
            Max = base.Max;
        }

        /// <summary>
        /// A call with no arguments binds here rather than to the optional-parameter constructor,
        /// because C# prefers the overload that needs no default values filled in.
        /// </summary>
        public TrendRulePresenter()
        {
            // Same registration pass as the named constructor, in the same order; SwitchReg is not
            // re-assigned in either constructor, so this rule is not added to its switch
            // register's list here.
            Track = base.Track;
            FilterReg = base.FilterReg;
            Min = base.Min;
            Avg = base.Avg;
            Max = base.Max;
        }

        /// <summary>
        /// Looks in the local register set first and only then in the virtual registers, so a
        /// number present in both resolves to the local one; a number in neither gives
        /// RegisterFile.NullRegister rather than null.
        /// </summary>
        public LocalRegisterPresenter TrackRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(Track))
                {
                    return RegFile.LocalRegSet[Track];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(Track))
                {
                    return RegFile.VirtualRegisters[Track];
                }
                return RegisterFile.NullRegister;
            }
        }

        /// <summary>
        /// Filter, min, max and average roles resolve only against local registers, matching their
        /// setters, which accept nothing outside LocalRegSet except 0.
        /// </summary>
        public LocalRegisterPresenter FilterRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(FilterReg))
                {
                    return RegFile.LocalRegSet[FilterReg];
                }
                return RegisterFile.NullRegister;
            }
        }

        public LocalRegisterPresenter MinRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(Min))
                {
                    return RegFile.LocalRegSet[Min];
                }
                return RegisterFile.NullRegister;
            }
        }

        public LocalRegisterPresenter MaxRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(Max))
                {
                    return RegFile.LocalRegSet[Max];
                }
                return RegisterFile.NullRegister;
            }
        }

        public LocalRegisterPresenter AverageRegisterPresenter
        {
            get
            {
                if (RegFile.LocalRegSet.ContainsKey(Avg))
                {
                    return RegFile.LocalRegSet[Avg];
                }
                return RegisterFile.NullRegister;
            }
        }

        /// <summary>
        /// Same local-then-virtual order as TrackRegisterPresenter, since the switch setter also
        /// accepts virtual registers.
        /// </summary>
        public LocalRegisterPresenter SwitchRegRegisterPresenter
        {
            get
            {
                LocalRegisterPresenter result = RegisterFile.NullRegister;
                if (RegFile.LocalRegSet.ContainsKey(SwitchReg))
                {
                    result = RegFile.LocalRegSet[SwitchReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(SwitchReg))
                {
                    result = RegFile.VirtualRegisters[SwitchReg];
                }
                return result;
            }
        }

        public new string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Typed view of Reset; setting it goes through the Reset property below, so two
        /// notifications fire, one from Reset's setter and one here.
        /// </summary>
        public ResetEnum EnumReset
        {
            get => (ResetEnum)Reset;
            set
            {
                Reset = (int)value;
                OnPropertyChanged();
            }
        }

        public new Filter FilterEnum
        {
            get => base.FilterEnum;
            set
            {
                base.FilterEnum = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A value that is neither 0 nor accepted by RegFile.InRange is ignored with no
        /// notification. An accepted value is stored even when it clashes with another role; the
        /// clash only adds an error.
        /// </summary>
        public new int SwitchReg
        {
            get => base.SwitchReg;
            set
            {
                if (value == 0 || RegFile.InRange(value, false, true) != RegisterFile.RegisterGroup.None)
                {
                    // Runs before base.SwitchReg changes, so the new value is compared with the
                    // other five roles and the field's own old value plays no part.
                    if (!ValidateRegisters(value, RegToValidate.Switch))
                    {
                        AddError(nameof(SwitchReg), SwitchMustBeDifferent, false);
                    }

                    // remove me from the previous switch list
                    if (RegFile.LocalRegSet.ContainsKey(base.SwitchReg))
                    {
                        RegFile.LocalRegSet[base.SwitchReg].UsedInTrendRules.Remove(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(base.SwitchReg))
                    {
                        RegFile.VirtualRegisters[base.SwitchReg].UsedInTrendRules.Remove(this);
                    }

                    base.SwitchReg = value;
                    // add myself to the new switch list
                    if (RegFile.LocalRegSet.ContainsKey(base.SwitchReg) && !RegFile.LocalRegSet[base.SwitchReg].UsedInTrendRules.Contains(this))
                    {
                        RegFile.LocalRegSet[base.SwitchReg].UsedInTrendRules.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(base.SwitchReg) && !RegFile.VirtualRegisters[base.SwitchReg].UsedInTrendRules.Contains(this))
                    {
                        RegFile.VirtualRegisters[base.SwitchReg].UsedInTrendRules.Add(this);
                    }

                    // Rechecks every role, because changing this register can resolve a clash
                    // reported on another field, e.g. Track 5 and Min 5 flag Min, and moving Track
                    // to 7 clears Min's error here.
                    RemoveAllIdentityErrors();
                    OnPropertyChanged();
                    // Also announces the resolved register object so bindings to
                    // SwitchRegRegisterPresenter refresh with the number.
                    OnPropertyChanged(nameof(SwitchRegRegisterPresenter));
                }
            }
        }

        /// <summary>
        /// Unlike the other register setters, 0 gets no special pass: the value must be accepted by
        /// RegFile.InRange, and ValidateRegisters gives Track no zero exemption, so Track 0 clashes
        /// with any other role that is also 0.
        /// </summary>
        public new int Track
        {
            get { return base.Track; }

            set
            {
                if (RegFile.InRange(value) != RegisterFile.RegisterGroup.None)
                {
                    if (!ValidateRegisters(value, RegToValidate.Track))
                    {
                        AddError(nameof(Track), TrackMustBeDifferent, false);
                    }

                    // remove me from the previous track list
                    if (RegFile.LocalRegSet.ContainsKey(Track))
                    {
                        RegFile.LocalRegSet[Track].UsedInTrendRules.Remove(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(Track))
                    {
                        RegFile.VirtualRegisters[Track].UsedInTrendRules.Remove(this);
                    }

                    base.Track = value;
                    // add myself to the new track list
                    if (RegFile.LocalRegSet.ContainsKey(Track) && !RegFile.LocalRegSet[Track].UsedInTrendRules.Contains(this))
                    {
                        RegFile.LocalRegSet[Track].UsedInTrendRules.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(Track) && !RegFile.VirtualRegisters[Track].UsedInTrendRules.Contains(this))
                    {
                        RegFile.VirtualRegisters[Track].UsedInTrendRules.Add(this);
                    }

                    RemoveAllIdentityErrors();
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(TrackRegisterPresenter));
                }
            }
        }

        /// <summary>
        /// Accepts 0 or a local register number; anything else is ignored without a notification.
        /// </summary>
        public new int FilterReg
        {
            get { return base.FilterReg; }
            set
            {
                if (value == 0 || RegFile.LocalRegSet.ContainsKey(value))
                {
                    // The at-least-one-quantity check comes first, and the distinct-register check
                    // only runs when it passes, so at most one of the two errors is added per
                    // assignment.
                    if (ValidDataRecording(value, RegToValidate.Filter))
                    {
                        if (!ValidateRegisters(value, RegToValidate.Filter))
                        {
                            // Errors here are advisory: the value is still stored and linked
                            // below.
                            AddError(nameof(FilterReg), FilterMustBeDifferent, false);
                        }
                    }
                    else
                    {
                        AddError(nameof(FilterReg), MustTrackAtLeastOneQuantity, false);
                    }

                    // remove me from the previous Filter list
                    if (RegFile.LocalRegSet.ContainsKey(FilterReg))
                    {
                        RegFile.LocalRegSet[FilterReg].UsedInTrendRules.Remove(this);
                    }

                    base.FilterReg = value;

                    // add myself to the new Filter list
                    if (RegFile.LocalRegSet.ContainsKey(FilterReg) && !RegFile.LocalRegSet[FilterReg].UsedInTrendRules.Contains(this))
                    {
                        RegFile.LocalRegSet[FilterReg].UsedInTrendRules.Add(this);
                    }

                    RemoveAllIdentityErrors();
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(FilterRegisterPresenter));
                }
            }
        }

        /// <summary>
        /// Same flow as FilterReg: 0 or a local register is accepted, the value is stored even when
        /// an error is added, and the min register's usage list is updated around the store.
        /// </summary>
        public new int Min
        {
            get { return base.Min; }
            set
            {
                if (value == 0 || RegFile.LocalRegSet.ContainsKey(value))
                {
                    // With the new value put in Min's place, e.g. Min 0 while Max, Avg and
                    // FilterReg are all 0 fails and adds MustTrackAtLeastOneQuantity.
                    if (ValidDataRecording(value, RegToValidate.Min))
                    {
                        if (!ValidateRegisters(value, RegToValidate.Min))
                        {
                            AddError(nameof(Min), MinMustBeDifferent, false);
                        }
                    }
                    else
                    {
                        AddError(nameof(Min), MustTrackAtLeastOneQuantity, false);
                    }

                    // remove me from the previous min list
                    if (RegFile.LocalRegSet.ContainsKey(Min))
                    {
                        RegFile.LocalRegSet[Min].UsedInTrendRules.Remove(this);
                    }

                    base.Min = value;

                    // add myself to the new min list
                    if (RegFile.LocalRegSet.ContainsKey(Min) && !RegFile.LocalRegSet[Min].UsedInTrendRules.Contains(this))
                    {
                        RegFile.LocalRegSet[Min].UsedInTrendRules.Add(this);
                    }

                    RemoveAllIdentityErrors();
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(MinRegisterPresenter));
                }
            }
        }

        /// <summary>
        /// Same flow as Min and Max, for the average register.
        /// </summary>
        public new int Avg
        {
            get { return base.Avg; }
            set
            {
                if (value == 0 || RegFile.LocalRegSet.ContainsKey(value))
                {
                    if (ValidDataRecording(value, RegToValidate.Avg))
                    {
                        if (!ValidateRegisters(value, RegToValidate.Avg))
                        {
                            AddError(nameof(Avg), AvgMustBeDifferent, false);
                        }
                    }
                    else
                    {
                        AddError(nameof(Avg), MustTrackAtLeastOneQuantity, false);
                    }

                    // remove me from the previous avg list
                    if (RegFile.LocalRegSet.ContainsKey(Avg))
                    {
                        RegFile.LocalRegSet[Avg].UsedInTrendRules.Remove(this);
                    }

                    base.Avg = value;

                    // add myself to the new avg list
                    if (RegFile.LocalRegSet.ContainsKey(Avg) && !RegFile.LocalRegSet[Avg].UsedInTrendRules.Contains(this))
                    {
                        RegFile.LocalRegSet[Avg].UsedInTrendRules.Add(this);
                    }

                    RemoveAllIdentityErrors();
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(AverageRegisterPresenter));
                }
            }
        }

        /// <summary>
        /// Same flow as Min, for the maximum register.
        /// </summary>
        public new int Max
        {
            get { return base.Max; }
            set
            {
                if (value == 0 || RegFile.LocalRegSet.ContainsKey(value))
                {
                    if (ValidDataRecording(value, RegToValidate.Max))
                    {
                        if (!ValidateRegisters(value, RegToValidate.Max))
                        {
                            AddError(nameof(Max), MaxMustBeDifferent, false);
                        }
                    }
                    else
                    {
                        AddError(nameof(Max), MustTrackAtLeastOneQuantity, false);
                    }

                    // remove me from the previous Max list
                    if (RegFile.LocalRegSet.ContainsKey(Max))
                    {
                        RegFile.LocalRegSet[Max].UsedInTrendRules.Remove(this);
                    }

                    base.Max = value;

                    // add myself to the new Max list
                    if (RegFile.LocalRegSet.ContainsKey(Max) && !RegFile.LocalRegSet[Max].UsedInTrendRules.Contains(this))
                    {
                        RegFile.LocalRegSet[Max].UsedInTrendRules.Add(this);
                    }

                    RemoveAllIdentityErrors();
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(MaxRegisterPresenter));
                }
            }
        }

        /// <summary>
        /// Plain pass-through with a notification; no range check is made.
        /// </summary>
        public new int Slice
        {
            get => base.Slice;
            set
            {
                base.Slice = value;
                OnPropertyChanged();
            }
        }

        public new int Reset
        {
            get => base.Reset;
            set
            {
                base.Reset = value;
                OnPropertyChanged();
            }
        }

        public new string Period
        {
            get => base.Period;
            set
            {
                TimeSpan tempPeriod = new();
                // A string that doesn't parse with ApplicationOutputCulture leaves the period
                // unchanged, and a parsed value still has to pass the PeriodTimeSpan check. The
                // event below fires either way, so listeners re-read the stored value.
                if (TimeSpan.TryParse(value, DXMConfigUtilities.ApplicationOutputCulture.NumberFormat, out tempPeriod))
                {
                    PeriodTimeSpan = tempPeriod;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A TimeSpan's Hours, Minutes and Seconds already lie within ±23, ±59 and ±59, so the
        /// check only rejects negative components; Days and Milliseconds are not checked, so
        /// 1.02:00:00 (Hours 2) is accepted. A rejected value is dropped silently with no
        /// notification.
        /// </summary>
        public new TimeSpan PeriodTimeSpan
        {
            get => base.PeriodTimeSpan;
            set
            {
                if (value.Hours >= 0 && value.Hours <= 23 && value.Minutes >= 0 && value.Minutes <= 59 && value.Seconds >= 0 && value.Seconds <= 59)
                {
                    base.PeriodTimeSpan = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Comes from InUse alone, not from the errors recorded by AddError in the setters.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return !InUse;
            }
        }

        //prior to deletion call this where appropriate
        public void ClearRegisterUsageLists()
        {
            if (RegFile.LocalRegSet.ContainsKey(Track))
            {
                RegFile.LocalRegSet[Track].UsedInTrendRules.Remove(this);
            }
            else if (RegFile.VirtualRegisters.ContainsKey(Track))
            {
                RegFile.VirtualRegisters[Track].UsedInTrendRules.Remove(this);
            }
            // remove from filter reg lists
            if (RegFile.LocalRegSet.ContainsKey(FilterReg))
            {
                RegFile.LocalRegSet[FilterReg].UsedInTrendRules.Remove(this);
            }
            // remove from min reg lists
            if (RegFile.LocalRegSet.ContainsKey(Min))
            {
                RegFile.LocalRegSet[Min].UsedInTrendRules.Remove(this);
            }
            // remove from max reg lists
            if (RegFile.LocalRegSet.ContainsKey(Max))
            {
                RegFile.LocalRegSet[Max].UsedInTrendRules.Remove(this);
            }
            // remove from avg reg lists

            if (RegFile.LocalRegSet.ContainsKey(Avg))
            {
                RegFile.LocalRegSet[Avg].UsedInTrendRules.Remove(this);
            }

            // remove from switch reg
            if (RegFile.LocalRegSet.ContainsKey(SwitchReg))
            {
                RegFile.LocalRegSet[SwitchReg].UsedInTrendRules.Remove(this);
            }
            else if (RegFile.VirtualRegisters.ContainsKey(SwitchReg))
            {
                RegFile.VirtualRegisters[SwitchReg].UsedInTrendRules.Remove(this);
            }
        }

        /// <summary>
        /// Compares the candidate value with every role except the one named by theReg, whose field
        /// may still hold the old value. For every role but Track, 0 always passes because 0 means
        /// the role is unused. None returns false.
        /// </summary>
        private bool ValidateRegisters(int value, RegToValidate theReg)
        {
            bool result = false;
            switch (theReg)
            {
                case RegToValidate.Avg:
                    result = value == 0 || (value != Max && value != Min && value != Track && value != SwitchReg && value != FilterReg);
                    break;
                case RegToValidate.Track:
                    result = value != Max && value != Min && value != Avg && value != SwitchReg && value != FilterReg;
                    break;
                case RegToValidate.Filter:
                    result = value == 0 || (value != Max && value != Min && value != Avg && value != SwitchReg && value != Track);
                    break;
                case RegToValidate.Max:
                    result = value == 0 || (value != Min && value != Track && value != Avg && value != SwitchReg && value != FilterReg);
                    break;
                case RegToValidate.Min:
                    result = value == 0 || (value != Max && value != Track && value != Avg && value != SwitchReg && value != FilterReg);
                    break;
                case RegToValidate.Switch:
                    result = value == 0 || (value != Max && value != Track && value != Avg && value != Min && value != FilterReg);
                    break;
            }
            return result;
        }

        /// <summary>
        /// True when at least one of Min, Max, Avg and FilterReg is non-zero, with value standing
        /// in for the role being set, e.g. setting Avg to 0 while Min, Max and FilterReg are 0
        /// gives false. Track, Switch and None return false; no caller passes them.
        /// </summary>
        private bool ValidDataRecording(int value, RegToValidate theReg)
        {
            bool result = false;
            switch (theReg)
            {
                case RegToValidate.Avg:
                    result = Min != 0 || Max != 0 || value != 0 || FilterReg != 0;
                    break;
                case RegToValidate.Max:
                    result = Min != 0 || value != 0 || Avg != 0 || FilterReg != 0;
                    break;
                case RegToValidate.Min:
                    result = value != 0 || Max != 0 || Avg != 0 || FilterReg != 0;
                    break;
                case RegToValidate.Filter:
                    result = Min != 0 || Max != 0 || Avg != 0 || value != 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Only removes errors and never adds them; each check uses the currently stored numbers,
        /// so it must run after the setter has written its new value.
        /// </summary>
        private void RemoveAllIdentityErrors()
        {
            if (ValidateRegisters(Track, RegToValidate.Track))
            {
                RemoveError(nameof(Track), TrackMustBeDifferent);
            }
            if (ValidateRegisters(FilterReg, RegToValidate.Filter))
            {
                RemoveError(nameof(FilterReg), FilterMustBeDifferent);
            }
            if (ValidateRegisters(Min, RegToValidate.Min))
            {
                RemoveError(nameof(Min), MinMustBeDifferent);
            }
            if (ValidateRegisters(Max, RegToValidate.Max))
            {
                RemoveError(nameof(Max), MaxMustBeDifferent);
            }
            if (ValidateRegisters(Avg, RegToValidate.Avg))
            {
                RemoveError(nameof(Avg), AvgMustBeDifferent);
            }
            if (ValidateRegisters(SwitchReg, RegToValidate.Switch))
            {
                RemoveError(nameof(SwitchReg), SwitchMustBeDifferent);
            }
            // Passing each field's own stored value makes these four checks equal, so a single
            // non-zero quantity register clears the message on all four fields at once.
            if (ValidDataRecording(Min, RegToValidate.Min))
            {
                RemoveError(nameof(Min), MustTrackAtLeastOneQuantity);
            }
            if (ValidDataRecording(Max, RegToValidate.Max))
            {
                RemoveError(nameof(Max), MustTrackAtLeastOneQuantity);
            }
            if (ValidDataRecording(Avg, RegToValidate.Avg))
            {
                RemoveError(nameof(Avg), MustTrackAtLeastOneQuantity);
            }
            if (ValidDataRecording(FilterReg, RegToValidate.Filter))
            {
                RemoveError(nameof(FilterReg), MustTrackAtLeastOneQuantity);
            }
        }

        /// <summary>
        /// These texts double as the error keys passed to AddError and RemoveError, so the same
        /// string must be used for both calls on a field.
        /// </summary>
        private static readonly string TrackMustBeDifferent = "Register to track must be different from Filter, Min, Max, Switch, and Average.";
        private static readonly string FilterMustBeDifferent = "Register to filter must be different from Track, Min, Max, Switch, and Average.";
        private static readonly string MinMustBeDifferent = "Minimum value register must be different from Track, Filter, Max, Switch, and Average.";
        private static readonly string MaxMustBeDifferent = "Maximum value register must be different from Min, Track, Filter, Switch, and Average.";
        private static readonly string AvgMustBeDifferent = "Average register must be different from Min, Max, Switch, Filter, and Track.";
        private static readonly string SwitchMustBeDifferent = "Switch register must be different from Min, Max, Average, Filter, and Track.";
        private static readonly string MustTrackAtLeastOneQuantity = "Must track at least one value.";

        /// <summary>
        /// Selects which role a candidate value is checked for; None is matched by no case in
        /// either validation method.
        /// </summary>
        private enum RegToValidate
        {
            None,
            Track,
            Filter,
            Min,
            Max,
            Avg,
            Switch
        }
    }
}
