/*
 * These tests drive the upgrade page, hosted in a tab the way the main window hosts it, by
 * clicking its buttons and pumping the Windows Forms message loop until the log list shows a
 * result. Run notes the log length before each click, so only lines added after the click can end
 * the wait. The first test points Global's file paths at truncated or re-encrypted copies, checks
 * that each upgrade is refused, then restores the paths and deletes the copies in finally. The
 * second test toggles SimulatedWriter.Present and watches the connection label change.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>Firmware and font upgrade on the upgrade page of the main window, against the simulated writer.</summary>
    public class UpgradeTests
    {
        /// <summary>
        /// Find searches all nested controls, and Single throws if the name matches no control or
        /// more than one.
        /// </summary>
        static T Ctl<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true).Single(); }

        static void PumpUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // DoEvents lets the page's queued UI work run during the wait; the loop gives up after
            // 40 seconds.
            while (!done() && watch.Elapsed.TotalSeconds < 40) { Application.DoEvents(); Thread.Sleep(20); }
            // The check is repeated here so that a timeout fails the test instead of letting it
            // carry on.
            Assert.True(done());
        }

        /// <summary>The upgrade page in a tab as FrmMain hosts it (FrmMain itself reads config.xml once per process), shown.</summary>
        static void WithUpgradePage(Action<FrmUpgrade> job)
        {
            // Relative data file paths then resolve against the test output directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // This shared static flag is reset so that a value left by another test cannot carry
            // over.
            Global.IsMultiFileUpgrade = false;
            using (var main = new Form())
            {
                var tabs = new TabControl { Dock = DockStyle.Fill };
                tabs.TabPages.Add(new TabPage());
                main.Controls.Add(tabs);
                var page = new FrmUpgrade();
                FrmMain.AddFormToTabPage(tabs.TabPages[0], page);
                main.Show();
                job(page);
            }
        }

        /// <summary>Clicks a button and waits for the last log line, which ends with one of the given texts.</summary>
        static string Run(FrmUpgrade page, string button, params string[] ends) { return Run(page, button, () => { }, ends); }

        /// <summary>The same, with what the user does right after the click.</summary>
        static string Run(FrmUpgrade page, string button, Action then, params string[] ends)
        {
            ListBox log = Ctl<ListBox>(page, "lbLog");
            // The count is taken before the click, so a matching line already in the log cannot
            // end the wait early.
            int lines = log.Items.Count;
            Ctl<Button>(page, button).PerformClick();
            then();
            // Progress lines don't end the wait; it ends only when a new last line ends with one
            // of the given outcome texts.
            PumpUntil(() => log.Items.Count > lines && ends.Any(e => log.Items[log.Items.Count - 1].ToString().EndsWith(e)));
            return log.Items[log.Items.Count - 1].ToString();
        }

        [Fact]
        public void FirmwareFailingItsVersionCheckIsRefusedThenShippedFirmwareAndFontAreWritten()
        {
            string good = Global.ProgDataFile2, prog = Global.ProgDataFile, font = Global.FontDataFile;
            string bad = Path.Combine(Path.GetTempPath(), "program2_bad.dat"), cut = Path.Combine(Path.GetTempPath(), "upgrade_cut.dat");
            // 损坏(截短 5 字节)、无法解密的升级文件：连接时读的 program.dat 不妨碍版本显示，固件与字库升级被拒，程序继续运行
            byte[] whole = File.ReadAllBytes(good);
            File.WriteAllBytes(cut, whole.Take(whole.Length - 5).ToArray());
            Global.ProgDataFile = cut;
            Global.WaferDataProcessor.StartLoadFileThread(); // FrmMain 启动时加载 data/writer.fdb
            try
            {
                WithUpgradePage(page =>
                {
                    Label hardware = Ctl<Label>(page, "lbHardwareVersion");
                    // The test waits for the connection to finish before clicking any upgrade
                    // button.
                    PumpUntil(() => hardware.Text.Contains("Hardware version: 2"));
                    Assert.Equal("V1.25-250615", Ctl<Label>(page, "lbFileVersion").Text);

                    // 版本信息块无效(全 0xFF)的固件: 写入后烧录器运行的版本不是 IMAGE_UPGRADE_VER, 升级被拒
                    byte[] code = Global.DESDecrypt(good), key = Encoding.ASCII.GetBytes("TLDRN-8K");
                    for (int i = 0xD8; i < 0xDC; i++) code[i] = 0xFF;
                    // The same eight bytes serve as both key and IV, so the file still decrypts,
                    // but only to an image with the altered block.
                    using (DES des = DES.Create()) File.WriteAllBytes(bad, des.CreateEncryptor(key, key).TransformFinalBlock(code, 0, code.Length));
                    Global.ProgDataFile2 = bad;
                    Assert.EndsWith("程序升级失败！", Run(page, "btnProgUpgrade", "程序升级成功！", "程序升级失败！"));
                    // The same truncated file is then tried as both the firmware and the font
                    // file.
                    Global.ProgDataFile2 = Global.FontDataFile = cut;
                    Assert.EndsWith("程序升级失败！", Run(page, "btnProgUpgrade", "程序升级成功！", "程序升级失败！"));
                    Assert.EndsWith("字库升级失败！", Run(page, "btnFontUpgrade", "字库升级成功！", "字库升级失败！"));
                    Global.ProgDataFile2 = good;
                    Global.FontDataFile = font;

                    // the font button pressed while the program upgrade runs is ignored
                    ListBox log = Ctl<ListBox>(page, "lbLog");
                    int from = log.Items.Count;
                    // The font button is clicked right after the program click, while the upgrade
                    // is still running.
                    Assert.EndsWith("程序升级成功！", Run(page, "btnProgUpgrade", () => Ctl<Button>(page, "btnFontUpgrade").PerformClick(), "程序升级成功！", "程序升级失败！"));
                    Assert.DoesNotContain(log.Items.Cast<object>().Skip(from), line => line.ToString().EndsWith("正在升级字库..."));
                    Assert.EndsWith("Boot version: V1.25-250615", hardware.Text);
                    Assert.EndsWith("字库升级成功！", Run(page, "btnFontUpgrade", "字库升级成功！", "字库升级失败！"));
                    Assert.Equal("100/100", Ctl<Label>(page, "label1").Text);
                });
            }
            finally
            {
                // The Global paths are static and shared, so they are restored even when an
                // assertion fails.
                Global.ProgDataFile2 = good; Global.ProgDataFile = prog; Global.FontDataFile = font;
                File.Delete(bad); File.Delete(cut);
            }
        }

        [Fact]
        public void ConnectionPollShowsAbsentWriterAsNotConnected()
        {
            WithUpgradePage(page =>
            {
                Label state = Ctl<Label>(page, "lbConnect");
                PumpUntil(() => state.Text == "烧录器连接正确");
                // The finally block sets Present back so a failed wait doesn't leave the writer
                // absent for later tests.
                SimulatedWriter.Present = false;
                try { PumpUntil(() => state.Text == "烧写器设备未连接，请检查！"); }
                finally { SimulatedWriter.Present = true; }
                PumpUntil(() => state.Text == "烧录器连接正确");
            });
        }
    }
}
