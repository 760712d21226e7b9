using DXMXML;

namespace Program.Tests.DXMXML
{
    public class ConfigurationFileTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("dxmxml").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void EmptyConfigurationSavesAndLoads()
        {
            var file = new MainFile();
            file.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM700;
            string path = Path.Combine(dir, "a.xml");
            Assert.Equal(XMLSaveLoadResult.Success, file.SaveXML(path));
            var removed = new List<string>();
            var progress = new List<string>();
            var loaded = new MainFile();
            loaded.CurrentDeviceType = FirmwareNotification.DXMPrefix.DXM700;
            var result = loaded.LoadXML(path, ref removed, new SyncProgress(progress));
            Assert.True(result == XMLSaveLoadResult.Success, string.Join("\n", progress) + "\n" + File.ReadAllText(path));
        }
    }

    internal class SyncProgress : IProgress<string>
    {
        private readonly List<string> lines;
        public SyncProgress(List<string> lines) { this.lines = lines; }
        public void Report(string value) => lines.Add(value);
    }
}
