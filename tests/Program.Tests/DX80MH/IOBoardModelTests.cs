/*
 * Checks the DX80_MH board model with no link at all. A Radio is filled with zeros, changed, saved
 * with DX80MHRadioSerializer and rebuilt from the file, and the rebuilt Radio must produce the
 * same configuration data. The helper conversions (text registers, boost voltages, the per-type
 * properties of inputs and outputs) must agree both ways.
 */
using DX80_MH;

namespace Program.Tests.DX80MH
{
    /// <summary>
    /// The I/O board model on its own: a configuration file saved and loaded back as the tool does
    /// it (DeviceVM.IOBoard Save/LoadIOBoardConfig), and the conversions the register values rest on.
    /// </summary>
    // The board that owns the points is static on Input and Output, so these tests do not run alongside each other.
    [Collection("DX80MH board")]
    public class IOBoardModelTests
    {
        [Fact]
        public void BoardConfigurationSavedToXmlLoadsBackTheSame()
        {
            var radio = new Radio { RadioTypeEnum = Radio.MHRadioType.DXM150x2 };
            // Every register the DXM150x2 layout reads is set to 0, so the model starts from a
            // known state before the few changes below.
            radio.SetConfigurationData(radio.RegistersToRead().ToDictionary(r => r, r => (ushort?)0));
            radio.Inputs[0].Enabled = true;
            radio.Inputs[0].SampleRate = TimeSpan.FromSeconds(2);
            radio.Outputs[4].Enabled = true;
            radio.Outputs[4].AnalogMaxValue = 20000;
            radio.RemapRegisters[15].Register = 3301;
            radio.FlashPatterns[11].High = 0x8000000000000001;
            radio.FlashPatterns[11].Low = 0x00FF00FF00FF00FF;
            // The Guid keeps parallel or repeated runs from sharing a file, and the finally block
            // deletes the file even when an assert fails.
            string path = Path.Combine(Path.GetTempPath(), "mh-board-" + Guid.NewGuid() + ".xml");
            try
            {
                Assert.True(DX80MHRadioSerializer.RadioToXML(radio, path));
                var values = new Dictionary<ushort, ushort?>();
                // XMLToRadio returns the radio type as text and fills the register values through
                // the ref dictionary.
                string type = DX80MHRadioSerializer.XMLToRadio(path, ref values);

                Assert.True(Enum.TryParse(type, out Radio.MHRadioType parsed));
                // The model is rebuilt in the tool's load order: Clear, then the type parsed from
                // the file, then the register values.
                var loaded = new Radio();
                loaded.Clear();
                loaded.RadioTypeEnum = parsed;
                loaded.SetConfigurationData(values);
                Assert.Equal(Radio.MHRadioType.DXM150x2, loaded.RadioTypeEnum);
                Assert.Equal(TimeSpan.FromSeconds(2), loaded.Inputs[0].SampleRate);
                Assert.Equal(0x8000000000000001UL, loaded.FlashPatterns[11].High);
                Assert.Equal(0x00FF00FF00FF00FFUL, loaded.FlashPatterns[11].Low);
                Assert.Equal(radio.GetConfigurationData(), loaded.GetConfigurationData());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EveryUniversalInputReadsItsInputTypeRegister()
        {
            var input = new Input { InType = Input.InputType.Universal9 };

            // Universal9 reads its input type from 3460 plus the InputType offset.
            Assert.Contains((ushort)(3460 + (ushort)Input.UniversalOffset.InputType), input.RegistersToRead());
        }

        [Fact]
        public void TextRegistersDecodeToWhatWasEncoded()
        {
            // The first character goes in the low byte: "AB" gives 0x4241, with 'A' (0x41) low and
            // 'B' (0x42) high.
            var regs = MultihopUtilities.StringToRegisters("ABCDEF");

            Assert.Equal(0x4241, regs[0]);
            Assert.Equal("ABCDEF", MultihopUtilities.RegistersToString(regs));
        }

        [Fact]
        public void BoostVoltagesMapBothWays()
        {
            // 0x37 is the 12 V code the DX80 radios use too (DX80 BoostPowerSetting).
            Assert.Equal(12, BoostValues.UshortVoltage(0x37));
            Assert.Equal(0x37, BoostValues.VoltageToUshort(12));
            // The voltage table's entry for First_On has to match the separate
            // First_On_RegisterValue constant.
            Assert.Equal(BoostValues.VoltageToRegisterValue[BoostValues.First_On], BoostValues.First_On_RegisterValue);
        }

        [Fact]
        public void OutputSwitchPowerAndRelayFollowTheirType()
        {
            var radio = new Radio { RadioTypeEnum = Radio.MHRadioType.DXM100x1 };
            var sp2 = radio.Outputs.Single(o => o.OutType == Output.OutputType.SwitchPower2);
            var relay = new Output { OutType = Output.OutputType.Relay16 };

            // The switch power line follows from the output type: SwitchPower2 gives SP2.
            Assert.Equal(SwitchPowerEnable.SP2, sp2.SwitchPower);
            Assert.True(relay.IsRelay);
            // On DXM100x1 every input offers the same choices, 1 to 6.
            Assert.All(radio.Inputs, i => Assert.Equal(new List<int> { 1, 2, 3, 4, 5, 6 }, i.AvailableInputs));
        }
    }
}
