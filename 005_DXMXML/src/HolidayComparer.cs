/*
 * Orders holidays by Index ascending and returns 0 for equal indexes; every other field is
 * ignored.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace DXMXML
{
    public class HolidayComparer : IComparer<Holiday>
    {
        public int Compare(Holiday first, Holiday second)
        {
            if (first.Index == second.Index)
                return 0;
            if (first.Index > second.Index)
                return 1;
            return -1;
        }
    }
}
