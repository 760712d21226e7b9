using DX80;

namespace Program.Tests.DX80
{
    /// <summary>
    /// The gateway model's heartbeat rule and its clearing, which reads and writes rest on.
    /// </summary>
    public class GatewayTests
    {
        [Fact]
        public void HeartbeatMissesAreDerivedBackFromTheStoredHeartbeats()
        {
            // Node heartbeat 70 with 10 misses stores a gateway heartbeat of 80; the 16-unit
            // allowance belongs to node heartbeats of 80 and more only.
            var gateway = new Gateway();
            gateway.NodeHeartbeat = 70;
            gateway.NodeHeartbeatMisses = 10;
            Assert.Equal("00:00:10.000", gateway.HeartbeatTimeout);

            gateway.NotifyAll();
            Assert.Equal(10, gateway.NodeHeartbeatMisses);

            gateway.NodeHeartbeat = 80;
            gateway.NotifyAll();
            Assert.Equal(10, gateway.NodeHeartbeatMisses);
        }

        [Fact]
        public void ClearKeepsOnlyTheLCDParametersTheGatewayHas()
        {
            var gateway = new Gateway();
            gateway.HostTimeoutValue = Gateway.HostTimeout.oneSecond;

            gateway.Clear();

            Assert.Equal(new[] { GatewayLCDParameters.HostTimeout, GatewayLCDParameters.AutoRecovery }, gateway.SystemParameters.Keys.OrderBy(k => k));
            Assert.All(gateway.SystemParameters.Values, Assert.Null);
            Assert.Equal(gateway.SystemParameters.Keys, gateway.SystemParametersToWrite.Keys);
            // Nothing is left set or waiting to be written.
            Assert.False(gateway.InUse);
            Assert.DoesNotContain(true, gateway.DeviceParametersToWrite.Values);
        }
    }
}
