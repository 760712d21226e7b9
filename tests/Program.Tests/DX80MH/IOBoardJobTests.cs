/*
 * Runs the multihop I/O board jobs end to end. Each test starts a StandIn, presets registers on
 * its Multihop board, opens a TCP Comms link to it and drives a DX80_MH Device at server 200. It
 * then checks both what the Device returns and what the board holds afterwards. Configuration work
 * keeps one order: a Radio whose type is set lists the registers, GetConfiguration fills them, the
 * model is changed, GetConfigurationData builds the write set and SendConfiguration sends it. AT
 * commands go straight through Comms.SynchronousTXRX, and a shortened timeout shows how the jobs
 * end when an address gives no answer.
 */
using System.IO.Ports;
using CommsLibNetX;
using DeviceStandIn;
using DX80_MH;
using Protocols;

namespace Program.Tests.DX80MH
{
    /// <summary>
    /// The I/O board jobs as the tool runs them (DeviceVM.SettingsGeneral, .IOBoard and .IOBoardOperationsAndLogFiles: new DX80_MH.Device(comms, 40, 2000)
    /// at slave ID 200), against the stand-in's multihop board over TCP.
    /// </summary>
    // The board that owns the points is static on Input and Output, so these tests do not run alongside each other.
    [Collection("DX80MH board")]
    public class IOBoardJobTests
    {
        /// <summary>
        /// Opens a TCP link to the loopback address at the given port. The timeout is the only
        /// entry of the timeout list, so a caller can shorten it, as
        /// NoReplyFromTheAddressGivesNoInformation does with 300.
        /// </summary>
        static CommsLibNetX.Comms LinkTo(int port, int timeout = 1000)
        {
            var comms = new CommsLibNetX.Comms();
            comms.ConfigureCommsWEth(CommsLibNetX.Comms.TimeoutPolicy.None, 20, "COM2", CommsLibNetX.Comms.ConnectionType.TCP, 1, 19200,
                new List<int> { timeout }, Parity.None, CancellationToken.None, "127.0.0.1", port);
            return comms;
        }

        /// <summary>
        /// Each call builds a new Comms through LinkTo, so tests that need several jobs on one link
        /// keep the Device they got.
        /// </summary>
        static Device BoardDevice(StandIn standIn) => new Device(LinkTo(standIn.Port), 40, 2000);

        /// <summary>
        /// Loads a model from the board: one GetConfiguration call at server 200 for every register
        /// the Radio lists, and its answer goes straight into SetConfigurationData on the same
        /// Radio.
        /// </summary>
        static void ReadAll(Device device, Radio radio)
        {
            var parameterstoread = new List<ushort>(radio.RegistersToRead());
            radio.SetConfigurationData(device.GetConfiguration(200, parameterstoread, null, CancellationToken.None));
        }

        [Fact]
        public void ControllerFirmwareThatDoesNotParseGivesNoSLID()
        {
            using var standIn = new StandIn { FirmwareVersion = "build-x" }.Start();

            // The SLID lookup depends on the controller's firmware version, and with a version
            // string that does not parse it returns -1 instead of an ID.
            Assert.Equal(-1, BoardDevice(standIn).DXM_GetRFSlid(CancellationToken.None));
        }

