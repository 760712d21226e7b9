// DeviceStandIn: a plain stand-in for the controller and the devices behind it (radios, I/O board,
// chip bootloader). Not the devices: it listens on 127.0.0.1 only and answers the frames the code
// sends from its own state (values in memory, files in the folder it is given).
//
// How a device plugs in: add one file, `public partial class StandIn { ... }`, holding the device's
// state and its handler, and register the handler from a static field initializer, which runs for
// every instance before it starts:
//     static readonly bool _gatewayPlugged = Plug(s => s.ModbusHandlers.Add(s.GatewayModbus));
// - text frames `CMD####body\r` go to the handler in Commands keyed by the command number; it
//   returns the reply payload and the core sends `RSP####payload\r` (Controller.cs holds them);
// - Modbus RTU frames (CRC good) go to each of ModbusHandlers in turn; a handler returns null
//   when the frame is not for its slave address, else the whole reply frame (use AddCrc);
// - any other binary frame goes to each of BinaryHandlers; a handler returns null while the
//   buffered bytes are not (yet) a whole frame of its own, else the bytes it used and its reply;
// - UDP datagrams (discovery) go to each of UdpHandlers; UDP listens only if one is registered.
using System.Net;
using System.Net.Sockets;
using System.Text;
using CommsLibNetX;

namespace DeviceStandIn
{
    public partial class StandIn : IDisposable
    {
        // Set by the first Plug: device files' static initializers may run before this file's.
        static List<Action<StandIn>> _devices;

        // Makes the static field initializers of every device file run before the first instance.
        static StandIn()
        {
        }

        /// <summary>
        /// Registers a device: the action runs in the constructor of every StandIn.
        /// </summary>
        protected static bool Plug(Action<StandIn> addDevice)
        {
            (_devices ??= new List<Action<StandIn>>()).Add(addDevice);
            return true;
        }

        public Dictionary<int, Func<string, string>> Commands { get; } = new Dictionary<int, Func<string, string>>();
        public List<Func<byte[], byte[]>> ModbusHandlers { get; } = new List<Func<byte[], byte[]>>();
        public List<Func<byte[], Tuple<int, byte[]>>> BinaryHandlers { get; } = new List<Func<byte[], Tuple<int, byte[]>>>();
        public List<Func<byte[], byte[]>> UdpHandlers { get; } = new List<Func<byte[], byte[]>>();

        /// <summary>
        /// Folder that holds the controller's files.
        /// </summary>
        public string Folder { get; }
        public int Port { get; private set; }
        public int UdpPort { get; private set; }

        /// <summary>
        /// One line per frame received and reply sent.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        private readonly int _requestedPort;
        private readonly int _requestedUdpPort;
        private TcpListener _listener;
        private UdpClient _udp;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public StandIn(int port = 0, string folder = null, int udpPort = 0)
        {
            _requestedPort = port;
            _requestedUdpPort = udpPort;
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "DeviceStandIn");
            Directory.CreateDirectory(Folder);
            InitController();
            foreach (var addDevice in _devices ?? new List<Action<StandIn>>())
                addDevice(this);
        }

