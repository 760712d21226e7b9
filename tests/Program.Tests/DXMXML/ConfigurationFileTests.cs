/*
 * Exercises the configuration save and load paths of MainFile end to end: each test builds a
 * configuration in code, writes it with SaveXML into a per-test temporary directory, loads it into
 * a fresh MainFile and compares fields, change flags and save paths. Some tests write or edit the
 * XML by hand to reach the old-format, malformed, schedule-only and skipped-recipient branches of
 * LoadXML. Every load reports through ListProgress into the shared progress list, which failing
 * asserts print. The fixed order is: set the model through CurrentDeviceType, edit, save, then
 * load into a new configuration of the intended model.
 */
using System.ComponentModel;
using System.Globalization;
using DXMXML;
using LiquidTechnologies.XmlObjects;
using Ns = LiquidXmlObjects.NGGatewayConfigSchema.Ns;

namespace Program.Tests.DXMXML
{
    /// <summary>
    /// The configuration file jobs as the tool's view models call them: build a configuration, save it, load it into a
    /// new configuration. The configuration classes keep shared (static) state, so these tests run one at a time.
    /// </summary>
    [Collection("DXMXML configuration")]
    public class ConfigurationFileTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty temporary
        /// subdirectory and file names can repeat across tests without clashing.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("dxmxml").FullName;
        /// <summary>
        /// Accumulates every line that LoadXML reports through ListProgress during one test, across
        /// all loads in that test. Asserts on a load result join it into their failure message, so
        /// a failed load shows what the loader said.
        /// </summary>
        private readonly List<string> progress = new List<string>();

        /// <summary>
        /// The recursive delete also removes files a test wrote or edited by hand, not only those
        /// SaveXML produced.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        private string PathOf(string name) => Path.Combine(dir, name);

        /// <summary>
        /// Every configuration here gets its model before any register, rule or schedule is
        /// touched. The model-change tests set CurrentDeviceType again later on purpose.
        /// </summary>
        private static MainFile NewConfiguration(FirmwareNotification.DXMPrefix model)
        {
            var file = new MainFile();
            file.CurrentDeviceType = model;
            return file;
        }

        /// <summary>
        /// Uses the LoadXML overload without the model out parameter. The removed list starts empty
        /// and goes in by ref, so the loader can append labels of parts it dropped. The round trip
        /// test checks one of those labels.
        /// </summary>
        private XMLSaveLoadResult Load(MainFile file, string path, out List<string> removed)
        {
            removed = new List<string>();
            return file.LoadXML(path, ref removed, new ListProgress(progress));
        }

        /// <summary>
        /// Fills one element of every rule kind, both schedule event kinds, an RTU read map and
        /// external comms, saves, loads into a fresh configuration of the same model and compares
        /// field by field.
        /// </summary>
        [Fact]
        public void ConfigurationRoundTripsThroughSaveAndLoad()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            // The embedded line break must come back unchanged after the load.
            file.Notes = "Pump house\nnorth tank";

            // LocalRegisters is indexed by register number. FileAsSchema below finds the register
            // set at index 4 as number 4, so rules referring to register 5 point at "Tank level".
            var regs = file.RegisterFile.LocalRegisters;
            regs[5].Name = "Tank level";
            regs[5].Units = "cm";
            regs[5].ServerTimeOut = 60;
            regs[5].DefaultValue = 12;
            regs[6].Name = "Pump";

            var rules = file.ActionRuleFile;
            // ConstrainedAddNewElement takes the limit for that collection and returns whether it
            // added one. The assert has to pass so that index 0 below is the new rule.
            Assert.True(rules.CopyRules.ConstrainedAddNewElement(rules.MAX_NUM_COPY_OPS));
            rules.CopyRules[0].Name = "Copy level";
            rules.CopyRules[0].SourceReg = 5;
            rules.CopyRules[0].DestReg = 10;
            // LastReg equal to DestReg makes a one-register destination range. The copy-range test
            // shows that DestReg moved past LastReg pulls LastReg along.
            rules.CopyRules[0].LastReg = 10;

            Assert.True(rules.MathLogicRules.ConstrainedAddNewElement(rules.MAX_NUM_MATHLOGIC_OPS));
            rules.MathLogicRules[0].Name = "Sum";
            // The name and the operation code are independent. The check is that the opcode
            // string, not the name, survives the file.
            rules.MathLogicRules[0].OpCode = "multiply";
            rules.MathLogicRules[0].FirstRegister = 5;
            rules.MathLogicRules[0].SecondRegister = 6;
            rules.MathLogicRules[0].ResultRegister = 11;

