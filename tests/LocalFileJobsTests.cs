/*
 * Drives the chip pages that FrmChipDataEditor builds through their real buttons, check boxes and
 * hex boxes, and then checks the global buffers, labels and log each action leaves behind. Each UI
 * test builds a Chip, which loads config.xml into a fresh shared XMLDataProcessor, clears the
 * series' global data and shows the editor in a tab page. A User timer answers the file dialogs
 * and message boxes that those clicks open while the click is still running. Helpers write Intel
 * HEX, binary and .cmx files into one temporary folder. The last tests call HexFileDataProcessor,
 * the project-file loader and ConfigDataProcessor more directly, to pin down the record formats
 * and bit positions that the UI results rest on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using TALDAREN.Forms;
using TALDAREN.Writer;
using TALDARENUserControl;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>
    /// The local file jobs (program files, project files, write options, hex editor, config-word editor), on the chip pages FrmChipDataEditor builds, hosted in a tab page as the main
    /// window hosts them; the file dialogs and message boxes the handlers open are answered by <see cref="User"/>.
    /// Plus the rules they rest on: Intel HEX records, project-file records, config-word bit positions.
    /// </summary>
    public class LocalFileJobsTests
    {
        /// <summary>
        /// Private fields and protected On* methods of the forms and controls are reached through
        /// reflection with these flags.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// A static field, so every test in the process writes into the same folder. The Guid name
        /// keeps it apart from other runs.
        /// </summary>
        static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "local-files-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// Reads a field by name, public or not, from the object's runtime type. Designer-made
        /// controls are private fields, so this is how the tests reach them.
        /// </summary>
        static T F<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }
        /// <summary>
        /// Calls a protected event method such as OnLeave or OnKeyPress, so the control's handlers
        /// run as if the event had really happened.
        /// </summary>
        static void Raise(Control c, string on, EventArgs e) { typeof(Control).GetMethod(on, Any).Invoke(c, new object[] { e }); }
        /// <summary>
        /// Sends each character as its own key press, the way a user types into a hex box.
        /// </summary>
        static void Type(Control c, string keys) { foreach (char k in keys) Raise(c, "OnKeyPress", new KeyPressEventArgs(k)); }
        /// <summary>
        /// Gives n bytes counting up from 'from' and cut to 8 bits. For example, Seq(0x10, 3) is 10
        /// 11 12.
        /// </summary>
        static byte[] Seq(int from, int n) { return Enumerable.Range(from, n).Select(i => (byte)i).ToArray(); }
        static string Rec(int addr, int type, params byte[] data)
        {
            // Record layout: byte count, address high byte, address low byte, record type, then
            // the data.
            var b = new List<byte> { (byte)data.Length, (byte)(addr >> 8), (byte)addr, (byte)type };
            b.AddRange(data);
            // The checksum is the two's complement of the byte sum, low 8 bits only. For Rec(0, 1)
            // the bytes are 00 00 00 01 with a sum of 1, so -1 & 0xFF is FF and the result is
            // ":00000001FF".
            return ":" + string.Concat(b.Select(x => x.ToString("X2"))) + (-b.Sum(x => x) & 0xFF).ToString("X2");
        }
        static string Put(string name, byte[] data) { string p = Path.Combine(Dir, name); File.WriteAllBytes(p, data); return p; }
        /// <summary>
        /// Joins the records with CRLF and ends the file with one more CRLF.
        /// </summary>
        static string Hex(string name, params string[] records) { return Put(name, Encoding.ASCII.GetBytes(string.Join("\r\n", records) + "\r\n")); }
        /// <summary>
        /// Builds a path but creates no file; a save dialog or the code under test writes it.
        /// </summary>
        static string New(string name) { return Path.Combine(Dir, name); }
        /// <summary>
        /// Maps the first column of each row to its second. ToDictionary throws if the same
        /// first-column text appears twice.
        /// </summary>
        static Dictionary<string, string> Shown(ListView lv) { return lv.Items.Cast<ListViewItem>().ToDictionary(i => i.Text, i => i.SubItems[1].Text); }

        /// <summary>.cmx: name to '!', rolling code at 32, EE flag 0xA2 at 128, config words at 160, ROM at 256, then EE.</summary>
        static string Cmx(string file, string chip, byte[] config, byte[] rom, byte[] ee)
        {
            // The header is 256 bytes. Every byte the format doesn't set stays 0xFF.
            byte[] h = Enumerable.Repeat((byte)0xFF, 256).ToArray();
            // The chip name is ended by '!'. A name of 255 characters or more would overflow the
            // header.
            Encoding.ASCII.GetBytes(chip + "!").CopyTo(h, 0);
            // Rolling-code bytes go at 32 and 33, and the EE flag goes at 128.
            h[32] = 1; h[33] = 2; h[128] = 0xA2;
            config.CopyTo(h, 160);
            // The file is the header, then ROM, then EE, so ROM starts at offset 256.
            return Put(file, h.Concat(rom).Concat(ee).ToArray());
        }

        /// <summary>Answers modal dialogs as a user would: a file dialog gets the next queued path and is confirmed;
        /// a message box is noted and answered <see cref="Answer"/> (No) where it asks, else OK.</summary>
        sealed class User : IDisposable
        {
            /// <summary>
            /// This is a Windows Forms timer, so Tick runs on the UI thread. It runs inside the
            /// message loop that a modal dialog pumps, which is why a dialog opened during
            /// PerformClick gets answered before the click returns.
            /// </summary>
            readonly Timer _timer = new Timer { Interval = 50 };
            readonly Queue<string> _paths = new Queue<string>();
            public readonly List<string> Messages = new List<string>();
            public string Answer = "No";

            public User()
            {
                _timer.Tick += (s, e) =>
                {
                    // The list is copied first, because clicking a button closes its form and
                    // changes Application.OpenForms while it is being walked.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        List<Button> buttons = f.Controls.OfType<Button>().ToList();
                        // Dialogs are matched by type name. A file dialog is only filled while
                        // queued paths remain; otherwise it is left open for a later tick.
                        if (f.GetType().Name == "DialogForm" && _paths.Count > 0)
                        {
                            // The path goes into the editable file-name combo box, the only one
                            // with the DropDown style that First looks for.
                            f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = _paths.Dequeue();
                            buttons.First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                        }
                        else if (f.GetType().Name == "MessageBoxForm")
                        {
                            // The box's text is read from its private field and kept, so tests can
                            // assert which questions were asked.
                            Messages.Add(F<string>(f, "msgbox_text"));
                            (buttons.FirstOrDefault(b => b.Text == Answer) ?? buttons.First()).PerformClick();
                        }
                    }
                };
                _timer.Start();
            }

            /// <summary>
            /// Paths are queued in the order the click will need them. Extra paths serve later
            /// dialogs opened by the same click, such as the save dialog after answering Yes.
            /// </summary>
            public void Pick(string path, Action click, params string[] more) { _paths.Enqueue(path); foreach (string m in more) _paths.Enqueue(m); click(); }
            /// <summary>
            /// Stopping the timer ends the answering. It is disposed first in Chip.Dispose, before
            /// any window closes.
            /// </summary>
            public void Dispose() { _timer.Dispose(); }
        }

        /// <summary>config.xml read the way FrmMain reads it, into a fresh shared XMLDataProcessor for the test's span
        /// (FrmMain's own ReadXml on the shared one can run only once in a process).</summary>
        sealed class Xml : IDisposable
        {
            /// <summary>
            /// This is the static singleton field behind GetInstance.
            /// </summary>
            static readonly FieldInfo Shared = typeof(XMLDataProcessor).GetField("_xmlDataProcessor", BindingFlags.Static | BindingFlags.NonPublic);
            /// <summary>
            /// A field initializer runs before the constructor body, so the instance in use is
            /// saved before it is replaced.
            /// </summary>
            readonly object _saved = Shared.GetValue(null);

            public Xml()
            {
                // CONFIG_FILE is a relative path, so the working directory must be the test output
                // folder.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                // The constructor is not public, so it is created through reflection. Each Xml
                // reads its own copy, which avoids the shared instance's read-once limit.
                var xml = (XMLDataProcessor)Activator.CreateInstance(typeof(XMLDataProcessor), true);
                xml.ReadXml(FrmMain.CONFIG_FILE);
                Shared.SetValue(null, xml);
            }

            /// <summary>
            /// Puts the saved instance back, even when that was null.
            /// </summary>
            public void Dispose() { Shared.SetValue(null, _saved); }
        }

        /// <summary>A chip editor in a tab page of a shown window, with its series' data registered afresh.</summary>
        sealed class Chip : IDisposable
        {
            public readonly McuSeriesType Series;
            public readonly Form Host = new Form { Size = new Size(1100, 760) };
            public readonly FrmChipDataEditor Editor;
            public readonly TabControl Pages;
            /// <summary>
            /// Initializers run in textual order before the constructor: Host, then User, then
            /// _xml. So dialogs are answered and config.xml is in place before FrmChipDataEditor is
            /// built.
            /// </summary>
            public readonly User User = new User();
            readonly Xml _xml = new Xml();

            public Chip(McuSeriesType series)
            {
                // System info is loaded once per process, through the program's private static
                // method.
                if (Global.McuDbTableNames.Count == 0)
                    System.Type.GetType("WriterPro.Program, WriterPro").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                Series = series;
                // Removing the series' entries makes the new editor register fresh data instead of
                // reusing what an earlier test left behind.
                Drop();
                var tabs = new TabControl { Dock = DockStyle.Fill };
                tabs.TabPages.Add(new TabPage());
                Host.Controls.Add(tabs);
                Editor = new FrmChipDataEditor(series);
                // The editor goes into a tab page the way the main window hosts it.
                FrmMain.AddFormToTabPage(tabs.TabPages[0], Editor);
                Host.Show();
                // Pumps the messages so the Load and Shown handlers run before the test touches
                // any control.
                Application.DoEvents();
                // Single throws unless the editor holds exactly one TabControl, which holds the
                // sub-pages.
                Pages = Editor.Controls.OfType<TabControl>().Single();
            }

            /// <summary>
            /// Looked up again on every read, so it follows any replacement of the series'
            /// WriterDataProcessor.
            /// </summary>
            public WriterDataProcessor Data { get { return Global.WriterData[Series]; } }
            public T Cfg<T>(string name) { return F<T>(Editor.FrmConfig, name); }
            public string Log { get { return Cfg<RichTextBox>("rtbLog").Text; } }
            /// <summary>
            /// The order is sum, code CRC, config CRC, then data CRC, matching the expected arrays
            /// in the tests.
            /// </summary>
            public string[] Labels { get { return new[] { "lbChecksum", "lbCodeCRC", "lbConfigCRC", "lbDataCRC" }.Select(n => Cfg<Label>(n).Text).ToArray(); } }
            /// <summary>
            /// Each sub-page sits in a TabPage. Selecting it and pumping lets handlers that run
            /// when a page is shown refresh it.
            /// </summary>
            public void Show(Form page) { Pages.SelectedTab = (TabPage)page.Parent; Application.DoEvents(); }
            void Drop() { Global.WriterData.Remove(Series); Global.ConfigurationPara.Remove(Series); Global.WriterDataOnline.Remove(Series); }
            /// <summary>
            /// The timer stops first and the window closes next. Then the global data is dropped
            /// and the shared XMLDataProcessor is restored last.
            /// </summary>
            public void Dispose() { User.Dispose(); Host.Dispose(); Drop(); _xml.Dispose(); }
        }

        [Fact]
        public void ProgramFilesFillTheCorePagesAndLogTheirRanges()
        {
            using (var c = new Chip(McuSeriesType.TALDARENCore))   // TC8F2611: ROM 4096, EE 256 at 0x4200 in a .hex
            {
                Button load = c.Cfg<Button>("btnLoadFile");
                // These records are ROM 0x00–0x1F, an extended address record resetting the upper
                // bits to 0, 16 bytes of A5 at 0x100, EE at 0x4200, two bytes at 0x5000 that fit
                // neither range, and the end record.
                c.User.Pick(Hex("prog.hex", Rec(0, 0, Seq(0x10, 16)), Rec(0x10, 0, Seq(0x20, 16)), Rec(0, 4, 0, 0),
                    Rec(0x100, 0, Enumerable.Repeat((byte)0xA5, 16).ToArray()), Rec(0x4200, 0, Seq(0x80, 16)), Rec(0x5000, 0, 0x11, 0x22), Rec(0, 1)), load.PerformClick);
                Assert.Equal(Seq(0x10, 32), c.Data.RomDatas.Take(32));
                // 0x100–0x10F hold A5, and 0x110 keeps the default FF, so the ROM range ends at
                // 0x10F.
                Assert.Equal(new byte[] { 0xA5, 0xFF }, c.Data.RomDatas.Skip(0x10F).Take(2));
                // Hex address 0x4200 maps to EE index 0.
                Assert.Equal(Seq(0x80, 16).Concat(new byte[] { 0xFF }), c.Data.EeDatas.Take(17));
                // The hex editor's byte provider holds the same list instance as the buffer, so
                // edits in either one show in the other.
                Assert.Same(c.Data.RomDatas, F<HexBox>(c.Editor.FrmflashEditor, "hexBox").ByteProvider.Bytes);
                Assert.Same(c.Data.EeDatas, F<HexBox>(c.Editor.FrmEEDataEditor, "hexBox").ByteProvider.Bytes);
                foreach (string line in new[] { "载入ROM数据地址范围：0x0000 - 0x010F", "hex文件中地址0x5000超出ROM地址范围",
                                                "载入EEPROM数据地址范围：0x4200 - 0x420F", "hex文件中地址0x5000超出EEPROM地址范围" })
                    Assert.Contains(line, c.Log);
                // CRC-16/0x1021 from 0xFFFF over ROM, chained over config and EE; 16-bit sum of ROM and config (worked out apart)
                Assert.Equal(new[] { "Cfg区校验和:=0xD26C", "程序区CRC校验和:=0x99D4", "配置区CRC校验和:=0x1573", "数据区CRC校验和:=0x7282" }, c.Labels);

                c.User.Pick(Put("prog.bin", Seq(0, 64)), load.PerformClick);     // raw bytes from address 0, the rest stays
                Assert.Equal(Seq(0, 64), c.Data.RomDatas.Take(64));
                Assert.Equal(0xA5, c.Data.RomDatas[0x100]);

                // i * 7 is cut to 8 bits, so no two neighbouring bytes are alike. EE is 256
                // counting bytes starting at 0x40.
                byte[] rom = Enumerable.Range(0, 4096).Select(i => (byte)(i * 7)).ToArray(), ee = Seq(0x40, 256);
                c.User.Pick(Cmx("prog.cmx", "TC8F2611", new byte[] { 0xF3, 0xFE, 0x34, 0x12 }, rom, ee), load.PerformClick);
                Assert.Equal(rom, c.Data.RomDatas);
                Assert.Equal(ee, c.Data.EeDatas);
                var shown = Shown(c.Cfg<ListView>("lvConfigDisp"));
                // Config word 0 is F3 and word 1 is FE, decoded through config.xml. ID reads
                // 0x1234 from the bytes 34 12, low byte first.
                Assert.Equal(new[] { "EXT XT", "DISABLE", "ENABLE", "0x1234" }, new[] { shown["OSC"], shown["WDT"], shown["PROTECT[CP]"], shown["ID"] });

                // a .cmx of a chip not in the list touches nothing; a .hex with a bad record is refused before any byte is taken
                c.User.Pick(Cmx("other.cmx", "XX9999", new byte[4], new byte[4096], new byte[256]), load.PerformClick);
                Assert.Contains("不支持芯片XX9999，请重新选择文件！", c.Log);
                // nor does one shorter than its header; one held open by another writer reports that, not a null reader
                c.User.Pick(Put("short.cmx", Encoding.ASCII.GetBytes("TC8F2611!").Concat(new byte[91]).ToArray()), load.PerformClick);
                Assert.Contains("不支持芯片，请重新选择文件！", c.Log);
                string held = Cmx("held.cmx", "TC8F2611", new byte[4], new byte[4096], new byte[256]);
                // While another handle holds the file with FileShare.None, the IOException comes
                // out of the click itself.
                using (File.Open(held, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.Throws<IOException>(() => c.User.Pick(held, load.PerformClick));
                // The record-type field becomes ZZ, so parsing throws FormatException out of the
                // click.
                string bad = Hex("bad.hex", Rec(0, 0, 1, 2, 3), Rec(3, 0, 4).Replace(":01000300", ":010003ZZ"), Rec(0, 1));
                Assert.Throws<FormatException>(() => c.User.Pick(bad, load.PerformClick));
                // ROM still holds the .cmx data, so the bad file changed no byte.
                Assert.Equal(rom, c.Data.RomDatas);
                // an EEPROM start inside a record: the record's bytes from the start on are taken
                c.User.Pick(Hex("ee-mid.hex", Rec(0x41F8, 0, Seq(0x70, 16)), Rec(0, 1)), load.PerformClick);
                Assert.Equal(Seq(0x78, 8), c.Data.EeDatas.Take(8));
                Assert.Contains("载入EEPROM数据地址范围：0x4200 - 0x4207", c.Log);
            }
        }

        [Fact]
        public void ProjectFileReloadsEveryControlAndBuffer()
        {
            using (var c = new Chip(McuSeriesType.MCU51))
            {
                // Choosing the chip resizes the buffers before any data is loaded.
                c.Cfg<ComboBox>("cmbMcu").SelectedItem = "T51F3431";            // ROM 16384, EE 1024 at 0x4000
                c.Cfg<CheckBox>("cbModifyCfgFlow").Checked = true;
                c.Cfg<CheckBox>("cbVerifyEE").Checked = false;
                c.Cfg<CheckBox>("cbRoll1").Checked = true;
                c.Cfg<TextBox>("tbStep_1").Text = "3";
                c.Cfg<TextBox>("tbAnnotation").Text = "PROJ-1";
                c.Cfg<TextBox>("tbProgramCount").Text = "500";
                // In the config-word editor, list 1 is RST. Choosing IO changes config word 0.
                F<List<RadioButtonList>>(c.Editor.FrmCfgDataEditor, "_rblList")[1].Controls.OfType<RadioButton>().Single(r => r.Text == "IO").Checked = true;
                // No end record: reading stops at the end of the file.
                c.User.Pick(Hex("project.hex", Rec(0, 0, Seq(0x40, 32)), Rec(0x4000, 0, Seq(0x90, 8))), c.Cfg<Button>("btnLoadFile").PerformClick);
                string project = New("project.51Config");
                c.User.Pick(project, c.Cfg<Button>("btnExpCfgFile").PerformClick);
                // Copies are taken, because the load that follows replaces the buffers' contents.
                byte[] rom = c.Data.RomDatas.ToArray(), ee = c.Data.EeDatas.ToArray();
                int[] config = c.Data.CfgDataProcessor.ConfigDatas.ToArray();
                string[] labels = c.Labels;
                Assert.Equal(0xF7, config[0]);                                   // RST = IO clears bit 3

                c.Cfg<TextBox>("tbAnnotation").Text = "X";
                c.Cfg<CheckBox>("cbRoll1").Checked = false;
                // Switching chips resets the data, so matching values after loading prove the
                // project file restored them.
                c.Cfg<ComboBox>("cmbMcu").SelectedItem = "T51F3201";            // new chip: default data
                c.User.Pick(project, c.Cfg<Button>("btnLoadCfgFile").PerformClick);
                Assert.Equal(new object[] { "T51F3431", "PROJ-1", "500", "3", true, false },
                    new object[] { c.Cfg<ComboBox>("cmbMcu").Text, c.Cfg<TextBox>("tbAnnotation").Text, c.Cfg<TextBox>("tbProgramCount").Text,
                                   c.Cfg<TextBox>("tbStep_1").Text, c.Cfg<CheckBox>("cbRoll1").Checked, c.Cfg<CheckBox>("cbVerifyEE").Checked });
                Assert.Equal(rom, c.Data.RomDatas);
                Assert.Equal(ee, c.Data.EeDatas);
                Assert.Equal(config, c.Data.CfgDataProcessor.ConfigDatas);
                Assert.Equal(labels, c.Labels);
                Assert.Equal("IO", Shown(c.Cfg<ListView>("lvConfigDisp"))["RST"]);
                Assert.Contains("已成功载入配置文件: " + project, c.Log);
                string again = New("project-again.51Config");
                c.User.Pick(again, c.Cfg<Button>("btnExpCfgFile").PerformClick);
                // Exporting the reloaded state gives the same bytes, so saving and loading lose
                // nothing.
                Assert.Equal(File.ReadAllBytes(project), File.ReadAllBytes(again));

                // a file of another file version is loaded with a red warning
                byte[] old = File.ReadAllBytes(project);
                // Points at the digit after "1.", so the header reads fileversion=1.9.
                int at = Encoding.ASCII.GetString(old).IndexOf("fileversion=1.0", StringComparison.Ordinal) + "fileversion=1.".Length;
                old[at] = (byte)'9';
                c.User.Pick(Put("project-old.51Config", old), c.Cfg<Button>("btnLoadCfgFile").PerformClick);
                Assert.Contains("配置文件版本与当前软件文件版本不一致，请确认！", c.Log);
            }
        }

        [Fact]
        public void WriteOptionsRollingCodeAnnotationAndCountFollowTheControls()
        {
            using (var c = new Chip(McuSeriesType.ARM))                       // TM3F030F4: no EE, VDDTYPE 21 = POWER 0, 2, 4
            {
                Label value = c.Cfg<Label>("lbWrCfgValue");
                c.Cfg<CheckBox>("cbModifyCfgFlow").Checked = true;
                Assert.Equal("当前配置参数值=0x0D1C0300", value.Text);        // erase+ROM | config | methods 0+1
                c.Cfg<CheckBox>("cbWriteMethod2").Checked = true;             // ARM: auto excludes methods 0 and 1
                Assert.Equal(new[] { false, false }, new[] { c.Cfg<CheckBox>("cbWriteMethod0").Checked, c.Cfg<CheckBox>("cbWriteMethod1").Checked });
                // Compared with 0x0D1C0300, byte 2 lost both method bits.
                Assert.Equal("当前配置参数值=0x0D1C0000", value.Text);
                c.Cfg<CheckBox>("cbWriteMethod0").Checked = true;
                c.Cfg<ComboBox>("cmbOutPower").SelectedIndex = 2;             // POWER[4]: only two tail operations then
                Assert.Equal(2, c.Cfg<ComboBox>("cmbTailOpt").Items.Count);
                c.Cfg<ComboBox>("cmbTailOpt").SelectedIndex = 1;
                c.Cfg<CheckBox>("cbVerifyRom").Checked = false;
                // Byte 0 goes from 0x0D to 0x05, the 0x08 bit, once ROM verify is unchecked. In
                // byte 2, 0x40 + 0x20 + 0x02 = 0x62.
                Assert.Equal("当前配置参数值=0x051C6200", value.Text);        // tail 1 << 6 | power 4 << 3 | method 0 << 1
                ConfigurationParameter p = Global.ConfigurationPara[McuSeriesType.ARM];
                // The four write-option bytes are the label's value, highest byte first.
                Assert.Equal(new byte[] { 0x05, 0x1C, 0x62, 0 }, new[] { p.WriteOption0, p.WriteOption1, p.WriteOption2, p.WriteOption3 });

                c.Cfg<CheckBox>("cbRoll1").Checked = true;
                c.Cfg<CheckBox>("cbRoll2").Checked = true;
                Assert.Equal(new[] { true, false }, new[] { c.Cfg<TextBox>("tbStartAddr_1").Enabled, c.Cfg<ComboBox>("cmbRC1Pos").Enabled });
                // Index 1 means two bytes, and each gets a default address.
                c.Cfg<ComboBox>("cmbBytes_2").SelectedIndex = 1;              // 2 bytes: default addresses 000004 000005
                Assert.Equal(new[] { "000004 000005", "00 00" }, new[] { c.Cfg<TextBox>("tbStartAddr_2").Text, c.Cfg<TextBox>("tbStartValue_2").Text });
                c.Cfg<TextBox>("tbStartAddr_2").Text = "000003 000009";        // 000003 is one of rolling code 1's
                Assert.Contains("滚码1和滚码2地址重复，请重新输入！", c.Log);

                c.Cfg<TextBox>("tbAnnotation").Text = "AB\u0001C";             // a control character is dropped
                // Trailing NULs are trimmed before comparing, in case the box pads its text with
                // them.
                Assert.Equal("ABC", c.Cfg<TextBox>("tbAnnotation").Text.TrimEnd('\0'));
                Assert.Contains("镜像注释只支持英文字母，符号，以及GB2312一级字库", c.Log);
                c.Cfg<TextBox>("tbProgramCount").Text = "99999999999";
                // 4294967295 is the uint maximum, so larger counts are clamped to it.
                Assert.Equal("4294967295", c.Cfg<TextBox>("tbProgramCount").Text);
            }
        }

        [Fact]
        public void RollingCodeStartValueStepAndDataRules()
        {
            using (var c = new Chip(McuSeriesType.ARM))
            {
                c.Cfg<CheckBox>("cbRoll2").Checked = true;
                c.Cfg<ComboBox>("cmbBytes_2").SelectedIndex = 0;
                TabPage rc2 = c.Cfg<TabPage>("tpRc2Config");
                ((TabControl)rc2.Parent).SelectedTab = rc2;
                Application.DoEvents();
                TextBox start = c.Cfg<TextBox>("tbStartValue_2_1");
                start.Focus();                                                // only what the user types is checked
                start.Text = "200";                                           // 1 byte holds 0..255, as for rolling code 1
                // 200 is 0xC8, shown as hex in the rolling code's start value.
                Assert.Equal(new object[] { "C8", Color.White }, new object[] { c.Cfg<TextBox>("tbStartValue_2").Text, start.BackColor });
                start.Text = "256";
                Assert.Equal(Color.Red, start.BackColor);

                TextBox step = c.Cfg<TextBox>("tbStep_1");                   // the step's value must stay in 1..255
                step.Text = "300";
                Assert.Equal(Color.Red, step.BackColor);
                Assert.Contains("值超出合理范围，请重新输入！", c.Log);
                step.Text = "255";
                Assert.Equal(Color.White, step.BackColor);

                c.Cfg<TextBox>("tbStartValue_1").Text = "00 00 00 2A ";      // a trailing space in the data, as in the addresses
                // Called directly to copy the control values into the global ConfigurationPara.
                c.Editor.FrmConfig.UpdateConfigurationParam();
                Assert.Equal(new byte[] { 0x2A, 0, 0, 0 }, Global.ConfigurationPara[McuSeriesType.ARM].Rcode1Datas.Datas);
            }
        }

        [Fact]
        public void HexEditorPagesOpenEditFillAndSave()
        {
            using (var c = new Chip(McuSeriesType.MCU51))                     // T51F3201: ROM 8192, EE 512
            {
                FrmHexEditor flash = c.Editor.FrmflashEditor;
                HexBox box = F<HexBox>(flash, "hexBox");
                c.Show(flash);
                // 0x1FF8 + 8 ends at 0x1FFF, the last ROM byte. The byte at 0x2000 lies past ROM.
                string file = Hex("flash.hex", Rec(0, 0, Seq(1, 16)), Rec(0x1FF8, 0, Seq(0x30, 8)), Rec(0x2000, 0, 0xEE), Rec(0, 1));
                c.User.Pick(file, F<ToolStripButton>(flash, "tsbtnOpen").PerformClick);
                Assert.Equal(Seq(1, 16), c.Data.RomDatas.Take(16));
                Assert.Equal(Seq(0x30, 8), c.Data.RomDatas.Skip(0x1FF8));
                // The out-of-range byte is not appended, so the size stays at 8192.
                Assert.Equal(8192, c.Data.RomDatas.Count);

                Type(box, "A5");                                              // read-only until editing is enabled
                Assert.Equal(1, c.Data.RomDatas[0]);
                F<CheckBox>(flash, "cbEnableEdit").Checked = true;
                // The two nibbles typed go into the byte at the caret, byte 0.
                Type(box, "A5");
                Assert.Equal(0xA5, c.Data.RomDatas[0]);
                // The code CRC label is worked out again right after the edit.
                Assert.Equal(string.Format("程序区CRC校验和:=0x{0:X4}", Global.GetCRC16L_1021(0xFFFF, c.Data.RomDatas)), c.Cfg<Label>("lbCodeCRC").Text);
                c.User.Pick(file, F<ToolStripButton>(flash, "tsbtnOpen").PerformClick);   // unsaved edit: asked, answered No
                Assert.Contains("当前数据已修改，需要保存数据吗?", c.User.Messages);
                Assert.Equal(1, c.Data.RomDatas[0]);
                Type(box, "A5");                                              // answered Yes: the edit is saved, then the file opened is shown
                c.User.Answer = "Yes";
                // The open dialog takes the first path. After Yes is answered, the save dialog
                // takes flash-yes.hex. The file that was opened then replaces the edit.
                c.User.Pick(file, F<ToolStripButton>(flash, "tsbtnOpen").PerformClick, New("flash-yes.hex"));
                c.User.Answer = "No";
                // A 16-byte record at 0 whose first byte is the edited A5.
                Assert.StartsWith(":10000000A5020304", File.ReadAllText(New("flash-yes.hex")));
                Assert.Equal(1, c.Data.RomDatas[0]);

                Type(box, "5A");
                byte[] edited = c.Data.RomDatas.ToArray();
                string saved = New("flash-saved.hex");
                c.User.Pick(saved, F<ToolStripButton>(flash, "tsbtnSave").PerformClick);
                // Fill-0 works on the buffer in place, so reopening the saved file must bring the
                // edit back.
                F<ToolStripMenuItem>(flash, "tsmiFill0").PerformClick();
                Assert.All(c.Data.RomDatas, b => Assert.Equal(0, b));
                c.User.Pick(saved, F<ToolStripButton>(flash, "tsbtnOpen").PerformClick);
                Assert.Equal(edited, c.Data.RomDatas);
                // Index 3 gives 8 bytes per line.
                F<ToolStripComboBox>(flash, "tscmbBytesPerLine").SelectedIndex = 3;
                Assert.Equal(8, box.BytesPerLine);

                FrmHexEditor ee = c.Editor.FrmEEDataEditor;
                c.Show(ee);
                F<ToolStripButton>(ee, "tsbtnGenRandom").PerformClick();
                byte[] random = c.Data.EeDatas.ToArray();
                Assert.Equal(512, random.Length);
                // At least one byte differs from the FF default, so random data was really
                // written.
                Assert.Contains(random, b => b != 0xFF);
                string bin = New("ee.bin");
                c.User.Pick(bin, F<ToolStripButton>(ee, "tsbtnSave").PerformClick);
                F<ToolStripMenuItem>(ee, "tsmiFillDefault").PerformClick();
                Assert.All(c.Data.EeDatas, b => Assert.Equal(0xFF, b));
                c.User.Pick(bin, F<ToolStripButton>(ee, "tsbtnOpen").PerformClick);
                Assert.Equal(random, c.Data.EeDatas);
                // A .bin save writes the raw bytes with no records.
                Assert.Equal(random, File.ReadAllBytes(bin));

                // the boot-area page comes with a boot size chosen in the config words, ROM shrinking by as much
                FrmHexEditor boot = c.Editor.FrmBootRomEditor;
                // The boot page is not in the tab control until a boot size is chosen.
                Assert.Null(boot.Parent.Parent);
                // List 2 is BOOT in the config-word editor.
                F<List<RadioButtonList>>(c.Editor.FrmCfgDataEditor, "_rblList")[2].Controls.OfType<RadioButton>().Single(r => r.Text == "BOOT 2K").Checked = true;
                Assert.Same(c.Pages, boot.Parent.Parent);
                // 8192 is split into 6144 for ROM and 2048 for boot.
                Assert.Equal(new[] { 6144, 2048 }, new[] { c.Data.RomDatas.Count, c.Data.BootRomDatas.Count });
                c.Show(boot);
                c.User.Pick(Put("boot.bin", Seq(0x60, 4)), F<ToolStripButton>(boot, "tsbtnOpen").PerformClick);
                // The 4-byte .bin fills the start of the boot area, and the rest stays FF.
                Assert.Equal(Seq(0x60, 4).Concat(new byte[] { 0xFF }), c.Data.BootRomDatas.Take(5));
            }
        }

        [Fact]
        public void ConfigEditorGridChangesLoadsExportsAndResetsConfigWords()
        {
            using (var c = new Chip(McuSeriesType.ARM))                       // TARM3: RDP, USER, BOR, DATA, WRP
            {
                FrmConfigEditor ed = c.Editor.FrmCfgDataEditor;
                // The EE and boot pages are hidden for this chip, yet the button still lands on
                // the editor page.
                c.Cfg<Button>("btnConfigPage").PerformClick();                 // EE and boot pages hidden: still the editor page
                Assert.Same(ed.Parent, c.Pages.SelectedTab);
                DataGridView grid = F<DataGridView>(ed, "dgvCfgEditor");
                Assert.Equal(new[] { "RDP", "USER", "BOR", "DATA", "WRP" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()));
                Assert.Equal(2, grid.Controls.OfType<TextBox>().Count());      // rebuilt on chip choice and on showing, no leftovers

                Action<string> set = level => grid.Controls.OfType<RadioButtonList>().First().Controls.OfType<RadioButton>().Single(r => r.Text == level).Checked = true;
                set("LEVEL1");                                                 // word 0 bits 7-0 = 01010101
                var checks = grid.Controls.OfType<ColorCodedCheckedListBox>().Single();
                // Unchecking the first check-list item clears bit 0 of word 1.
                checks.SetItemChecked(0, false);                               // WDG_SW unchecked: word 1 bit 0 = 0
                checks.SelectedIndex = 0;
                TextBox data = grid.Controls.OfType<TextBox>().First();
                foreach (string text in new[] { "1A2B3", "G1", "BEEF" })       // too long, not hex, then right
                {
                    data.Text = text;
                    // The data box is only checked on Leave, so each text is left the way a user
                    // would leave the box.
                    Raise(data, "OnLeave", EventArgs.Empty);
                }
                // BEEF passes, so only the first two texts bring up a message.
                Assert.Equal(new[] { "数据格式不正确，最长只能输入2byte！", "数据格式不正确，请输入十六进制数！" }, c.User.Messages);
                // DATA's BEEF is stored low byte first, as words 2 and 3: EF then BE.
                int[] words = { 0x55, 0xFE, 0xEF, 0xBE, 0xFF, 0xFF, 0xFF, 0xFF };
                Assert.Equal(words, c.Data.CfgDataProcessor.ConfigDatas);
                string crc = c.Cfg<Label>("lbConfigCRC").Text;
                // The config CRC continues from the code CRC, over the 8 config bytes.
                Assert.Equal(string.Format("配置区CRC校验和:=0x{0:X4}", Global.GetCRC16L_1021(c.Data.CodeCRC16, words.Select(w => (byte)w))), crc);

                string file = New("config.hex");
                c.User.Pick(file, F<Button>(ed, "btnExport").PerformClick);
                // Sum 08 + 55 + FE + EF + BE + 4×FF = 1796. 1796 mod 256 is 4, and -4 & 0xFF = FC.
                // The end record has no trailing CRLF.
                Assert.Equal(":0800000055FEEFBEFFFFFFFFFC\r\n:00000001FF", File.ReadAllText(file));
                F<Button>(ed, "btnReset").PerformClick();
                Assert.All(c.Data.CfgDataProcessor.ConfigDatas, w => Assert.Equal(0xFF, w));
                // After Reset, the radio list goes back to index 0, the check box is checked again
                // and the text box shows FFFF.
                Assert.Equal(new object[] { 0, true, "FFFF" }, new object[] { grid.Controls.OfType<RadioButtonList>().First().SelectedIndex, checks.GetItemChecked(0), data.Text });
                c.User.Pick(file, F<Button>(ed, "btnLoad").PerformClick);
                Assert.Equal(words, c.Data.CfgDataProcessor.ConfigDatas);
                Assert.Equal(new object[] { 1, false, "BEEF" }, new object[] { grid.Controls.OfType<RadioButtonList>().First().SelectedIndex,
                    grid.Controls.OfType<ColorCodedCheckedListBox>().Single().GetItemChecked(0), grid.Controls.OfType<TextBox>().First().Text });
                Assert.Equal(crc, c.Cfg<Label>("lbConfigCRC").Text);
                // The configuration page's list only refreshes when that page is shown.
                c.Show(c.Editor.FrmConfig);                                    // the configuration page follows when shown
                var shown = Shown(c.Cfg<ListView>("lvConfigDisp"));
                Assert.Equal(new[] { "LEVEL1", "DISABLE", "0xBEEF" }, new[] { shown["RDP"], shown["USER[WDG_SW]"], shown["DATA"] });
            }
        }

        [Fact]
        public void IntelHexRecordsAddressTypesAndSavedLines()
        {
            // 00 data, 04 upper 16 address bits, 01 end (later lines unread); a repeated address replaces the earlier
            // record with a warning; checksums are not checked on reading
            var w = new WriterDataProcessor(McuSeriesType.EE77);
            // The buffer is given 0x10100 bytes so that addresses with upper bits 0x0001, such as
            // 0x10030, fit inside it.
            w.RomDatas.AddRange(Enumerable.Repeat((byte)0xFF, 0x10100));
            Global.WriterData[McuSeriesType.EE77] = w;
            try
            {
                using (var u = new User())
                {
                    // After the type 04 record, addresses add 0x10000. The hand-written record
                    // puts 04 at 0x10030 with a checksum byte of 00, which does not match its
                    // bytes. The second record at 0x20 overwrites 0x10020. The record after the
                    // end record at 0x40 is never read.
                    var hex = new HexFileDataProcessor(Hex("rules.hex", Rec(0x10, 0, 1, 2), Rec(0, 4, 0, 1), Rec(0x20, 0, 3), ":010030000400",
                        Rec(0x20, 0, 9), Rec(0, 1), Rec(0x40, 0, 7)), McuSeriesType.EE77);
                    hex.ReadDatas();
                    Assert.Equal(new[] { "Warning: Hex文件针对同一地址有多个数据！" }, u.Messages);
                    Assert.NotNull(hex.RomByteProvider);
                    Assert.Equal(new byte[] { 1, 2, 9, 4, 0xFF }, new[] { w.RomDatas[0x10], w.RomDatas[0x11], w.RomDatas[0x10020], w.RomDatas[0x10030], w.RomDatas[0x40] });
                    AddressInfoOfHexFile info = hex.GetAddressInfo(DataType.Rom);
                    // The start address comes from the first data record and the end address from
                    // the highest one. -1 means no address was left out.
                    Assert.Equal(new[] { 0x10, 0x10030, -1 }, new[] { info.StartDataAddr, info.EndDataAddr, info.AbandonAddr });
                }
                // saving: 16 bytes a line from the start address, two's-complement checksum, then the end record
                string saved = New("saved.hex");
                new HexFileDataProcessor(saved, Seq(0, 20).ToList(), 0x100).SaveFile();
                // The second line holds 4 bytes at 0x110. Sum 04 + 01 + 10 + 10 + 11 + 12 + 13 =
                // 0x5B, and -0x5B & 0xFF = A5.
                Assert.Equal(":10010000000102030405060708090A0B0C0D0E0F77\r\n:0401100010111213A5\r\n:00000001FF", File.ReadAllText(saved));
                var back = new HexFileDataProcessor(saved, McuSeriesType.EE77);
                back.ReadDatas();
                // Datas holds only the 20 bytes read, not bytes from address 0.
                Assert.Equal(Seq(0, 20), back.Datas);
            }
            finally
            {
                Global.WriterData.Remove(McuSeriesType.EE77);
            }
        }

        [Fact]
        public void ProjectFileRecordsAreTagAtNameThenValueOrLengthAndBytes()
        {
            // "type@name=value," for header and controls; hex editor and grid records: 4-byte little-endian length, then the bytes
            var f = new List<byte>();
            Action<string> text = s => f.AddRange(Encoding.UTF8.GetBytes(s));
            // The length comes from BitConverter, which writes 4 little-endian bytes on
            // little-endian machines.
            Action<string, byte[]> block = (tag, b) => { text(tag); f.AddRange(BitConverter.GetBytes(b.Length)); f.AddRange(b); };
            text("HeaderInfo@mcuseriestype=2,HeaderInfo@fileversion=1.0,TextBox@tbAnnotation=手写,CheckBox@cbRoll2=1,ComboBox@cmbBytes_2=2,");
            block("FlashHexEditor@hexBox=", new byte[] { 1, 2, 3 });
            block("EepromHexEditor@hexBox=", new byte[] { 0xAA, 0xBB });
            // Word 0 F7 clears bit 3, which is RST = IO. Words 2–3 are 34 12, which is ID 0x1234.
            block("DataGridView@dgvCfgEditor=", new byte[] { 0xF7, 0xFF, 0x34, 0x12 });
            using (var c = new Chip(McuSeriesType.MCU51))
            {
                c.User.Pick(Put("hand.51Config", f.ToArray()), c.Cfg<Button>("btnLoadCfgFile").PerformClick);
                Assert.Equal(new object[] { "手写", true, 1 }, new object[] { c.Cfg<TextBox>("tbAnnotation").Text, c.Cfg<CheckBox>("cbRoll2").Checked, c.Cfg<ComboBox>("cmbBytes_2").SelectedIndex });
                // Buffer bytes past the block's length keep their default FF.
                Assert.Equal(new byte[] { 1, 2, 3, 0xFF }, c.Data.RomDatas.Take(4));
                Assert.Equal(new byte[] { 0xAA, 0xBB, 0xFF }, c.Data.EeDatas.Take(3));
                var shown = Shown(c.Cfg<ListView>("lvConfigDisp"));
                Assert.Equal(new[] { "IO", "0x1234" }, new[] { shown["RST"], shown["ID"] });
                // The header's fileversion=1.0 matches, so no version warning is logged.
                Assert.DoesNotContain("版本", c.Log);
                // a file cut before its last comma ends its value at the file's end
                c.User.Pick(Put("cut.51Config", Encoding.UTF8.GetBytes("TextBox@tbAnnotation=CUT")), c.Cfg<Button>("btnLoadCfgFile").PerformClick);
                Assert.Equal("CUT", c.Cfg<TextBox>("tbAnnotation").Text);
            }
        }

        [Fact]
        public void ConfigWordBitPositionsFollowConfigXml()
        {
            using (new Xml())
            {
                var cfg = new ConfigDataProcessor(McuSeriesType.TALDARENCore);
                // 0x73 has bit 7 clear, and the default group sets it, giving 0xF3.
                cfg.SetConfigDatas(new List<byte> { 0x73, 0xFE, 0x34, 0x12 }, 0, "TCF8A");
                Assert.Equal(0xF3, cfg.ConfigDatas[0]);                            // the "default" group forces bit 7 on
                cfg.InitialCurrentConfigDataTable("TCF8A");
                Func<string, CurrentConfigData> row = id => cfg.CurrCfgDataTable.Single(r => r.CfgId == id);
                // offsetRange "2-0" check "011": the first digit is bit 2; single positions by their offset
                Assert.Equal(new[] { "EXT XT", "DISABLE", "MCLR", "2.0V" }, new[] { "OSC", "WDT", "RESET", "LVR" }.Select(id => row(id).RadioAttrList[row(id).SelRadioAttrIndex]));
                // Word 1 FE has bit 0 = 0, which shows CP as checked.
                Assert.Equal(new[] { true, false }, row("PROTECT").CheckAttrList.Select(a => a.Checked));   // CP: word 1 bit 0 = 0
                Assert.Equal(new byte[] { 0x34, 0x12 }, row("ID").TextBoxData.TextBoxDataList);

                // 0xF3 with bits 6–5 cleared is 0x93.
                cfg.SetConfigDatas("LVR", "DISABLE", "TCF8A");                     // bits 6-5 = 00
                // FE with bit 1 cleared is FC.
                cfg.SetConfigDatas("PROTECT", "EEP", true, "TCF8A");               // word 1 bit 1 = 0
                cfg.SetConfigDatas("ID", "TCF8A", new List<byte> { 0xCD, 0xAB });   // consecutive words from the text box index
                Assert.Equal(new[] { 0x93, 0xFC, 0xCD, 0xAB }, cfg.ConfigDatas);

                cfg.SetConfigDatas(new List<byte> { 0xF8, 0xFF, 0xFF, 0xFF }, 0, "TCF8A");   // OSC 000 matches no option:
                cfg.InitialCurrentConfigDataTable("TCF8A");                                // the first is taken and written
                // The first OSC option is written back as bits 2–0 = 111, so the word becomes FF.
                Assert.Equal(new object[] { 0, 0xFF }, new object[] { row("OSC").SelRadioAttrIndex, cfg.ConfigDatas[0] });

                var inherited = new ConfigDataProcessor(McuSeriesType.TALDARENCore);          // TCF8B: "1.8V" given as value bits
                inherited.SetDefaultConfigDatas("TCF8B");
                inherited.InitialCurrentConfigDataTable("TCF8B");
                inherited.SetConfigDatas("LVR", "1.8V", "TCF8B");
                // From the default FF, clearing bit 6 gives 0xBF, while bit 5 stays 1.
                Assert.Equal(0xBF, inherited.ConfigDatas[0]);                              // offset 6 = 0, offset 5 = 1
            }
        }
    }
}
