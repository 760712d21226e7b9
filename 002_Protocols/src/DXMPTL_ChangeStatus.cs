/*
 * Holds one pick-to-light change (job, mux board and channel, light address, light state, color
 * and text) and turns it into a comma-separated record of six fields. DXM_PTL writes this record
 * into its ChangeLightStatus frame, once for its own inherited fields and once per entry of its
 * change list, so the field order here is the order on the wire.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Protocols
{
    public class DXMPTL_ChangeStatus
    {
        #region --- Enumerations -------------------------------------------------------

        /// <summary>
        /// Sent as its integer value: Off is 0, On is 1, and Flash_1 through Flash_9 are 2 through
        /// 10.
        /// </summary>
        public enum LightState
        {
            Off = 0,
            On,
            Flash_1,
            Flash_2,
            Flash_3,
            Flash_4,
            Flash_5,
            Flash_6,
            Flash_7,
            Flash_8,
            Flash_9
        }

        #endregion

        #region --- Properties ---------------------------------------------------------

        public int JobNumber { get; set; }

        public byte PickNumber { get; set; }

        public byte MuxBoardAddress { get; set; }

        public byte ChannelAddress { get; set; }

        public UInt32 PTLAddress { get; set; }

        public LightState State { get; set; }

        public ushort Color { get; set; }

        public string Text { get; set; }

        #endregion

        public DXMPTL_ChangeStatus()
        {
            // With these defaults an untouched instance serializes as "1,0,0,0,0,0".
            this.JobNumber = 1;
            this.PickNumber = 0;
            this.MuxBoardAddress = 0;
            this.ChannelAddress = 0;
            this.PTLAddress = 0;
            this.State = LightState.Off;
            this.Color = 0;
            this.Text = "0";
        }

        #region --- Internal Functions -------------------------------------------------

        internal string GetStringRepresentation()
        {
            StringBuilder bld = new StringBuilder();
            
            // Packs both addresses into one number in machine byte order; on a little-endian host
            // mux 1 and channel 2 give 0x0201, printed as 513.
            var muxChannelAddress = BitConverter.ToUInt16(new byte[] { this.MuxBoardAddress, this.ChannelAddress },0);

            bld.AppendFormat("{0},{1},{2},{3},{4}", this.JobNumber.ToString(CultureInfo.InvariantCulture.NumberFormat), muxChannelAddress.ToString(CultureInfo.InvariantCulture.NumberFormat), this.PTLAddress.ToString(CultureInfo.InvariantCulture.NumberFormat), ((int)this.State).ToString(CultureInfo.InvariantCulture.NumberFormat), this.Color.ToString(CultureInfo.InvariantCulture.NumberFormat));

            string dup = "";
            // Text is capped at 100 characters; empty or whitespace-only text stays an empty
            // string here and is later sent as the single field "0".
            if (this.Text.Length > 100)
            {
                dup = this.Text.Substring(0, 100);
            }
            else if (!string.IsNullOrWhiteSpace(this.Text))
            {
                dup = new string(this.Text.ToCharArray());
            }

            // Each char is narrowed to its low byte and then decoded as ASCII, where bytes above
            // 127 come back as '?'.
            var chars = dup.ToCharArray().Select(x => (byte)x);

            if (!string.IsNullOrEmpty(dup))
            {
                bld.AppendFormat(",{0}", new string(Encoding.ASCII.GetChars(chars.ToArray())));
            }
            else
            {
                bld.Append(",0");
            }

            return bld.ToString();
        }

        #endregion        
    }
}
