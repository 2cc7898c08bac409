/*
 * Parses RadioInfo XML arriving over UDP, maps its frequency to a band id from the table and its
 * radio to port 1 or 2, and sends a numbered "port set" command over TCP. The PropertyGrid edits
 * the loaded config, Save stores it and Start rebuilds both network services, and each step is
 * written to a capped text box.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AGBWin
{
    public class MainForm : Form
    {
        // Antenna Genius default band table, in MHz
        private static readonly (int Id, double Start, double Stop)[] _bands =
        {
            (1, 1.6, 2.2), (2, 3.3, 4.0), (11, 5.0, 6.0), (3, 6.8, 7.4), (4, 9.9, 10.35), (5, 13.8, 14.55),
            (6, 17.868, 18.368), (7, 20.8, 21.65), (8, 24.69, 25.19), (9, 27.8, 29.9), (10, 49.8, 52.2),
        };

        private readonly AppConfig _config = AppConfig.Load();
        private readonly TextBox _log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private UdpListener _udp;
        private TcpClientService _tcp;
        private int _seq;

        public MainForm()
        {
            Text = "AG Bridge";
            Width = 480; Height = 640;
            var save = new Button { Text = "Save", Dock = DockStyle.Bottom };
            var reconnect = new Button { Text = "Reconnect", Dock = DockStyle.Bottom };
            save.Click += (s, e) => { _config.Save(); Start(); };
            reconnect.Click += (s, e) => _ = _tcp.ReconnectNowAsync();
            Controls.AddRange(new Control[] { _log, new PropertyGrid { SelectedObject = _config, Dock = DockStyle.Top, Height = 260 }, save, reconnect });
            Disposed += (s, e) => { _udp?.Dispose(); _tcp?.Dispose(); };
            Start();
        }

        /// <summary>
        /// Runs at construction and after each Save. A UDP bind failure is only logged, and the TCP
        /// service is still created.
        /// </summary>
        private void Start()
        {
            _udp?.Dispose();
            _tcp?.Dispose();
            try
            {
                _udp = new UdpListener(_config.UdpListenIp, _config.UdpListenPort);
                _udp.DataReceived += OnRadioInfo;
            }
            catch (Exception ex) { Log("[UDP] " + ex.Message); }
            var tcp = _tcp = new TcpClientService(_config.AgHost, _config.AgPort);
            var host = _config.AgHost + ":" + _config.AgPort;
            // A replaced TCP service may still raise events after a restart, and comparing it with
            // _tcp drops its lines.
            Action<string> log = line => { if (tcp == _tcp) Log(line); };
            tcp.Connected += () => log("[TCP] Connected to " + host);
            tcp.Disconnected += () => log("[TCP] Disconnected");
            tcp.Error += log;
        }

        private void OnRadioInfo(string text, IPEndPoint sender)
        {
            // Malformed XML, a missing RadioInfo root or a missing RadioNr or Freq element throws
            // into the catch below.
            try
            {
                var info = XDocument.Parse(text).Element("RadioInfo");
                var radioNr = (int)info.Element("RadioNr");
                // Example: 1402500 / 100000 = 14.025 MHz, inside 13.8–14.55, so band id 5.
                var mhz = (double)info.Element("Freq") / 100000; // Freq is in tens of Hz
                var ip = sender.Address.ToString();
                // With IP mapping, the sender address picks port 1 or 2, and any other address
                // gives 0, which is rejected below.
                var port = !_config.UseIpRadioMapping ? radioNr : ip == _config.Radio1Ip ? 1 : ip == _config.Radio2Ip ? 2 : 0;
                var band = _bands.FirstOrDefault(b => mhz >= b.Start && mhz <= b.Stop).Id;
                if (port != 1 && port != 2) Log($"[UDP] No AG port for RadioNr {radioNr} from {ip}");
                else if (band == 0) Log($"[UDP] {mhz} MHz is in no band");
                else
                {
                    // Cycles through 1 to 255 and never gives 0: 255 % 255 + 1 = 1.
                    _seq = _seq % 255 + 1;
                    var command = $"C{_seq}|port set {port} band={band}";
                    Log("[AG] " + command);
                    _ = _tcp.SendLineAsync(command);
                }
            }
            catch (Exception ex) { Log("[UDP] Not RadioInfo XML: " + ex.Message); }
        }

        private void Log(string line)
        {
            // Keeps only the newest LogMaxLines lines, so a limit of 1 leaves just the line being
            // added.
            _log.Lines = _log.Lines.Concat(new[] { line }).Reverse().Take(_config.LogMaxLines).Reverse().ToArray();
            _log.SelectionStart = _log.TextLength;
            _log.ScrollToCaret();
        }
    }
}
