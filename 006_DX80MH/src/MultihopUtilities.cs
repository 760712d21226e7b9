using System;
using System.ComponentModel;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using static DX80_MH.Radio;

namespace DX80_MH
{
    public static class MultihopUtilities
    {

        /// <summary>
        /// Returns the Description attribute text, or the enum name if there is none. A value that
        /// names no field, such as an undefined number, makes GetField return null and this throws.
        /// </summary>
        public static string GetDescriptionFromEnumValue(Enum value)
        {
            DescriptionAttribute attribute = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false)
                .SingleOrDefault() as DescriptionAttribute;

            return attribute == null ? value.ToString() : attribute.Description;
        }

        /// <summary>
        /// Packs at most 18 ASCII bytes into 9 registers. An even-index byte is the low half and
        /// the next byte the high half, so "AB" gives register 0 = 0x4241. A null string throws,
        /// and characters outside ASCII encode as '?'.
        /// </summary>
        public static System.Collections.Generic.List<ushort> StringToRegisters(string val)
        {
            
            ASCIIEncoding encoder = new ASCIIEncoding();
            val.Reverse();
            byte[] bytes = encoder.GetBytes(val.ToArray());

            int byteCount = 0;
            if (bytes.Count() >= 18)
            {
                byteCount = 18;
                bytes = bytes.Take(18).ToArray();
            }
            else
            {
                byteCount = bytes.Count();
            }

            // There are always 9 registers. Those past the text stay 0, so short or empty text is
            // zero-padded.
            List<ushort> upperLower = new List<ushort>()
            {
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00,
            0x00
            };

            int registerIndex = 0;
            for(int i = 0; i < byteCount; i++)
            {
                // if odd then have used index iteratin into 0 ... 8 ( 9 properties to set) skip value and go to next
                if(i % 2 != 0)
                {
                    upperLower[registerIndex] = Convert.ToUInt16((bytes[i] << 8) | upperLower[registerIndex]);
                    registerIndex++;
                }
                else
                {
                    upperLower[registerIndex] = Convert.ToUInt16(bytes[i]);
                }
            }
            return upperLower;
        }

        /// <summary>
        /// Each register gives its low byte and then its high byte, the inverse of
        /// StringToRegisters; zeros are dropped anywhere, and the ends are trimmed. So [0x4241]
        /// gives bytes 41 42, which is "AB".
        /// </summary>
        public static string RegistersToString(System.Collections.Generic.List<ushort> regs) 
        {
            // really the localproperty cache is a list of registers (16 bit values) that we need to convert back
            // to a applicable bytes 
            List<byte> byteList = new List<byte>();

            foreach( ushort reg in regs)
            {
                byteList.Add(Convert.ToByte(reg & 0xff));
                byteList.Add(Convert.ToByte((reg & 0xff00)>>8));
            }

            ASCIIEncoding encoder = new ASCIIEncoding();

            byteList.RemoveAll(x => x== '\0');
            string retVal = encoder.GetString(byteList.ToArray(), 0, byteList.Count).Trim();

            
            return retVal;
        }
        

        public static TimeSpan MH32BitFieldToTimeSpan( ushort? highbval, ushort? lowval, TimeSlice timeslice)
        {
            // Null halves read as 0. The multiply is done in long, so 0xFFFFFFFF slices cannot
            // overflow. High 1 and low 0 means 65536 slices.
            TimeSpan retVal = new TimeSpan((uint)(highbval.GetValueOrDefault() << 16 | lowval.GetValueOrDefault()) * (int)timeslice * TimeSpan.TicksPerMillisecond);
            return retVal;
        }

