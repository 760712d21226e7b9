using System;
using System.Collections.Generic;
using System.Text;
using CommsLibNetX;
using static CommsLibNetX.Comms;

namespace Protocols
{
    /// <summary>
    /// One exchange with a multihop radio in AT mode (text, over its serial port). The entry
    /// sequence is "+++" alone, sent after a line silence; every other command is "AT", the one or
    /// two letter command, its payload and a carriage return ("ATCN\r" leaves AT mode). The reply
    /// is the radio's text line.
    /// </summary>
    public class DX80MH_ATCommand : ISynchronousComms
    {
        public const string EntrySequence = "+++";

        public DX80MH_ATCommand(bool entrySequence)
        {
            IsEntrySequence = entrySequence;
            TXCommand = "";
            TXPayload = "";
            ExpectsResponse = true;
            RXMessageBin = new List<byte>();
        }

        public bool IsEntrySequence { get; }

        /// <summary>
        /// The command letters, e.g. "CN".
        /// </summary>
        public string TXCommand { get; set; }

        public string TXPayload { get; set; }

        #region --- ISynchronousComms Implementation -----------------------------------

        public string TXMessage
        {
            get
            {
                return IsEntrySequence ? EntrySequence : "AT" + TXCommand + TXPayload + "\r";
            }
        }

        public List<byte> TXMessageBin
        {
            get { return new List<byte>(Encoding.ASCII.GetBytes(TXMessage)); }
        }

        private string _rxMessage;

        /// <summary>
        /// The reply line without its line ends; setting it also sets RXMessageBin.
        /// </summary>
        public string RXMessage
        {
            get { return _rxMessage; }
            set
            {
                _rxMessage = value == null ? null : value.Trim('\r', '\n');
                RXMessageBin = new List<byte>(Encoding.ASCII.GetBytes(_rxMessage ?? ""));
            }
        }

        public List<byte> RXMessageBin { get; set; }

        public Errors TXStatus { get; set; }

        public Errors RXStatus { get; set; }

        public bool ExpectsResponse { get; set; }

        public PacketFormat MessageFormat
        {
            get { return PacketFormat.ASCII; }
        }

        #endregion
    }
}
