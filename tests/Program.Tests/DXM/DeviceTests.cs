/*
 * Drives DXM.Device against a StandIn controller over TCP. Each test gets a fresh StandIn whose
 * files live in a temporary folder, a Comms link to it and a local scratch folder, and Dispose
 * removes all three. Tests set what the StandIn reports, call one Device job and check both the
 * result and the StandIn's state: files in its folder, registers, lock and reboot count. Some
 * tests replace one of the StandIn's command handlers so that the controller refuses a step, and
 * some switch the culture to one with a decimal comma.
 */
using System.IO.Ports;
using System.Net;
using DeviceStandIn;
using DXMXML;
using LiquidTechnologies.XmlObjects;
using LiquidXmlObjects.NGGatewayConfigSchema.Ns;
using Protocols;
using static DXM.Device;

namespace Program.Tests.DXM;

/// <summary>
/// Runs apart from the other tests: DXMMessage.ProgressReporter is static, and the links of other
/// parts' tests keep short timeouts.
/// </summary>
[CollectionDefinition("DXM device", DisableParallelization = true)]
public class DeviceCollection
{
}

/// <summary>
/// The controller's jobs as the tool's view models call them (DXM.Device over a TCP link), against
/// the device stand-in on a free loopback port.
/// </summary>
[Collection("DXM device")]
public class DeviceTests : IDisposable
{
    /// <summary>
    /// The StandIn's file system: uploads land here and downloads are read from here.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), "dxm-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Scratch folder on the tool's side for files to upload and for download targets.
    /// </summary>
    readonly string _local = Path.Combine(Path.GetTempPath(), "dxm-local-" + Guid.NewGuid().ToString("N"));
    readonly StandIn _device;
    readonly CommsLibNetX.Comms _comms;

    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with an empty controller
    /// folder and its own link.
    /// </summary>
    public DeviceTests()
    {
        Directory.CreateDirectory(_local);
        _device = new StandIn(folder: _folder).Start();
        _comms = LinkTo(_device.Port);
    }

    /// <summary>
    /// Both folders are deleted recursively because tests leave subfolders such as BOOT and
    /// iot/certs in them.
    /// </summary>
    public void Dispose()
    {
        _device.Dispose();
        Directory.Delete(_folder, true);
        Directory.Delete(_local, true);
    }

    /// <summary>
    /// The same settings open a second, separate session in LockedController_RefusesFileOperations.
    /// </summary>
    static CommsLibNetX.Comms LinkTo(int port)
    {
        var comms = new CommsLibNetX.Comms();
        comms.ConfigureCommsWEth(CommsLibNetX.Comms.TimeoutPolicy.None, 20, "COM2", CommsLibNetX.Comms.ConnectionType.TCP, 2, 19200,
            new List<int> { 2000 }, Parity.None, CancellationToken.None, "127.0.0.1", port);
        return comms;
    }

    /// <summary>
    /// With text the file is written first. Without it, only the path is returned, for a download
    /// target or for a file an earlier call in the same test already wrote.
    /// </summary>
    string Local(string name, string text = null)
    {
        string path = Path.Combine(_local, name);
        if (text != null)
            File.WriteAllText(path, text);
        return path;
    }

    // Over 512 characters, so it travels in several lines; CR, LF and both separators inside.
    static readonly string Script = string.Concat(Enumerable.Range(0, 60).Select(i => $"line {i}, a|b = {i * 7};\r\n"));

    [Fact]
    public void Identify_ReadsSerialModelFirmwareAndPartNumber()
    {
        _device.SerialNumber = "1730042";
        _device.Model = "814807";
        _device.FirmwareVersion = "V2.01.07";
        _device.PartNumber = "20213456";
        var dev = new global::DXM.Device(_comms);

        var (serial, model, version, partNumber, ok) = dev.GetSerialModelFirmwareVersionAndPN();

        Assert.True(ok);
        // The firmware string "V2.01.07" parses to version 2.1.7.
        Assert.Equal(("1730042", "814807", new Version(2, 1, 7), "20213456"), (serial, model, version, partNumber));
        Assert.Equal(new Version(2, 1, 7), dev.GetFirmwareVersion());
    }

    [Fact]
    public void FirmwareVersion_ThatDoesNotParse_IsZero()
    {
        _device.FirmwareVersion = "build-x";
        var dev = new global::DXM.Device(_comms);

        // An unparseable version reads as 0.0.0, both alone and as the third item of the combined
        // call.
        Assert.Equal(new Version(0, 0, 0), dev.GetFirmwareVersion());
        Assert.Equal(new Version(0, 0, 0), dev.GetSerialModelFirmwareVersionAndPN().Item3);
    }

