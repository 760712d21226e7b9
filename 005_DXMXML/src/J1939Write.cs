/*
 * A J1939 write entry with a send rate. Its Register setter keeps the entry listed in the
 * UsedInJ1939Write list of the register it points to, which may be local or virtual. Each change
 * unlists the entry from the old register, lets the base setter validate the number, then lists
 * the entry under the result. The constructor runs two Clear calls: one from the base constructor,
 * which resets only base fields, and one here, which also sets Rate to 55.
 */
using System;
using System.Linq;

namespace DXMXML
{
    public class J1939Write : J1939CommsBase, IDXMConfigCleanUp
    {
        private ushort _Rate;

        public J1939Write()
        {
            Clear();
        }

        public virtual ushort Rate
        {
            get { return _Rate; }
            set
            {
                _Rate = value;
                OnPropertyChanged();
            }
        }

        public override int Register
        {
            get { return base.Register; }
            set
            {
                //Clear registrations first.
                if (J1939CommsBase.RegFile.LocalRegSet != null && J1939CommsBase.RegFile.LocalRegSet.ContainsKey(base.Register)
                    && J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Write.Contains(this))
                {
                    J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Write.Remove(this);
                }
                else if (J1939CommsBase.RegFile.VirtualRegisters != null && J1939CommsBase.RegFile.VirtualRegisters.ContainsKey(base.Register)
                    && J1939CommsBase.RegFile.VirtualRegisters[base.Register].UsedInJ1939Write.Contains(this))
                {
                    // Because of the else-if, a number found in the local set is never looked up
                    // in the virtual set.
                    J1939CommsBase.RegFile.VirtualRegisters[base.Register].UsedInJ1939Write.Remove(this);
                }

                // The base setter may replace the value, for example a rejected number becomes 1,
                // so the code below uses base.Register rather than value.
                base.Register = value;

                //Now add to new location
                if (J1939CommsBase.RegFile.LocalRegSet != null && J1939CommsBase.RegFile.LocalRegSet.ContainsKey(base.Register) 
                    && !J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Write.Contains(this))
                {
                    J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Write.Add(this);
                }
                else if (J1939CommsBase.RegFile.VirtualRegisters != null && J1939CommsBase.RegFile.VirtualRegisters.ContainsKey(base.Register)
                    && !J1939CommsBase.RegFile.VirtualRegisters[base.Register].UsedInJ1939Write.Contains(this))
                {
                    J1939CommsBase.RegFile.VirtualRegisters[base.Register].UsedInJ1939Write.Add(this);
                }
            }
        }

        /// <summary>
        /// Declared with new, not override, so a call through a J1939CommsBase reference runs only
        /// the base Clear and leaves Rate unchanged.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            Rate = 55;
        }

        public void ClearRegisterUsageLists()
        {
            // The local register's list is checked first, then the virtual register's list.
            if(J1939CommsBase.RegFile.LocalRegSet != null && J1939CommsBase.RegFile.LocalRegSet.ContainsKey(this.Register) 
                && J1939CommsBase.RegFile.LocalRegSet[this.Register].UsedInJ1939Write.Contains(this))
            {
                // this.Register is the number the setter last stored, so the entry is found where
                // the setter listed it.
                J1939CommsBase.RegFile.LocalRegSet[this.Register].UsedInJ1939Write.Remove(this);
            }
            else if (J1939CommsBase.RegFile.VirtualRegisters != null && J1939CommsBase.RegFile.VirtualRegisters.ContainsKey(this.Register)
                && J1939CommsBase.RegFile.VirtualRegisters[this.Register].UsedInJ1939Write.Contains(this))
            {
                J1939CommsBase.RegFile.VirtualRegisters[this.Register].UsedInJ1939Write.Remove(this);
            }
        }
    }
}
