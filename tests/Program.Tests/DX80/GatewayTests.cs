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

            // A miss count the setter takes can reach past 16 bits: the heartbeat stops at its largest value.
            gateway.TDMA = (TDMASettings)1;
            gateway.NodeHeartbeatMisses = 40000;
            Assert.Equal("02:16:31.875", gateway.HeartbeatTimeout);
        }

        [Fact]
        public void PollCountsShowAsTheSameTimesUnderACommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var gateway = new Gateway { PollingInterval = PollingIntervals.FiveHundredms, RelinkCount = 20 };

                Assert.Equal("00:00:10.000", gateway.RelinkTime);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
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
