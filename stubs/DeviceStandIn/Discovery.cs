// DeviceStandIn: the controller's answer to the UDP discovery request, on its UDP port on
// 127.0.0.1 (`--udp 19995` from the command line). Not the controller: the request is "iVu+DISC"
// and four id bytes; the answer is "iVu+RESP", the same four bytes and the identity the stand-in
// was given, as Key=Value pairs joined by ',' (the keys the tool reads).
using System.Text;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        static readonly bool _discoveryPlugged = Plug(s => s.UdpHandlers.Add(s.Discover));

        private byte[] Discover(byte[] datagram)
        {
            if (datagram.Length < 12 || Encoding.ASCII.GetString(datagram, 0, 8) != "iVu+DISC")
                return null;
            Log.Add("RX discovery");
            string identity = String.Format("SerialNumber={0},Version={1},Name={2},MAC={3},IP={4}", SerialNumber, FirmwareVersion, Model, MAC, DeviceIP);
            return Encoding.ASCII.GetBytes("iVu+RESP").Concat(datagram.Skip(8).Take(4)).Concat(Encoding.ASCII.GetBytes(identity)).ToArray();
        }
    }
}