        /// <summary>
        /// Starts listening; port 0 takes a free one, readable from Port (and UdpPort).
        /// </summary>
        public StandIn Start()
        {
            // The code under test blocks its threads while it waits for a reply; enough pool threads
            // keep the stand-in answering meanwhile instead of waiting for the pool to grow.
            ThreadPool.GetMinThreads(out int workers, out int ports);
            if (workers < 64)
                ThreadPool.SetMinThreads(64, ports);
            _listener = new TcpListener(IPAddress.Loopback, _requestedPort);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _ = Task.Run(AcceptLoop);
            if (UdpHandlers.Count > 0)
            {
                _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, _requestedUdpPort));
                UdpPort = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
                _ = Task.Run(UdpLoop);
            }
            return this;
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener?.Stop();
            _udp?.Dispose();
            lock (_clients)
            {
                foreach (var c in _clients)
                    c.Dispose();
                _clients.Clear();
            }
        }

        /// <summary>
        /// Drops every open connection, as a device does when it restarts.
        /// </summary>
        protected void DropConnections()
        {
            lock (_clients)
            {
                foreach (var c in _clients)
                    c.Dispose();
                _clients.Clear();
            }
        }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch
                {
                    return;
                }
                lock (_clients)
                    _clients.Add(client);
                _ = Task.Run(() => Serve(client));
            }
        }

        private async Task Serve(TcpClient client)
        {
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            try
            {
                var stream = client.GetStream();
                while (!_stop.IsCancellationRequested)
                {
                    int read = await stream.ReadAsync(chunk, 0, chunk.Length, _stop.Token);
                    if (read == 0)
                        break;
                    buffer.AddRange(chunk.Take(read));
                    byte[] reply;
                    while ((reply = Dispatch(buffer)) != null)
                    {
                        if (reply.Length > 0)
                            await stream.WriteAsync(reply, 0, reply.Length, _stop.Token);
                        AfterReply?.Invoke();
                        AfterReply = null;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                lock (_clients)
                    _clients.Remove(client);
                client.Dispose();
            }
        }

        /// <summary>
        /// Something a handler wants done once its reply is sent (a restart).
        /// </summary>
        protected Action AfterReply { get; set; }

        /// <summary>
        /// Takes one whole frame off the front of the buffer and returns the reply (empty when
        /// there is nothing to answer), or null while the buffer holds no whole frame.
        /// </summary>
        public byte[] Dispatch(List<byte> buffer)
        {
            // Line ends left over from a text frame (the code pads some frames with a second CR).
            while (buffer.Count > 0 && (buffer[0] == '\r' || buffer[0] == '\n'))
                buffer.RemoveAt(0);
            if (buffer.Count == 0)
                return null;

            if (buffer.Count >= 3 && buffer[0] == 'C' && buffer[1] == 'M' && buffer[2] == 'D')
            {
                int end = buffer.IndexOf((byte)'\r');
                if (end < 0)
                    return null;
                string frame = Encoding.ASCII.GetString(buffer.Take(end).ToArray());
                buffer.RemoveRange(0, end + 1);
                return Encoding.ASCII.GetBytes(TextCommand(frame));
            }

            byte[] bytes = buffer.ToArray();
            if (bytes.Length >= 4 && CrcOk(bytes))
            {
                Log.Add("RX Modbus " + Convert.ToHexString(bytes));
                foreach (var handler in ModbusHandlers)
                {
                    byte[] reply = handler(bytes);
                    if (reply != null)
                    {
                        buffer.Clear();
                        Log.Add("TX Modbus " + Convert.ToHexString(reply));
                        return reply;
                    }
                }
            }
            foreach (var handler in BinaryHandlers)
            {
                var used = handler(bytes);
                if (used != null)
                {
                    buffer.RemoveRange(0, used.Item1);
                    Log.Add("RX " + Convert.ToHexString(bytes, 0, used.Item1) + " TX " + Convert.ToHexString(used.Item2 ?? new byte[0]));
                    return used.Item2 ?? new byte[0];
                }
            }
            // A CRC-good frame nobody owns gets no answer, like a slave address nobody has.
            if (bytes.Length >= 4 && CrcOk(bytes))
            {
                buffer.Clear();
                return new byte[0];
            }
            return null;
        }

        /// <summary>
        /// `CMD####body` → `RSP####payload\r`; an unknown command number gets no answer.
        /// </summary>
        private string TextCommand(string frame)
        {
            Log.Add("RX " + frame);
            if (frame.Length < 7 || !int.TryParse(frame.Substring(3, 4), out int number) || !Commands.ContainsKey(number))
                return "";
            string payload;
            try
            {
                payload = Commands[number](frame.Substring(7));
            }
            catch (Refused refused)
            {
                Log.Add("TX ERR " + refused.Message);
                return String.Format("ERR{0:D4}{1}\r", number, refused.Message);
            }
            if (payload == null)
                return "";
            string reply = String.Format("RSP{0:D4}{1}\r", number, payload);
            Log.Add("TX " + reply.TrimEnd('\r'));
            return reply;
        }

        private async Task UdpLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    var datagram = await _udp.ReceiveAsync(_stop.Token);
                    foreach (var handler in UdpHandlers)
                    {
                        byte[] reply = handler(datagram.Buffer);
                        if (reply != null)
                        {
                            await _udp.SendAsync(reply, reply.Length, datagram.RemoteEndPoint);
                            break;
                        }
                    }
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// CRC-16 of a Modbus RTU frame, low byte first, as the code computes it.
        /// </summary>
        public static bool CrcOk(byte[] frame)
        {
            int crc = CRCHelper.Calc_CRC(frame.Take(frame.Length - 2).ToArray());
            return frame[frame.Length - 2] == (byte)(crc & 0xFF) && frame[frame.Length - 1] == (byte)(crc >> 8);
        }

        public static byte[] AddCrc(IEnumerable<byte> frame)
        {
            var bytes = frame.ToList();
            int crc = CRCHelper.Calc_CRC(bytes.ToArray());
            bytes.Add((byte)(crc & 0xFF));
            bytes.Add((byte)(crc >> 8));
            return bytes.ToArray();
        }
    }
}
