/*
 * End-to-end check of remote writing over loopback. It starts the SocketServerHost process on a
 * free port, opens the WriterPro main window as the local client, and opens a second FrmClient as
 * the remote client with the simulated writer attached. The test thread drives both windows by
 * clicking buttons and polling their logs through WaitFor, which pumps the message loop. The
 * sequence is: bad server address, connect, refused and accepted bind, write, burn and read back
 * over USB HID, read slot info, then remote disconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer;
using TALDAREN.Writer.Properties;
using Xunit;

namespace TALDAREN.Tests
{
    // Remote writing: the server program, a FrmClient as remote writer client (simulated writer), a FrmClient as local client, on loopback.
    public class RemoteWritingTests
    {
        /// <summary>
        /// Searches child controls recursively and casts the first match; if no control has that
        /// name, indexing the empty result throws.
        /// </summary>
        static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

        /// <summary>
        /// Supplies the assertion message for WaitFor. It is empty until both clients are
        /// connected, then is replaced with the local and remote logs joined.
        /// </summary>
        static Func<string> _logs = () => "";

        static void WaitFor(Func<bool> cond)
        {
            var sw = Stopwatch.StartNew();
            // Polls every 20 ms for up to 15 seconds. Application.DoEvents lets WinForms handlers,
            // socket callbacks marshalled to the UI and the dialog-answer timer run on this
            // thread.
            while (!cond() && sw.ElapsedMilliseconds < 15000) { Application.DoEvents(); Thread.Sleep(20); }
            // Re-evaluates the condition once more, so a timeout fails with the current logs as
            // the message.
            Assert.True(cond(), _logs());
        }

        [Fact]
        public void LocalClientWritesSlotOfRemoteWriterAndReadsItsInfoBack()
        {
            // Port 0 makes the OS pick a free loopback port, which is read back and released
            // before the host binds it.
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
                // Blocking on the host's first two output lines keeps either client from
                // connecting before the server is listening.
                host.StandardOutput.ReadLine();
                host.StandardOutput.ReadLine();
                RemoteWriteReadAndDisconnect();
            }
            finally
            {
                // Runs in finally, so the host process is stopped even when an assertion fails.
                host.Kill();
            }
        }

        static void RemoteWriteReadAndDisconnect()
        {
            SimulatedWriter.Present = true;   // 远程端接着烧写器
            // 本地端是 WriterPro 的主窗体(TALDAREN 芯片页与远程烧写页)；启动时的固件版本提示由计时器答复
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Invoked only after the current directory points at the test base directory.
            Type.GetType("WriterPro.Program, WriterPro").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Global.ShowWinTypeList.Clear();
            // The tab indexes used below depend on exactly these two windows in this order: page 0
            // chip editor, page 1 client.
            Global.ShowWinTypeList.AddRange(new[] { WindowType.TALDARENCoreWindow, WindowType.RemoteControlWindow });
            var answer = new System.Windows.Forms.Timer { Interval = 50 };
            // Every 50 ms, sets DialogResult OK on each open form of type MessageBoxForm, so modal
            // prompts opened during the test close instead of blocking it.
            answer.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) box.DialogResult = DialogResult.OK; };
            answer.Start();
            var main = new FrmMain();
            main.Show();
            TabControl tabs = main.Controls.OfType<TabControl>().Single();
            FrmChipDataEditor chip = (FrmChipDataEditor)tabs.TabPages[0].Controls[0];
            FrmClient local = (FrmClient)tabs.TabPages[1].Controls[0], remote = new FrmClient(new Dictionary<McuSeriesType, FrmConfiguration>());
            // 芯片页上: 3000字节程序(两段TCP数据)，烧录位7，20字节注释(10个汉字)
            McuSeriesType t = McuSeriesType.TALDARENCore;
            WriterDataProcessor wd = Global.WriterData[t];
            // Fills a known pattern truncated to a byte, e.g. index 2990 gives 20930 mod 256 =
            // 194.
            for (int i = 0; i < 3000; i++) wd.RomDatas[i] = (byte)(i * 7);
            ((ComboBox)chip.FrmConfig.Controls.Find("cmbTarImg", true)[0]).SelectedIndex = 7;
            Find<TextBox>(chip.FrmConfig, "tbAnnotation").Text = "远程烧写镜像注释十字";
            tabs.SelectedIndex = 1;
            remote.Show();
            Find<RadioButton>(remote, "rbRemote").Checked = true;
            // 服务器地址不是IP: 日志提示，连接按钮仍可用
            TextBox server = (TextBox)typeof(FrmClient).GetField("txtServerIP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(local);
            server.Text = "local host";
            Find<Button>(local, "btnConnect").PerformClick();
            WaitFor(() => Find<TextBox>(local, "txtLog").Text.Contains("请检查服务器地址！"));
            Assert.True(Find<Button>(local, "btnConnect").Enabled);
            server.Text = "127.0.0.1";
            Find<Button>(remote, "btnConnect").PerformClick();
            // A label that is no longer "ID: 0" means the server has assigned this client an id.
            WaitFor(() => Find<Label>(remote, "lblClientID").Text != "ID: 0");
            Find<Button>(local, "btnConnect").PerformClick();
            WaitFor(() => Find<Label>(local, "lblClientID").Text != "ID: 0");
            Func<string> log = () => Find<TextBox>(local, "txtLog").Text;
            _logs = () => log() + "\n--- remote:\n" + Find<TextBox>(remote, "txtLog").Text;
            Button bind = Find<Button>(local, "btnBind"), write = Find<Button>(local, "btnWrite"), read = Find<Button>(local, "btnRead");

            // 4711 belongs to no connected client, so the bind is refused and writing stays
            // disabled.
            Find<TextBox>(local, "txtRemoteID").Text = "4711";
            bind.PerformClick();
            WaitFor(() => log().Contains("该ID已被绑定或断开，请重新选择!"));
            Assert.False(write.Enabled);

            // Substring(4) strips the "ID: " prefix to get the remote's numeric id.
            Find<TextBox>(local, "txtRemoteID").Text = Find<Label>(remote, "lblClientID").Text.Substring(4);
            bind.PerformClick();
            WaitFor(() => bind.Text == "解绑" && write.Enabled);
            Find<ComboBox>(local, "cmbMcuType").SelectedItem = t;
            // 芯片页烧录次数为空: 参数转换失败，烧写/读取保持可用，填上后不必重新绑定
            Find<TextBox>(chip.FrmConfig, "tbProgramCount").Text = ""; Assert.Throws<FormatException>(() => write.PerformClick()); Assert.True(write.Enabled && read.Enabled);
            Find<TextBox>(chip.FrmConfig, "tbProgramCount").Text = "0";
            write.PerformClick();
            WaitFor(() => log().Contains("写入指定烧录位信息完毕") && write.Enabled);
            // The whole local log must contain no failure text after the write.
            Assert.DoesNotContain("失败", log());
            // 烧录位7的ROM(第二段TCP数据中的2990..2999): 按键烧录到芯片后在线读回
            SimulatedWriter.Burn(7);
            byte[] q = new byte[64];
            // Address 2990 is split little-endian: 2990 & 0xFF = 0xAE goes in q[2], 2990 >> 8 =
            // 0x0B goes in q[3]; q[5] asks for 10 bytes.
            q[0] = 6; q[1] = 0x61; q[2] = 2990 & 0xFF; q[3] = 2990 >> 8; q[5] = 10;
            byte[] raw = new UsbHidCommunicate(Global.VID, Global.PID).Communicate(SimulatedWriter.Encode(q));
            // The first 10 reply bytes must equal the ROM pattern at 2990..2999, proving the
            // second TCP segment reached slot 7.
            Assert.Equal(wd.RomDatas.Skip(2990).Take(10), raw.Take(10));

            read.PerformClick();
            WaitFor(() => log().Contains("读取指定烧录位信息完毕") && read.Enabled);
            Assert.Contains("芯片名=" + wd.McuInfo.Name, log());
            // The trailing newline checks that the 20-byte annotation came back whole, with
            // nothing appended.
            Assert.Contains("镜像注释=远程烧写镜像注释十字\n", log());
            Assert.DoesNotContain("失败", log());

            Find<Button>(remote, "btnDisconnect").PerformClick();
            // Disconnecting the remote must reach the local client as an error, revert the button
            // to bind and disable writing.
            WaitFor(() => log().Contains("烧写异常: 远程绑定的客户端已断开!") && bind.Text == "绑定" && !write.Enabled);
            Find<Button>(local, "btnDisconnect").PerformClick();
            remote.Close();
            main.Close();
            answer.Dispose();
        }
    }
}
