using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer;
using TALDAREN.Writer.Properties;
using Xunit;

namespace TALDAREN.Tests
{
    // W14: the server program, a FrmClient as remote writer client (simulated writer), a FrmClient as local client, on loopback.
    public class RemoteWritingTests
    {
        static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

        static Func<string> _logs = () => "";

        static void WaitFor(Func<bool> cond)
        {
            var sw = Stopwatch.StartNew();
            while (!cond() && sw.ElapsedMilliseconds < 15000) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(cond(), _logs());
        }

        [Fact]
        public void LocalClientWritesSlotOfRemoteWriterAndReadsItsInfoBack()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Settings.Default["ServerIP"] = "127.0.0.1";
            Settings.Default["ServerPort"] = port;
            // 服务器是自己的程序(SocketServerHost)，如README所述启动；它打印端点和"等待客户端连接..."后即在监听
            Process host = Process.Start(new ProcessStartInfo("mono", "SocketServerHost.exe 127.0.0.1 " + port)
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                host.StandardOutput.ReadLine();
                host.StandardOutput.ReadLine();
                RemoteWriteReadAndDisconnect();
            }
            finally
            {
                host.Kill();
            }
        }

        static void RemoteWriteReadAndDisconnect()
        {
            SimulatedWriter.Present = true;   // 远程端接着烧写器
            // 本地端已打开的镜像: 3000字节ROM(两段TCP数据)，2个配置字，烧录位7
            McuSeriesType t = McuSeriesType.PIC;
            WriterDataProcessor wd = Global.WriterData[t] = new WriterDataProcessor(t);
            Global.ConfigurationPara[t] = new ConfigurationParameter { ImageNumber = 7, ImageAnnotation = "远程" };
            wd.McuInfo.Name = "RT-CHIP";
            wd.RomDatas.AddRange(Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)));
            wd.CfgDataProcessor.ConfigDatas.AddRange(new[] { 0x12, 0x34 });

            FrmClient remote = new FrmClient(), local = new FrmClient();
            remote.Show();
            local.Show();
            Find<RadioButton>(remote, "rbRemote").Checked = true;
            Find<Button>(remote, "btnConnect").PerformClick();
            WaitFor(() => Find<Label>(remote, "lblClientID").Text != "ID: 0");
            Find<Button>(local, "btnConnect").PerformClick();
            WaitFor(() => Find<Label>(local, "lblClientID").Text != "ID: 0");
            Func<string> log = () => Find<TextBox>(local, "txtLog").Text;
            _logs = () => log() + "\n--- remote:\n" + Find<TextBox>(remote, "txtLog").Text;
            Button bind = Find<Button>(local, "btnBind"), write = Find<Button>(local, "btnWrite"), read = Find<Button>(local, "btnRead");

            Find<TextBox>(local, "txtRemoteID").Text = "4711";
            bind.PerformClick();
            WaitFor(() => log().Contains("该ID已被绑定或断开，请重新选择!"));
            Assert.False(write.Enabled);

            Find<TextBox>(local, "txtRemoteID").Text = Find<Label>(remote, "lblClientID").Text.Substring(4);
            bind.PerformClick();
            WaitFor(() => bind.Text == "解绑" && write.Enabled);
            Find<ComboBox>(local, "cmbMcuType").SelectedItem = t;
            write.PerformClick();
            WaitFor(() => log().Contains("写入指定烧录位信息完毕") && write.Enabled);
            Assert.DoesNotContain("失败", log());
            // 烧录位7的ROM(第二段TCP数据中的2990..2999): 按键烧录到芯片后在线读回
            SimulatedWriter.Burn(7);
            byte[] q = new byte[64];
            q[0] = 6; q[1] = 0x61; q[2] = 2990 & 0xFF; q[3] = 2990 >> 8; q[5] = 10;
            byte[] raw = new UsbHidCommunicate(Global.VID, Global.PID).Communicate(SimulatedWriter.Encode(q));
            Assert.Equal(wd.RomDatas.Skip(2990).Take(10), raw.Take(10));

            read.PerformClick();
            WaitFor(() => log().Contains("读取指定烧录位信息完毕") && read.Enabled);
            Assert.Contains("芯片名=RT-CHIP", log());
            Assert.Contains("镜像注释=远程", log());
            Assert.DoesNotContain("失败", log());

            Find<Button>(remote, "btnDisconnect").PerformClick();
            WaitFor(() => log().Contains("烧写异常: 远程绑定的客户端已断开!") && bind.Text == "绑定" && !write.Enabled);
            Find<Button>(local, "btnDisconnect").PerformClick();
            remote.Close();
            local.Close();
        }
    }
}
