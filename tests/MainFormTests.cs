/*
 * Drives a shown MainForm end to end. Each test writes a config that points the form at a loopback
 * TCP listener on port 19007 and UDP port 12061, sends RadioInfo packets, and checks the log lines
 * or the commands the listener reads. Wait pumps WinForms messages while it polls, so queued form
 * work runs on the test thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AGBWin;
using Xunit;

public class MainFormTests : IDisposable
{
    private readonly TcpListener _ag = new TcpListener(IPAddress.Loopback, 19007);
    private MainForm _form;

    private string[] Log => _form.Controls.OfType<TextBox>().Single().Lines;

    private int Connects => Log.Count(l => l.StartsWith("[TCP] Connected"));

    private void Start(string settings)
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        _ag.Start();
        // Extra settings start with a comma and are appended inside the object.
        File.WriteAllText(AppConfig.Path, "{ AgHost: '127.0.0.1', AgPort: 19007, UdpListenPort: 12061" + settings + " }");
        _form = new MainForm();
        _form.Show();
    }

    public void Dispose()
    {
        _form.Dispose();
        _ag.Stop();
    }

    private void Click(string text) => _form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

    private static void Wait(Func<bool> done)
    {
        // Fails the test after 15 seconds and polls every 10 ms.
        for (var end = DateTime.Now.AddSeconds(15); !done(); Thread.Sleep(10))
        {
            Assert.True(DateTime.Now < end);
            Application.DoEvents();
        }
    }

    private static T Wait<T>(Task<T> task)
    {
        Wait(() => task.IsCompleted);
        return task.Result;
    }

    private static void Send(string text) => new UdpClient().Send(Encoding.UTF8.GetBytes(text), text.Length, "127.0.0.1", 12061);

    private static void Send(int radioNr, int freq) => Send($"<RadioInfo><RadioNr>{radioNr}</RadioNr><Freq>{freq}</Freq></RadioInfo>");

    [Fact]
    public void SaveRestartsBridgeAndLogKeepsLogMaxLines()
    {
        Start(", LogMaxLines: 1");
        // Save must write the deleted file again for Load to read LogMaxLines 1 back.
        File.Delete(AppConfig.Path);
        Click("Save");
        Assert.Equal(1, AppConfig.Load().LogMaxLines);
        Wait(() => Connects == 1);
        Send(2, 1402500);
        // Without IP mapping, RadioNr 2 at 14.025 MHz gives port 2 and band 5.
        Wait(() => Log.Contains("[AG] C1|port set 2 band=5"));
        Assert.Single(Log);
        File.WriteAllText(AppConfig.Path, "{ broken");
        // An unparseable file is expected to load with AgPort 9007.
        Assert.Equal(9007, AppConfig.Load().AgPort);
    }

    [Fact]
    public void ConnectsAndReconnects()
    {
        Start("");
        Wait(() => Connects == 1);
        Click("Reconnect");
        Wait(() => Connects == 2);
    }

    [Fact]
    public void RadioInfoSetsBandOfRadioPort()
    {
        Start(", UseIpRadioMapping: true, Radio1Ip: '127.0.0.1'");
        var ag = new StreamReader(Wait(_ag.AcceptTcpClientAsync()).GetStream());
        Send(2, 1402500);
        Assert.Equal("C1|port set 1 band=5", Wait(ag.ReadLineAsync()));
        Send("not xml");
        // The bad packet and 12.0 MHz send nothing, so the next command is C2, for 52.2 MHz in
        // band 10.
        Send(1, 1200000);
        Send(1, 5220000);
        Assert.Equal("C2|port set 1 band=10", Wait(ag.ReadLineAsync()));
    }
}
