/*
 * Runs DX80.Device jobs against the StandIn's gateway over loopback TCP. Each result is checked
 * two ways: against what the gateway stores, and by reading back through a Device. The stored
 * forms are Parameters keyed by (radio, group, parameter), EEPROM blocks, Links and Registers. A
 * radio is in the system only if it is added to Gateway.Radios before the job, while ID 0 answers
 * as the gateway itself. The asserts pin the Device's scaling, text and packing rules with
 * concrete numbers.
 */
using System.IO.Ports;
using System.Text;
using CommsLibNetX;
using DeviceStandIn;
using DX80;

namespace Program.Tests.DX80
{
    /// <summary>
    /// The gateway and radio jobs of DX80.Device (made as the tool makes it, new Device(comms, 40))
    /// against the stand-in gateway, over the comms object's own TCP settings on loopback. A
    /// system-control call holds register traffic off for 10 s in that Device, so a read-back after
    /// one goes through a new Device, as the tool makes one for each job.
    /// </summary>
    public class DeviceTests
    {
        static CommsLibNetX.Comms LinkTo(StandIn standIn)
        {
            var comms = new CommsLibNetX.Comms();
            comms.ConfigureCommsWEth(CommsLibNetX.Comms.TimeoutPolicy.None, 20, "COM2", CommsLibNetX.Comms.ConnectionType.TCP, 0, 19200,
                new List<int> { 500 }, Parity.None, CancellationToken.None, "127.0.0.1", standIn.Port);
            return comms;
        }

        static Device DeviceOn(StandIn standIn) => new Device(LinkTo(standIn), 40);

        /// <summary>
        /// Copies the text's ASCII bytes into the block at start, overwriting what was there; text
        /// that runs past the block end makes CopyTo throw.
        /// </summary>
        static void Put(byte[] columns, int start, string text) => Encoding.ASCII.GetBytes(text).CopyTo(columns, start);

        [Fact]
        public void DevicesInSystemListsTheRadiosTheGatewayHas()
        {
            using var standIn = new StandIn().Start();
            standIn.Gateway.Radios.UnionWith(new[] { 3, 18, 47 });

            // 0 leads the list although it was never added to Radios; the added radios follow it.
            Assert.Equal(new List<int> { 0, 3, 18, 47 }, DeviceOn(standIn).DevicesInSystem());
        }

        [Fact]
        public void NodeIOConfigurationIsWrittenAndReadBack()
        {
            using var standIn = new StandIn().Start();
            standIn.Gateway.Radios.Add(5);
            var node = new Node(5);
            var input = node.InputPoints[0];
            input.Enabled = true;
            input.Units = InputUnits.ZeroTo10V;
            input.Threshold = 5m;
            input.SampleRate = 32;
            input.SupplyWarmup = TimeSpan.FromMilliseconds(100);
            var output = node.OutputPoints[0];
            output.Units = OutputUnits.FourTo20ma;
            output.DefaultValue = 12m;

            var device = DeviceOn(standIn);
            // Point 1 carries the first input and point 9 the first output; their parameters land
            // in groups 0xA1 and 0xA9.
            Assert.True(device.WriteAllIOPoints(node, null, 1));
            Assert.True(device.WriteAllIOPoints(node, null, 9));

            // A threshold of 5 on a 0–10 V input is stored as 32768, half of the 16-bit span.
            Assert.Equal(32768, standIn.Gateway.Parameters[(5, 0xA1, (int)IOExtendedControlParameters.THRESHOLD)]);
            Assert.Equal(32, standIn.Gateway.Parameters[(5, 0xA1, (int)IOExtendedControlParameters.SAMPLE_INTERVAL)]);
            Assert.Equal((ushort)OutputUnits.FourTo20ma, standIn.Gateway.Parameters[(5, 0xA9, (int)IOExtendedControlParameters.UNITS)]);
            // A successful write clears the pending flag for the threshold.
            Assert.False(input.EEPROMDataToWrite[IOExtendedControlParameters.THRESHOLD]);

            var readBack = new Node(5);
            // Read into a fresh Node, so every value comes from the gateway and not from the
            // object that was written.
            Assert.True(device.ReadAllIOPoints(readBack, null, 1));
            Assert.True(device.ReadAllIOPoints(readBack, null, 9));
            Assert.True(readBack.InputPoints[0].Enabled);
            Assert.Equal(InputUnits.ZeroTo10V, readBack.InputPoints[0].Units);
            // Compared to 3 decimals because the threshold passes through the 16-bit scaling in
            // both directions.
            Assert.Equal(5.0, (double)readBack.InputPoints[0].Threshold, 3);
            Assert.Equal((ushort)32, readBack.InputPoints[0].SampleRate);
            // 100 ms is not a whole count of 62.5 ms, so it goes up to the next: 125 ms.
            Assert.Equal(125.0, readBack.InputPoints[0].SupplyWarmup.TotalMilliseconds);
            Assert.Equal(OutputUnits.FourTo20ma, readBack.OutputPoints[0].Units);
            Assert.Equal(12.0, (double)readBack.OutputPoints[0].DefaultValue, 3);
        }

