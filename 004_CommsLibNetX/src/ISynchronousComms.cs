using System.Collections.Generic;

namespace CommsLibNetX
{
    /// <summary>
    /// One message that Comms sends and whose reply it frames: the text or byte form to send, the
    /// reply in both forms, and the status of each half. Protocols' message classes and the
    /// message classes here implement it.
    /// </summary>
    public interface ISynchronousComms
    {
        string TXMessage { get; }
        List<byte> TXMessageBin { get; }
        string RXMessage { get; set; }
        List<byte> RXMessageBin { get; set; }
        Comms.Errors TXStatus { get; set; }
        Comms.Errors RXStatus { get; set; }
        bool ExpectsResponse { get; }
        Comms.PacketFormat MessageFormat { get; }
        /// <summary>
        /// Bus frames with a one-byte length field. Messages of other protocols are never legacy.
        /// </summary>
        bool LegacyMessage => false;
    }
}
