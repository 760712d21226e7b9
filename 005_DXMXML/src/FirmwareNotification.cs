/*
 * Holds the device part-number prefixes, a table mapping some of those prefixes to a fixed number
 * each, and the kinds of reason a firmware notice can cite.
 */
using System.Collections.Generic;

namespace DXMXML
{
    static public class FirmwareNotification
    {
        /// <summary>
        /// Members take implicit values by position; FileInfo writes the member name to the file,
        /// not the number.
        /// </summary>
        public enum DXMPrefix
        {
            DXM1500, DXM1000, DXM700, DXM1200, DXM1200B2, DXM1200X2, 
            DXM100, DXM100A1, DXM150,
            R70ER,
            DXMR50, DXMR50_1M, DXMR50_2M, 
            DXMR904K, DXMR904M, DXMR90x,
            DXMR1108K, DXMR1210, DXMGW1220, DXMGW1210, Unknown
        }

        /// <summary>
        /// Several prefixes share a number, and DXM100A1, DXMR1210, DXMGW1220, DXMGW1210 and
        /// Unknown have no entry. Lookups therefore need TryGetValue or ContainsKey to avoid
        /// KeyNotFoundException.
        /// </summary>
        static public readonly Dictionary<FirmwareNotification.DXMPrefix, int> DXMPrefixFirmwareNums = new Dictionary<FirmwareNotification.DXMPrefix, int>()
        {
            {FirmwareNotification.DXMPrefix.DXM100, 182124},
            {FirmwareNotification.DXMPrefix.DXM150, 182124},
            {FirmwareNotification.DXMPrefix.DXM700, 206609},
            {FirmwareNotification.DXMPrefix.DXM1000, 206858},
            {FirmwareNotification.DXMPrefix.DXM1200, 206610},
            {FirmwareNotification.DXMPrefix.DXM1200B2, 235658},
            {FirmwareNotification.DXMPrefix.DXM1200X2, 235658}, 
            {FirmwareNotification.DXMPrefix.DXM1500, 206858},
            {FirmwareNotification.DXMPrefix.R70ER, 224394},
            {FirmwareNotification.DXMPrefix.DXMR50, 246979},
            {FirmwareNotification.DXMPrefix.DXMR50_1M, 246979},
            {FirmwareNotification.DXMPrefix.DXMR50_2M, 246979},
            {FirmwareNotification.DXMPrefix.DXMR904K, 226775},
            {FirmwareNotification.DXMPrefix.DXMR904M, 223600},
            {FirmwareNotification.DXMPrefix.DXMR90x, 223600},
            {FirmwareNotification.DXMPrefix.DXMR1108K, 231754},
        };

        /// <summary>
        /// CanSettings and J1939CommsBase both report Value as their SourceOfConcern.
        /// </summary>
        public enum Reason
        {
            Value,
            Attribute,
            Range,
            Element
        }
    }
}