    [Fact]
    public void NetworkSettings_AreTheControllers()
    {
        _device.DeviceIP = "127.0.0.9";
        _device.DeviceSubnet = "255.255.0.0";
        _device.DeviceGateway = "127.0.0.1";
        _device.MAC = "02:11:22:33:44:55";
        var dev = new global::DXM.Device(_comms);

        var settings = dev.GetAllNetworkSettingsAndMAC();

        // The tuple holds address, subnet mask, gateway, MAC and a success flag.
        Assert.Equal(Tuple.Create(IPAddress.Parse("127.0.0.9"), IPAddress.Parse("255.255.0.0"), IPAddress.Parse("127.0.0.1"), "02:11:22:33:44:55", true), settings);
        Assert.Equal(IPAddress.Parse("127.0.0.9"), dev.GetDeviceIP());

        // An empty answer to the IP request is no address.
        _device.DeviceIP = "";
        var empty = dev.GetAllNetworkSettingsAndMAC();
        Assert.Equal((new IPAddress(0), false), (empty.Item1, empty.Item5));
    }

    [Fact]
    public void BaudRate_TheControllerTakesItWithoutAnswering()
    {
        // The controller does not answer this request, so the timeout is cut to 300, and
        // SetBaudRate still reports true.
        _comms.Timeout = 300;
        var dev = new global::DXM.Device(_comms);

        Assert.True(dev.SetBaudRate(115200));
        Assert.Equal(115200u, _device.BaudRate);
    }

    [Fact]
    public void Clock_SetThenRead_UncalibratedBefore()
    {
        var dev = new global::DXM.Device(_comms);
        // Before any set, the clock reads as DateTime.MaxValue.
        Assert.Equal(DateTime.MaxValue, dev.GetRTC());

        var set = new DateTime(2031, 2, 3, 4, 5, 6);
        Assert.True(dev.SetRTC(set));

        var read = dev.GetRTC();
        // Up to three seconds are allowed because the clock keeps running between the set and the
        // read.
        Assert.InRange(read, set, set.AddSeconds(3));
    }

