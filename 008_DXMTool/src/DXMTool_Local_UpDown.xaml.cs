/*
 * Integer spinner for register IDs that are checked against the register file of the shared
 * BaseVM._configFile. OnValueChanged clamps typed values, and the arrow buttons step through that
 * file's addition and subtraction helpers.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using DXMXML;
using DXMTool.ViewModels;
using Xceed.Wpf.Toolkit;

namespace DXMTool
{
    public class LocalRegUpDown : IntegerUpDown
    {
        public bool AllowPartialFloats
        {
            get;
            set;
        }

        public bool IntegerRangeOnly
        {
            get;
            set;
        }

		public bool AllowVirtualRegisters
		{
			get;
			set;
		}

		public LocalRegUpDown()
            : base()
        {
        }

        protected override void OnValueChanged(int? oldValue, int? newValue)
        {
            // Null old or new values fall back to DefaultValue, then to 1.
            int prev = oldValue ?? (DefaultValue ?? 1);
            int tmp = newValue ?? (DefaultValue ?? 1);

            // Minimum only acts as a switch here. When it is unset the floor is 0; when it has any
            // value the floor is the register file's first overall register.
            int minValue = Minimum == null ? 0 : BaseVM._configFile.RegisterFile.FirstOverallRegister;

            // check to make sure value is within range
            if (tmp <= minValue)
            {
                tmp = minValue;
                Value = tmp;
            }
            else if (BaseVM._configFile.RegisterFile.ForceRegisterIDIntoValidRange(tmp) != tmp)
            {
                tmp = BaseVM._configFile.RegisterFile.ForceRegisterIDIntoValidRange(tmp);
                Value = tmp;
            }

            base.OnValueChanged(prev, tmp);
        }

        protected override void OnIncrement()
        {
            int tmp = Value ?? (DefaultValue ?? 1);
            int result;
            int minValue = Minimum == null ? 0 : BaseVM._configFile.RegisterFile.FirstOverallRegister;

            // From 0 with a zero floor the next value is simply 1. Otherwise the ID is first
            // forced into range, then advanced by 2 through RegisterAddition.
            if (tmp == minValue && minValue == 0)
            {
                result = 1;
            }
            else
            {
                tmp = BaseVM._configFile.RegisterFile.ForceRegisterIDIntoValidRange(tmp, true, AllowVirtualRegisters);
                int increment = 2;
                BaseVM._configFile.RegisterFile.RegisterAddition(tmp, increment, out result, AllowVirtualRegisters);
            }

            Value = result;
        }

        protected override void OnDecrement()
        {
            int tmp = Value ?? (DefaultValue ?? 1);
            int result;
            // Unlike the increment path, a Minimum of 0 also counts as unset here.
            int minRegID = (Minimum ?? 0) == 0 ? 0 : BaseVM._configFile.RegisterFile.FirstOverallRegister;

			// E.g. with a floor of 0, Value 1 gives 1 - 1 = 0 <= 0, so the result is 0 without
			// calling RegisterSubtraction.
			if ((tmp - 1) <= minRegID)
			{
				result = minRegID;
			}
			else
			{
				tmp = BaseVM._configFile.RegisterFile.ForceRegisterIDIntoValidRange(tmp, true, AllowVirtualRegisters);
				int decrement = 1;
				BaseVM._configFile.RegisterFile.RegisterSubtraction(tmp, decrement, out result, AllowVirtualRegisters);
			}

            Value = result;
        }
    }
}