        [Fact]
        public void SystemParametersAndNameAreWrittenAndReadBack()
        {
            using var standIn = new StandIn().Start();
            var gateway = new Gateway();
            gateway.NodeHeartbeat = 40;
            gateway.NodeHeartbeatMisses = 3;
            gateway.PollingInterval = PollingIntervals.FiveHundredms;
            gateway.RelinkCount = 20;
            gateway.HostTimeoutValue = Gateway.HostTimeout.fourSecond;
            gateway.AutoRecovery = true;
            gateway.Name = "Line 4";

            Assert.True(DeviceOn(standIn).WriteSystemParameters(gateway));

            // A heartbeat of 40 with 3 misses is stored as 43 in this parameter, and the read-back
            // below gives 40 and 3 again.
            Assert.Equal(43, standIn.Gateway.Parameters[(0, 0xB3, (int)GatewaySystemParameters.GatewayHeartbeat)]);
            Assert.Equal((ushort)Gateway.HostTimeout.fourSecond, standIn.Gateway.Parameters[(0, 0xB4, (int)GatewayLCDParameters.HostTimeout)]);
            // The name is upper-cased and padded with spaces to 18 bytes in block 2 of the
            // gateway's LCD EEPROM.
            Assert.Equal("LINE 4            ", Encoding.ASCII.GetString(standIn.Gateway.EEPROM(0, DX80Micro.LCD, 2), 0, 18));

            var readBack = new Gateway();
            Assert.True(DeviceOn(standIn).ReadSystemParameters(readBack));
            Assert.Equal(40, readBack.NodeHeartbeat);
            Assert.Equal(3, readBack.NodeHeartbeatMisses);
            Assert.Equal(PollingIntervals.FiveHundredms, readBack.PollingInterval);
            // RelinkCount 20 reads back as a time: 20 × 500 ms polling gives 10 s.
            Assert.Equal("00:00:10.000", readBack.RelinkTime);
            Assert.Equal(Gateway.HostTimeout.fourSecond, readBack.HostTimeoutValue);
            Assert.True(readBack.AutoRecovery);
            Assert.Equal("LINE 4", readBack.Name.TrimEnd());
            // A name that was just read is not flagged for writing.
            Assert.False(readBack.WriteName);
        }

        [Fact]
        public void NodeNameGoesToItsOwnRadio()
        {
            using var standIn = new StandIn().Start();
            standIn.Gateway.Radios.Add(12);
            var node = new Node(12) { Name = "tank-3" };
            node.RXTime = (RXInterval)4;

            Assert.True(DeviceOn(standIn).WriteSystemParameters(node, verifyWrite: true));

            // The parameters go to radio 12's own group, not to the gateway's.
            Assert.Equal(4, standIn.Gateway.Parameters[(12, 0xB2, (int)NodeSystemParameters.RXModeToggleTimer)]);
            // The name is upper-cased into the radio's RF block 0x3C, while the gateway's own name
            // block stays untouched, with a first byte of 0.
            Assert.Equal("TANK-3", Encoding.ASCII.GetString(standIn.Gateway.EEPROM(12, DX80Micro.RF, 0x3C), 0, 18).TrimEnd());
            Assert.Equal(0, standIn.Gateway.EEPROM(0, DX80Micro.LCD, 2)[0]);
        }

        [Fact]
        public void BindingCodeIsWrittenAndReadBack()
        {
            using var standIn = new StandIn().Start();
            var device = DeviceOn(standIn);

            Assert.True(device.WriteBindingCode(4321));

            // "00" "43" "21", first character in the low byte.
            Assert.Equal(0x3030, standIn.Gateway.Parameters[(0, 0xB1, 46)]);
            // 4321 becomes the six digits "004321", two characters per register with the first in
            // the low byte: "43" gives 0x34 low and 0x33 high, which is 0x3334.
            Assert.Equal(0x3334, standIn.Gateway.Parameters[(0, 0xB1, 47)]);
            Assert.Equal(0x3132, standIn.Gateway.Parameters[(0, 0xB1, 48)]);
            Assert.Equal(4321, device.ReadBindingCode());
            // 1000000 needs seven digits, one more than the three registers hold, so the write is
            // refused.
            Assert.False(device.WriteBindingCode(1000000));
        }

