/*
 * Drives DXMProtocol and DXMMessage over a Comms configured for TCP against StandIn on loopback,
 * each test starting its own StandIn with the identity values it expects back. Send is the shared
 * path: one message goes out through DXMProtocol.Send and must come back with both statuses
 * Success. The last test covers failures: a port with no listener, then a listener that resets the
 * connection after reading the request. It then checks that the same Comms object still connects
 * once it is pointed at a live StandIn.
 */
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using CommsLibNetX;
using DeviceStandIn;

namespace Program.Tests.Comms
{
    /// <summary>
    /// The text commands the tool sends over TCP (ConnectGrVM / DXM700VM: ConfigureCommsWEth, then
    /// DXMProtocol.Send), against the device stand-in.
    /// </summary>
    public class ControllerLinkTests
    {
        static CommsLibNetX.Comms LinkTo(int port)
        {
            var comms = new CommsLibNetX.Comms();
            // The port is a parameter rather than taken from a StandIn, so the last test can aim
            // at a port nothing listens on.
            comms.ConfigureCommsWEth(CommsLibNetX.Comms.TimeoutPolicy.None, 20, "COM2", CommsLibNetX.Comms.ConnectionType.TCP, 0, 19200,
                new List<int> { 500 }, Parity.None, CancellationToken.None, "127.0.0.1", port);
            return comms;
        }

        static DXMProtocol Send(CommsLibNetX.Comms comms, int command)
        {
            var proto = new DXMProtocol(comms) { MessageFormat = CommsLibNetX.Comms.PacketFormat.ASCII, TXCommand = command };
            // Send takes a list; the message is both the sender and its only entry.
            Assert.True(proto.Send(new List<ISynchronousComms> { proto }));
            Assert.Equal(CommsLibNetX.Comms.Errors.Success, proto.TXStatus);
            Assert.Equal(CommsLibNetX.Comms.Errors.Success, proto.RXStatus);
            return proto;
        }

        [Fact]
        public void IdentifyReadsVersionModelAndSerialFromTheController()
        {
            // These values are what the StandIn returns to the identify commands asserted below.
            using var device = new StandIn { FirmwareVersion = "03.14.15", Model = "817958", SerialNumber = "4242" }.Start();
            var comms = LinkTo(device.Port);

            // Going by the asserts, commands 103, 113 and 114 return the version, the model and
            // the serial, in that order.
            string version = Send(comms, 103).RXMessage;
            string model = Send(comms, 113).RXMessage;
            string serial = Send(comms, 114).RXMessage;

            // Sliced as ConnectGrVM slices the replies.
            Assert.Equal("03.14.15", version.Substring(version.IndexOf("RSP")).Substring(7, 8));
            // From RSP, seven characters are skipped: RSP and four more, like the RSP0200 of the
            // reboot reply. The version then takes exactly 8 characters, "03.14.15", while the
            // model and serial take the rest minus the trailing carriage return.
            Assert.Equal("817958", model.Substring(model.IndexOf("RSP")).Substring(7).TrimEnd('\r'));
            Assert.Equal("4242", serial.Substring(serial.IndexOf("RSP")).Substring(7).TrimEnd('\r'));
        }

        [Fact]
        public void RebootIsAnsweredAndRestartsTheController()
        {
            using var device = new StandIn().Start();

            var reply = Send(LinkTo(device.Port), (int)DXMProtocol.Commands.Reboot);

            // RSP0200 opens the answer to the reboot command, and the StandIn counts exactly one
            // reboot.
            Assert.StartsWith("RSP0200", reply.RXMessage);
            Assert.Equal(1, device.RebootCount);
        }

        [Fact]
        public void SynchronousTXRXOverTcpAnswersEveryMessageOfTheList()
        {
            using var device = new StandIn { FirmwareVersion = "03.14.15", SerialNumber = "4242" }.Start();
            // Typed as the interface, so SynchronousTXRX is reached through IBaseComms and must
            // answer both messages of the one list.
            IBaseComms comms = LinkTo(device.Port);
            var version = new Protocols.DXMMessage { TXCommandEnum = Protocols.DXMMessage.APICommand.Comms_Get_FW_Version };
            var serial = new Protocols.DXMMessage { TXCommandEnum = Protocols.DXMMessage.APICommand.Comms_Get_SN };

            comms.SynchronousTXRX(new List<ISynchronousComms> { version, serial });

            Assert.Equal(CommsLibNetX.Comms.Errors.Success, version.RXStatus);
            // RXPayload holds the reply's fields: the version is the first field, and the serial
            // is the only one.
            Assert.Equal("03.14.15", version.RXPayload[0]);
            Assert.Equal(CommsLibNetX.Comms.Errors.Success, serial.RXStatus);
            Assert.Equal(new List<string> { "4242" }, serial.RXPayload);
        }

        [Fact]
        public void NothingListeningLeavesTheStatusUnsentAndTheNextConnectWorks()
        {
            // Binding to port 0 lets the OS pick a free port; stopping the listener leaves nothing
            // listening there, so the connect is refused.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var comms = LinkTo(port);
            var proto = new DXMProtocol(comms) { MessageFormat = CommsLibNetX.Comms.PacketFormat.ASCII, TXCommand = 103 };

            bool sent = proto.Send(new List<ISynchronousComms> { proto });

            // A refused connect returns false and leaves both statuses at None, marking the
            // message as never sent, while CommsBuffer still holds data.
            Assert.False(sent);
            Assert.Equal(CommsLibNetX.Comms.Errors.None, proto.TXStatus);
            Assert.Equal(CommsLibNetX.Comms.Errors.None, proto.RXStatus);
            Assert.NotEmpty(comms.CommsBuffer);
            // The other send path, SyncTXRX_DXM, must also leave the message unsent.
            comms.SyncTXRX_DXM(new List<ISynchronousComms> { proto });
            Assert.Equal(CommsLibNetX.Comms.Errors.None, proto.TXStatus);

            // A controller that drops the link unanswered leaves nothing behind that blocks the next connect.
            var dropping = new TcpListener(IPAddress.Loopback, 0);
            dropping.Start();
            comms.IPPort = ((IPEndPoint)dropping.LocalEndpoint).Port;
            // Long enough for the drop to come while the link waits for the answer.
            comms.Timeout = 5000;
            // Accepts one client, reads the request and closes with a zero linger, which resets
            // the connection instead of answering.
            var drop = new Thread(() =>
            {
                var client = dropping.AcceptTcpClient();
                client.GetStream().Read(new byte[64]);
                client.Client.Close(0);
            });
            drop.Start();
            var unanswered = new DXMProtocol(comms) { MessageFormat = CommsLibNetX.Comms.PacketFormat.ASCII, TXCommand = 103 };
            unanswered.Send(new List<ISynchronousComms> { unanswered });
            // Joined before the assert, so the drop has surely happened by then.
            drop.Join();
            dropping.Stop();
            Assert.NotEqual(CommsLibNetX.Comms.Errors.Success, unanswered.RXStatus);

            // The same link, pointed at a listening controller, connects.
            using var device = new StandIn { FirmwareVersion = "03.14.15" }.Start();
            // Only the port changes; the next send must reconnect on the same Comms object.
            comms.IPPort = device.Port;
            Assert.Contains("03.14.15", Send(comms, 103).RXMessage);
        }
    }
}
