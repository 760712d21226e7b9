/*
 * Wraps a math rule for editing: it raises property change notifications, records validation
 * errors against FirstRegister, SecondRegister and ResultRegister, and keeps each affected
 * register presenter's UsedInCalculation list pointing at this rule. Every register or state
 * setter follows the same order: clear the errors, detach the rule from the registers it used,
 * store the value, then re-run the validators. Only when validation passes are
 * InputRegisterPresenters rebuilt by ManageInputRegisters and the rule re-attached by AntiCleanUp,
 * so an invalid rule stays detached until a later change makes it valid. InUse and HasErrors
 * repeat the register checks without recording errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace DXMXML
{
    public class CalculatePresenter : Calculate, IDXMConfigCleanUp, INotifyPropertyChanged, IFileChanged
    {
        /// <summary>
        /// Error texts; each is added and removed by its exact text under a property name, so
        /// RemoveAllErrors has to name every pairing the validators can add.
        /// </summary>
        private const string NEResult = "Register must be different from result register";
        private const string DiffResult = "Result must be different from input registers";
        private const string FirstGSecond = "First register must be less than or equal to second register";
        private const string SecondLFirst = "Second register must be greater than or equal to first register";
        private const string ResultInput = "Result register must be less than first register or greater than second register";
        private const string CrossingRegisterBoundaries = "Crossing register boundaries not allowed";
        /// <summary>
        /// Forwards subscriptions to the base event, so handlers added here receive the
        /// notifications that OnPropertyChanged raises in this class.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged { add => base.PropertyChanged += value; remove => base.PropertyChanged -= value; }
        public CalculatePresenter() : base()
        {
            // register presenters on the fly
            InputRegisterPresenters = new ObservableCollection<LocalRegisterPresenter>();

            // RegFile must already be assigned; with no local registers the rule starts with an
            // empty input list and is attached to nothing.
            if (RegFile.LocalRegSet.Keys.Count > 0)
            {
                // Builds the input list first, since ClearRegisterUsageLists and AntiCleanUp walk
                // it; the clear-then-add pair leaves the rule listed once on each input and on the
                // result register.
                ManageInputRegisters();
                ClearRegisterUsageLists();
                AntiCleanUp();
            }
        }
        public new string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Sets the operation directly as an enum, skipping the text parsing done by OpCode.
        /// </summary>
        public new Calculate.Operation OpCodeEnum
        {
            get { return _opcode; }
            set
            {
                _opcode = value;
                OnPropertyChanged("OpCodeEnum");
            }
        }
        public new Calculate.AndThrough RuleState
        {
            get { return _ruleState; }
            set
            {
                RemoveAllErrors();
                // Must run before _ruleState changes, because InputRegisterPresenters still holds
                // the registers chosen under the old state.
                ClearRegisterUsageLists(); // done on the old rule state, which is being reset...
                _ruleState = value;
                OnPropertyChanged("RuleState");

                // should run the risk of auto validating the state and the registers...
                if(RuleStateChangeIsValid(value)) 
                {
                    // Reached only if all three validators pass under the new state; otherwise the
                    // rule stays detached and the old input list stays in place.
                    ManageInputRegisters();
                    AntiCleanUp();
                }
            }
        }
        public new int ResultRegister
        {
            get { return base.ResultRegister; }
            set
            {
                RemoveAllErrors();
                // Detaching uses the current result register, so it has to come before the
                // assignment below; otherwise the old result register would keep this rule in its
                // usage list.
                ClearRegisterUsageLists();
                base.ResultRegister = value;
                if (RuleStateChangeIsValid(this.RuleState))
                {
                    ManageInputRegisters();
                    AntiCleanUp();
                    // Raised only on success, since the result register's presenter is attached by
                    // AntiCleanUp just above.
                    OnPropertyChanged("ResultRegisterPresenter");
                }

                OnPropertyChanged("ResultRegister");
            }
        }
        public LocalRegisterPresenter ResultRegisterPresenter
        {
            // Null when RegFile has no presenter for the result register number.
            get { return RegFile.LocalRegSet.ContainsKey(this.ResultRegister) ? RegFile.LocalRegSet[this.ResultRegister] : null; }
        }
        public new int SecondRegister
        {
            // NextRegister and ThroughRegister read the same stored field; this picks the one that
            // the current state does not force to 0.
            get { return this.RuleState == AndThrough.Through ? this.ThroughRegister : this.NextRegister; }
            set
            {
                RemoveAllErrors();   // consider each error separately

                ClearRegisterUsageLists();    // clear out old
                if (this.RuleState == AndThrough.Through)
                    this.ThroughRegister = value;
                else
                    this.NextRegister = value;

                OnPropertyChanged("SecondRegister");

                // should run the risk of auto validating the state and the registers...
                if (RuleStateChangeIsValid(RuleState))
                {
                    ManageInputRegisters();
                    AntiCleanUp();
                }
            }
        }
        public new int FirstRegister
        {
            get { return base.FirstRegister; }
            set
            {
                RemoveAllErrors();//fixes issue if previous error was dealt with by this change
                ClearRegisterUsageLists();
                // The base setter turns invalid numbers into 1, and validation then runs on that
                // stored value.
                base.FirstRegister = value;
                OnPropertyChanged("FirstRegister");

                // should run the risk of auto validating the state and the registers...
                if (RuleStateChangeIsValid(RuleState))
                {
                    ManageInputRegisters();
                    AntiCleanUp();
                }
            }
        }
        public ObservableCollection<LocalRegisterPresenter> InputRegisterPresenters { get; set; }

        /// <summary>
        /// Validates a first register under ruleState, recording or clearing each error as it goes.
        /// It may never equal the result. In Through state it must not exceed the second register,
        /// the result must lie outside the span, and both ends must be in the same register group.
        /// For example, first 3, second 7, result 5 fails because 3 &lt;= 5 &lt;= 7.
        /// </summary>
        private bool FirstRegisterIsValid(int theValue, AndThrough ruleState)
        {
            bool result = true;
            if (theValue == this.ResultRegister)
            {
                this.AddError("FirstRegister", NEResult, false);
                result = false;
            }
            else
                this.RemoveError("FirstRegister", NEResult);

            if (ruleState == AndThrough.Through)
            {
                if (theValue > SecondRegister)
                {
                    this.AddError("FirstRegister", FirstGSecond, false);
                    result = false;
                }
                else
                {
                    this.RemoveError("FirstRegister", FirstGSecond);
                    if (theValue <= ResultRegister && ResultRegister <= SecondRegister)
                    {
                        this.AddError("ResultRegister", ResultInput, false);
                        result = false;
                    }
                    else
                        this.RemoveError("ResultRegister", ResultInput);
                }
                // A boundary crossing is recorded as an error but does not change the returned
                // result.
                if (RegFile.InRange(theValue) != RegFile.InRange(SecondRegister))
                {
                    this.AddError("FirstRegister", CrossingRegisterBoundaries, false);
                }
                else
                    this.RemoveError("FirstRegister", CrossingRegisterBoundaries);

            }
            return result;
        }
        /// <summary>
        /// Mirror of FirstRegisterIsValid for the second register, checking the span from its upper
        /// end.
        /// </summary>
        private bool SecondRegisterIsValid(int theValue, AndThrough state)
        {
            bool result = true;
            if (theValue == ResultRegister)
            {
                this.AddError("SecondRegister", NEResult, false);
                result = false;
            }
            else
                this.RemoveError("SecondRegister", NEResult);
            if (state == AndThrough.Through)
            {
                if (theValue < FirstRegister)
                {
                    this.AddError("SecondRegister", SecondLFirst, false);
                    result = false;
                }
                else
                {
                    this.RemoveError("SecondRegister", SecondLFirst);
                    if (FirstRegister <= ResultRegister && ResultRegister <= theValue)
                    {
                        this.AddError("ResultRegister", ResultInput, false);
                        result = false;
                    }
                    else
                        this.RemoveError("ResultRegister", ResultInput);
                }
                if (RegFile.InRange(theValue) != RegFile.InRange(FirstRegister))
                {
                    this.AddError("SecondRegister", CrossingRegisterBoundaries, false);
                }
                else
                    this.RemoveError("SecondRegister", CrossingRegisterBoundaries);
            }
            return result;
        }
        /// <summary>
        /// In And state the result may not equal either input. In Through state it must lie below
        /// the first register or above the second, so first 2, second 4 rejects results 2, 3 and 4.
        /// </summary>
        private bool ResultRegisterIsValid(int theValue, AndThrough state)
        {
            bool result = true;
            switch (state)
            {
                case AndThrough.And:
                    if (theValue == FirstRegister || theValue == SecondRegister)
                    {
                        this.AddError("ResultRegister", DiffResult, false);
                        result = false;
                    }
                    else
                        this.RemoveError("ResultRegister", DiffResult);
                    break;
                case AndThrough.Through:
                    if (FirstRegister <= theValue && theValue <= SecondRegister)
                    {
                        this.AddError("ResultRegister", ResultInput, false);
                        result = false;
                    }
                    else
                        this.RemoveError("ResultRegister", ResultInput);
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// The &amp;&amp; chain stops at the first failing validator, so later validators neither
        /// add nor clear their errors; the setters call RemoveAllErrors beforehand, so those
        /// validators leave no old errors behind.
        /// </summary>
        private bool RuleStateChangeIsValid(AndThrough theValue)
        {
            return (FirstRegisterIsValid(FirstRegister, theValue) && SecondRegisterIsValid(SecondRegister, theValue)
                 && ResultRegisterIsValid(ResultRegister, theValue));
        }
        /// <summary>
        /// Clears every error the three validators can add, so each check after a change starts
        /// from an empty error set.
        /// </summary>
        private void RemoveAllErrors()
        {
            this.RemoveError("FirstRegister", NEResult);
            this.RemoveError("FirstRegister", CrossingRegisterBoundaries);
            this.RemoveError("SecondRegister", NEResult);
            this.RemoveError("ResultRegister", ResultInput);
            this.RemoveError("SecondRegister", CrossingRegisterBoundaries);
            this.RemoveError("FirstRegister", FirstGSecond);
            this.RemoveError("ResultRegister", ResultInput);
            this.RemoveError("SecondRegister", SecondLFirst);
            this.RemoveError("ResultRegister", DiffResult);
        }
        /// <summary>
        /// Takes this rule out of the usage list of every current input presenter and of the result
        /// register's presenter; it reads the current values, so it has to run before they change.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            foreach (LocalRegisterPresenter reg in this.InputRegisterPresenters)
            {
                if (reg.UsedInCalculation.Contains(this))
                    reg.UsedInCalculation.Remove(this);
            }
            if (RegFile.LocalRegSet.ContainsKey(ResultRegister) && RegFile.LocalRegSet[ResultRegister].UsedInCalculation.Contains(this))
                RegFile.LocalRegSet[ResultRegister].UsedInCalculation.Remove(this);
        }
        /// <summary>
        /// Inverse of ClearRegisterUsageLists: adds this rule to each input presenter and to the
        /// result presenter, skipping any that already list it so no duplicates appear.
        /// </summary>
        public void AntiCleanUp()
        {
            // add operator back in case it was removed.
            foreach (LocalRegisterPresenter reg in this.InputRegisterPresenters)
            {
                if (!reg.UsedInCalculation.Contains(this))
                    reg.UsedInCalculation.Add(this);
            }

            if (RegFile.LocalRegSet.ContainsKey(ResultRegister) && !RegFile.LocalRegSet[ResultRegister].UsedInCalculation.Contains(this))
                RegFile.LocalRegSet[ResultRegister].UsedInCalculation.Add(this);
        }

        /// <summary>
        /// Rebuilds InputRegisterPresenters from RegFile. In Through state it takes every local
        /// register whose ID lies from the first to the second register inclusive; in And state it
        /// takes just those two when they exist. For example, first 3, second 5 gives registers 3,
        /// 4 and 5 in Through state but only 3 and 5 in And state.
        /// </summary>
        public void ManageInputRegisters()
        {
            var presenters = new List<LocalRegisterPresenter>();

            if (this.RuleState == AndThrough.Through)
            {
                var intoMeByThruPresenters = from reg in RegFile.LocalRegSet.Values
                                             where (reg.ID >= FirstRegister) && (reg.ID <= SecondRegister)
                                             select reg;

                presenters.AddRange(intoMeByThruPresenters.ToList<LocalRegisterPresenter>());
            }
            else
            {
                if (RegFile.LocalRegSet.ContainsKey(FirstRegister))
                    presenters.Add(RegFile.LocalRegSet[FirstRegister]);
                if (RegFile.LocalRegSet.ContainsKey(SecondRegister))  // different than RegFile.LocalRegSet[SecondRegister], so can't tighten with && 
                    presenters.Add(RegFile.LocalRegSet[SecondRegister]);
            }

            // Matching up calculate collection

            int count = InputRegisterPresenters.Count();
            // Duplicates are dropped, so And with first equal to second yields one entry, and
            // entries are ordered by ID.
            foreach (LocalRegisterPresenter reg in presenters.Distinct().OrderBy(x => x.ID))
            {
                InputRegisterPresenters.Add(reg);
            }


            // New entries were appended after the old ones, so removing the old count from the
            // front leaves only the new entries in the same ObservableCollection instance, which
            // raises a change notification for each add and remove.
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    InputRegisterPresenters.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Replaces the base result, which only tests that the inputs are in range, with the
        /// register rules the validators enforce, without recording any error. In Through state,
        /// first 2, second 6, result 8 passes when 2 and 6 share a register group, while result 4
        /// fails.
        /// </summary>
        public new bool InUse
        {
            get
            {
                bool result = base.InUse; //this is valid if the internal RegFile.InRange(_first, false, true) != Invalid...
                //if we do all the new error checking, we can say its not in use if the Reg is equal to the result...
                if (this.RuleState == Calculate.AndThrough.And)
                {
                    // For example, first 1, second 2, result 2 is not in use.
                    result = FirstRegister != ResultRegister && SecondRegister != ResultRegister;
                }
                //if we do all the new error checking, we can say its not in use if the result falls between the other two, or the other two fall around it...
                else if (this.RuleState == Calculate.AndThrough.Through)
                {
                    //if its in between the other two, its not valid...
                    result = FirstRegister <= SecondRegister && ((FirstRegister > ResultRegister) || (ResultRegister > SecondRegister));
                    // also the first two regs can't go over the boundary, but resultreg can
                    result = result && RegFile.InRange(FirstRegister) == RegFile.InRange(SecondRegister);
                }
                return result;
            }
        }

        /// <summary>
        /// True whenever InUse is false, so it follows InUse's rules rather than the recorded
        /// errors.
        /// </summary>
        public bool HasErrors
        {
            get { return !InUse; }
        }
    }
}