        [Fact]
        public void ConfigurationIsReadChangedSentAndReadBack()
        {
            using var standIn = new StandIn().Start();
            var board = standIn.Multihop;
            board[3001] = 1;        // Discrete1 PNP
            board[3308] = 500;      // Analog1 threshold
            board[605] = 4201;      // remap register 5
            var device = BoardDevice(standIn);
            // The radio type fixes the point layout. With DX80MHP, Inputs[0], Inputs[2] and
            // RemapRegisters[4] are the points behind the registers preset above, as the first
            // three asserts show.
            var radio = new Radio { RadioTypeEnum = Radio.MHRadioType.DX80MHP };

            ReadAll(device, radio);

            Assert.Equal(1, radio.Inputs[0].DiscretePNPorNPN);
            Assert.Equal(500, radio.Inputs[2].AnalogThreshold);
            Assert.Equal(4201, radio.RemapRegisters[4].Register);

            radio.Inputs[2].AnalogThreshold = 750;
            radio.Outputs[0].DigitalDefaultOutputState = 1;
            radio.RemapRegisters[0].Register = 1101;
            // Each flash pattern half is 64 bits and so spans several 16-bit registers. The
            // read-back below checks that both halves come back whole, including the set top bit.
            radio.FlashPatterns[1].High = 0x0123456789ABCDEF;
            radio.FlashPatterns[1].Low = 0xF0F0000000000001;
            var config = radio.GetConfigurationData();
            // The counter's preset registers are written only by the preset job.
            Assert.DoesNotContain((ushort)3504, config.Keys);

            // The asserts after the send look at the board itself: 3308 holds the new threshold,
            // 3701 the default state of Outputs[0] and 601 the first remap register.
            Assert.True(device.SendConfiguration(200, config, null, CancellationToken.None));

            Assert.Equal(750, board[3308]);
            Assert.Equal(1, board[3701]);
            Assert.Equal(1101, board[601]);
            // A fresh Radio read from the board has to give the same values and the same write
            // set. That makes SetConfigurationData and GetConfigurationData a round trip for every
            // register sent.
            var again = new Radio { RadioTypeEnum = Radio.MHRadioType.DX80MHP };
            ReadAll(device, again);
            Assert.Equal(750, again.Inputs[2].AnalogThreshold);
            Assert.Equal(1, again.Outputs[0].DigitalDefaultOutputState);
            Assert.Equal(1101, again.RemapRegisters[0].Register);
            Assert.Equal(0x0123456789ABCDEFUL, again.FlashPatterns[1].High);
            Assert.Equal(0xF0F0000000000001UL, again.FlashPatterns[1].Low);
            Assert.Equal(config, again.GetConfigurationData());
        }

        [Fact]
        public void CounterPresetsReachTheNormalAndTheUniversalCounter()
        {
            using var standIn = new StandIn().Start();
            var device = BoardDevice(standIn);
            // DXM100x1 is used because this type has both a Counter1 input and a Universal1 input.
            var radio = new Radio { RadioTypeEnum = Radio.MHRadioType.DXM100x1 };
            var counter = radio.Inputs.Single(i => i.InType == Input.InputType.Counter1);
            var universal = radio.Inputs.Single(i => i.InType == Input.InputType.Universal1);
            counter.CounterPresetValue = 70000;
            universal.UniversalPresetCounterValue = 123456;

            // As BaseVM.AsyncWriteCounterPresetCommand splits them.
            bool normal = device.SendPresetCounterValue(200, counter.CounterPresetRegister, (ushort)(counter.CounterPresetValue >> 16),
                (ushort)(counter.CounterPresetValue & 0xFFFF), isUniversal: false, ct: CancellationToken.None);
            // Split example: 70000 gives high word 1 and low word 4464 (65536 + 4464), and 123456
            // gives high word 1 and low word 57920.
            bool univ = device.SendPresetCounterValue(200, universal.UniversalCounterPresetRegister, (ushort)(universal.UniversalPresetCounterValue >> 16),
                (ushort)(universal.UniversalPresetCounterValue & 0xFFFF), isUniversal: true, ct: CancellationToken.None);

            Assert.True(normal);
            Assert.True(univ);
            // CounterValue and UniversalCounterValue put the two words back together on the
            // board's side, so equality shows that both halves arrived in the right order.
            Assert.Equal(70000u, standIn.Multihop.CounterValue(3500));
            // Register 3503 still reads 0 after the normal preset was written at 3500.
            Assert.Equal(0, standIn.Multihop[3503]);
            Assert.Equal(123456u, standIn.Multihop.UniversalCounterValue(3300));
            // IsDXM100x1 is true for a universal input whose radio is of type DXM100x1.
            Assert.True(universal.IsDXM100x1);
        }

