/*
 * Checks the bytes and fields that the message classes build and parse. No link is used, except
 * one TCP Comms that only supplies a transport name. Frames are compared whole, so a change to any
 * header, length or checksum byte fails a test, and the text tests check that a parse sets
 * RXStatus each time rather than keeping an earlier result.
 */
using CommsLibNetX;
using Protocols;

namespace Program.Tests.Comms
{
    /// <summary>
    /// The frames the message classes build and parse: Modbus RTU, the binary bus and the
    /// pick-to-light text frames.
    /// </summary>
    public class FrameTests
    {
        [Fact]
        public void ModbusReadHoldingRegistersFrameEndsWithItsCrcLowByteFirst()
        {
            // Slave 1, function ReadHoldingRegs, start 0x0000 and count 0x000A; the frame is those
            // bytes followed by the CRC, 0xC5 then 0xCD.
            var message = new ModbusProto { SlaveID = 1, TXCommand = (int)ModbusProto.Commands.ReadHoldingRegs, Payload = new List<byte> { 0x00, 0x00, 0x00, 0x0A } };

            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, message.TXMessageBin);
        }

        [Theory]
        [InlineData(false, new byte[] { 0xF4, 0x41, 0x3E, 0x01, 0x00, 0xAA, 0xE1, 0xFD })]
        [InlineData(true, new byte[] { 0xF4, 0x41, 0x3E, 0x01, 0xAA, 0xE1, 0xFD })]
        public void BusFrameSetTwiceHoldsOnlyTheLastDataAndItsChecksum(bool legacy, byte[] expected)
        {
            // The two expected frames differ only by the 0x00 before the data, which the legacy
            // form lacks; the header and checksum bytes are the same in both.
            var message = new ExtendedBannerBus(null, legacy) { TXAddress = 0x41, TXCommand = (byte)ExtendedBannerBus.Commands.Ping };
            message.TXData = new List<byte> { 0x11, 0x22, 0x33 };

            // The second assignment must replace the three bytes, not add to them: both the frame
            // and TXData hold only 0xAA.
            message.TXData = new List<byte> { 0xAA };

            Assert.Equal(expected, message.TXMessageBin);
            Assert.Equal(new List<byte> { 0xAA }, message.TXData);
        }

        [Fact]
        public void BusFrameWithoutALinkUsesTheLinkGivenBefore()
        {
            var tcp = new CommsLibNetX.Comms { Connection = CommsLibNetX.Comms.ConnectionType.TCP };
            Assert.Equal("Ethernet", new ExtendedBannerBus(tcp).Transport);

            // No link is passed here; the transport comes from the Comms given on the line above.
            Assert.Equal("Ethernet", new ExtendedBannerBus().Transport);
        }

        [Fact]
        public void SensorChangeParsedPrintsBackAsAFrameThatParsesTheSame()
        {
            // STX and ETX wrap comma-separated fields. Per the asserts, the first field is
            // sequence 5 and the fourth is job 7. The sixth splits as 01|02|0042 into mux board 1,
            // channel 2 and PTL address 42, and the last field is the serial.
            var received = new DXM_PTL { RXMessage = "\x02" + "5,20,20,7,0,01020042,123456" + "\x03" };
            Assert.Equal(CommsLibNetX.Comms.Errors.Success, received.RXStatus);

            // The RXMessage read back from the parsed message is fed to a fresh one, so any field
            // lost in the round trip shows up in the asserts.
            var again = new DXM_PTL { RXMessage = received.RXMessage };

            Assert.Equal(CommsLibNetX.Comms.Errors.Success, again.RXStatus);
            Assert.Equal(DXM_PTL.UnsolictedAction.SensorActive, again.RXUnsolictedAction);
            Assert.Equal(7, again.JobNumber);
            Assert.Equal((byte)1, again.MuxBoardAddress);
            Assert.Equal((byte)2, again.ChannelAddress);
            Assert.Equal(42u, again.PTLAddress);
            Assert.Equal(123456u, again.RXSerialNumber);
            Assert.Equal((ushort)5, again.SequenceNumber);
        }

        [Fact]
        public void MalformedSensorReplyIsBadDataEvenAfterAGoodOne()
        {
            var received = new DXM_PTL { RXMessage = "\x02" + "5,20,20,7,0,01020042,123456" + "\x03" };
            Assert.Equal(CommsLibNetX.Comms.Errors.Success, received.RXStatus);

            // As the link does it: the status is set to Success before the reply is handed in.
            received.RXStatus = CommsLibNetX.Comms.Errors.Success;
            // The fourth field is not a number and the frame is one field short, so the parse must
            // move the status off Success.
            received.RXMessage = "\x02" + "6,20,20,x,0,01020042" + "\x03";

            Assert.Equal(CommsLibNetX.Comms.Errors.BadData, received.RXStatus);
        }

        [Fact]
        public void NetworkHealthTakesTheSequenceNumberFromTheFirstField()
        {
            // A five-field frame of another kind; only its first field, 9, is taken as the
            // sequence number.
            var received = new DXM_PTL { RXMessage = "\x02" + "9,31,3,12,80" + "\x03" };

            Assert.Equal(CommsLibNetX.Comms.Errors.Success, received.RXStatus);
            Assert.Equal((ushort)9, received.SequenceNumber);
        }
    }
}
