/*
 * Maps boost voltages to the register values that encode them, and back again, for two kinds of
 * radio. The static constructor builds the reverse map and works out the off, first-on and maximum
 * points from the table. The two conversion methods use those points to clamp or round any value
 * that has no entry. For a DXM100x1 both methods skip the table and use a two-state encoding
 * instead.
 */
using System.Linq;
using System.Collections.Generic;


namespace DX80_MH
{
    public static class BoostValues
    {
        public static int[] DXM100x1SPValues { get; private set; } = new int[] { 5, 16 };

        /// <summary>
        /// The two voltages a DXM100x1 toggles between. VoltageToUshort encodes 5 as 0 and every
        /// other voltage as 1, and UshortVoltage decodes 0 as 5 and anything above 0 as 16.
        /// </summary>
        public static int DXM100x1_FirstOn { get; private set; } = 5;
        public static int DXM100x1_Max_Voltage { get; private set; } = 16;

        /// <summary>
        /// Register values fall as voltage rises, and key 0 is the off state. There are no keys
        /// from 1 to 4, so those voltages have to be rounded. The register values must all be
        /// distinct, because the static constructor adds each one as a key and Dictionary.Add
        /// throws on a duplicate.
        /// </summary>
        public static Dictionary<int, ushort> VoltageToRegisterValue { get; private set; }
            = new Dictionary<int, ushort>()
            {
               
                { 0, 0xFF },
                { 5, 0xCC },
                { 6, 0x9E},
                { 7, 0x7D  },
                { 8, 0x64  },
                { 9, 0x52  },
                { 10, 0x45 } ,
                { 11, 0x3B },
                { 12, 0x37 },
                { 13, 0x2C },
                { 14, 0x26 },
                { 15  ,0x20 },
                { 16, 0x1B },
                { 17 ,0x16 },
                { 18,0x12 },
                { 19,0x0F },
                { 20 ,0x0C },
                { 21,0xA  },
                { 22,0x8 },
                { 23,0x6 },
                { 24 ,0x03 }
            
            };
        public static Dictionary<ushort, int> RegisterValueToVoltage { get; private set; } = new Dictionary<ushort, int>();
        public static int Off_Voltage
        {
            get;
            private set;
        }
        public static int First_On
        {
            get;
            private set;
        }

        public static int Max_Voltage
        {
            get;
            private set;
        }


        public static ushort Off_RegisterValue
        {
            get;
            private set;
        }
        public static ushort First_On_RegisterValue
        {
            get;
            private set;
        }
        public static ushort Max_RegisterValue
        {
            get;
            private set;
        }

        static BoostValues() // Constructor
        {

            foreach(int key in VoltageToRegisterValue.Keys.ToList())
            {
                RegisterValueToVoltage.Add(VoltageToRegisterValue[key], key);
            }
            Off_Voltage = VoltageToRegisterValue.Keys.ToList().Min();
            var Keys = VoltageToRegisterValue.Keys.ToList();
            Keys.Sort();
            // Skips every key at or below zero, so First_On is the lowest positive voltage; with
            // this table that is 5.
            var initialKeys = Keys.TakeWhile(x => x <= 0).ToList();

            First_On = Keys.Skip(initialKeys.Count()).Take(1).First();

            Max_Voltage = VoltageToRegisterValue.Keys.ToList().Max();

            Off_RegisterValue = VoltageToRegisterValue[Off_Voltage];
            Max_RegisterValue = VoltageToRegisterValue[Max_Voltage];
            First_On_RegisterValue = VoltageToRegisterValue[First_On];
        }

        public static ushort VoltageToUshort(int voltage, bool IsDXM100x1 = false)
        {
            ushort byteval = 0;
            if (!IsDXM100x1)
            {
                // An unknown voltage below the table becomes off and one above it becomes the
                // maximum. One in the gap becomes First_On, so 3 becomes 5, -2 becomes 0 and 30
                // becomes 24.
                if (!VoltageToRegisterValue.ContainsKey(voltage))
                {
                    if (voltage < Off_Voltage)
                    {
                        voltage = Off_Voltage;
                    }
                    else if (voltage > Max_Voltage)
                    {
                        voltage = Max_Voltage;
                    }
                    else if (voltage > Off_Voltage)
                    {
                        voltage = First_On;
                    }
                }

                byteval = VoltageToRegisterValue[voltage];
            }
            else
            {
                if(voltage == 5)
                {
                    byteval = 0;
                }
                else
                {
                    byteval = 1;
                }
            }

            return byteval;
        }

        public static int UshortVoltage(ushort readValue, bool IsDXM100x1 = false)
        {
            int boostVal = 0;

            if( !IsDXM100x1)
            {
                // A register value with no entry is clamped when it lies outside the table.
                // Otherwise it rounds to the largest table register below it, which is the next
                // higher voltage; for example, 0x50 picks 0x45 and gives 10, and 0xE0 picks 0xCC
                // and gives 5.
                if (!RegisterValueToVoltage.ContainsKey(readValue))
                {
                    bool skip = false;

                    if (readValue > Off_RegisterValue)
                    {
                        readValue = Off_RegisterValue;
                        skip = true;
                    }
                    else if (readValue < Max_RegisterValue)
                    {
                        readValue = Max_RegisterValue;
                        skip = true;
                    }
                    
                    if (!skip)
                    { 
                        // k = byte value, v = enumvalue
                        List<ushort> Keys = RegisterValueToVoltage.Keys.ToList().Where(x => x < readValue).ToList();
                        Keys.Sort();
                        ushort key = Keys.Last();
                    
                        if (key > Off_RegisterValue && key < First_On_RegisterValue)
                        {
                            readValue = First_On_RegisterValue;
                        }
                        else
                        {
                            readValue = key;
                        }
                    }
                }
                boostVal = RegisterValueToVoltage[readValue];
            }
            else
            {
                boostVal = 5;
                if(readValue > 0)
                {
                    boostVal = 16;
                }
            }
            return boostVal;
        }
    }
}