        /// <summary>
        /// Converts a time to a slice count. If that equals the current count, it steps one count
        /// toward the new time, so small edits still move the stored value.
        /// </summary>
        public static void TimeSpanToUshorts(TimeSpan newTime, TimeSlice timeslice, ushort? currentHighval, ushort? currentLowVal, out ushort? highval, out ushort? lowval)
        {
            uint timeInMS = (uint)currentHighval.GetValueOrDefault() << 16 | currentLowVal.GetValueOrDefault();
            TimeSpan currentTimeSpan = new TimeSpan(timeInMS * (uint)timeslice * TimeSpan.TicksPerMillisecond);
            uint newValueForRadio = 0; // if zero... should be caught. 
            newValueForRadio = (uint)(newTime.Duration().TotalMilliseconds / (uint)timeslice);

            // 24 h or more is capped at the count for 24 h, less one when 24 h divides evenly.
            // With a slice of 40 that is 86,400,000 / 40 = 2,160,000, which is stored as
            // 2,159,999.
            if( newTime.TotalHours >= 24)
            {
                int ms = 24 * (60 * 60 * 1000);

                newValueForRadio = (uint)ms / (uint)timeslice;
                if( ((uint)ms % (uint)timeslice) == 0)
                {
                    newValueForRadio--; // need to account for the time slot inaccruracy in this instance.!!!


                } // else the time slot was measured properlly and much reamain the insane value.
            }
            else if(newValueForRadio == timeInMS) // account for our incremental adjust fon non divisible by timeslot
            {
                // ensure the movement direction is the same as the old.
                // want to increment in the direction they want to go...
                if (newTime > currentTimeSpan)
                {
                    newValueForRadio++;
                }
                else if(newTime < currentTimeSpan)
                {
                    newValueForRadio--;
                }
                
            }
            highval = Convert.ToUInt16(((newValueForRadio & 0xffff0000) >> 16));
            lowval = Convert.ToUInt16(newValueForRadio & 0x0000ffff);
        }

        /// <summary>
        /// With fewer than 8 registers both results stay 0. The inverse of FlashPatternToRegisters:
        /// registers 0 to 3 form high and 4 to 7 form low, most significant register first.
        /// </summary>
        public static void RegsToFlashPattern(System.Collections.Generic.List<ushort> regs, out ulong high, out ulong low)
        {
            high = 0;
            low = 0;
            
            if(regs.Count >= 8)
            {
                IEnumerable<ushort> lowRegs = regs.Skip(4).Take(4).Reverse();
                IEnumerable<ushort> highRegs = regs.Take(4).Reverse();

                List<byte> lowbytes = new List<byte>();
                List<byte> highbytes = new List<byte>();


                ushort[] convert; 
                convert = lowRegs.ToArray();
                foreach (ushort val in convert)
                {
                    lowbytes.AddRange(BitConverter.GetBytes(val));
                }

                convert = highRegs.ToArray();
                foreach (ushort val in convert)
                {
                    highbytes.AddRange(BitConverter.GetBytes(val));
                }


                low = BitConverter.ToUInt64(lowbytes.ToArray(), 0);

                high = BitConverter.ToUInt64(highbytes.ToArray(), 0);
            }
        }
        /// <summary>
        /// Fills the registers from index 7 down. The 16-bit pieces of low, least significant
        /// first, go to 7, 6, 5 and 4, and those of high go to 3, 2, 1 and 0.
        /// </summary>
        public static System.Collections.Generic.List<ushort> FlashPatternToRegisters(ulong high, ulong low)
        {
            List<ushort> regs = new List<ushort>()
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            byte[] bytesLow = BitConverter.GetBytes(low);
            byte[] bytesHigh = BitConverter.GetBytes(high);

            bytesLow.Reverse();
            bytesHigh.Reverse();
            uint index = 7;

            // Should always be 4 regs for each.
            for(int i = 0; i < 4; i++)
            {
                regs[(int)index] = BitConverter.ToUInt16(bytesLow, i * 2);
                index--;
            }

            for (int i = 0; i < 4; i++)
            {
                regs[(int)index] = BitConverter.ToUInt16(bytesHigh, i * 2);
                index--;
            }
            return regs;
        }
    }


}