        [Fact]
        public void RestoreDefaultsPutsBackOnlyWhatWasAskedFor()
        {
            using var standIn = new StandIn().Start();
            var board = standIn.Multihop;
            board[3001] = 1;
            board[601] = 777;
            var device = BoardDevice(standIn);

            // DefaultIOConfig restores only the I/O settings: 3001 goes back to 0 while the remap
            // register 601 keeps 777, and the board counts one restore.
            Assert.True(device.InitializeDevice(200, Radio.ResetParameters.DefaultIOConfig, null, CancellationToken.None));

            Assert.Equal(0, board[3001]);
            Assert.Equal(777, board[601]);
            Assert.Equal(1, board.RestoreCount);
            // With ResetParameters.None the call returns false and the board's restore count stays
            // at 1.
            Assert.False(device.InitializeDevice(200, Radio.ResetParameters.None));
            Assert.Equal(1, board.RestoreCount);
        }

        [Fact]
        public void ManufacturingAndFirmwareInformationComeFromTheBoard()
        {
            using var standIn = new StandIn().Start();
            // Six characters fill three registers, two characters to a register, as
            // TextRegistersDecodeToWhatWasEncoded shows.
            standIn.Multihop.SetString(4111, 3, "100002");
            var device = BoardDevice(standIn);

            // The serial number and production date are the StandIn's own values, and only the
            // model number was preset above.
            var info = device.GetManufacturingInformation(200, null, CancellationToken.None);
            var firmware = device.GetFirmwareInformation(200);

            Assert.Equal("123456", info.SerialNumber);
            Assert.Equal("100002", info.ModelNumber);
            Assert.Equal("141226", info.Productiondate);
            // The model number read back has to be one of the part numbers
            // Radio.KnownRadioPartNumbers lists.
            Assert.Contains(int.Parse(info.ModelNumber), Radio.KnownRadioPartNumbers);
            Assert.Equal("211001", firmware.RF_Firmware_PN);
            // Versions come back as text with two digits after the point, as 1.04 and 3.06 show.
            Assert.Equal("1.23", firmware.RF_Firmware_Version);
            Assert.Equal("211002", firmware.RF_EEPROM_PN);
            Assert.Equal("1.04", firmware.RF_EEPROM_Version);
            Assert.Equal("211004", firmware.LCD_EEPROM_PN);
            Assert.Equal("3.06", firmware.LCD_EEPROM_Version);
        }

        [Fact]
        public void TimeSliceAndNameAreRead()
        {
            using var standIn = new StandIn().Start();
            // Nine registers hold up to 18 characters, and the 11-character name reads back
            // without padding.
            standIn.Multihop.SetString(4201, 9, "Tank Farm 7");
            standIn.Multihop[6328] = 88;
            var device = BoardDevice(standIn);

            Assert.Equal("Tank Farm 7", device.GetName(200, null));
            // GetTimeSlice reads register 6328 together with 6201. Here 88 gives Twentyms with
            // 6201 as the board starts, and after the change below 20 gives Tenms.
            Assert.Equal(Radio.TimeSlice.Twentyms, device.GetTimeSlice(200));
            // Legacy firmware: one frequency, and the timing counts are halves.
            standIn.Multihop[6201] = 1;
            standIn.Multihop[6328] = 20;
            Assert.Equal(Radio.TimeSlice.Tenms, device.GetTimeSlice(200));
        }

        [Fact]
        public void SiteSurveyStartsGivesDataAndStops()
        {
            using var standIn = new StandIn().Start();
            standIn.Multihop.SurveyHears = (31, 5, 2, 3);
            var device = BoardDevice(standIn);

            Assert.True(device.StartSiteSurvey(200));
            var data = device.GetSiteSurveyData(200);
            Assert.True(device.StopSiteSurvey(200));

            Assert.True(data.ReadFromRadio);
            Assert.Equal((31, 5, 2, 3), (data.Green, data.Yellow, data.Red, data.Misses));
            // 38 is the sum of the green, yellow and red counts, 31 + 5 + 2.
            Assert.Equal(38, data.SignalStrength);
            // StopSiteSurvey leaves the board's register 6451 at 0.
            Assert.Equal(0, standIn.Multihop[6451]);
        }

