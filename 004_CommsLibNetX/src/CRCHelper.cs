/*
 * Computes two check values over a byte array, each returned as an int. Calc_CRC is the reflected
 * CRC-16 with polynomial 0xA001 and start value 0xFFFF. Calc_GregBusXORVal XORs every byte into a
 * start value of 0x5A.
 */
#pragma warning disable 0219
#pragma warning disable 0168
#pragma warning restore 0219


using System.Xml.Serialization;

namespace CommsLibNetX
{
    public static class CRCHelper
    {

        public static int Calc_CRC(byte[] buf)
        {
            ushort wCrc = 0xFFFF;
            for (int i = 0; i < buf.Length; i++)
            {
                wCrc = (ushort)(wCrc ^ buf[i]);
                for (int j = 8; j != 0; j--)
                {
                    if ((wCrc & 0x0001) != 0)
                    {
                        wCrc >>= 1;
                        wCrc ^= 0xA001;
                    }
                    else
                    {
                        wCrc >>= 1;
                    }
                }
            }
            return wCrc;
        }

        public static int Calc_GregBusXORVal(byte[] buf)
        {
            // An empty buffer returns 0x5A unchanged, just as Calc_CRC returns 0xFFFF for one.
            byte wCrc = 0x5A;
            for (int i = 0; i < buf.Length; i++)
            {
                wCrc ^= buf[i];
            }
            return wCrc;
        }
    }
}
