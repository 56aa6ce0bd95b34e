using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.Writer;
using TALDAREN.Writer.DelegateSet;
using TALDAREN.Writer.Properties;
using WriterPro;
using Xunit;

namespace TALDAREN.Tests
{
    /// <summary>The main window hosts one borderless page per window named in system.info and shows the progress jobs raise.
    /// The start path (system.info read by Program, one tab per window, the writer type kept in data.dat).</summary>
    public class WriterMainTests
    {
        [Fact]
        public void MainWindowEmbedsTheUpgradeWindowAndShowsRaisedProgress()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Global.ShowWinTypeList.Clear();
            Global.ShowWinTypeList.Add(WindowType.UpgradeWindow);
            using (var frm = new FrmMain())
            {
                TabPage page = frm.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Single();
                var child = Assert.IsType<FrmUpgrade>(page.Controls[0]);
                Assert.False(child.TopLevel);
                Assert.Equal(FormBorderStyle.None, child.FormBorderStyle);
                Assert.Equal(DockStyle.Fill, child.Dock);

                DelegateCollection.OnUpdateProgressBar(40);
                Assert.Equal(40, frm.Controls.OfType<StatusStrip>().Single().Items.OfType<ToolStripProgressBar>().Single().Value);
            }
        }

        [Fact]
        public void StartReadsSystemInfoIntoOneTabPerWindowAndKeepsTheWriterTypeInDataDat()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // FrmMain reads config.xml into the shared XMLDataProcessor, which takes it once per process
            Action reset = () => typeof(XMLDataProcessor).GetField("_xmlDataProcessor", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Global.ShowWinTypeList.Clear();
            typeof(StartUpBuffer).Assembly.GetType("WriterPro.Program").GetMethod("ReadSystemInfoFile", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Assert.Equal(new[] { WindowType.TALDARENCoreWindow, WindowType.Mcu51Window, WindowType.ARMCoreWindow, WindowType.UpgradeWindow, WindowType.RemoteControlWindow }, Global.ShowWinTypeList.ToArray());
            reset();
            try
            {
                using (var frm = new FrmMain())
                {
                    var pages = frm.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(p => p.Controls[0]).ToList();
                    Assert.Equal(new[] { typeof(FrmChipDataEditor), typeof(FrmChipDataEditor), typeof(FrmChipDataEditor), typeof(FrmUpgrade), typeof(FrmClient) }, pages.Select(c => c.GetType()));
                    Assert.Equal(new[] { McuSeriesType.TALDARENCore, McuSeriesType.MCU51, McuSeriesType.ARM }, pages.OfType<FrmChipDataEditor>().Select(c => (McuSeriesType)typeof(FrmChipDataEditor).GetField("_mcuSeriesType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c)).ToArray());
                }
            }
            finally { reset(); }

            // the writer-type dialog: shipped data.dat preselects BELMETOV8 (flag 1); BELMETOV8_PRO chosen is saved as flag 2 and preselected next time
            string dat = @"data/data.dat", kept = File.ReadAllText(dat);
            try
            {
                using (var buffer = new StartUpBuffer())
                {
                    ComboBox types = buffer.Controls.OfType<ComboBox>().Single();
                    Assert.Equal(0, types.SelectedIndex);
                    types.SelectedIndex = 1;
                    buffer.Show();
                    ((Button)buffer.AcceptButton).PerformClick();
                    Assert.Equal(DialogResult.OK, buffer.DialogResult);
                }
                Assert.Equal("2", FileUtility.GetKeyValue("WriterType", "Data", dat));
                Assert.Equal((byte)WriterType.BELMETOV8_PRO, Global.CurrentWriterType);
                using (var buffer = new StartUpBuffer())
                    Assert.Equal(1, buffer.Controls.OfType<ComboBox>().Single().SelectedIndex);
            }
            finally { File.WriteAllText(dat, kept); }
        }

        /// <summary>With no language stored, the language dialog preselects the system's (here Chinese), so OK changes nothing.</summary>
        [Fact]
        public void TheLanguageDialogPreselectsTheSystemLanguageWhenNoneIsStored()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string stored = Settings.Default.SelectedLanguage;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-CN");
            Settings.Default.SelectedLanguage = "";
            try
            {
                using (var dialog = new FrmLanguage())
                    Assert.Equal("zh-CN", ((ComboBox)dialog.Controls.Find("cmbLanguage", true).Single()).SelectedValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Settings.Default.SelectedLanguage = stored;
            }
        }

        /// <summary>English chosen in the language settings is what Program.Main reads at start: the writer-type
        /// dialog it shows, and the relay's messages, are in English. WriterPro runs in a domain of its own, where it is the entry assembly (so FrmMain
        /// shows that dialog) and its static state stays apart from the other tests; the dialog is read, then cancelled,
        /// so the main window closes and Main returns.</summary>
        [Fact]
        public void EnglishChosenInTheLanguageSettingsIsReadAtStart()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string exe = typeof(StartUpBuffer).Assembly.Location;
            AppDomain domain = AppDomain.CreateDomain("WriterPro", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(exe), ConfigurationFile = exe + ".config" });
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture, culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                domain.DoCallBack(ChooseEnglishAndAnswerTheWriterTypeDialog);
                domain.ExecuteAssembly(exe);
                Assert.Equal(new[] { "Writer type:", "Start", "Failed to connect to the server!" }, (string[])domain.GetData("texts"));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
                Thread.CurrentThread.CurrentCulture = culture;
                AppDomain.Unload(domain);
            }
        }

        /// <summary>In WriterPro's domain: English chosen as FrmLanguage leaves the settings (not saved), and the writer-type
        /// dialog's texts kept and the dialog cancelled when it shows.</summary>
        static void ChooseEnglishAndAnswerTheWriterTypeDialog()
        {
            Settings.Default.UseSystemLanguage = false;
            Settings.Default.SelectedLanguage = "en";
            var user = new System.Windows.Forms.Timer { Interval = 50 };
            user.Tick += (s, e) =>
            {
                foreach (StartUpBuffer buffer in Application.OpenForms.OfType<StartUpBuffer>().Where(f => f.Visible).ToList())
                {
                    AppDomain.CurrentDomain.SetData("texts", new[] { buffer.Controls.OfType<Label>().Single().Text, ((Button)buffer.AcceptButton).Text,
                        (string)typeof(TALDAREN.Socket.Core.SocketClient).Assembly.GetType("TALDAREN.Socket.Core.SocketStrings").GetProperty("ConnectionServerFailed", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) });
                    buffer.DialogResult = DialogResult.Cancel;
                    user.Dispose();
                }
            };
            user.Start();
        }
    }
}
