using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TALDAREN.Forms;
using TALDAREN.Writer;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>Choosing a chip: a chip page (FrmConfiguration in FrmChipDataEditor, in a tab as FrmMain hosts it) lists its series' chips from the database,
    /// filters them by typed text, and the chosen chip's data and config.xml words reach the config page, the config-word, hex editor and online pages.</summary>
    public class ChipChoiceTests
    {
        static T Ctl<T>(Control parent, string name) where T : Control { return (T)parent.Controls.Find(name, true).Single(); }

        static string[] Type(ComboBox cmb, string text)    // 用户输入：Text 改变后 ComboBox 引发 TextUpdate
        {
            cmb.Text = text;
            typeof(ComboBox).GetMethod("OnTextUpdate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(cmb, new object[] { EventArgs.Empty });
            return cmb.Items.Cast<string>().ToArray();
        }

        [Fact]
        public void TypedTextFiltersTheSeriesChipsAndTheChosenChipFillsEveryPage()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (Global.McuDbTableNames.Count == 0)
                System.Type.GetType("WriterPro.Program, WriterPro").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            // FrmMain reads config.xml into the one shared XMLDataProcessor once per process: this test reads it into its own, then gives the shared one back
            FieldInfo shared = typeof(XMLDataProcessor).GetField("_xmlDataProcessor", BindingFlags.Static | BindingFlags.NonPublic);
            object kept = shared.GetValue(null);
            shared.SetValue(null, null);
            XMLDataProcessor.GetInstance().ReadXml(FrmMain.CONFIG_FILE);
            McuSeriesType t = McuSeriesType.MCU51;
            Global.WriterData.Remove(t); Global.ConfigurationPara.Remove(t); Global.WriterDataOnline.Remove(t);
            using (var main = new Form())
            try
            {
                var tabs = new TabControl { Dock = DockStyle.Fill };
                tabs.TabPages.Add(new TabPage());
                main.Controls.Add(tabs);
                var editor = new FrmChipDataEditor(t);
                FrmMain.AddFormToTabPage(tabs.TabPages[0], editor);
                main.Show();
                ComboBox cmb = Ctl<ComboBox>(editor.FrmConfig, "cmbMcu");
                Assert.Equal(new[] { "T51F3201", "T51F3431", "T51F3461" }, cmb.Items.Cast<string>().OrderBy(s => s));
                Assert.Equal("T51F3201", Global.WriterData[t].McuInfo.Name);

                Assert.Equal(new[] { "T51F3461" }, Type(cmb, "f346"));
                cmb.SelectedIndex = 0;
                Mcu mcu = Global.WriterData[t].McuInfo;
                Assert.Equal(new object[] { "T51F3461", 32768, 1024, 0x8000, "T51F", (byte)40, (byte)14, (byte)28, (byte)27 },
                    new object[] { editor.FrmConfig.CurMcuName, mcu.RomSize, mcu.EepromSize, mcu.EEStartAddr, mcu.McuConfigSeries, mcu.PinVCC, mcu.PinGND, mcu.PinDAT, mcu.PinCLK });
                // VDDTYPE 23 = 0b10111: power outputs 0, 1, 2 and 4
                Assert.Equal(new[] { Global.POWER[0], Global.POWER[1], Global.POWER[2], Global.POWER[4] }, Ctl<ComboBox>(editor.FrmConfig, "cmbOutPower").Items.Cast<string>());
                // config.xml's T51F words with their defaults (FF FF FF FF: NO BOOT) on the config page and in the config-word editor
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, Global.WriterData[t].CfgDataProcessor.GetConfigByteDatas());
                Assert.Equal(new[] { "OSC=IRC 24MHz", "BOOT=NO BOOT", "ID=0xFFFF" },
                    Ctl<ListView>(editor.FrmConfig, "lvConfigDisp").Items.Cast<ListViewItem>().Where(i => i.Text == "OSC" || i.Text == "BOOT" || i.Text == "ID").Select(i => i.Text + "=" + i.SubItems[1].Text));
                DataGridView grid = Ctl<DataGridView>(editor.FrmCfgDataEditor, "dgvCfgEditor");
                Assert.Equal(new[] { "OSC", "WDT", "RST", "BOOT", "PROTECT", "ID" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()));
                Assert.Equal("FFFF", grid.Controls.OfType<TextBox>().Single().Text);
                // the hex editors take the chip's sizes, filled with the default value
                Assert.Equal(new long[] { 32768, 1024 }, new[] { editor.FrmflashEditor, editor.FrmEEDataEditor }.Select(f => Ctl<HexBox>(f, "hexBox").ByteProvider.Length));
                Assert.Equal(0xFF, Ctl<HexBox>(editor.FrmflashEditor, "hexBox").ByteProvider.Bytes[32767]);
                // the online page takes the chip and its buffers
                Assert.Equal("McuType=T51F3461", Ctl<ListView>(editor.FrmOnline, "lvConfigDisp").Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).First());
                Assert.Equal(32768, Global.WriterDataOnline[t].RomDatas.Count);

                // text no chip matches: an empty list, the chosen chip stays
                Assert.Empty(Type(cmb, "XYZ"));
                Assert.Equal("T51F3461", Global.WriterData[t].McuInfo.Name);
            }
            finally { shared.SetValue(null, kept); }
        }
    }
}
