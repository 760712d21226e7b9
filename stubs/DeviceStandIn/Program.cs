// DeviceStandIn: command line start of the stand-in (see StandIn.cs).
//   dotnet run --project stubs/DeviceStandIn -- --port N --folder DIR [--udp N] [--fw X] [--model X] [--serial X] [--dx80-radios 1,5,..]
namespace DeviceStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 0, udpPort = 0;
            string folder = null;
            var settings = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                settings[args[i]] = args[i + 1];
            if (settings.ContainsKey("--port"))
                port = int.Parse(settings["--port"]);
            if (settings.ContainsKey("--udp"))
                udpPort = int.Parse(settings["--udp"]);
            if (settings.ContainsKey("--folder"))
                folder = settings["--folder"];

            using var standIn = new StandIn(port, folder, udpPort);
            if (settings.ContainsKey("--fw"))
                standIn.FirmwareVersion = settings["--fw"];
            if (settings.ContainsKey("--model"))
                standIn.Model = settings["--model"];
            if (settings.ContainsKey("--serial"))
                standIn.SerialNumber = settings["--serial"];
            if (settings.ContainsKey("--dx80-radios"))
                standIn.Gateway.Radios.UnionWith(settings["--dx80-radios"].Split(',').Select(int.Parse));
            standIn.Start();
            Console.WriteLine("Device stand-in on 127.0.0.1:{0} (TCP){1}, folder {2}. Ctrl+C stops it.",
                standIn.Port, standIn.UdpPort > 0 ? ", UDP " + standIn.UdpPort : "", standIn.Folder);

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