            Assert.True(rules.ThresholdRules.ConstrainedAddNewElement(rules.MAX_NUM_THRESH_OPS));
            var threshold = rules.ThresholdRules[0];
            threshold.Name = "High level";
            threshold.CurrentOperation = Threshold.ThresholdOperations.gt;
            threshold.TestReg = 5;
            threshold.CondVal = 80;
            threshold.UseResult = true;
            threshold.ResultReg = 12;
            threshold.TrueVal = 1;
            threshold.Hyst = 2;
            // Compared after the load as a TimeSpan, so the stored duration has to convert back to
            // exactly 30 seconds.
            threshold.OnTimeSpan = TimeSpan.FromSeconds(30);
            threshold.SaveToEventLog = true;

            Assert.True(rules.TrendRules.ConstrainedAddNewElement(rules.MAX_NUM_TRENDRULES));
            rules.TrendRules[0].Name = "Level trend";
            rules.TrendRules[0].Track = 5;
            rules.TrendRules[0].Avg = 20;
            // The period is kept as a string and compared as the same string after the load, not
            // parsed into a TimeSpan.
            rules.TrendRules[0].Period = "01:00:00";

            Assert.True(rules.TrackerRules.ConstrainedAddNewElement(rules.MAX_NUM_TRACKERS));
            rules.TrackerRules[0].Name = "Pump runs";
            rules.TrackerRules[0].TrackRegister = 6;
            rules.TrackerRules[0].ResultRegister = 21;

            Assert.True(rules.ControlRules.ConstrainedAddNewElement(rules.MAX_NUM_CONTROL_RULES));
            rules.ControlRules[0].Name = "Gate";
            rules.ControlRules[0].Mode = ControlGate.Gate.SRFlipFlop;
            rules.ControlRules[0].Input1 = 6;
            rules.ControlRules[0].Input2 = 7;
            rules.ControlRules[0].Q = 22;

            Assert.True(rules.DecoderRules.ConstrainedAddNewElement(rules.MAX_NUM_DECODER_RULES));
            rules.DecoderRules[0].Name = "Bits";
            rules.DecoderRules[0].SourceRegister = 5;
            rules.DecoderRules[0].DestinationRegister = 23;
            // The asserts after the load compare Mask, BitCount and Shift with the values on this
            // original rule, not with constants. Whatever the rule derives from the mask must
            // therefore come back identical. DestinationStartingBit is never set here, yet is
            // expected as 4 after the load.
            rules.DecoderRules[0].Mask = "0FF0";

            Assert.True(rules.ScalerRules.ConstrainedAddNewElement(rules.MAX_NUM_SCALER_RULES));
            rules.ScalerRules[0].Name = "Scale";
            rules.ScalerRules[0].SourceRegNum = 5;
            rules.ScalerRules[0].SourceMaxValue = 4000;
            rules.ScalerRules[0].DestinationRegNum = 24;
            rules.ScalerRules[0].DestinationMaxValue = 100;

            Assert.True(rules.DelayRules.ConstrainedAddNewElement(rules.MAX_NUM_DELAY_RULES));
            rules.DelayRules[0].Name = "Delay";
            rules.DelayRules[0].SourceRegNum = 6;
            rules.DelayRules[0].DestinationRegNum = 25;
            // The load assert compares OnTime as unsigned and both register numbers as nullable
            // ints. Those casts make the expected tuple the same type as the actual one for
            // Assert.Equal.
            rules.DelayRules[0].OnTime = 15;

            var schedule = file.ScheduleFile;
            // Only Monday and Friday are set, so Sunday is expected false after the load.
            Assert.True(schedule.WeeklyEvents.ConstrainedAddNewElement(schedule.MAX_NUM_WEEKLY));
            schedule.WeeklyEvents[0].Name = "Weekdays";
            schedule.WeeklyEvents[0].Reg = 6;
            schedule.WeeklyEvents[0].Monday = true;
            schedule.WeeklyEvents[0].Friday = true;
            schedule.WeeklyEvents[0].On = 1;
            schedule.WeeklyEvents[0].Off = 0;
            Assert.True(schedule.OneTimeEvents.ConstrainedAddNewElement(schedule.MAX_NUM_ONETIME));
            schedule.OneTimeEvents[0].Name = "Service";
            schedule.OneTimeEvents[0].Reg = 7;
            schedule.OneTimeEvents[0].On = 3;

            // Read maps have their own limit, MaxReadMapCount, rather than a MAX_NUM constant like
            // the rules.
            Assert.True(file.RTUMapFile.ReadMaps.ConstrainedAddNewElement(file.RTUMapFile.MaxReadMapCount));
            var read = file.RTUMapFile.ReadMaps[0];
            read.Name = "Remote level";
            read.Unit = 4;
            read.RemoteRegister = 100;
            read.LocalReg = 30;
            read.Count = 2;

            var comms = file.ExternalCommsFile;
            // The server string is expected to come back empty while the port is kept. The load
            // removes the mail server and names it in the removed list.
            comms.MainEmailServer.SMTPString = "smtp.example.com";
            comms.MainEmailServer.Port = 2525;
            // Enabled is a byte flag and the port a ushort, which is why the asserts cast 1 and
            // 1884.
            comms.MainMQTT.Mqtt.Enabled = 1;
            comms.MainMQTT.Mqtt.Host = "broker.example.com";
            comms.MainMQTT.Mqtt.Port = 1884;