        [Fact]
        public void TopologyIsReadDirectlyThroughTheMasterPingAndByMultihopAddress()
        {
            using var standIn = new StandIn().Start();
            var board = standIn.Multihop;
            board[6001] = 1;
            board[6502] = 10;
            board[6503] = 3;
            board[6504] = 1201;
            board[6505] = 0xFFFF;
            board[6506] = 1201;
            board[6808] = 55;
            board[7001] = 2;
            board[7002] = 1001;
            var device = BoardDevice(standIn);

            Assert.Equal(Radio.RadioRole.Master, device.GetRole(200));
            Assert.Equal((ushort)1201, device.GetDeviceAddress(200));
            Assert.Equal((ushort)1001, device.GetParentMultihopAddress(200));
            Assert.Equal(new List<ushort> { 1001 }, device.GetRoutingTable(200));
            Assert.Equal(new List<ushort> { 10, 12 }, device.GetAllMHIDToModbusID(200, null)[1201]);
            // GetMasterAddress returns the master's Modbus ID and multihop address as a pair of
            // nullable values: 55 and 1201 here.
            Assert.Equal(Tuple.Create((ushort?)55, (ushort?)1201), device.GetMasterAddress(0));
            // The lookup by multihop address goes out as an MHAddress message and finds 55, the
            // value preset at 6808.
            Assert.Equal((ushort)55, device.GetModbusID(DX80MH_ModbusMessage.MHAddress, 1201));
            // A multihop address nobody has is not answered.
            Assert.Empty(device.Modbus_ReadRegisters(DX80MH_ModbusMessage.MHAddress, 6401, 1, 999));
        }

        [Fact]
        public void ATCommandsReadAndSetAParameterAndLeaveATMode()
        {
            using var standIn = new StandIn().Start();
            // The test keeps this Comms so that it can send the AT frames itself on the same link.
            var comms = LinkTo(standIn.Port);
            // The device object sends AT commands on a serial link only; the frames are the same.
            Assert.False(new Device(comms, 40, 2000).EnterATMode());
            // Only the entry frame is built with true. The others carry a command, and a payload
            // when they set a value.
            var entry = new DX80MH_ATCommand(true);
            var read = new DX80MH_ATCommand(false) { TXCommand = "ID" };
            var set = new DX80MH_ATCommand(false) { TXCommand = "ID", TXPayload = "201" };
            var exit = new DX80MH_ATCommand(false) { TXCommand = "CN" };

            // The four frames go out in this order on one link: entry first, the read before the
            // set so it still sees 200, and CN last to leave AT mode.
            comms.SynchronousTXRX(new List<ISynchronousComms> { entry, read, set, exit });

            Assert.Equal("OK", entry.RXMessage);
            Assert.Equal("200", read.RXMessage);
            Assert.Equal("OK", set.RXMessage);
            Assert.Equal(CommsLibNetX.Comms.Errors.Success, exit.RXStatus);
            Assert.Equal("201", standIn.Multihop.ATParameters["ID"]);
            Assert.False(standIn.Multihop.InATMode);
        }

        [Fact]
        public void NoReplyFromTheAddressGivesNoInformation()
        {
            using var standIn = new StandIn().Start();
            // The timeout of 300 keeps the jobs at the unanswered server 17 short.
            var device = new Device(LinkTo(standIn.Port, 300), 40, 2000);

            // With no answer from server 17, the information read gives null instead of an object.
            Assert.Null(device.GetManufacturingInformation(17));
            Assert.False(device.SendConfiguration(17, new Dictionary<ushort, ushort> { { 3001, 1 } }));
            // The failed send did not reach the board at server 200 either: register 3001 still
            // holds 0.
            Assert.Equal(0, standIn.Multihop[3001]);
        }
    }
}
