/*
 * A J1939 read entry whose Register setter keeps it listed in the UsedInJ1939Read list of the one
 * local register it points to. Each change moves the entry from the old register's list to the new
 * one. Virtual registers are not accepted as read targets.
 */
using System.Linq;

namespace DXMXML
{
    public class J1939Read : J1939CommsBase, IDXMConfigCleanUp
    {
        public J1939Read()
        {
        }

        public override int Register
        {
            get { return base.Register; }
            set
            {
                // A number that InRange rejects or classes as Virtual is replaced by the ID of the
                // first local register, so reads aim only at local registers.
                if ((J1939CommsBase.RegFile.InRange(value, false, false) == 0)
                    || ((J1939CommsBase.RegFile.InRange(value, false, false) == RegisterFile.RegisterGroup.Virtual)) 
                    )
                {
                    value = J1939CommsBase.RegFile.LocalRegSet.Values.First().ID;
                }

                // Unlists from the current register before base.Register changes, because
                // afterwards the old number is no longer known.
                if (J1939CommsBase.RegFile.LocalRegSet != null && J1939CommsBase.RegFile.LocalRegSet.ContainsKey(base.Register)
                    && J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Read.Contains(this))
                {
                    J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Read.Remove(this);
                }

                base.Register = value;

                if (J1939CommsBase.RegFile.LocalRegSet != null && J1939CommsBase.RegFile.LocalRegSet.ContainsKey(base.Register)
                    && !J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Read.Contains(this))
                {
                    J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Read.Add(this);
                }
            }
        }

        /// <summary>
        /// Call before discarding the entry, so the register's list stops holding it.
        /// </summary>
        public void ClearRegisterUsageLists()
        {
            if (J1939CommsBase.RegFile.LocalRegSet != null && J1939CommsBase.RegFile.LocalRegSet.ContainsKey(base.Register)
                && J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Read.Contains(this))
            {
                J1939CommsBase.RegFile.LocalRegSet[base.Register].UsedInJ1939Read.Remove(this);
            }
        }
    }
}
