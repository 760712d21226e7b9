/*
 * Contract for an item that needs a minimum firmware version, giving the reason, explanatory text
 * and the compatible firmware part-number prefixes.
 */
using System;
using System.Collections.Generic;

namespace DXMXML
{
    public interface IMinFirmwareVersion
    {
        Version MinFirmwareVersion { get; }
        FirmwareNotification.Reason SourceOfConcern { get; }
        List<string> Verbiage { get; }

        List<FirmwareNotification.DXMPrefix> FWPartNumberCompatibility { get; }
    }
}
