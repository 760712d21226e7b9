using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using DeviceStandIn;
using static CommsLibNetX.Comms;

namespace Program.Tests.Listeners
{
    /// <summary>
    /// The IP listener as the UDP watcher drives it on the tool's comms object (OpenUDPListener from
    /// the setup dialog, UDPBuffer as the window's log, SendListenerTraffic from its send box,
    /// CloseUDPListener when it closes), with the stand-in on loopback as the device. The serial
    /// listener cannot be opened here: no serial port is listed.
    /// </summary>
    public class ListenerTests
    {
        static CommsLibNetX.Comms LinkTo(StandIn standIn)
        {
            var comms = new CommsLibNetX.Comms();
            comms.ConfigureCommsWEth(TimeoutPolicy.None, 20, "COM2", ConnectionType.TCP, 1, 19200,
                new List<int> { 1000 }, Parity.None, CancellationToken.None, "127.0.0.1", standIn.Port);
            return comms;
        }

        /// <summary>
        /// Opens the listener on a port that was free a moment ago; tests running beside this one
        /// take ports too, so a port taken meanwhile is passed over.
        /// </summary>
        static async Task<int> OpenOnAFreePort(CommsLibNetX.Comms comms)
        {
            for (int tries = 0; tries < 10; tries++)
            {
                int port;
                using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                    port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
                if (await comms.OpenUDPListener("127.0.0.1", port))
                    return port;
            }
            throw new InvalidOperationException("no free UDP port");
        }

        static bool Arrives(CommsLibNetX.AsyncObservableCollection<string> log, string text)
        {
            var until = DateTime.Now.AddSeconds(3);
            while (DateTime.Now < until)
            {
                if (log.ToArray().Any(line => line.Contains(" RX: " + text)))
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        [Fact]
        public async Task TrafficThePeerPushesArrivesInTheWatcherLog()
        {
            using var standIn = new StandIn().Start();
            var comms = LinkTo(standIn);
            int port = await OpenOnAFreePort(comms);
            try
            {
                standIn.PushToListener(port, "Node 3 input 1 = 42");
                Assert.True(Arrives(comms.UDPBuffer, "Node 3 input 1 = 42"));
                Assert.True(comms.PassThruRunning);
            }
            finally
            {
                comms.CloseUDPListener();
            }
            Assert.False(comms.PassThruRunning);
        }

        [Fact]
        public async Task APassThroughCommandGetsTheDevicesReply()
        {
            using var standIn = new StandIn().Start();
            var comms = LinkTo(standIn);
            int port = await OpenOnAFreePort(comms);
            try
            {
                standIn.PushToListener(port, "ready");
                Assert.True(Arrives(comms.UDPBuffer, "ready"));

                Assert.True(comms.ListenerOpenForArbitraryComms);
                comms.SendListenerTraffic("CMD0103");

                Assert.True(Arrives(comms.UDPBuffer, "RSP0103" + standIn.FirmwareVersion));
            }
            finally
            {
                comms.CloseUDPListener();
            }
        }

        [Fact]
        public async Task AListenerPortThatIsTakenIsNotOpenedAndNothingIsSent()
        {
            using var standIn = new StandIn().Start();
            var comms = LinkTo(standIn);
            using var holder = new UdpClient(0);
            int port = ((IPEndPoint)holder.Client.LocalEndPoint).Port;

            Assert.False(await comms.OpenUDPListener("127.0.0.1", port));

            Assert.NotEmpty(comms.UDPBuffer);
            Assert.False(comms.PassThruRunning);
            Assert.False(comms.ListenerOpenForArbitraryComms);
            comms.SendListenerTraffic("CMD0103");
            Assert.Contains(comms.CommsBuffer.ToArray(), line => line.StartsWith("Listener not open"));
            Assert.DoesNotContain(standIn.Log.ToArray(), line => line.Contains("CMD0103"));
        }
    }
}
