using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace DXMXML
{
    /// <summary>
    /// Presenter class for Cascade
    /// Validates Cascade object
    /// </summary>
    public class CascadePresenter : Cascade, IDXMConfigCleanUp, INotifyPropertyChanged, IFileChanged
    {
        #region errors

        private const string SourceEDestReg = "Source register must be different from To register";
        private const string SourceEThruReg = "Source register must be different from Through register";
        private const string DestGTThru = "To register must be less than or equal to Through register";
        private const string ThruLTDest = "Through register must be greater than or equal to To register";
        private const string SourceInRange = "Copy register must be less than To register and greater then Through register";
        private const string SingleUse = "Register can only be a copy source for a single rule";
        private const string CrossingRegisterBounds = "Crossing register ranges is not allowed";

        #endregion

        /// <summary>
        /// This is shared by every presenter and used for the single-use check on virtual
        /// registers.
        /// </summary>
        public static ObservableCollection<CascadePresenter> MainCollection { get; set; }


        #region INotifyPropertyChanged Members

        public new event PropertyChangedEventHandler PropertyChanged { add => base.PropertyChanged += value; remove => base.PropertyChanged -= value; }

        #endregion

        /// <summary>
        /// The constructor for the cascade, i.e. code for when the cascade is created
        /// </summary>
        public CascadePresenter()
        {
            DestRegisterPresenters = new ObservableCollection<LocalRegisterPresenter>();
            ClearRegisterUsageLists();
            ManageDestinationRegisters();
            RegIDChanged(SourceReg, SourceReg);
            AddToRegRange();
            VerifySource(SourceReg);
        }

        #region Properties

        /// <summary>
        /// The name of the cascade to be displayed in the datagrid
        /// </summary>
        public String Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The chosen source register, displays the presenter of the chosen register 
        /// and the key needed to access the presenter in the local or virtual register file
        /// </summary>
        public LocalRegisterPresenter SourceRegisterPresenter
        {
            get
            {
                //Default to null register if the register doesn't exist
                LocalRegisterPresenter LRP = RegisterFile.NullRegister;

                //The Register file contains the local registers, and virtual registers, so we first attempt to find the register locally
                //If the register isn't found, we attempt to find the register in the virtual register collection
                //The default will be returned if the register can't be found in either Register collection
                if (RegFile.LocalRegSet.ContainsKey(SourceReg))
                {
                    LRP = RegFile.LocalRegSet[SourceReg];
                }
                else if (RegFile.VirtualRegisters.ContainsKey(SourceReg))
                {
                    LRP = RegFile.VirtualRegisters[SourceReg];
                }

                return LRP;                
            }
        }

        /// <summary>
        /// Handles change in the source reg
        /// </summary>
        public new int SourceReg
        {
            get { return base.SourceReg; }
            set
            {
                //Clear the register usage lists
                ClearRegisterUsageLists();

                // Clears all errors from SourceReg, DestReg and LastReg
                RemoveAllErrors();

                //Update the register crossing lists
                RegIDChanged(base.SourceReg, value);

                //Verify the source, if valid, verify the destination, verify the last
                bool valid = VerifySource(value) && VerifyDestReg(DestReg) && VerifyLastReg(LastReg);

                ManageDestinationRegisters();
                base.SourceReg = value;
                AddToRegRange();

                
                OnPropertyChanged("SourceReg");
                OnPropertyChanged("SourceRegisterPresenter");

            }
        }

        /// <summary>
        /// Handles change in the destination reg
        /// </summary>
        public new int DestReg
        {
            get { return base.DestReg; }
            set
            {
                //Remove the cascade from the register range lists
                ClearRegisterUsageLists();

                // Clears all errors from SourceReg, DestReg and LastReg
                RemoveAllErrors();

                //Attempt to verify the new value
                bool valid = VerifyDestReg(value);

                //Set the new value
                base.DestReg = value;

                //If the new value is valid, add the new destination register references to the collection
                if (valid && VerifySource(SourceReg) && VerifyLastReg(LastReg))
                {
                    ManageDestinationRegisters();

                    
                    
                    // The cascade was removed from its source list during clearing; it goes back
                    // only when all three checks pass.
                    if (RegFile.LocalRegSet.ContainsKey(SourceReg))
                    {
                        RegFile.LocalRegSet[SourceReg].UsedInCascade.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(SourceReg))
                    {
                        RegFile.VirtualRegisters[SourceReg].UsedInCascade.Add(this);
                    }

                    AddToRegRange();
                }

                OnPropertyChanged("DestReg");
                OnPropertyChanged("DestRegNames");
                // Assigning through the LastReg property reruns its full clear, verify and re-add
                // cycle, and is done only when DestReg passes LastReg; with DestReg 30 and
                // LastReg 25, LastReg becomes 30.
                if (base.DestReg > LastReg)
                {
                    LastReg = base.DestReg;
                }

                    
            }
        }

        /// <summary>
        /// Handles change in the last register
        /// </summary>
        public new int LastReg
        {
            get { return base.LastReg; }
            set
            {
                //Remove the cascade from the register range lists
                ClearRegisterUsageLists();

                // Clears all errors from SourceReg, DestReg and LastReg
                RemoveAllErrors();

                //Attempt to verify the new value
                bool valid = VerifyLastReg(value);

                //Set the new value
                base.LastReg = value;

                //If the new value is valid, add the cascade to the relevant register ranges
                if (valid && VerifySource(SourceReg) && VerifyDestReg(DestReg))
                {
                    ManageDestinationRegisters();
                    if (RegFile.LocalRegSet.ContainsKey(SourceReg))
                    {
                        RegFile.LocalRegSet[SourceReg].UsedInCascade.Add(this);
                    }
                    else if (RegFile.VirtualRegisters.ContainsKey(SourceReg))
                    {
                        RegFile.VirtualRegisters[SourceReg].UsedInCascade.Add(this);
                    }

                    AddToRegRange();
                }

                OnPropertyChanged("LastReg");
                OnPropertyChanged("DestRegNames");

                //If the new LastReg value is less than the DestReg value, change the DestReg value (and fix any associated errors)
                if (DestReg > base.LastReg)
                {
                    // Assigning through the DestReg property leaves LastReg alone, because DestReg
                    // then equals LastReg, so the recursion stops;
                    // with DestReg 10 and a new LastReg of 8, both end at 8.
                    DestReg = base.LastReg;
                }
            }
        }

        /// <summary>
        /// A collection of the presenters in the range of registers that the cascade writes to
        /// </summary>
        public ObservableCollection<LocalRegisterPresenter> DestRegisterPresenters { get; set; }

        /// <summary>
        /// If there are no detected errors, the cascade is in use
        /// </summary>
        public new bool InUse
        {
            get
            {
                // A cascade with any recorded error counts as not in use, which keeps it out of
                // destination usage lists.
                return (base.InUse && !HasErrors);
            }
        }

        /// <summary>
        /// Whether the cascade has any detected errors
        /// </summary>
        public bool HasErrors { get; private set; }

        #endregion

        #region Validation

        /// <summary>
        /// If the source register has changed, check if the single usage error needs to be fixed.
        /// </summary>
        public void ValidateAfterSourceChanged()
        {
            //Verify the source only if there is an error associated with single usage
            if (ErrorCollection.ContainsKey("SourceReg") && ErrorCollection["SourceReg"].Contains(SingleUse))
            {
                
                //Verify the source
                if (VerifySource(base.SourceReg))
                {
                    HasErrors = !(VerifyDestReg(DestReg) && VerifyLastReg(LastReg));
                    RemoveFromRegRange();
                    AddToRegRange();
                }
            }
        }

        /// <summary>
        /// Checks if the particular source value is valid
        /// </summary>
        /// <param name="theValue">The chosen source register</param>
        /// <returns>Whether the value is valid</returns>
        private bool VerifySource(int theValue)
        {
            // Both branches below assign this, so the initial value is never returned.
            bool valid = false;

            //If the specified source register is in the destination register range
            if (DestReg <= theValue && theValue <= LastReg)
            {
                AddError("SourceReg", SourceInRange, false);
                valid = false;
                HasErrors = true;
            }
            else
            {
                RemoveError("SourceReg", SourceInRange);
                valid = true;
            }

            //If the copy register is in the destination range, don't check the single usage
            if (valid)
            {
                LocalRegisterPresenter LRP = null;

                //Try to find the chosen source register in the register files
                if (RegFile.LocalRegSet.ContainsKey(theValue) && RegFile.LocalRegSet[theValue].UsedInCascade.Count() != 0)
                {
                    LRP = RegFile.LocalRegSet[theValue];
                }
                // This is not an else branch, so when both files hold a register with a non-empty
                // usage list, the virtual entry is the one checked.
                if (RegFile.VirtualRegisters.ContainsKey(theValue) && RegFile.VirtualRegisters[theValue].UsedInCascade.Count() != 0)
                {
                        LRP = RegFile.VirtualRegisters[theValue];
                }

                bool singleUsage = false;

                //If the chosen register is in virtual range, virtual file doesn't contain the register in the file, but main collection does, then there is an error
                if (RegFile.InRange(theValue, false, true) == RegisterFile.RegisterGroup.Virtual && LRP == null && MainCollection.Where(x => x.SourceReg == theValue && x != this).ToArray().Count() != 0)
                {
                    singleUsage = true;
                }

                //If the register exists in the file, the cascade usage list is more than 1 that isn't this instance, there is an error
                if (LRP != null && LRP.UsedInCascade.Where(x => x.SourceReg == theValue && x != this).ToArray().Count() != 0)
                {
                    singleUsage = true;
                }

                if (singleUsage)
                {
                    AddError("SourceReg", SingleUse, false);
                    valid = false;
                    HasErrors = true;
                }
                else
                {
                    RemoveError("SourceReg", SingleUse);
                    valid = true;
                }
            }

            return valid;

        }

        /// <summary>
        /// Checks if the DestReg value is valid
        /// </summary>
        /// <param name="theValue">The chosen DestReg</param>
        /// <returns>Wether the value is valid</returns>
        private bool VerifyDestReg(int theValue)
        {
            bool valid = true;

            //DestReg error
            if (theValue > LastReg)
            {
                AddError("DestReg", DestGTThru, false);
                valid = false;
                HasErrors = true;
            }
            else
            {
                RemoveError("DestReg", DestGTThru);
            }

            //Crossing registers error, only check for this error if the proposed value doesn't have other errors
            if (valid)
            {
                // Both ends must fall in the same register group; this is checked only when
                // DestReg does not exceed LastReg.
                if (RegFile.InRange(theValue, false, false) != RegFile.InRange(LastReg, false, false))
                {
                    AddError("DestReg", CrossingRegisterBounds, false);
                    valid = false;
                    HasErrors = true;
                }
                else
                {
                    RemoveError("DestReg", CrossingRegisterBounds);
                }
            }

            return valid;
        }

        /// <summary>
        /// Checks if the LastReg value is valid
        /// </summary>
        /// <param name="theValue">The chosen LastReg</param>
        /// <returns>Wether the value is valid</returns>
        private bool VerifyLastReg(int theValue)
        {
            bool valid = true;

            //LastReg error
            if (theValue < DestReg)
            {
                AddError("LastReg", ThruLTDest, false);
                valid = false;
                HasErrors = true;
            }
            else
            {
                RemoveError("LastReg", ThruLTDest);
            }

            //Crossing registers error, only check for this error if the proposed value doesn't have other errors
            if (valid)
            {
                // Same group rule as for DestReg, checked only when LastReg is not below DestReg.
                if (RegFile.InRange(theValue, false, false) != RegFile.InRange(DestReg, false, false))
                {
                    AddError("LastReg", CrossingRegisterBounds, false);
                    valid = false;
                    HasErrors = true;
                }
                else
                {
                    RemoveError("LastReg", CrossingRegisterBounds);
                }
            }

            return valid;
        }

        /// <summary>
        /// Removes all errors associated with the address components, resets HasErrors to false
        /// </summary>
        private void RemoveAllErrors()
        {
            RemoveError("SourceReg", SourceInRange);
            RemoveError("SourceReg", SingleUse);

            RemoveError("DestReg", DestGTThru);
            RemoveError("DestReg", CrossingRegisterBounds);

            RemoveError("LastReg", ThruLTDest);
            RemoveError("LastReg", CrossingRegisterBounds);

            HasErrors = false;
        }

        #endregion

        #region Cascade Validation

        /// <summary>
        /// Removes the cascade from the register range lists (ClearLists is called before any of the
        /// registers are changed)
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            //Remove the entire cascade, and then add back to lists (this is why it's not just InUse private variable)
            //Remove from the SourceReg usage list
            if (RegFile.LocalRegSet.ContainsKey(SourceReg) && RegFile.LocalRegSet[SourceReg].UsedInCascade.Contains(this))
            {
                RegFile.LocalRegSet[SourceReg].UsedInCascade.Remove(this);

                //If a cascade that was removed from a list and that cascade was referring to the same SourceReg, then re-validate
                foreach (CascadePresenter CP in RegFile.LocalRegSet[SourceReg].UsedInCascade)
                {
                    CP.ValidateAfterSourceChanged();
                }

            }
            else if (RegFile.VirtualRegisters.ContainsKey(SourceReg) && RegFile.VirtualRegisters[SourceReg].UsedInCascade.Contains(this))
            {
                RegFile.VirtualRegisters[SourceReg].UsedInCascade.Remove(this);
                foreach (CascadePresenter CP in RegFile.VirtualRegisters[SourceReg].UsedInCascade)
                {
                    CP.ValidateAfterSourceChanged();
                }

            }
                        
            //Remove from destination register lists
            RemoveFromRegRange();


        }

        private List<LocalRegisterPresenter> DestRegCollection//There may also be virtual registers in this range.
        {
            get
            {
                // The range is inclusive; DestReg 10 and LastReg 12 select registers with IDs 10,
                // 11 and 12 that exist in the local file.
                return RegFile.LocalRegSet.Values.Where(reg => reg.ID >= DestReg && reg.ID <= LastReg).ToList();

            }
        }

        /// <summary>
        /// Moves a cascade to a defferent List when the SourceReg is changed
        /// </summary>
        /// <param name="currentReg">The previous SourceReg</param>
        /// <param name="changedReg">The new SourceReg</param>
        public void RegIDChanged(int currentReg, int changedReg)
        {
            if (RegFile.LocalRegSet.ContainsKey(currentReg) && RegFile.LocalRegSet[currentReg].UsedInCascade.Contains(this))
            {
                RegFile.LocalRegSet[currentReg].UsedInCascade.Remove(this);

                foreach (CascadePresenter CP in RegFile.LocalRegSet[currentReg].UsedInCascade)
                {
                    CP.ValidateAfterSourceChanged();
                }
            }

            if (RegFile.LocalRegSet.ContainsKey(changedReg))
            {
                RegFile.LocalRegSet[changedReg].UsedInCascade.Add(this);

                foreach (CascadePresenter CP in RegFile.LocalRegSet[changedReg].UsedInCascade)
                {
                    CP.ValidateAfterSourceChanged();
                }
            }

            if (RegFile.VirtualRegisters.ContainsKey(currentReg) && RegFile.VirtualRegisters[currentReg].UsedInCascade.Contains(this))
            {
                RegFile.VirtualRegisters[currentReg].UsedInCascade.Remove(this);

                foreach (CascadePresenter CP in RegFile.VirtualRegisters[currentReg].UsedInCascade)
                {
                    CP.ValidateAfterSourceChanged();
                }
            }

            if (RegFile.VirtualRegisters.ContainsKey(changedReg))
            {
                RegFile.VirtualRegisters[changedReg].UsedInCascade.Add(this);

                foreach (CascadePresenter CP in RegFile.VirtualRegisters[changedReg].UsedInCascade)
                {
                    CP.ValidateAfterSourceChanged();
                }
            }
        }

        /// <summary>
        /// Moves a cascade out of all destination register usage lists
        /// </summary>
        protected void RemoveFromRegRange()
        {
            foreach (LocalRegisterPresenter PRP in DestRegCollection)
            {
                if (PRP.UsedInCascade.Contains(this))
                {
                    PRP.UsedInCascade.Remove(this);
                }
            }
        }

        /// <summary>
        /// Adds the cascade to all relevant destination register usage lists
        /// </summary>
        public void AddToRegRange()
        {
            // Add does not check for duplicates, so this relies on ClearRegisterUsageLists having
            // already removed this cascade from the same range. Nothing is added while HasErrors
            // is true.
            if (InUse)
            {
                foreach (LocalRegisterPresenter PRP in DestRegCollection)
                {
                    PRP.UsedInCascade.Add(this);
                }
            }
        }

        /// <summary>
        /// Called whenever destination registers need to be updated, creates a new DestRegPresenter collection
        /// </summary>
        public void ManageDestinationRegisters()
        {
            //Keep track of the previous count
            int prevCount = DestRegisterPresenters.Count();

            //The collection needs to be ordered again so that the cascade report can be ordered.
            foreach (LocalRegisterPresenter PRP in DestRegCollection.Distinct().OrderBy(x => x.ID))
            {
                DestRegisterPresenters.Add(PRP);
            }


            //Delete the previous registers, which sit at the front of the collection
            if (prevCount > 0)
            {
                for (int i = 0; i < prevCount; i++)
                {
                    DestRegisterPresenters.RemoveAt(0);
                }
            }
        }
        #endregion
    }
}
