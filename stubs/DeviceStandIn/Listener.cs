// DeviceStandIn: the controller's listener side, over UDP on 127.0.0.1. Not the controller: it
// pushes the text it is given to a listener port (from its UDP port, so the listener's pass-through
// comes back there), and answers pass-through text, a controller command `CMD####body` with a CR,
// from the same state and handlers as the TCP text commands.
using System.Net;
using System.Text;

namespace DeviceStandIn
{
    public partial class StandIn
    {
        static readonly bool _listenerPlugged = Plug(s => s.UdpHandlers.Add(s.PassThrough));

        /// <summary>
        /// Sends text, as the device's traffic, to a listener on this machine.
        /// </summary>
        public void PushToListener(int port, string text)
        {
            byte[] datagram = Encoding.ASCII.GetBytes(text);
            _udp.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        private byte[] PassThrough(byte[] datagram)
        {
            string text = Encoding.ASCII.GetString(datagram).TrimEnd('\r', '\n');
            if (!text.StartsWith("CMD"))
                return null;
            string reply = TextCommand(text);
            return reply.Length == 0 ? null : Encoding.ASCII.GetBytes(reply);
        }
    }
}
