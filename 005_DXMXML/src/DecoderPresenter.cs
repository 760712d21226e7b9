/*
 * Wraps Decoder for data binding. It hides the base properties with versions that raise change
 * events, checks that the source and destination registers differ, and keeps this rule in the
 * UsedInDecoderRules lists of its local registers. Register setters run in a fixed order: clear
 * errors, remove the rule from the old usage lists, set the base value, validate, then register
 * the rule again. The starting-bit setters shrink BitCount whenever a start moves. Because the
 * members hide rather than override, code that holds the object as a Decoder reaches the base
 * versions and gets no events or usage upkeep.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace DXMXML
{
    public class DecoderPresenter : Decoder, IDXMConfigCleanUp, INotifyPropertyChanged, IFileChanged
    {
        private const string NEResult = "Register must be different from destination register";
        private const string DiffResult = "Destination must be different from source register";

        /// <summary>
        /// Usage lists are touched only when RegFile already holds local registers; the base
        /// constructor has set registers 1 and 2 directly in fields.
        /// </summary>
        public DecoderPresenter()
        {
            //if only registers loaded fully!!
            if (Decoder.RegFile.LocalRegSet.Keys.Count != 0)
            {
                // Removing before adding leaves exactly one entry per register even if this rule
                // was entered earlier.
                ClearRegisterUsageLists(); // in case this is a settings file, and we're creating a new one
                AntiCleanUp();
            }
        }

        #region Presenter Concept
        /// <summary>
        /// Adds the change event that Decoder.Name lacks.
        /// </summary>
        public string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int SourceRegister
        {
            get
            {
                return base.SourceRegister;
            }
            set
            {
                // Clears both messages first. For example, with source and destination both 3 the
                // source carries an error; setting source to 4 removes it, and any destination
                // message goes too.
                RemoveAllErrors();
                // Must run before the base assignment so the removal uses the old register number.
                ClearRegisterUsageLists(); // remove old one - no harm if not present
                base.SourceRegister = value;
                SourceRegisterIsValid(SourceRegister);
                OnPropertyChanged(nameof(SourceRegister));
                AntiCleanUp();
            }
        }


        /// <summary>
        /// The base setter clamps the value and rebuilds the mask; no Mask change event is raised.
        /// </summary>
        public byte BitCount
        {
            get
            {
                return base.BitCount;
            }
            set
            {
                base.BitCount = value;
                OnPropertyChanged(nameof(BitCount));
            }
        }

        public byte SourceStartingBit
        {
            get
            {
                return base.SourceStartingBit;
            }
            set
            {
                byte newSourceStartingBit = (byte)(Math.Max(0, Math.Min(31, (int)value)));
                base.SourceStartingBit = newSourceStartingBit;
                // Lock down the Bit Count to reflect what can happen now
                base.BitCount = (byte)(Math.Min(base.BitCount, 32 - Math.Max(newSourceStartingBit, base.DestinationStartingBit)));
                OnPropertyChanged(nameof(SourceStartingBit));
                OnPropertyChanged(nameof(BitCount));
            }
        }

        public byte DestinationStartingBit
        {
            get
            {
                return base.DestinationStartingBit;
            }
            set
            {
                byte newDestinationStartingBit = (byte)(Math.Max(0, Math.Min(31, (int)value)));
                base.DestinationStartingBit = newDestinationStartingBit;
                // Lock down the Bit Count to reflect what can happen now
                base.BitCount = (byte)(Math.Min(base.BitCount, 32 - Math.Max(newDestinationStartingBit, base.SourceStartingBit)));
                OnPropertyChanged(nameof(DestinationStartingBit));
                OnPropertyChanged(nameof(BitCount));
            }
        }

        public int DestinationRegister
        {
            get
            {
                return base.DestinationRegister;
            }
            set
            {
                RemoveAllErrors();
                ClearRegisterUsageLists(); // remove old one - no harm if not present
                base.DestinationRegister = value;
                DestinationRegisterIsValid(DestinationRegister);
                AntiCleanUp();
                OnPropertyChanged(nameof(DestinationRegisterPresenter));
                OnPropertyChanged(nameof(DestinationRegister));
            }
        }

        /// <summary>
        /// Indexes LocalRegSet with no NullRegister fallback, so it depends on DestinationRegister
        /// being a key of that set.
        /// </summary>
        public LocalRegisterPresenter DestinationRegisterPresenter // Proper way to get to this object, from DXM Config, will not be null - hence why it is SAFE
        {
            get { return Decoder.RegFile.LocalRegSet[base.DestinationRegister]; }
        }
        #endregion

        #region Validation and Event Clearing
        /// <summary>
        /// Records NEResult on SourceRegister when it equals the destination, and otherwise removes
        /// only that message. The setters do not use the returned value.
        /// </summary>
        private bool SourceRegisterIsValid(int theValue)
        {
            bool result = true;
            if (theValue == DestinationRegister)
            {
                AddError(nameof(SourceRegister), NEResult, false);
                result = false;
            }
            else
            {
                RemoveError(nameof(SourceRegister), NEResult);
            }
            return result;
        }
        /// <summary>
        /// The same rule seen from the destination side, using DiffResult.
        /// </summary>
        private bool DestinationRegisterIsValid(int theValue)
        {
            bool result = true;
            if (theValue == SourceRegister)
            {
                AddError(nameof(DestinationRegister), DiffResult, false);
                result = false;
            }
            else
            {
                RemoveError(nameof(DestinationRegister), DiffResult);
            }
            return result;
        }
        private void RemoveAllErrors()
        {
            RemoveError(nameof(SourceRegister), NEResult);
            RemoveError(nameof(DestinationRegister), DiffResult);
        }
        /// <summary>
        /// Checks only local registers; a virtual source is not tracked in any usage list.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            if (Decoder.RegFile.LocalRegSet.ContainsKey(SourceRegister))
            {
                if (Decoder.RegFile.LocalRegSet[SourceRegister].UsedInDecoderRules.Contains(this))
                    Decoder.RegFile.LocalRegSet[SourceRegister].UsedInDecoderRules.Remove(this);
            }
            if (Decoder.RegFile.LocalRegSet.ContainsKey(DestinationRegister))
            {
                if (Decoder.RegFile.LocalRegSet[DestinationRegister].UsedInDecoderRules.Contains(this))
                    Decoder.RegFile.LocalRegSet[DestinationRegister].UsedInDecoderRules.Remove(this);
            }
        }
        /// <summary>
        /// The Contains check prevents duplicate entries when this is called repeatedly.
        /// </summary>
        public void AntiCleanUp()
        {
            if (Decoder.RegFile.LocalRegSet.ContainsKey(SourceRegister))
            {
                if (!Decoder.RegFile.LocalRegSet[SourceRegister].UsedInDecoderRules.Contains(this))
                    Decoder.RegFile.LocalRegSet[SourceRegister].UsedInDecoderRules.Add(this);
            }
            if (Decoder.RegFile.LocalRegSet.ContainsKey(DestinationRegister))
            {
                if (!Decoder.RegFile.LocalRegSet[DestinationRegister].UsedInDecoderRules.Contains(this))
                    Decoder.RegFile.LocalRegSet[DestinationRegister].UsedInDecoderRules.Add(this);
            }
        }

        /// <summary>
        /// Hides Decoder.InUse with a different test: the rule counts as in use only when source
        /// and destination differ. HasErrors is its negation.
        /// </summary>
        public bool InUse // Don't serialize the flag - it's useless
        {
            get { return SourceRegister != DestinationRegister; }
        }
        public bool HasErrors // Don't serialize the flag - it's useless
        {
            get { return !InUse; }
        }
        #endregion
        #region INotifyPropertyChanged
        /// <summary>
        /// Forwards subscriptions to the base event, so handlers added through this type receive
        /// the events raised by OnPropertyChanged.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged { add => base.PropertyChanged += value; remove => base.PropertyChanged -= value; }
        #endregion
    }
}
