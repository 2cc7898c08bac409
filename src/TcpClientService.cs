/*
 * Keeps a TCP connection to one host and port alive. The constructor starts a background loop that
 * connects, raises Connected, polls once a second until the link drops, then cleans up, raises
 * Disconnected and retries after a delay until Dispose cancels. SendLineAsync writes
 * newline-terminated UTF-8 text only while connected and reports failures through Error instead of
 * throwing.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Text;

namespace AGBWin
{
    public sealed class TcpClientService : IDisposable
    {
        public event Action Connected;
        public event Action  Disconnected;
        public event Action<string> Error;

        private TcpClient _client;
        private NetworkStream _stream;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly string _host;
        private readonly int    _port;
        private readonly int    _retryMs;

        public TcpClientService(string host, int port, int retryMs = 5000)
        {
            _host = host; _port = port; _retryMs = retryMs;
            _ = ConnectLoopAsync(_cts.Token);
        }

        public async Task ReconnectNowAsync()
        {
            // Closing the client makes the loop's Connected check turn false, so the current
            // session ends and a new connection is attempted after the retry delay.
            try { _client?.Close(); } catch {}
        }

        private async Task ConnectLoopAsync(CancellationToken ct)
        {
            await Task.Yield(); // raise no event before the creator subscribes
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    _client?.Close();
                    _client = new TcpClient();
                    await _client.ConnectAsync(_host, _port);
                    _stream = _client.GetStream();
                    Connected?.Invoke();
                    // wait until disconnect
                    while (!ct.IsCancellationRequested && _client.Connected)
                        await Task.Delay(1000, ct);
                }
                catch (Exception ex)
                {
                    Error?.Invoke("[TCP] " + ex.Message);
                }
                finally
                {
                    try { _stream?.Dispose(); } catch {}
                    try { _client?.Close(); } catch {}
                    // Runs after failed connection attempts too, so every pass raises Disconnected
                    // even when Connected never fired.
                    Disconnected?.Invoke();
                }
                // With the default retryMs of 5000, a dropped link is retried about five seconds
                // later; cancelling during this wait ends the loop by exception.
                await Task.Delay(_retryMs, ct);
            }
        }

        public async Task SendLineAsync(string line)
        {
            try
            {
                if (_stream == null || _client == null || !_client.Connected) return;
                // The newline is added only when missing, so "PING" and "PING\n" are both sent as
                // the same single line.
                var bytes = Encoding.UTF8.GetBytes(line.EndsWith("\n") ? line : line + "\n");
                await _stream.WriteAsync(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Error?.Invoke("[TCP] Send error: " + ex.Message);
            }
        }

        public void Dispose()
        {
            _cts.Cancel();
            try { _stream?.Dispose(); } catch {}
            try { _client?.Close(); } catch {}
        }
    }
}