    [Fact]
    public void LocalRegisters_IntegerAndFloat_ReadBackWhatWasWritten()
    {
        var dev = new global::DXM.Device(_comms);
        // The values run 7, 1007, 2007, up to 49007.
        var ints = Enumerable.Range(0, 50).Select(i => (uint)(i * 1000 + 7)).ToList();
        var floats = new List<double> { 1.5, -2.25, 1e6 };

        Assert.True(dev.WriteLocalIntRegister(1, ints));
        Assert.True(dev.WriteLocalFloatRegister(1001, floats));

        Assert.Equal(ints, dev.ReadLocalIntegerRegister(1, 50));
        // Reads come back as float, so the doubles are narrowed before comparing. 1.5, -2.25 and
        // 1e6 are exact in float.
        Assert.Equal(floats.Select(f => (float)f), dev.ReadLocalFloatingPointRegister(1001, 3));
        // Writing starts at register 1, so register 46 holds item 45: 45 * 1000 + 7 = 45007.
        Assert.Equal(7u + 45000, _device.LocalRegisters[46]);

        // Under a culture that writes a decimal comma, the value written is still the one given.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        // A write that formatted the value by culture would turn 2.5 into "2,5" here. The
        // read-back outside the culture switch checks that 2.5 arrived.
        try { Assert.True(dev.WriteLocalFloatRegister(1011, new List<double> { 2.5 })); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
        Assert.Equal(new[] { 2.5f }, dev.ReadLocalFloatingPointRegister(1011, 1));
    }

    [Fact]
    public void RemoteRegisters_AcrossSeveralChunksOf40_ReadBackInOrder()
    {
        var dev = new global::DXM.Device(_comms);
        // One hundred values go out and come back in chunks of at most 40: 40, 40 and 20.
        var values = Enumerable.Range(0, 100).Select(i => (ushort)(500 + i)).ToList();

        Assert.True(dev.WriteRemoteRegister(10, values, 3));
        // Register 50 is item 40 of a write starting at 10: 500 + 40 = 540, the first value of the
        // second chunk.
        Assert.Equal((ushort)540, _device.RemoteRegisters[(3, 50)]);

        Assert.Equal(values, dev.ReadRemoteRegister(10, 100, 3));
    }

    [Fact]
    public void RemoteRegisters_AtTheIOBoardsID_AreTheBoardsAliasRegisters()
    {
        // As DeviceVM.IOBoardOperationsAndLogFiles sends and gets the alias registers: 16 from 601 at server 200.
        var dev = new global::DXM.Device(_comms);
        // Register 616 is preset and left out of the 15 values written to 601 through 615, so the
        // read of 16 shows that the write stopped at 615.
        _device.Multihop[616] = 4201;
        var values = Enumerable.Range(1001, 15).Select(i => (ushort)i).ToList();

        Assert.True(dev.WriteRemoteRegister(601, values, 200));
        Assert.Equal((ushort)1015, _device.Multihop[615]);

        Assert.Equal(values.Append((ushort)4201), dev.ReadRemoteRegister(601, 16, 200));
    }

    [Fact]
    public void Password_LocksTheController_UnlockTakesOnlyTheRightOne_RemoveClearsIt()
    {
        var dev = new global::DXM.Device(_comms);
        Assert.False(dev.IsDeviceLocked());

        // Setting the password locks the controller at once, as the StandIn's Locked flag shows.
        Assert.True(dev.SetAdminPassword("s3cret"));

        Assert.True(_device.Locked);
        Assert.True(dev.IsDeviceLocked());
        Assert.False(dev.UnlockDevice("wrong"));
        Assert.True(dev.IsDeviceLocked());
        Assert.True(dev.UnlockDevice("s3cret"));
        // Unlocked, the password is still set until it is removed.
        Assert.True(dev.IsDeviceLocked());
        Assert.True(dev.RemoveAdminPass());
        Assert.False(dev.IsDeviceLocked());
    }

    [Fact]
    public void LockedController_RefusesFileOperations()
    {
        // The password is set through the test's own link, so the Device made next starts without
        // it.
        Assert.True(new global::DXM.Device(_comms).SetAdminPassword("s3cret"));
        // Another session, which does not know the password.
        var dev = new global::DXM.Device(LinkTo(_device.Port));

        // A locked controller fails the upload with FailDeviceLocked, and the listing fails with
        // an empty name list. Nothing is written to its folder.
        Assert.Equal(FileSystemResult.FailDeviceLocked, dev.GenericFileUpload(Local("a.sb", Script), "a.sb"));
        Assert.Equal(FileSystemResult.FailDirectoryListing, dev.DirectoryListing(out var names));
        Assert.Empty(names);
        Assert.Empty(Directory.EnumerateFileSystemEntries(_folder));

        // With the password the same upload goes through.
        dev.FileSystemPassword = "s3cret";
        Assert.Equal(FileSystemResult.Success, dev.GenericFileUpload(Local("a.sb"), "a.sb"));
        Assert.True(File.Exists(Path.Combine(_folder, "a.sb")));
    }

    [Fact]
    public void File_UploadListDownloadDelete()
    {
        var dev = new global::DXM.Device(_comms);

        // The upload is stored under the remote name given, not under the local file's name.
        Assert.Equal(FileSystemResult.Success, dev.GenericFileUpload(Local("up.sb", Script), "script1.sb"));
        Assert.Equal(Script, File.ReadAllText(Path.Combine(_folder, "script1.sb")));

        Assert.Equal(FileSystemResult.Success, dev.DirectoryListing(out var names));
        Assert.Equal(new[] { "script1.sb" }, names);
        Assert.Equal(FileSystemResult.Success, dev.DirectoryListingVerbose(out var entries));
        var entry = Assert.Single(entries);
        // A file at the root reports "/" as its path.
        Assert.Equal(("script1.sb", "/", true, false), (entry.Name, entry.AbsolutePath, entry.IsFile, entry.IsDirectory));
        Assert.Equal(FileSystemResult.FileExists, dev.DoesFileExistOnDevice("script1.sb"));

        Assert.Equal(FileSystemResult.Success, dev.GenericFileDownload("script1.sb", Local("down.sb")));
        Assert.Equal(Script, File.ReadAllText(Local("down.sb")));

        Assert.Equal(FileSystemResult.Success, dev.DeleteFile("script1.sb"));
        Assert.False(File.Exists(Path.Combine(_folder, "script1.sb")));
        Assert.Equal(FileSystemResult.FileDoesntExist, dev.DoesFileExistOnDevice("script1.sb"));
        // Downloading a file that no longer exists fails as a transfer, and there is no separate
        // result for a missing file.
        Assert.Equal(FileSystemResult.FailFileTransfer, dev.GenericFileDownload("script1.sb", Local("gone.sb")));
        // Deleting BootFile is answered with FailDelete even though no such file is present.
        Assert.Equal(FileSystemResult.FailDelete, dev.DeleteFile(BootFile));

        // A refused line fails the upload. The close after it is refused on both its tries (the
        // first close clears the way before the open), and only the close sent after the wait is acknowledged.
        var close = _device.Commands[(int)CommsLibNetX.DXMProtocol.Commands.CloseFile];
        int closes = 0;
        _device.Commands[(int)CommsLibNetX.DXMProtocol.Commands.SendFile] = body => throw new StandIn.Refused("BAD_CRC");
        // Closes 1 and 4 go to the original handler and closes 2 and 3 are refused with BUSY:
        // close 1 comes before the open, 2 and 3 are the two tries after the refused line, and 4
        // is the one after the wait.
        _device.Commands[(int)CommsLibNetX.DXMProtocol.Commands.CloseFile] = body => ++closes is 2 or 3 ? throw new StandIn.Refused("BUSY") : close(body);
        Assert.Equal(FileSystemResult.FailFileTransfer, dev.GenericFileUpload(Local("up.sb"), "script2.sb"));
        Assert.Equal(4, closes);
    }

    [Fact]
    public void File_Binary_TravelsAsHexAndArrivesEqual()
    {
        var dev = new global::DXM.Device(_comms);
        // Because 37 and 256 share no factor, the first 256 values of i * 37 cover every byte
        // value, including 0, CR and LF, and 700 bytes reach past 512.
        byte[] bytes = Enumerable.Range(0, 700).Select(i => (byte)(i * 37)).ToArray();
        File.WriteAllBytes(Local("image.esb"), bytes);

        Assert.Equal(FileSystemResult.Success, dev.GenericFileUpload(Local("image.esb"), "image.esb"));
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(_folder, "image.esb")));