            string path = PathOf("WLConfig.xml");
            // SaveXML reports failure through its result value, not by throwing, so every save is
            // asserted.
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            var result = Load(loaded, path, out var removed);
            // A plain Assert.Equal would hide why the load failed. The progress log becomes the
            // failure message instead.
            Assert.True(result == XMLSaveLoadResult.Success, string.Join("\n", progress));

            Assert.Equal("Pump house\nnorth tank", loaded.Notes);
            Assert.Equal("Tank level", loaded.RegisterFile.LocalRegisters[5].Name);
            Assert.Equal("cm", loaded.RegisterFile.LocalRegisters[5].Units);
            // ServerTimeOut and DefaultValue are doubles, so the integers assigned above read back
            // as 60.0 and 12.0.
            Assert.Equal((60.0, 12.0), (loaded.RegisterFile.LocalRegisters[5].ServerTimeOut, loaded.RegisterFile.LocalRegisters[5].DefaultValue));
            Assert.Equal("Pump", loaded.RegisterFile.LocalRegisters[6].Name);

            var lr = loaded.ActionRuleFile;
            // Single also proves that the load produced exactly one copy rule and added no
            // defaults. The same holds for every collection checked with Single below.
            Assert.Equal(("Copy level", 5, 10, 10), (lr.CopyRules.Single().Name, lr.CopyRules[0].SourceReg, lr.CopyRules[0].DestReg, lr.CopyRules[0].LastReg));
            Assert.Equal(("Sum", "multiply", 5, 6, 11), (lr.MathLogicRules.Single().Name, lr.MathLogicRules[0].OpCode, lr.MathLogicRules[0].FirstRegister, lr.MathLogicRules[0].SecondRegister, lr.MathLogicRules[0].ResultRegister));
            var lt = lr.ThresholdRules.Single();
            Assert.Equal(("High level", Threshold.ThresholdOperations.gt, 5, 80.0, 12, 1.0, 2f), (lt.Name, lt.CurrentOperation, lt.TestReg, lt.CondVal, lt.ResultReg, lt.TrueVal, lt.Hyst));
            Assert.Equal(TimeSpan.FromSeconds(30), lt.OnTimeSpan);
            Assert.True(lt.SaveToEventLog);
            Assert.Equal(("Level trend", 5, 20, "01:00:00"), (lr.TrendRules.Single().Name, lr.TrendRules[0].Track, lr.TrendRules[0].Avg, lr.TrendRules[0].Period));
            Assert.Equal(("Pump runs", 6, 21), (lr.TrackerRules.Single().Name, lr.TrackerRules[0].TrackRegister, lr.TrackerRules[0].ResultRegister));
            Assert.Equal(("Gate", ControlGate.Gate.SRFlipFlop, 6, 7, 22), (lr.ControlRules.Single().Name, lr.ControlRules[0].Mode, lr.ControlRules[0].Input1, lr.ControlRules[0].Input2, lr.ControlRules[0].Q));
            Assert.Equal(("Bits", 5, 23, rules.DecoderRules[0].Mask, rules.DecoderRules[0].BitCount), (lr.DecoderRules.Single().Name, lr.DecoderRules[0].SourceRegister, lr.DecoderRules[0].DestinationRegister, lr.DecoderRules[0].Mask, lr.DecoderRules[0].BitCount));
            Assert.Equal((rules.DecoderRules[0].Shift, (byte)4), (lr.DecoderRules[0].Shift, lr.DecoderRules[0].DestinationStartingBit));
            Assert.Equal(("Scale", 5, 4000.0, 24, 100.0), (lr.ScalerRules.Single().Name, lr.ScalerRules[0].SourceRegNum, lr.ScalerRules[0].SourceMaxValue, lr.ScalerRules[0].DestinationRegNum, lr.ScalerRules[0].DestinationMaxValue));
            Assert.Equal(("Delay", (int?)6, (int?)25, 15u), (lr.DelayRules.Single().Name, lr.DelayRules[0].SourceRegNum, lr.DelayRules[0].DestinationRegNum, lr.DelayRules[0].OnTime));

            var weekly = loaded.ScheduleFile.WeeklyEvents.Single();
            Assert.Equal(("Weekdays", 6, true, true, false, 1.0), (weekly.Name, weekly.Reg, weekly.Monday, weekly.Friday, weekly.Sunday, weekly.On));
            var once = loaded.ScheduleFile.OneTimeEvents.Single();
            Assert.Equal(("Service", 7, 3.0), (once.Name, once.Reg, once.On));

            var lread = loaded.RTUMapFile.ReadMaps.Single();
            Assert.Equal(("Remote level", 4, 100, 30, 2), (lread.Name, lread.Unit, lread.RemoteRegister, lread.LocalReg, lread.Count));