        [Fact]
        public void BaudParityAndServerIDAreChangedAndReadBack()
        {
            using var standIn = new StandIn().Start();

            // 2 is the gateway's starting baud code; each call below makes a new Device.
            Assert.Equal(2, DeviceOn(standIn).ReadBaudRate());
            Assert.True(DeviceOn(standIn).WriteBaudRate(4));
            // The baud code is stored in byte 1 of the gateway's LCD block 1.
            Assert.Equal(4, standIn.Gateway.EEPROM(0, DX80Micro.LCD, 1)[1]);
            Assert.Equal(4, DeviceOn(standIn).ReadBaudRate());
            Assert.False(DeviceOn(standIn).WriteBaudRate(3));

            // EEPROM returns the gateway's own block, so this seeds the low bits of byte 5 before
            // the parity write.
            standIn.Gateway.EEPROM(0, DX80Micro.LCD, 1)[5] = 0x05;
            Assert.True(DeviceOn(standIn).WriteParity(ParityWrapper.EvenParity));
            // The parity write keeps the other bits: 0x05 becomes 0x25, with only 0x20 added.
            Assert.Equal(0x25, standIn.Gateway.EEPROM(0, DX80Micro.LCD, 1)[5]);
            Assert.Equal(ParityWrapper.EvenParity, DeviceOn(standIn).ReadParity());

            // The gateway answers as server 1 until WriteSlaveID changes it.
            Assert.Equal(1, DeviceOn(standIn).ReadSlaveID());
            Assert.True(DeviceOn(standIn).WriteSlaveID(7));
            // The gateway now answers as server 7.
            Assert.Equal(7, DeviceOn(standIn).ReadSlaveID(GatewayID: 7));
        }

        [Fact]
        public void IOLinksAreWrittenAndReadBack()
        {
            using var standIn = new StandIn().Start();
            standIn.Gateway.Radios.Add(2);
            // Source point 1 of radio 2 goes to the gateway's point 9, and source point 3 goes to
            // device number 133 given as a raw int.
            var links = new List<IOLink>
            {
                new IOLink { SourceDevice = (LinkedRadio)2, SourceIOPoint = 1, DestinationDevice = LinkedRadio.gateway, DestinationIOPoint = 9 },
                new IOLink { SourceDevice = (LinkedRadio)2, SourceIOPoint = 3, DestinationDeviceInt = 133, DestinationIOPoint = 12 },
            };

            var device = DeviceOn(standIn);
            Assert.True(device.WriteIOLinkData(links));
            // Each written link has its WriteIOLink flag cleared.
            Assert.All(links, link => Assert.False(link.WriteIOLink));
            // The gateway is stored as device 100 in the link table, which is keyed by (radio,
            // source point).
            Assert.Equal(((byte)100, (byte)9), standIn.Gateway.Links[(2, 1)]);
            Assert.Equal(((byte)133, (byte)12), standIn.Gateway.Links[(2, 3)]);

            var read = device.ReadIOLinkData(deviceID: 2);
            // Eight links come back for radio 2, indexed by source point minus one, so points 1
            // and 3 are entries 0 and 2, and the unset point 2 is not in use.
            Assert.Equal(8, read.Count);
            Assert.Equal(LinkedRadio.gateway, read[0].DestinationDevice);
            Assert.Equal(9, read[0].DestinationIOPoint);
            // 133 reads back as device 5 with SourcePacked set, since 133 is 128 + 5.
            Assert.Equal((LinkedRadio)5, read[2].DestinationDevice);
            Assert.True(read[2].SourcePacked);
            Assert.Equal(12, read[2].DestinationIOPoint);
            Assert.False(read[1].InUse);
        }