        Assert.Equal(FileSystemResult.Success, dev.GenericFileDownload("image.esb", Local("back.esb")));
        Assert.Equal(bytes, File.ReadAllBytes(Local("back.esb")));
    }

    [Fact]
    public void File_InAFolder_ListsWithItsPath()
    {
        var dev = new global::DXM.Device(_comms);

        // The folder argument ends with a slash, while the listing below names the folder without
        // one and still gets "iot/certs/" as the path.
        Assert.Equal(FileSystemResult.Success, dev.GenericFileUpload(Local("cert.pem", "-----BEGIN-----\n"), "cert.pem", "iot/certs/"));

        Assert.Equal(FileSystemResult.Success, dev.DirectoryListingVerbose(out var entries, "iot/certs"));
        var entry = Assert.Single(entries);
        Assert.Equal(("cert.pem", "iot/certs/"), (entry.Name, entry.AbsolutePath));
        Assert.Equal(FileSystemResult.Success, dev.DirectoryListingVerbose(out var root));
        // At the root, the upload into a folder shows up as a single directory entry.
        Assert.True(Assert.Single(root).IsDirectory);
    }

    [Fact]
    public void ReformatSDCard_EmptiesTheFileSystem()
    {
        Directory.CreateDirectory(Path.Combine(_folder, "BOOT"));
        File.WriteAllText(Path.Combine(_folder, BootFile), "<configuration/>");

        Assert.Equal(FileSystemResult.Success, new global::DXM.Device(_comms).ReformatSDCard());
        // Reformatting removes both files and subfolders, BOOT and the boot file included.
        Assert.Empty(Directory.EnumerateFileSystemEntries(_folder));
    }

    [Fact]
    public void Configuration_SentThenReadBackEqual_AndTheControllerRestarts()
    {
        var dev = new global::DXM.Device(_comms);
        // The default configuration is serialized here too, so that the exact text the controller
        // should hold is known.
        ConfigurationElm config = new MainFile().FileAsSchema();
        var sent = new MemoryStream();
        new LxSerializer<ConfigurationElm>().Serialize(sent, config);

        // A limit of -1 lets the configuration through, and the upload reports that the controller
        // restarted.
        var (result, rebooted) = dev.BootFileUpload(config, -1);

        Assert.Equal(FileSystemResult.Success, result);
        Assert.True(rebooted);
        Assert.Equal(1, _device.RebootCount);
        // The stored boot file has to match the serializer's bytes read as ASCII, and reading the
        // configuration back gives the same text.
        string text = System.Text.Encoding.ASCII.GetString(sent.ToArray());
        Assert.Equal(text, File.ReadAllText(Path.Combine(_folder, BootFile)));

        Assert.Equal(FileSystemResult.Success, dev.GetConfigurationFromDXM(out string xml));
        Assert.Equal(text, xml);
    }

    [Fact]
    public void Configuration_OverTheSizeLimit_IsNotSent()
    {
        var dev = new global::DXM.Device(_comms);

        // With a limit of 10 the configuration is too long, so nothing is written and no restart
        // happens.
        var (result, rebooted) = dev.BootFileUpload(new MainFile().FileAsSchema(), 10);

        Assert.Equal((FileSystemResult.FailInvalidFileLength, false), (result, rebooted));
        Assert.False(File.Exists(Path.Combine(_folder, BootFile)));
    }

    [Fact]
    public void DynamicSchedule_UploadedLoadedAndDownloadedEqual()
    {
        var dev = new global::DXM.Device(_comms);
        string schedule = "<Schedules><Event Start=\"08:00\" End=\"17:30\"/></Schedules>\r\n";

        // The pair tells whether the upload succeeded and whether the controller loaded the
        // schedule.
        var (result, loaded) = dev.DyanmicScheduleFileUpload(Local("sched.xml", schedule));

        Assert.Equal((FileSystemResult.Success, true), (result, loaded));
        Assert.True(_device.ScheduleLoaded);
        Assert.Equal(FileSystemResult.Success, dev.DynamicScheduleFileDownload(Local("sched-back.xml")));
        Assert.Equal(schedule, File.ReadAllText(Local("sched-back.xml")));
    }

    [Fact]
    public void Firmware_WithTheDevicesPartNumber_LandsInBootAndRestarts()
    {
        _device.PartNumber = "20213456"; // 213456 = 0x341D0
        var dev = new global::DXM.Device(_comms);
        string image = ":10000000000102030405060708090A0B0C0D0E0F78\r\n:00000001FF\r\n";

        // The local name is lower-case and starts with the part number's hex digits. It is stored
        // upper-case in BOOT.
        var (result, rebooted) = dev.FirmwareUpload(Local("341d0112.hex", image));

        Assert.Equal((FileSystemResult.Success, true), (result, rebooted));
        Assert.Equal(image, File.ReadAllText(Path.Combine(_folder, "BOOT", "341D0112.HEX")));
        Assert.Equal(1, _device.RebootCount);
    }

    [Fact]
    public void Firmware_WithABadNameOrUnknownPartNumber_IsRefused()
    {
        string image = ":00000001FF\r\n";
        var dev = new global::DXM.Device(_comms);

        // A name whose leading digits are not the device's part number, and one with a letter
        // where digits belong, are refused with None and nothing is sent.
        Assert.Equal((FileSystemResult.None, false), dev.FirmwareUpload(Local("12345112.hex", image)).ToValueTuple());
        Assert.Equal((FileSystemResult.None, false), dev.FirmwareUpload(Local("341D0X12.hex", image)).ToValueTuple());

        // A controller that reports no part number.
        _device.PartNumber = null;
        Assert.Equal((FileSystemResult.None, false), dev.FirmwareUpload(Local("341D0112.hex", image)).ToValueTuple());

        // No refused upload created BOOT or restarted the controller.
        Assert.False(Directory.Exists(Path.Combine(_folder, "BOOT")));
        Assert.Equal(0, _device.RebootCount);
    }

    /// <summary>
    /// Counts the reports and ignores the values.
    /// </summary>
    class Steps : IProgress<int>
    {
        public int Count;
        public void Report(int value) => Count++;
    }

    [Fact]
    public void Progress_IsReportedOnlyToTheCallThatGaveIt()
    {
        var dev = new global::DXM.Device(_comms);
        var steps = new Steps();

        // The reporter is passed to this call only.
        dev.DoesFileExistOnDevice("x.sb", null, steps);
        int afterCall = steps.Count;
        // The listing's first request sets no reporter of its own.
        dev.DirectoryListing(out _);

        // The call made at least two reports, and the listing afterwards added none, so the
        // reporter was not carried over to the next call.
        Assert.True(afterCall >= 2);
        Assert.Equal(afterCall, steps.Count);
    }
}
