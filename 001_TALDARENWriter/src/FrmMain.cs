using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TALDAREN.Writer.DelegateSet;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 主窗体：启动画面、烧录器类型选择，每个 Global.ShowWinTypeList 窗体一个标签页
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// FrmChipDataEditor 中配置编辑页(tpCfgEditor)的索引
        /// </summary>
        public const int CONFIG_EDITOR_TABPAGE_INDEX = 4;
        public const string CONFIG_FILE = @".\data\config.xml";

        private TabControl tcMain = new TabControl { Dock = DockStyle.Fill };
        private ToolStripProgressBar pbProgress = new ToolStripProgressBar { Width = 300 };
        private ToolStripStatusLabel lbWriterInfo = new ToolStripStatusLabel();
        private bool _started;
        // 各系列芯片页的配置窗体，交给远程烧写窗体
        private Dictionary<McuSeriesType, FrmConfiguration> _chipPages = new Dictionary<McuSeriesType, FrmConfiguration>();

        public FrmMain()
        {
            Text = Global.SoftwareName + " " + Global.SoftwareVersion;
            Size = new Size(1100, 800);
            StartPosition = FormStartPosition.CenterScreen;
            MenuStrip menu = new MenuStrip();
            menu.Items.Add(WriterStrings.LanguageMenu, null, (s, e) => new FrmLanguage().ShowDialog(this));
            StatusStrip status = new StatusStrip();
            status.Items.Add(pbProgress);
            status.Items.Add(lbWriterInfo);
            Controls.Add(tcMain);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;

            // 启动画面与烧录器类型选择在 WriterPro 程序集中（宿主程序不是 WriterPro 时没有这两步）
            Form startupPage = CreateEntryForm("StartupPage");
            if (startupPage != null)
            {
                startupPage.Show();
                Application.DoEvents();
            }
            Form startUpBuffer = CreateEntryForm("StartUpBuffer");
            startupPage?.Close();
            _started = startUpBuffer == null || startUpBuffer.ShowDialog() == DialogResult.OK;
            if (!_started)
            {
                return;
            }

            XMLDataProcessor.GetInstance().ReadXml(CONFIG_FILE);
            Global.WaferDataProcessor.StartLoadFileThread();
            foreach (WindowType type in Global.ShowWinTypeList)
            {
                switch (type)
                {
                    case WindowType.TALDARENCoreWindow: AddChipTab(WriterStrings.TaldarenWindowName, McuSeriesType.TALDARENCore); break;
                    case WindowType.Mcu51Window: AddChipTab(WriterStrings.Mcu51WinName, McuSeriesType.MCU51); break;
                    case WindowType.ARMCoreWindow: AddChipTab(WriterStrings.ARMWinName, McuSeriesType.ARM); break;
                    case WindowType.UpgradeWindow: AddTab(WriterStrings.UpgradeWinName, new FrmUpgrade()); break;
                    case WindowType.RemoteControlWindow: AddTab(WriterStrings.RemoteWinName, new FrmClient(_chipPages)); break;
                }
            }

            DelegateCollection.UpdateProgressBar += UpdateProgressBar;
            // 退出时关闭已打开的数据库
            FormClosed += (s, e) => SQLiteHelper._instance?.Free();
        }

        protected override void Dispose(bool disposing)
        {
            DelegateCollection.UpdateProgressBar -= UpdateProgressBar;
            base.Dispose(disposing);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!_started)
            {
                Close();
            }
            else
            {
                // 烧写器ID与固件版本（固件与软件自带固件不一致时提示）
                lbWriterInfo.Text = FrmConfiguration.ReadWriterVersionInfo() ?? WriterStrings.DeviceDisconnect;
            }
        }

        private static Form CreateEntryForm(string name)
        {
            Type t = Assembly.GetEntryAssembly()?.GetType("WriterPro." + name);
            return t == null ? null : (Form)Activator.CreateInstance(t);
        }

        private void AddTab(string text, Form form)
        {
            TabPage page = new TabPage(text);
            tcMain.TabPages.Add(page);
            AddFormToTabPage(page, form);
        }

        private void AddChipTab(string text, McuSeriesType type)
        {
            FrmChipDataEditor editor = new FrmChipDataEditor(type);
            _chipPages[type] = editor.FrmConfig;
            AddTab(text, editor);
        }

        private void UpdateProgressBar(int value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int>(UpdateProgressBar), value);
                return;
            }
            pbProgress.Value = value;
        }

        /// <summary>
        /// 把窗体作为无边框子窗体填满标签页
        /// </summary>
        public static void AddFormToTabPage(TabPage page, Form form)
        {
            form.TopLevel = false;
            form.FormBorderStyle = FormBorderStyle.None;
            form.Dock = DockStyle.Fill;
            form.Parent = page;
            form.Show();
        }
    }
}