            var lcomms = loaded.ExternalCommsFile;
            Assert.Equal(2525, lcomms.MainEmailServer.Port);
            // The mail server itself is a retired feature: every load removes it and says so.
            Assert.Equal("", lcomms.MainEmailServer.SMTPString);
            // The label recorded in the removed list is the text a caller can show the user for
            // the dropped mail server.
            Assert.Contains("Notifications - Mail Server Settings", removed);
            Assert.Equal((byte)1, lcomms.MainMQTT.Mqtt.Enabled);
            Assert.Equal(("broker.example.com", (ushort)1884), (lcomms.MainMQTT.Mqtt.Host, lcomms.MainMQTT.Mqtt.Port));
            // A freshly loaded configuration reports Unchanged, so loading does not count as an
            // edit.
            Assert.Equal(FileStatus.Unchanged, loaded.IsChanged);
        }

        /// <summary>
        /// Hand-written old-format file: notes as an attribute on info and one register, number 3.
        /// The load must take the old-format branch.
        /// </summary>
        [Fact]
        public void OlderFormatFileLoadsAsOldFormat()
        {
            // Notes as an attribute of info exist only in the older format, so the newer schema refuses this file.
            string path = PathOf("old.xml");
            File.WriteAllText(path,
                "<configuration><file_info><info device=\"DXM100\" notes=\"From the old tool\" filename=\"old.xml\"/></file_info>" +
                "<local_regs><reg num=\"3\" name=\"Old level\" units=\"m\"/></local_regs></configuration>");

            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM100);
            var removed = new List<string>();
            // This overload also returns the device string read from the file. The refused-model
            // test shows it is filled even when the load fails.
            var result = file.LoadXML(path, out string model, ref removed, new ListProgress(progress));

            // The old format loads as a distinct success value, so callers can tell it apart from
            // Success.
            Assert.True(result == XMLSaveLoadResult.Success_OldConfigFormat, string.Join("\n", progress));
            Assert.Equal("DXM100", model);
            Assert.Equal("From the old tool", file.Notes);
            Assert.Equal(("Old level", "m"), (file.RegisterFile.LocalRegisters[3].Name, file.RegisterFile.LocalRegisters[3].Units));
            // A full load records the loaded path as the configuration's save file.
            Assert.Equal(path, file.CurrentSaveFile);
        }

        /// <summary>
        /// Three inputs, each refused with Fail_MalformedXML: an info element left unclosed, so the
        /// text is not well-formed XML; an element the schema does not know; and a register number
        /// that is not numeric.
        /// </summary>
        [Theory]
        [InlineData("<configuration><file_info><info device=\"DXM700\"></file_info></configuration>")]
        [InlineData("<configuration><file_info><info device=\"DXM700\"/></file_info><gadgets/></configuration>")]
        [InlineData("<configuration><local_regs><reg num=\"three\" name=\"x\"/></local_regs></configuration>")]
        public void MalformedFileIsRefusedAndLeavesTheConfiguration(string content)
        {
            string path = PathOf("bad.xml");
            File.WriteAllText(path, content);
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            // Marker set before the load. The asserts show that a refused file leaves both the
            // registers and the model as they were.
            file.RegisterFile.LocalRegisters[5].Name = "Kept";

            Assert.Equal(XMLSaveLoadResult.Fail_MalformedXML, Load(file, path, out _));
            Assert.Equal("Kept", file.RegisterFile.LocalRegisters[5].Name);
            Assert.Equal(FirmwareNotification.DXMPrefix.DXM700, file.CurrentDeviceType);
        }

        [Fact]
        public void FileForAnIncompatibleModelIsRefused()
        {
            // A script TCP server is the part the target model cannot take, so the load has to
            // refuse the file.
            var source = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            source.RegisterFile.LocalRegisters[5].Name = "Other";
            source.ConfigurationManager.ScriptFile.TCPServerEnabled = true;
            string path = PathOf("dxm700.xml");
            Assert.Equal(XMLSaveLoadResult.Success, source.SaveXML(path));
            // The check the load runs: a script TCP server cannot move to a cell-only model.
            Assert.False(CompatibilityCheck.IsCompatible(source, FirmwareNotification.DXMPrefix.DXM700, FirmwareNotification.DXMPrefix.DXM100A1));

            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM100A1);
            file.RegisterFile.LocalRegisters[5].Name = "Mine";
            var removed = new List<string>();
            // The load still reports the file's model through the out parameter, though it refuses
            // the file.
            var result = file.LoadXML(path, out string model, ref removed, new ListProgress(progress));

            Assert.Equal(XMLSaveLoadResult.Fail_DeviceModelMismatch, result);
            Assert.Equal("DXM700", model);
            Assert.Equal("Mine", file.RegisterFile.LocalRegisters[5].Name);
            Assert.Equal(FirmwareNotification.DXMPrefix.DXM100A1, file.CurrentDeviceType);
            // Its schedule still finds its registers in its own register file.
            Assert.True(file.ScheduleFile.WeeklyEvents.ConstrainedAddNewElement(file.ScheduleFile.MAX_NUM_WEEKLY));
            file.ScheduleFile.WeeklyEvents[0].Reg = 5;
            Assert.Equal("Mine", file.ScheduleFile.WeeklyEvents[0].RegisterPresenter.Name);
        }

        [Fact]
        public void ScheduleOnlyFileSavesAndLoads()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            var schedule = file.ScheduleFile;
            // Holidays are added through AddHoliday, not through a constrained add like the
            // events, and it reports success the same way.
            Assert.True(schedule.AddHoliday());
            schedule.Holidays[0].Name = "Founders day";
            Assert.True(schedule.WeeklyEvents.ConstrainedAddNewElement(schedule.MAX_NUM_WEEKLY));
            schedule.WeeklyEvents[0].Name = "Mornings";
            schedule.WeeklyEvents[0].Reg = 8;
            schedule.WeeklyEvents[0].Tuesday = true;
            schedule.WeeklyEvents[0].On = 5;
            Assert.True(schedule.OneTimeEvents.ConstrainedAddNewElement(schedule.MAX_NUM_ONETIME));
            schedule.OneTimeEvents[0].Name = "Flush";
            schedule.OneTimeEvents[0].Reg = 9;
            schedule.SchedulerControl.DynamicSchedulerEnabled = true;
            string path = PathOf("schedule.xml");
            // The final true selects a schedule-only save. It sets ScheduleElementSaveFile and
            // clears SchedulerIsChanged, while the full configuration's save path stays untouched.
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path, null, null, true));
            Assert.Equal(path, file.ScheduleElementSaveFile);
            Assert.Equal(FileStatus.Unchanged, file.SchedulerIsChanged);

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            loaded.RegisterFile.LocalRegisters[5].Name = "Kept";
            var removed = new List<string>();
            // The same flag on LoadXML loads only the schedule elements. Registers keep "Kept" and
            // CurrentSaveFile stays empty, while ScheduleElementSaveFile takes the path.
            Assert.Equal(XMLSaveLoadResult.Success, loaded.LoadXML(path, ref removed, new ListProgress(progress), true));

            Assert.Equal("Founders day", loaded.ScheduleFile.Holidays.Single().Name);
            // The first holiday comes back with Index 1, so holiday indexes count from one.
            Assert.Equal(1, loaded.ScheduleFile.Holidays[0].Index);
            var weekly = loaded.ScheduleFile.WeeklyEvents.Single();
            Assert.Equal(("Mornings", 8, true, 5.0), (weekly.Name, weekly.Reg, weekly.Tuesday, weekly.On));
            Assert.Equal(("Flush", 9), (loaded.ScheduleFile.OneTimeEvents.Single().Name, loaded.ScheduleFile.OneTimeEvents[0].Reg));
            Assert.True(loaded.ScheduleFile.SchedulerControl.DynamicSchedulerEnabled);
            Assert.Equal("Kept", loaded.RegisterFile.LocalRegisters[5].Name);
            Assert.Equal(path, loaded.ScheduleElementSaveFile);
            Assert.Equal("", loaded.CurrentSaveFile);
            Assert.Equal(FileStatus.Unchanged, loaded.SchedulerIsChanged);
            // Editing an event after a schedule-only load marks the schedule changed, so the
            // loaded objects still track edits.
            weekly.Name = "Evenings";
            Assert.Equal(FileStatus.Changed, loaded.SchedulerIsChanged);
        }

        [Fact]
        public void ScheduleLoadedAfterALoadAndAModelChangeKeepsItsFloatRegister()
        {
            var source = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            Assert.True(source.ScheduleFile.WeeklyEvents.ConstrainedAddNewElement(source.ScheduleFile.MAX_NUM_WEEKLY));
            source.ScheduleFile.WeeklyEvents[0].Reg = 3001;
            source.ScheduleFile.WeeklyEvents[0].Monday = true;
            string schedulePath = PathOf("float-schedule.xml");
            Assert.Equal(XMLSaveLoadResult.Success, source.SaveXML(schedulePath, null, null, true));
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM100);
            string path = PathOf("dxm100.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));
            Assert.Equal(XMLSaveLoadResult.Success, Load(file, path, out _));

            // Register 3001 is a float register of the DXM700, past the DXM100's last one.
            file.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM700;
            var removed = new List<string>();
            Assert.Equal(XMLSaveLoadResult.Success, file.LoadXML(schedulePath, ref removed, new ListProgress(progress), true));

            Assert.Equal(3001, file.ScheduleFile.WeeklyEvents.Single().Reg);
        }

        [Fact]
        public void FileWithoutScheduleElementsIsNoScheduleFile()
        {
            string path = PathOf("noschedule.xml");
            // The file has no schedule elements at all. A schedule-only load returns plain Fail,
            // not a malformed result, and records no schedule save path.
            File.WriteAllText(path, "<configuration><local_regs/></configuration>");
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            var removed = new List<string>();

            Assert.Equal(XMLSaveLoadResult.Fail, file.LoadXML(path, ref removed, new ListProgress(progress), true));
            Assert.Equal("", file.ScheduleElementSaveFile);
        }

        [Fact]
        public void FileAsSchemaBuildsTheObjectTheControllerIsSent()
        {
            // FileAsSchema builds the schema object without writing a file, which is why
            // CurrentSaveFile stays empty at the end.
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM1000);
            file.Notes = "Upload";
            file.RegisterFile.LocalRegisters[4].Name = "Flow";

            Ns.ConfigurationElm elm = file.FileAsSchema("WLConfig.xml");

            // In the current format the notes sit on File_Infos as their own value, unlike the
            // old-format attribute on info.
            Assert.Equal("DXM1000", elm.File_Infos[0].Info.Device);
            Assert.Equal("Upload", elm.File_Infos[0].Notes);
            Assert.Contains(elm.Local_Regss[0].Regs, r => r.Num == 4 && r.Name == "Flow");
            // Serialized as the controller library does, the object is a file of the current format.
            using var stream = new MemoryStream();
            // Serializes to memory with the schema library's serializer, decodes the bytes as
            // UTF-8 and runs the schema validator, collecting every validation message. Zero
            // messages means the object forms a valid current-format file.
            new LxSerializer<Ns.ConfigurationElm>().Serialize(stream, elm);
            var errors = new List<string>();
            new LiquidXmlObjects.NGGatewayConfigSchema.NGGatewayConfigSchemaValidator().Validate(
                new StringReader(System.Text.Encoding.UTF8.GetString(stream.ToArray())), (s, e) => errors.Add(e.Message));
            Assert.Empty(errors);
            Assert.Equal("", file.CurrentSaveFile);
        }

        [Fact]
        public void ReadConfigFileNotesReadsTheNotes()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            // Renaming the configuration or its description changes only that part of the notes.
            file.Notes = "Pump\nPump house north";
            // The first line of Notes is the configuration name and the rest is the description.
            // Here the name line becomes "Tank" and the description, set to "Tank" and then
            // "North", leaves the name line alone, giving "Tank\nNorth".
            file.NotesConfigName = "Tank";
            file.NotesConfigDescription = "Tank";
            file.NotesConfigDescription = "North";
            Assert.Equal("Tank\nNorth", file.Notes);
            file.Notes = "Line one\nLine two";
            string path = PathOf("notes.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

            // Reads only the notes from a saved file. For a path that does not exist it returns an
            // empty string rather than throwing.
            Assert.Equal("Line one\nLine two", StaticUtilities.ReadConfigFileNotes(path));
            Assert.Equal("", StaticUtilities.ReadConfigFileNotes(PathOf("missing.xml")));
        }

        [Fact]
        public void ProtocolConversionListsComeBackSortedAfterALoad()
        {
            // Registers 7, 3 and 9 are tagged in that order. After the load the input list must
            // come back as 3 then 7, so the lists are sorted by ID, not by tagging order.
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            var regs = file.RegisterFile.LocalRegisters;
            regs[7].Name = "In B";
            regs[7].ProtocolConvEnum = LocalRegister.ProtocolIO.EIP_Input;
            regs[3].Name = "In A";
            regs[3].ProtocolConvEnum = LocalRegister.ProtocolIO.EIP_Input;
            regs[9].Name = "Out";
            regs[9].ProtocolConvEnum = LocalRegister.ProtocolIO.EIP_Output;
            string path = PathOf("eip.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            Assert.Equal(XMLSaveLoadResult.Success, Load(loaded, path, out _));

            // The rows of the protocol conversion export: ID and name of each input and output register.
            Assert.Equal(new[] { "3 In A", "7 In B" }, loaded.RegisterFile.EIPInputs.Select(r => $"{r.ID} {r.Name}"));
            Assert.Equal(new[] { "9 Out" }, loaded.RegisterFile.EIPOutputs.Select(r => $"{r.ID} {r.Name}"));
        }

        [Fact]
        public void EditsAfterASaveMarkTheFileChanged()
        {
            // A save clears the change flag, and a single register rename sets it again.
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(PathOf("saved.xml")));
            Assert.Equal(FileStatus.Unchanged, file.IsChanged);

            file.RegisterFile.LocalRegisters[5].Name = "Edited";

            Assert.Equal(FileStatus.Changed, file.IsChanged);
        }

        [Fact]
        public void RuleEditsReachTheViewsBoundToTheRules()
        {
            // Three different rule kinds, checked for the same Name notification. The sender type
            // names show that CascadePresenter, CalculatePresenter and DecoderPresenter are the
            // element types of these collections.
            var rules = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700).ActionRuleFile;
            Assert.True(rules.CopyRules.ConstrainedAddNewElement(rules.MAX_NUM_COPY_OPS));
            Assert.True(rules.MathLogicRules.ConstrainedAddNewElement(rules.MAX_NUM_MATHLOGIC_OPS));
            Assert.True(rules.DecoderRules.ConstrainedAddNewElement(rules.MAX_NUM_DECODER_RULES));
            var announced = new List<string>();
            // A view subscribes through the interface.
            foreach (INotifyPropertyChanged rule in new INotifyPropertyChanged[] { rules.CopyRules[0], rules.MathLogicRules[0], rules.DecoderRules[0] })
                rule.PropertyChanged += (sender, e) => announced.Add(sender.GetType().Name + "." + e.PropertyName);

            rules.CopyRules[0].Name = "Copy";
            rules.MathLogicRules[0].Name = "Sum";
            rules.DecoderRules[0].Name = "Bits";

            // Only Name entries are kept, because setting a property may also raise notifications
            // for others. The expected order follows the order of the three edits.
            Assert.Equal(new[] { "CascadePresenter.Name", "CalculatePresenter.Name", "DecoderPresenter.Name" }, announced.Where(name => name.EndsWith(".Name")));
        }

        [Fact]
        public void ScheduleDatesSavedUnderAnotherCalendarLoadBackTheSame()
        {
            // CurrentCulture is set for the running thread, so the finally block restores it and
            // other tests on the same thread are not left with the Thai culture.
            var culture = CultureInfo.CurrentCulture;
            // This culture counts years in the Buddhist era.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
                var schedule = file.ScheduleFile;
                Assert.True(schedule.AddHoliday());
                // Dates go in as month/day/year strings while the Buddhist-era culture is current.
                schedule.Holidays[0].StartDay = "12/24/2026";
                schedule.Holidays[0].EndDay = "12/26/2026";
                Assert.True(schedule.OneTimeEvents.ConstrainedAddNewElement(schedule.MAX_NUM_ONETIME));
                schedule.OneTimeEvents[0].Reg = 9;
                schedule.OneTimeEvents[0].StartDate = "03/04/2027";
                schedule.OneTimeEvents[0].EndDate = "03/05/2027";
                string path = PathOf("dates.xml");
                Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

                var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
                Assert.Equal(XMLSaveLoadResult.Success, Load(loaded, path, out _));

                var holiday = loaded.ScheduleFile.Holidays.Single();
                var oneTime = loaded.ScheduleFile.OneTimeEvents.Single();
                // The DateTime constructor always uses the Gregorian calendar. Equal dates
                // therefore mean the years were not shifted by the culture's calendar between save
                // and load.
                Assert.Equal((new DateTime(2026, 12, 24), new DateTime(2026, 12, 26)), (holiday.StartDateTime.Date, holiday.EndDateTime.Date));
                Assert.Equal((new DateTime(2027, 3, 4), new DateTime(2027, 3, 5)), (oneTime.StartDateTime.Date, oneTime.EndDateTime.Date));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ModbusTcpSocketHostTypedInTheGridIsSavedAndLoadedWithItsRule()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            var tcp = file.RTUMapFile.ModbusTCPManager;
            tcp.MainClientConfig.Enabled = true;
            // Socket 0 is used through its ID below. The loaded rule's SocketInUse of 1 shows that
            // this socket's ID is 1.
            var socket = tcp.SocketCollection[0];
            socket.Enabled = true;
            socket.Host = "127.0.0.1";
            // A host that does not parse as an address is rejected and the previous host stays, as
            // the next assert shows.
            socket.Host = "not an address";
            Assert.Equal("127.0.0.1", socket.Host);

            // 250 is the limit passed for TCP read rules. The first rule gets a name, socket and
            // registers.
            Assert.True(tcp.ModbusTCPReadRules.ConstrainedAddNewElement(250));
            var rule = tcp.ModbusTCPReadRules[0];
            rule.Name = "Remote flow";
            rule.SocketInUse = socket.ID;
            rule.LocalReg = 40;
            rule.RemoteReg = 7;
            // A rule on the same socket that is not in use is not saved, and neither is it counted.
            Assert.True(tcp.ModbusTCPReadRules.ConstrainedAddNewElement(250));
            tcp.ModbusTCPReadRules[1].SocketInUse = socket.ID;
            tcp.ModbusTCPReadRules[1].RemoteReg = 65500;
            tcp.ModbusTCPReadRules[1].Count = 40;
            Assert.False(tcp.ModbusTCPReadRules[1].InUse);
            string path = PathOf("tcp.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            Assert.Equal(XMLSaveLoadResult.Success, Load(loaded, path, out _));
            var ltcp = loaded.RTUMapFile.ModbusTCPManager;
            Assert.Equal(("127.0.0.1", true), (ltcp.SocketCollection[0].Host, ltcp.SocketCollection[0].Enabled));
            var lrule = ltcp.ModbusTCPReadRules.Single();
            // Single proves the second rule, though it sits on the same socket, was not written to
            // the file.
            Assert.Equal(("Remote flow", 1, 40, 7), (lrule.Name, lrule.SocketInUse, lrule.LocalReg, lrule.RemoteReg));
        }

        [Fact]
        public void CopyRuleKeepsItsLastRegisterWhenItsFirstMovesWithinTheRange()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            var rules = file.ActionRuleFile;
            Assert.True(rules.CopyRules.ConstrainedAddNewElement(rules.MAX_NUM_COPY_OPS));
            var copy = rules.CopyRules[0];
            // Worked example: destination 10 through last 15, then the destination moves to 12. It
            // is still within 12..15, so LastReg stays 15.
            copy.SourceReg = 5;
            copy.DestReg = 10;
            copy.LastReg = 15;
            copy.DestReg = 12;
            Assert.Equal((12, 15), (copy.DestReg, copy.LastReg));
            // Past the last register, the range moves up to one register.
            copy.DestReg = 20;
            Assert.Equal((20, 20), (copy.DestReg, copy.LastReg));
        }

        [Fact]
        public void ConfigurationMovesToACompatibleModelWithItsRegisters()
        {
            // Moving between these two models keeps the register file, so names set before the
            // change remain after it.
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM1200B2);
            file.RegisterFile.LocalRegisters[5].Name = "Kept";

            file.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM1200;

            Assert.Equal("Kept", file.RegisterFile.LocalRegisters[5].Name);
        }

        [Fact]
        public void RegisterTaggedDSIDWithoutANumberLoads()
        {
            // A tag that mentions DSID but carries no number still has to save and load, and the
            // configuration must not be left in its loading state.
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXMR50);
            file.RegisterFile.LocalRegisters[5].Tag = "DSID spare";
            string path = PathOf("dsid.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXMR50);
            Assert.Equal(XMLSaveLoadResult.Success, Load(loaded, path, out _));
            Assert.Equal("DSID spare", loaded.RegisterFile.LocalRegisters[5].Tag);
            Assert.False(loaded.LoadingXML);
        }

        [Fact]
        public void MqttApiPublicationWithoutAGroupSavesAndLoads()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            file.ExternalCommsFile.MainMQTT.IncludeApiPub = true;
            // Group 0 means no group. It has to survive the round trip with the publication still
            // included and compares as unsigned.
            file.ExternalCommsFile.MainMQTT.ApiPub.Group = 0;
            string path = PathOf("api.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            Assert.Equal(XMLSaveLoadResult.Success, Load(loaded, path, out _));
            Assert.True(loaded.ExternalCommsFile.MainMQTT.IncludeApiPub);
            Assert.Equal(0u, loaded.ExternalCommsFile.MainMQTT.ApiPub.Group);
        }

        [Fact]
        public void MinimumFirmwareIsTheHighestThatAPartNeeds()
        {
            var comms = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700).ExternalCommsFile;
            // Turning on the UDP console element is enough to raise the comms part's minimum
            // firmware to version 2.0.0.
            comms.MainUDPConsole.ConsoleElementPresent = true;

            Assert.Equal(new Version("2.0.0"), comms.MinFirmwareVersion);
        }

        [Fact]
        public void SmsRecipientWithAnIllegalPhoneIsSkippedOnLoad()
        {
            var file = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            string path = PathOf("sms.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));
            // Edits the saved XML with LINQ to XML: every sms element under the root is removed
            // and replaced by one recipient whose phone contains letters.
            var doc = System.Xml.Linq.XDocument.Load(path);
            System.Xml.Linq.Extensions.Remove(doc.Root.Elements("sms"));
            doc.Root.Add(System.Xml.Linq.XElement.Parse(
                "<sms><sms_recipient><recipient name=\"Bob\" phone=\"12ab\"/><message>Tank high</message></sms_recipient></sms>"));
            doc.Save(path);

            var loaded = NewConfiguration(FirmwareNotification.DXMPrefix.DXM700);
            Assert.Equal(XMLSaveLoadResult.Success, Load(loaded, path, out _));

            var slot = loaded.ExternalCommsFile.SMSRecipients[0];
            // The loader fills slot 0 but drops the illegal phone to empty, keeping the name and
            // message, and the load as a whole still succeeds.
            Assert.Equal(("Bob", "", "Tank high"), (slot.Name, slot.SMSPhone, slot.SMSMessage));
        }
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, this adds each report to the list at once on the calling thread,
    /// so the lines are already there when LoadXML returns and an assert message is built.
    /// </summary>
    internal class ListProgress : IProgress<string>
    {
        /// <summary>
        /// The test's own progress list, shared by reference, not a copy.
        /// </summary>
        private readonly List<string> lines;
        public ListProgress(List<string> lines) { this.lines = lines; }
        public void Report(string value) => lines.Add(value);
    }
}
