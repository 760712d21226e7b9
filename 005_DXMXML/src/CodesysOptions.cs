/*
 * Resolves exact Codesys port and slot option names to one of four numbered "Codesys definitions"
 * file names, chosen by position in a fixed list.
 */
using System;
using System.Collections.Generic;

namespace DXMXML
{
    public static class CodesysOptions
    {
        /// <summary>
        /// Order is significant: the file suffix is the index modulo 4, so inserting or reordering
        /// entries changes which file each name maps to. The list is public and can be changed by
        /// callers.
        /// </summary>
        public static List<string> CodesysList = new List<string>
        { "0:65535/Local", "0/Local", "1:65535/RTU", "1/RTU", "10:65535/ExternalMemory", "10/ExternalMemory", "11:65535/IOLink1", "11/IOLink1", "12:65535/IOLink2", "12/IOLink2", "13:65535/IOLink3", "13/IOLink3", "14:65535/IOLink4", "14/IOLink4", "15:65535/IOLink5", "15/IOLink5", "16:65535/IOLink6", "16/IOLink6", "17:65535/IOLink7", "17/IOLink7", "18:65535/IOLink8", "18/IOLink8", "19:65535/Array", "19/Array", "2:65535/J1939Port", "2/J1939Port", "20:65535/FilePlc", "20/FilePlc", "21:65535/FilePlcArray", "21/FilePlcArray", "3:65535/Uart1",
            "3/Uart1", "4:65535/Uart2", "4/Uart2", "5:65535/Uart3", "5/Uart3", "6:65535/Uart4", "6/Uart4", "7:65535/Uart5", "7/Uart5", "8:65535/ModbusTCPPort", "8/ModbusTCPPort", "9:65535/DataLoggerPort", "9/DataLoggerPort", "Merge mode", "Restarting Codesys", "Slot0/Local", "Slot1/RTU", "Slot10/ExternalMemory", "Slot11/IOLink1", "Slot12/IOLink2", "Slot13/IOLink3", "Slot14/IOLink4", "Slot15/IOLink5", "Slot16/IOLink6", "Slot17/IOLink7", "Slot18/IOLink8", "Slot19/Array", "Slot2/J1939Port", "Slot20/FilePlc", "Slot21/FilePlcArray", "Slot3/Uart1", "Slot4/Uart2", "Slot5/Uart3", "Slot6/Uart4", "Slot7/Uart5", "Slot8/ModbusTCPPort", "Slot9/DataLoggerPort"
        };

        /// <summary>
        /// Returns "Codesys definitions" plus index % 4 for the first exact, case-sensitive match,
        /// or null. Example: "0:65535/Local" at index 0 gives suffix 0, "1/RTU" at index 3 gives 3,
        /// and "10:65535/ExternalMemory" at index 4 wraps back to 0.
        /// </summary>
        public static string GetCodesysFileName(string name)
        {
            for (int i = 0; i < CodesysList.Count; i++)
            {
                if (CodesysList[i] == name)
                {
                    List<int> digits = new List<int> { 0, 1, 2, 3 };
                    // Only the list's count of 4 is used, so the suffix is always 0 to 3.
                    return "Codesys definitions" + i % digits.Count;
                }
            }

            return null;
        }
    }
}
