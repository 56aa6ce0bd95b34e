/*
 * Drives the TALDAREN tab of the main window through its buttons against a simulated writer, and
 * checks what each job logs, asks and leaves in the shared buffers. WithMain builds and shows
 * FrmMain with only that page and answers message boxes from a timer. Before and after each window
 * it resets the static config singleton and the per-series dictionary entries, so tests do not see
 * each other's state. Run clicks a button and pumps the message loop until the log gains an end
 * marker, then returns only the new text. Tests switch SimulatedWriter.Present off to check the
 * absent-writer path, and WithMain's finally sets it back on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.Forms;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>The writer jobs (slot write, slot info, erase, online read/verify/sync, writer ID and version) clicked in the TALDAREN tab of the main window, against the simulated writer.</summary>
    public class WriterJobsTests
    {
        const McuSeriesType Mcu = McuSeriesType.TALDARENCore;
        const string NotConnected = "烧写器设备未连接，请检查！";
        /// <summary>
        /// These are static because the timer's Tick handler reads them; WithMain clears Asked and
        /// sets _answer before each window is made.
        /// </summary>
        static readonly List<string> Asked = new List<string>();
        static DialogResult _answer;

        /// <summary>
        /// GetField returns null for a wrong name, so a misspelt field fails here with a
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(object o, string field) { return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        static void PumpUntil(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            // Pumps Windows messages so the form's jobs and the answering timer run on this
            // thread; after 40 seconds the loop stops and the Assert fails the test instead of
            // hanging it.
            while (!done() && watch.Elapsed.TotalSeconds < 40) { Application.DoEvents(); Thread.Sleep(10); }
            Assert.True(done());
        }

        /// <summary>Clicks and returns what the job adds to the log (cleared by the online jobs) once it has logged `end`.</summary>
        static string Run(Action click, RichTextBox log, string end)
        {
            int start = log.TextLength;
            click();
            // The online jobs clear the log, so a length below start means the text was reset and
            // the whole log is the job's output; e.g. 120 characters before, cleared, then "Read
            // OK!" leaves 8, so start becomes 0.
            if (log.TextLength < start) start = 0;
            PumpUntil(() => log.Text.Substring(start).Contains(end));
            return log.Text.Substring(start);
        }

        /// <summary>FrmMain with the TALDAREN page only, shown; each message box is answered with `answer` and its text kept in Asked.
        /// FrmMain reads config.xml and the page registers its series once per process, so both are reset around it.</summary>
        static void WithMain(DialogResult answer, Action<FrmMain, FrmChipDataEditor> job)
        {
            // config.xml and the data folder are opened relative to the current directory, so it
            // is pointed at the test output folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The private Program.ReadSystemInfoFile is invoked only while no MCU table names are
            // known yet.
            if (Global.McuDbTableNames.Count == 0)
                Type.GetType("WriterPro.Program, WriterPro").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            // Replacing the window list makes FrmMain build a single page, which the job reaches
            // as TabPages[0].
            Global.ShowWinTypeList.Clear();
            Global.ShowWinTypeList.Add(WindowType.TALDARENCoreWindow);
            Action reset = () =>
            {
                // Clearing the singleton's static field makes the next FrmMain read config.xml
                // afresh.
                typeof(XMLDataProcessor).GetField("_xmlDataProcessor", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                // Removing the series key from the three shared dictionaries lets the page
                // register its series again.
                foreach (IDictionary d in new IDictionary[] { Global.WriterData, Global.ConfigurationPara, Global.WriterDataOnline }) d.Remove(Mcu);
            };
            reset();
            Asked.Clear();
            _answer = answer;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms first, because closing a box changes
                // Application.OpenForms during the loop.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm" && f.Visible).ToList())
                {
                    Asked.Add(Get<string>(box, "msgbox_text"));
                    box.DialogResult = _answer;
                }
            };
            timer.Start();
            try
            {
                using (var main = new FrmMain())
                {
                    main.Show();
                    job(main, (FrmChipDataEditor)main.Controls.OfType<TabControl>().Single().TabPages[0].Controls[0]);
                }
            }
            finally
            {
                timer.Dispose();
                // Restores the writer so a test that switched it off cannot affect later tests,
                // even when an assertion fails.
                SimulatedWriter.Present = true;
                reset();
            }
        }

        [Fact]
        public void MainWindowShowsWriterIdAndVersionWarnsOfOtherFirmwareAndShowsAnAbsentWriter()
        {
            // the software's firmware (data/upgrade/program.bin) planted as V2.09, which the writer does not run
            string shipped = Path.Combine("data", "upgrade", "program.bin");
            // The original bytes are kept for the finally block, and only the clone is edited and
            // written over the shipped file.
            byte[] code = File.ReadAllBytes(shipped), planted = (byte[])code.Clone();
            new byte[] { 0xFE, 0x24, 0x09, 0x02 }.CopyTo(planted, 0x4008);
            File.WriteAllBytes(shipped, planted);
            try
            {
                // The single status label stays empty until the writer check at start has
                // finished, which PumpUntil waits for.
                Func<FrmMain, string> status = main => main.Controls.OfType<StatusStrip>().Single().Items.OfType<ToolStripStatusLabel>().Single().Text;
                WithMain(DialogResult.OK, (main, page) =>
                {
                    PumpUntil(() => status(main) != "");
                    Assert.Matches(@"^ID: 20240001, Version: V1\.\d\d-\d{6}$", status(main));
                    // Single throws unless exactly one box was asked, so the mismatch warning must
                    // be the only question.
                    Assert.StartsWith("烧写器固件和软件固件版本不一致\r\n烧写器固件版本：V1.", Asked.Single());
                    Assert.EndsWith("软件固件版本：V2.09-250615", Asked.Single());
                });
                SimulatedWriter.Present = false;
                // With the writer absent, the status shows NotConnected and no box is asked.
                WithMain(DialogResult.OK, (main, page) =>
                {
                    PumpUntil(() => status(main) != "");
                    Assert.Equal(NotConnected, status(main));
                    Assert.Empty(Asked);
                });
            }
            finally { File.WriteAllBytes(shipped, code); }
        }

        [Fact]
        public void SlotIsWrittenAskedBeforeOverwriteReadBackAndErased()
        {
            // No answers the overwrite question, which the used-slot step below relies on.
            WithMain(DialogResult.No, (main, page) =>
            {
                FrmConfiguration cfg = page.FrmConfig;
                Func<string, Action> button = name => ((Button)cfg.Controls.Find(name, true).Single()).PerformClick;
                RichTextBox log = Get<RichTextBox>(cfg, "rtbLog");
                Get<ComboBox>(cfg, "cmbTarImg").SelectedIndex = 3;
                Get<TextBox>(cfg, "tbAnnotation").Text = "烧写器镜像注释十个字";     // 20 bytes in GB2312, the whole field
                Get<TextBox>(cfg, "tbProgramCount").Text = "100";
                ComboBox power = Get<ComboBox>(cfg, "cmbOutPower");
                power.SelectedIndex = power.Items.Count - 1;                       // 不供电: list position 3, Global.POWER index 4
                // Reads two hex digits from offset 6 after '=' as a byte; bits 4–5 (mask 0x30,
                // shift 4) give the Global.POWER index expected at 140, e.g. 0x30 gives 3.
                byte option2 = Convert.ToByte(Get<Label>(cfg, "lbWrCfgValue").Text.Split('=')[1].Substring(6, 2), 16);
                // Erasing every slot first means the first write finds an empty slot and asks
                // nothing.
                Run(button("btnEraseAll"), log, "擦除所有烧录位信息完毕");

                Get<TextBox>(cfg, "tbProgramCount").Text = "";                     // an empty count is logged, the slot stays empty
                // The end marker is the message Convert.ToUInt32("") throws on this machine, so
                // the match follows the framework's wording in the current culture.
                Run(button("btnWriteData"), log, Assert.Throws<FormatException>(() => Convert.ToUInt32("")).Message);
                Get<TextBox>(cfg, "tbProgramCount").Text = "100";
                Run(button("btnWriteData"), log, "写入指定烧录位信息完毕");
                // The shared WriterData entry is the buffer that was written, so its name and CRCs
                // are what the slot info must report.
                WriterDataProcessor data = Global.WriterData[Mcu];
                string info = Run(button("btnReadImgInfo"), log, "读取指定烧录位信息完毕");
                // Each line is checked with "\n" after it, so a value cannot pass as the prefix of
                // a longer one.
                foreach (string line in new[] { "芯片名=" + data.McuInfo.Name, "镜像注释=烧写器镜像注释十个字", "电源输出=" + Global.POWER[(option2 & 0x30) >> 4], "程序校验值=" + data.CodeCRC16,
                    "配置校验值=" + data.ConfigCRC16, "数据校验值=" + data.DataCRC16, "OK数=0", "次数限制=100" })
                    Assert.Contains(line + "\n", info);

                // a used slot: the question is asked, and answered No nothing is written
                int before = log.TextLength;
                Asked.Clear();
                button("btnWriteData")();
                Assert.Equal(new[] { "该烧录位已有数据，是否需要覆盖？" }, Asked);
                Assert.Equal(before, log.TextLength);

                Run(button("btnErase"), log, "擦除指定烧录位信息完毕");
                info = Run(button("btnReadImgInfo"), log, "读取指定烧录位信息完毕");
                // An erased slot reads back all bits set, 65535 for the 16-bit CRC and 4294967295
                // for the 32-bit count, and the annotation text is gone.
                Assert.Contains("程序校验值=65535\n", info);
                Assert.Contains("次数限制=4294967295\n", info);
                Assert.DoesNotContain("烧写器", info);

                SimulatedWriter.Present = false;
                // Run's end marker is NotConnected itself, so it returns once the read fails.
                Assert.Contains(NotConnected, Run(button("btnReadImgInfo"), log, NotConnected));
            });
        }

        [Fact]
        public void OnlineReadReturnsTheChipAndVerifyMarksPlantedDifferences()
        {
            // Yes lets the write to slot 5 go ahead even if that slot already holds data.
            WithMain(DialogResult.Yes, (main, page) =>
            {
                FrmConfiguration cfg = page.FrmConfig;
                FrmOnlineWriter online = page.FrmOnline;
                WriterDataProcessor data = Global.WriterData[Mcu], chip = Global.WriterDataOnline[Mcu];
                RichTextBox cfgLog = Get<RichTextBox>(cfg, "rtbLog"), log = Get<RichTextBox>(online, "rtbLog");
                Action<string> click = name => Get<ToolStripButton>(online, name).PerformClick();

                // the project (0x10 = A5, EE[3] = 33) written to slot 5 and programmed into the chip in the socket
                data.RomDatas[0x10] = 0xA5;
                data.EeDatas[3] = 0x33;
                Get<ComboBox>(cfg, "cmbTarImg").SelectedIndex = 5;
                Run(((Button)cfg.Controls.Find("btnWriteData", true).Single()).PerformClick, cfgLog, "写入指定烧录位信息完毕");
                SimulatedWriter.Burn(5);

                Run(() => click("tsbtnRead"), log, "Read OK!");
                Assert.Equal(data.RomDatas, chip.RomDatas);
                Assert.Equal(data.EeDatas, chip.EeDatas);
                Assert.Equal(data.CfgDataProcessor.ConfigDatas, chip.CfgDataProcessor.ConfigDatas);
                // The online log prints the three CRCs in hex, and they must equal those of the
                // project just written.
                Assert.Contains(string.Format("RomCRC : 0x{0:X4}\n CfgCRC : 0x{1:X4}\nDataCRC : 0x{2:X4}", data.CodeCRC16, data.ConfigCRC16, data.DataCRC16), log.Text);

                // planted: ROM 0x10, EE 3 and WDT differ from the chip; synced into the online buffers, verify names each
                data.RomDatas[0x10] = 0x11;
                data.EeDatas[3] = 0x44;
                // The file's WDT becomes DISABLE while the chip keeps ENABLE, giving the config
                // difference checked at 194.
                data.CfgDataProcessor.SetConfigDatas("WDT", "DISABLE", data.McuInfo.McuConfigSeries);
                click("tsbtnSync");
                string report = Run(() => click("tsbtnVerify"), log, "Verify OK!");
                Assert.Contains("Invalid Rom Data Count: 1\nData Address: 000010H; File Data: 11; IC Data: A5", report);
                Assert.Contains("Invalid EEPROM Data Count: 1\nData Address: 000003H; File Data: 44; IC Data: 33", report);
                Assert.Matches(@"WDT +:ENABLE\(IC\)<->DISABLE\(File\)", report);
                // Only the ROM difference is marked in the hex view, at 0x10; the EEPROM and
                // config differences appear only in the report.
                Assert.Equal(new List<long> { 0x10 }, Get<HexBox>(online, "hbRom").MarkDataPoses);

                SimulatedWriter.Present = false;
                // The online read clears the log before failing, and Run's reset check still finds
                // the message.
                Run(() => click("tsbtnRead"), log, NotConnected);
            });
        }
    }
}
