/*
 * Binds a UDP socket to the given local address and port, and from the constructor starts a loop
 * that decodes each datagram as UTF-8 and raises DataReceived with the text and the sender's
 * endpoint.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace AGBWin
{
    public sealed class UdpListener : IDisposable
    {
        public event Action<string, IPEndPoint> DataReceived;
        private readonly UdpClient _udp;

        public UdpListener(string localIp, int port)
        {
            // IPAddress.Parse throws on a malformed localIp, so a bad address fails construction
            // before any receiving starts.
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(localIp), port));
            _ = ReceiveLoop();
        }

        private async Task ReceiveLoop()
        {
            while (true)
            {
                var res = await _udp.ReceiveAsync();
                var text = Encoding.UTF8.GetString(res.Buffer);
                DataReceived?.Invoke(text, res.RemoteEndPoint);
            }
        }

        public void Dispose() { _udp?.Dispose(); }
    }
}