        [Fact]
        public void ManufacturingInformationIsReadFromTheGatewayEEPROM()
        {
            using var standIn = new StandIn().Start();
            var rf = standIn.Gateway.EEPROM(0, DX80Micro.RF, 0);
            // RF block 0 holds the serial, model, production date, EEPROM part number and EEPROM
            // version at offsets 0, 6, 12, 21 and 27; block 0xFC of each micro holds its hex
            // version at 0 and hex part number at 8.
            Put(rf, 0, "123456");
            Put(rf, 6, "654321");
            Put(rf, 12, "200317");
            Put(rf, 21, "140203");
            Put(rf, 27, "105");
            Put(standIn.Gateway.EEPROM(0, DX80Micro.RF, 0xFC), 0, "V3 1 ");
            Put(standIn.Gateway.EEPROM(0, DX80Micro.RF, 0xFC), 8, "000120345");
            Put(standIn.Gateway.EEPROM(0, DX80Micro.LCD, 2), 23, "150412");
            Put(standIn.Gateway.EEPROM(0, DX80Micro.LCD, 2), 29, "2.1");
            Put(standIn.Gateway.EEPROM(0, DX80Micro.LCD, 0xFC), 0, "04.02");
            Put(standIn.Gateway.EEPROM(0, DX80Micro.LCD, 0xFC), 8, "00154321");

            var info = DeviceOn(standIn).ReadManufacturingInformation(0);

            Assert.Equal("123456", info.SerialNumber);
            Assert.Equal("654321", info.ModelNumber);
            Assert.Equal("200317", info.ProductionDate);
            Assert.Equal("140203", info.RFEEPPartNumber);
            // Stored digits are reformatted on read: "105" becomes "1.05", "V3 1 " becomes "V3.1",
            // and the hex part numbers lose their leading zeros.
            Assert.Equal("1.05", info.RFEEPVersion);
            Assert.Equal("V3.1", info.RFHexVersion);
            Assert.Equal("120345", info.RFHexPartNumber);
            Assert.Equal("150412", info.LCDEEPPartNumber);
            Assert.Equal("2.1", info.LCDEEPVersion);
            Assert.Equal("04.02", info.LCDHexVersion);
            Assert.Equal("154321", info.LCDHexPartNumber);
        }

        [Fact]
        public void SiteSurveyStartsGivesItsCountsAndEnds()
        {
            using var standIn = new StandIn().Start();
            standIn.Gateway.Radios.Add(4);
            // Survey counts for radio 4, in the order green, yellow, red, missed.
            standIn.Gateway.SurveyCounts[4] = (80, 12, 5, 3);
            var device = DeviceOn(standIn);

            Assert.True(device.StartSiteSurvey(4));
            Assert.True(device.InSiteSurvey);
            // Starting the survey sets the gateway's surveyed node; ending it sets the node back
            // to 0.
            Assert.Equal(4, standIn.Gateway.SurveyNode);

            var (ok, data) = device.GetSiteSurveyData();
            Assert.True(ok);
            Assert.Equal((4, 80, 12, 5, 3), (data.NodeID, data.Green, data.Yellow, data.Red, data.Missed));

            Assert.True(device.EndSiteSurvey());
            Assert.False(device.InSiteSurvey);
            Assert.Equal(0, standIn.Gateway.SurveyNode);
            // Once the survey has ended, the data call reports failure.
            Assert.False(device.GetSiteSurveyData().Item1);
        }

        [Fact]
        public void RawModbusWritesAndReadsInChunks()
        {
            using var standIn = new StandIn().Start();
            // 100 values from 300 to 30000, all of which fit in a ushort, go to registers 401 to
            // 500.
            var values = Enumerable.Range(1, 100).Select(x => (ushort)(x * 300)).ToList();
            var device = DeviceOn(standIn);

            Assert.True(device.Modbus_WriteRegisters(1, 401, values));

            Assert.Equal(values, Enumerable.Range(401, 100).Select(standIn.Gateway.Register));
            // Read back through the Device as well, slave 1, 100 registers from 401, and compared
            // value by value.
            Assert.Equal(values, device.Modbus_ReadRegisters(null, 1, 401, 100));
        }

        [Fact]
        public void ARadioNotInTheSystemFails()
        {
            using var standIn = new StandIn().Start();
            var comms = LinkTo(standIn);
            // Made by hand rather than through DeviceOn, so the test can reach the Comms and set
            // LineSilence on it.
            var device = new Device(comms, 40);
            // Shortens the waits between status polls (LineSilence × poll number).
            comms.LineSilence = 1;

            // Radio 9 was never added to Radios, so the reboot and the read to it fail, while ID
            // 0, the gateway, reboots.
            Assert.False(device.RebootRadio(9));
            Assert.False(device.ReadSystemParameters(new Node(9)));
            Assert.True(device.RebootRadio(0));

            // Only the last column of the parameter range is flagged, and its read-back fails.
            var node = new Node(9);
            node.DeviceParameters[NodeSystemParameters.NumberOfParameters] = 12;
            node.DeviceParametersToWrite[NodeSystemParameters.NumberOfParameters] = true;
            Assert.False(device.WriteSystemParameters(node, verifyWrite: true, UseLegacyCommands: true));
        }

        [Fact]
        public void ControllerFirmwareThatDoesNotParseGivesNoSLID()
        {
            using var standIn = new StandIn { FirmwareVersion = "build-x" }.Start();

            // A firmware version that does not parse must give -1 rather than throw.
            Assert.Equal(-1, DeviceOn(standIn).DXM_GetRFSlid());
        }
    }
}
