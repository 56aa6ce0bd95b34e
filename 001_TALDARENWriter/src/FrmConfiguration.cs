/*
 * Runs the programmer settings page for one MCU series. It builds an MCU list from SQLite tables,
 * loads data files and saved setting files, edits write-flow options, rolling-code parameters and
 * the target image slot, and sends commands to the device through UsbHidCommunicate. State is
 * shared through Global.WriterData[_mcuType] (chip info and memory images) and
 * Global.ConfigurationPara[_mcuType] (option bytes, slot, rolling codes), and the host form learns
 * of changes through the public events. Load must run first: it fills the lists, and selecting the
 * first MCU runs cmbMcu_SelectedValueChanged, which sets up the data, the power list and the CRC
 * labels. Checkbox handlers keep the option bytes current through UpdateWriterOption, while the
 * write, read and erase buttons start worker threads that reread the controls through Invoke and
 * send commands one at a time through ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;
using TALDAREN.USBHid.Core;

namespace TALDAREN.Writer
{
    public partial class FrmConfiguration : Form
    {
        // 烧写器最大烧录位个数
        public const int MAX_IMAGE_NUMBER = 50;

        /// <summary>
        /// Series type fixed by the constructor; it is the key for every Global.WriterData and
        /// Global.ConfigurationPara lookup in this form, so all reads and writes here touch only
        /// that series' entry.
        /// </summary>
        public McuSeriesType McuType
        {
            get { return _mcuType; }
        }

        /// <summary>
        /// Path last chosen in the data-file dialog. It stays empty until a file is picked, and it
        /// is stored before the processor is chosen, so it is set even when the extension matches
        /// no processor.
        /// </summary>
        public string OpenedFileName
        {
            get { return _openedFileName; }
        }

        /// <summary>
        /// Set from cmbMcu.Text each time the selected MCU changes; it is public so other forms can
        /// read the current chip name.
        /// </summary>
        public string CurMcuName;

        // USB 设备对象
        public static UsbHidCommunicate UsbCommunicate = new UsbHidCommunicate(Global.VID, Global.PID);

        // 烧写器程序文件
        private static readonly string _progDdataFile = @".\data\upgrade\program.bin";
        
        // 往界面上写日志
        private delegate void LogAppendDelegate(string text, Color color);
        /// <summary>
        /// Limit in encoded bytes, not characters: under GB2312 a Chinese character takes two
        /// bytes, so ten of them already reach the limit of 20.
        /// </summary>
        private readonly int ANNOTATION_MAX_Length = 20;
        /// <summary>
        /// MCU names gathered by GetMcuList from every database table. As a HashSet it drops names
        /// repeated across tables. It is the source for the typing filter in cmbMcu_TextUpdate and
        /// the only names UpdateMcuName accepts.
        /// </summary>
        private HashSet<string> _mcuSetOnit = new HashSet<string>();
        private string _openedFileName = "";
        /// <summary>
        /// One tooltip shared by all the hover handlers, so showing a tip on one box replaces the
        /// tip shown on another.
        /// </summary>
        private ToolTip _tipFrmConfiguration = new ToolTip();
        /// <summary>
        /// Gray placeholder texts for the two rolling codes, rebuilt by SetRCodeDefaultAddrText and
        /// SetRCodeDefaultDataText whenever a byte-count combo changes, and written back when a box
        /// is left empty.
        /// </summary>
        private string rc1DefaultAddrText;
        private string rc2DefaultAddrText;
        private string rc1DefaultValueText;
        private string rc2DefaultValueText;
        /// <summary>
        /// Backing field for McuType; it is never reassigned after construction.
        /// </summary>
        private McuSeriesType _mcuType;
        /// <summary>
        /// Stays null unless, at Load time, the form sits on a TabPage whose parent is a
        /// TabControl; JumpToConfigEditorPage does nothing while it is null.
        /// </summary>
        private TabControl _parentTabc;

        #region 供FrmMain访问的事件代理
        /// <summary>
        /// Raised by OnLoadAllDataFile with the chosen path and a processor picked from its
        /// extension; this form reads no data file itself.
        /// </summary>
        public event DelegateSet.DelegateCollection.LoadDataFile LoadAllDataFile;
        public event DelegateSet.DelegateCollection.ExportInterfaceConfigToFile ExportConfigToFile;
        /// <summary>
        /// Raised with a DataType when ROM, boot ROM or EEPROM data is reset. Without a subscriber,
        /// the matching Init...State flag on Global.WriterData is set instead.
        /// </summary>
        public event DelegateSet.DelegateCollection.UpdateHexEidtorData UpdateHexData;
        public event DelegateSet.DelegateCollection.UpdateConfigEditorView UpdateConfigEditorView;
        /// <summary>
        /// Raised by OnMcuChanged with the chip info after a new MCU is selected. Without a
        /// subscriber, InitOnlineState is set instead.
        /// </summary>
        public event DelegateSet.DelegateCollection.McuChanged McuChanged;
        /// <summary>
        /// Called with a memory size and DataType by InitialBootRomData and InitialEepromData, so
        /// the host can adapt its pages to the chip.
        /// </summary>
        public event DelegateSet.DelegateCollection.SetTabPageState SetTabPageState;
        #endregion
        /// <summary>
        /// InitializeComponent must run before the type is stored; designer-time handlers do not
        /// read _mcuType, but every handler that fires after Load does.
        /// </summary>
        public FrmConfiguration(McuSeriesType type)
        {
            InitializeComponent();
            _mcuType = type;
        }

        /// <summary>
        /// Composited painting draws the form and its children in one buffered pass, which cuts
        /// flicker when many controls change together, as happens on MCU selection.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;  // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }

        #region 自定义方法
        // 窗口加载完成事件
        private void FrmConfiguration_Load(object sender, EventArgs e)
        {
            // On TALDARENCore, this form also follows chip name changes sent from elsewhere.
            if (McuSeriesType.TALDARENCore == _mcuType)
            {
                // For this series the configuration-data button stays disabled for the life of the
                // form.
                btnLoadCfGData.Enabled = false;
                // Lets other parts of the program switch the selected chip. UpdateMcuName accepts
                // only names found in _mcuSetOnit.
                DelegateSet.DelegateCollection.McuNameChanged += new DelegateSet.DelegateCollection.McuNameChangedHandler(UpdateMcuName);
            }

            // MaxLength counts characters while the byte limit is enforced in
            // tbAnnotation_TextChanged, so both checks are needed: 20 Chinese characters pass
            // MaxLength but take 40 bytes.
            tbAnnotation.MaxLength = ANNOTATION_MAX_Length;


            // Both position combos get the same two entries. Index 0 is treated as ROM by
            // tbStartAddr_Leave; any other index is checked against EEPROM.
            cmbRC1Pos.Items.Add(WriterStrings.RCPosion0);
            cmbRC1Pos.Items.Add(WriterStrings.RCPosion1);
            cmbRC2Pos.Items.Add(WriterStrings.RCPosion0);
            cmbRC2Pos.Items.Add(WriterStrings.RCPosion1);

            // Done in Load rather than in the constructor, because Parent is only known once the
            // form has been placed in its container.
            GetParentTabControl();
            InitConfigListView();
            // Filling the combo and then setting index 0 fires cmbMcu_SelectedValueChanged, so the
            // first chip's data, EEPROM state and power list are set up before the remaining Init
            // calls run.
            GetMcuList();
            if (_mcuSetOnit.Count > 0)
            {
                cmbMcu.Items.AddRange(_mcuSetOnit.ToArray());
                cmbMcu.SelectedIndex = 0;
            }
            // InitOutputPower runs again here even though the MCU selection already called it;
            // both calls build the list from the same VDDType, so the outcome is the same.
            InitImageNumbers();
            InitOutputPower();
            InitTailOperations();
            InitRollingCode();
            // Leaves the flow controls disabled until cbModifyCfgFlow is checked. Because it ends
            // with UpdateWriterOption, the option label shows the designer defaults from the
            // start.
            SetCfgFlowControlsState(false);
        }
        #region 烧写配置方法
        // 烧写方式检查
        private void CheckMethod()
        {
            // At least one write method must stay checked. Setting method 0 here raises its own
            // CheckedChanged, which calls CheckMethod again; that call finds a box checked and
            // stops.
            if (!cbWriteMethod0.Checked && !cbWriteMethod1.Checked
                    && !cbWriteMethod2.Checked)
            {
                cbWriteMethod0.Checked = true;
            }
        }
        // 烧写方式手动选择事件
        private void cbWriterMethodManual_CheckedChanged(object sender, EventArgs e)
        {
            // ARM烧写器 方式和方式2不能同时选择
            if (McuSeriesType.ARM == _mcuType && (sender as CheckBox).Checked)
            {
                // Unchecking method 2 fires cbWriterMethodAuto_CheckedChanged with Checked false,
                // which skips its own clearing, so the two handlers do not undo each other. On
                // other series both methods can be checked at once.
                cbWriteMethod2.Checked = false;
            }
            CheckMethod();
            UpdateWriterOption();
        }
        // 烧写方式自动选择事件
        private void cbWriterMethodAuto_CheckedChanged(object sender, EventArgs e)
        {
            // ARM烧写器 方式和方式2不能同时选择
            if (McuSeriesType.ARM == _mcuType && (sender as CheckBox).Checked)
            {
                // Mirror of the manual handler: on ARM, choosing method 2 clears methods 0 and 1;
                // CheckMethod then finds method 2 checked and leaves it alone.
                cbWriteMethod0.Checked = false;
                cbWriteMethod1.Checked = false;
            }

            CheckMethod();
            UpdateWriterOption();
        }
        // 烧写选项选择事件
        private void cbWriterOption_CheckedChanged(object sender, EventArgs e)
        {
            UpdateWriterOption();
        }
        // 改变结束操作选项
        private void ChangecmbTailOpt(int num)
        {
            // The list is rebuilt only when the item count changes, so the selection survives
            // otherwise. Items are always the first num entries of Global.END_OPERATION, which
            // keeps each combo index equal to the index in that array. Example: if entry 3 was
            // selected and num becomes 2, the selection falls back to 0.
            if (cmbTailOpt.Items.Count != num)
            {
                int sel = cmbTailOpt.SelectedIndex;
                cmbTailOpt.Items.Clear();
                for (int i = 0; i < num; ++i)
                {
                    cmbTailOpt.Items.Add(Global.END_OPERATION[i]);
                }
                if (sel >= num)
                {
                    sel = 0;
                }
                cmbTailOpt.SelectedIndex = sel;
            }
        }
        // 输出电压选择事件
        private void cmbWriterPower_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The test uses the index in the filtered power list, not in Global.POWER; the third
            // or any later listed voltage limits the end operations to the first two.
            if (cmbOutPower.SelectedIndex >= 2)
            {
                ChangecmbTailOpt(2);
            }
            else
            {
                ChangecmbTailOpt(Global.END_OPERATION.Length);
            }
            UpdateWriterOption();
        }
        #endregion

        #region 配置区编辑相关方法

        // 点击配置显示区跳转到配置编辑界面
        private void lvConfigDisp_Click(object sender, EventArgs e)
        {
            JumpToConfigEditorPage();
        }
        // 点击“配置编辑”按钮跳转到配置编辑界面
        private void btnConfigPage_Click(object sender, EventArgs e)
        {
            JumpToConfigEditorPage();
        }
        #endregion

        private void cmbMcu_Leave(object sender, EventArgs e)
        {
        }

        // MCU文本改变事件
        private void cmbMcu_TextUpdate(object sender, EventArgs e)
        {
            // Rebuilds the items from the full name set on every keystroke. The typed text is
            // uppercased before the substring test, so typing lowercase still matches uppercase
            // names, and an empty text shows every name. The caret is moved to the end because
            // replacing the items can move it, and the list is opened to show the matches.
            cmbMcu.Items.Clear();
            List<string> temp = new List<string>();
            foreach (string tempValue in _mcuSetOnit)
            {
                if (tempValue.Contains(cmbMcu.Text.ToUpper()))
                {
                    temp.Add(tempValue);
                }
            }

            cmbMcu.Items.AddRange(temp.ToArray());
            cmbMcu.SelectionStart = cmbMcu.Text.Length;
            Cursor = Cursors.Default;
            cmbMcu.DroppedDown = true;
        }
        // MCU选择项改变事件
        private void cmbMcu_SelectedValueChanged(object sender, EventArgs e)
        {
            // Order matters: the base info must be loaded for the typed name before InitData uses
            // it, InitOutputPower reads the new VDDType, and CRCs are recomputed only after all
            // memory areas were reset, so the labels match the new data.
            CurMcuName = cmbMcu.Text;
            Global.WriterData[_mcuType].McuInfo.GetMcuBaseInfo(cmbMcu.Text);
            InitData();
            InitOutputPower();          // 更新输出电压项（同一系列的MCU输出电压不一定全都支持）
            OnMcuChanged(Global.WriterData[_mcuType].McuInfo);
            UpdateConfigDataListView(); // 更新配置区显示项
            // 通知配置编辑界面，将其 DataGridView 清空并显示选中 MCU 对应的默认配置工程
            if (UpdateConfigEditorView != null)
            {
                UpdateConfigEditorView();
            }

            // 刷新CRC和校验和
            Global.WriterData[_mcuType].UpdateCrcAndChecksum();
            UpdateCRCAndChecksum(Global.WriterData[_mcuType].CodeCRC16,
                              Global.WriterData[_mcuType].ConfigCRC16,
                              Global.WriterData[_mcuType].DataCRC16,
                              Global.WriterData[_mcuType].ConfigChecksum);
        }

        // TextBox文本改变事件
        private void rtbLog_TextChanged(object sender, EventArgs e)
        {
            // Moving the caret to the end and scrolling keeps the newest log line in view after
            // each append.
            rtbLog.SelectionStart = rtbLog.TextLength;
            rtbLog.ScrollToCaret();
        }


        // 镜像注释字符检查
        private bool checkAnnotation_Text(string strin)
        {
            // Checks the annotation under Encoding.Default and returns false with a log line on
            // failure. Text over 20 bytes fails at once. Otherwise bytes 33 to 127 pass, a byte of
            // 32 or less fails, and a byte of 128 or more must form a pair with its follower: lead
            // 176 to 215 and trail 161 to 254.
            bool ret = true;
            byte[] tempStrByte = System.Text.Encoding.Default.GetBytes(strin);
            byte[] sendValidbyte = new byte[tempStrByte.Length];
            int count = 0;
            StringBuilder sbuilder = new StringBuilder();
            if (tempStrByte.Length > ANNOTATION_MAX_Length)
            {
                sbuilder.AppendFormat("{0} 镜像注释不能超过{1}个字符(中文算2个字符)\n", 
                                      System.DateTime.Now.ToString(),
                                      ANNOTATION_MAX_Length);
                rtbLog.Text += sbuilder.ToString();
                ret = false;
            }
            else
            {
                // Unlike tbAnnotation_TextChanged, which accepts 32, this check rejects every byte
                // up to and including 32, so a space fails here.
                for (byte i = 0; i < tempStrByte.Length; i++)
                {
                    if (tempStrByte[i] > 32)
                    {
                        if (tempStrByte[i] < 128)
                        {
                            sendValidbyte[count++] = tempStrByte[i];
                        }
                        else
                        {
                            i++;
                            // Both bytes of the pair are tested together, so a valid lead followed
                            // by an out-of-range trail byte still rejects the whole character.
                            if (176 <= tempStrByte[i - 1] && tempStrByte[i - 1] <= 215 && 161 <= tempStrByte[i] && tempStrByte[i] <= 254)
                            {
                                sendValidbyte[count++] = tempStrByte[i - 1];
                                sendValidbyte[count++] = tempStrByte[i];
                            }
                            else
                            {
                                sbuilder.AppendFormat("{0} 镜像注释第{1}个字符(中文算2个字符)为非法字符，注释只支持英文字母，符号，以及GB2312一级字库\n",  System.DateTime.Now.ToString(), i);
                                rtbLog.Text += sbuilder.ToString();
                                ret = false;
                            }
                        }
                    }
                    else
                    {
                        sbuilder.AppendFormat("{0} 镜像注释第{1}个字符(中文算2个字符)为非法字符，注释只支持英文字母，符号，以及GB2312一级字库\n", System.DateTime.Now.ToString(), i+1);
                        rtbLog.Text += sbuilder.ToString();
                        ret = false;
                    }
                }
            }
            return ret;
        }

        // 镜像注释文本改变事件
        private void tbAnnotation_TextChanged(object sender, EventArgs e)
        {
            // Encodes the text in GB2312 and copies only accepted bytes into sendValidbyte. If any
            // byte was rejected or the limit was hit, it logs and writes back only the kept bytes;
            // that assignment raises this handler again, and the second pass finds nothing to
            // reject, so the text settles.
            bool RtComm = false;
            byte[] tempStrByte = System.Text.Encoding.GetEncoding("gb2312").GetBytes(tbAnnotation.Text);
            byte[] sendValidbyte = new byte[tempStrByte.Length];
            int count = 0;
            StringBuilder sbuilder = new StringBuilder();
            for (byte i = 0; i < tempStrByte.Length; i++)
            {
                // Truncates at the byte limit. Example: eleven Chinese characters are 22 bytes;
                // after ten pairs i reaches 20, the loop breaks, and the first ten characters are
                // kept.
                if (i >= ANNOTATION_MAX_Length)
                {
                    sbuilder.AppendFormat("{0} 镜像注释不能超过{1}个字符(中文算2个字符)\n", 
                                          System.DateTime.Now.ToString(),
                                          ANNOTATION_MAX_Length);
                    RtComm = true;
                    break;
                }

                // Here 32 is accepted, so spaces may appear in the annotation; control characters
                // below 32 are dropped.
                if (tempStrByte[i] >= 32)
                {
                    if (tempStrByte[i] < 128)
                    {
                        sendValidbyte[count++] = tempStrByte[i];
                    }
                    else
                    {
                        i++;
                        // A high byte consumes the next byte as its pair. Pairs outside lead 176
                        // to 215 and trail 161 to 254 are dropped together and flagged for the
                        // rewrite.
                        if (176 <= tempStrByte[i - 1] && tempStrByte[i - 1] <= 215 && 161 <= tempStrByte[i] && tempStrByte[i] <= 254)
                        {
                            sendValidbyte[count++] = tempStrByte[i - 1];
                            sendValidbyte[count++] = tempStrByte[i];
                        }
                        else
                        {
                            sbuilder.AppendFormat("{0} 镜像注释只支持英文字母，符号，以及GB2312一级字库\n", System.DateTime.Now.ToString(), i);
                            RtComm = true;
                        }
                    }
                }
                else
                {
                    sbuilder.AppendFormat("{0} 镜像注释只支持英文字母，符号，以及GB2312一级字库\n", System.DateTime.Now.ToString(), i+1);
                    RtComm = true;
                }
            }
            if (RtComm)
            {
                rtbLog.Text += sbuilder.ToString();
                sendValidbyte[count++] = 0;
                tbAnnotation.Text = System.Text.Encoding.GetEncoding("gb2312").GetString(sendValidbyte);
            }
        }
        #endregion

        #region 配置文件载入保存
        /// <summary>
        /// The .cmx extension is offered only for TALDARENCore. The form only records the path and
        /// raises LoadAllDataFile; the event handler does the loading.
        /// </summary>
        private void btnLoadFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "打开";
            dialog.RestoreDirectory = true;
            if (McuSeriesType.TALDARENCore == _mcuType)
            {
                dialog.Filter = "*.cmx;*.bin;*.hex|*.cmx;*.bin;*.hex";
            }
            else
            {
                dialog.Filter = "*.bin;*.hex|*.bin;*.hex";
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                _openedFileName = dialog.FileName;
                // Returns null for an extension other than bin, hex or cmx, which can only occur
                // through a typed file name; the null processor is passed on to the event
                // unchanged.
                IFileDataProcessor fileProcessor = GetFileDataProcessor(dialog.FileName);
                OnLoadAllDataFile(dialog.FileName, fileProcessor);
            }
        }
        // 保存配置信息为文件
        private void btnExpCfgFile_Click(object sender, EventArgs e)
        {
            // No filter is set for a series outside the three cases, so the dialog then shows
            // every file.
            SaveFileDialog dialog = new SaveFileDialog();
            switch (_mcuType)
            {
                case McuSeriesType.TALDARENCore:
                    dialog.Filter = "配置文件(*.TaldarenCoreConfig)|*.TaldarenCoreConfig";
                    break;
                case McuSeriesType.MCU51:
                    dialog.Filter = "配置文件(*.51Config)|*.51Config";
                    break;
                case McuSeriesType.ARM:
                    dialog.Filter = "配置文件(*.ARMConfig)|*.ARMConfig";
                    break;
            }
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The file is created or truncated and written as UTF-8 text; after closing,
                // ExportConfigToFile gives the host the path so it can handle the file further.
                Stream stream = File.Open(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                StringBuilder sb = new StringBuilder();
                // Header records follow the same "type@name=value," shape that
                // LoadConfigurationFile splits on, with HEADERINFO_TYPENAME as type, so the reader
                // can tell them apart from control records.
                sb.AppendFormat("{0}@mcuseriestype={1},{0}@version={2},{0}@fileversion={3},",
                                Global.HEADERINFO_TYPENAME,
                                (byte)_mcuType,
                                Global.SoftwareVersion,
                                Global.ConfigurationFileVersion);
                // Appends one "Kind@Name=value," record per checkbox, combo and text box, in the
                // order they occur in the control tree; loading replays them in that same order.
                GetControlConfiguration(sb, Controls);
                byte[] value = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(sb.ToString());
                stream.Write(value, 0, value.Length);
                stream.Close();
                OnExportConfigToFile(dialog.FileName);
                LogAppend("工程配置文件已保存至: " + dialog.FileName, Color.Black);
            }
        }
        #endregion
        #region 滚码相关事件
        private void cbRoll2_CheckedChanged(object sender, EventArgs e)
        {
            // Enabling or disabling the controls comes first; the duplicate-address check runs
            // only when a code is switched on, because it needs both codes active to compare
            // anything.
            ManageRollingCodeAbility(2, cbRoll2.Checked);
            if (cbRoll2.Checked)
            {
                CheckDuplicateRCAddress();
            }
        }
        private void cbRoll1_CheckedChanged(object sender, EventArgs e)
        {
            ManageRollingCodeAbility(1, cbRoll1.Checked);
            if (cbRoll1.Checked)
            {
                CheckDuplicateRCAddress();
            }
        }
        // 滚码地址显示文本
        private void tbStartAddr_MouseHover(object sender, EventArgs e)
        {
            // The tip is anchored to the box that raised the hover, so both address boxes share
            // one handler.
            _tipFrmConfiguration.Show(WriterStrings.RcAddressTip, sender as TextBox);
        }
        // 滚码数据显示文本1
        private void tbStartValueFormart1_MouseHover(object sender, EventArgs e)
        {
            _tipFrmConfiguration.Show(WriterStrings.RcDataTip, sender as TextBox);
        }
        // 滚码数据显示文本2
        private void tbStartValueFormart2_MouseHover(object sender, EventArgs e)
        {
            // The decimal boxes take a plain decimal number, which the TextChanged handlers
            // convert to hex bytes.
            _tipFrmConfiguration.Show("十进制数，示例: 123456", sender as TextBox);
        }
        // 滚码步长显示文本
        private void tbStep_MouseHover(object sender, EventArgs e)
        {
            _tipFrmConfiguration.Show(WriterStrings.RcStepTip, sender as TextBox);
        }
        // 滚码数据或地址获得焦点事件
        private void tbStartAddrValue_Enter(object sender, EventArgs e)
        {
        }
        // 滚码数据或地址失去焦点事件
        private void tbStartAddr_Leave(object sender, EventArgs e)
        {
            // The tab page name decides which position combo applies: rolling code 1 lives on
            // tpRc1Config and code 2 on tpRc2Config.
            TextBox tb = sender as TextBox;
            ComboBox cb = tb.Parent.Name == "tpRc1Config" ? cmbRC1Pos : cmbRC2Pos;
            // An emptied box gets its gray placeholder back, so it never stays blank after focus
            // leaves.
            if (string.IsNullOrEmpty(tb.Text))
            {
                if (tb.Parent.Name == "tpRc1Config")
                {
                    tb.Text = rc1DefaultAddrText;
                }
                else if (tb.Parent.Name == "tpRc2Config")
                {
                    tb.Text = rc2DefaultAddrText;
                }
                tb.ForeColor = Color.Gray;
            }
            else
            {
                // 去掉首尾空格
                tb.Text = tb.Text.Trim();
                // Position index 0 means ROM, so the addresses are checked against ROM data; any
                // other index checks them against EEPROM data.
                ValidateRcodeAddressText(tb, cb.SelectedIndex == 0);
            }
        }
        private void tbStartValue_Leave(object sender, EventArgs e)
        {
            // Only the empty case is handled here; the hex check for value boxes runs while typing
            // in tbStartValue_TextChanged.
            TextBox tb = sender as TextBox;
            if (string.IsNullOrEmpty(tb.Text))
            {
                if (tb.Parent.Name == "tpRc1Config")
                {
                    tb.Text = rc1DefaultValueText;
                }
                else if (tb.Parent.Name == "tpRc2Config")
                {
                    tb.Text = rc2DefaultValueText;
                }
                tb.ForeColor = Color.Gray;
            }
        }
        /// <summary>
        /// Changing the byte count invalidates both boxes of that code, so both go back to
        /// placeholders of the new length and the decimal box is reset to "0". The value box change
        /// raises no validation because it is not focused.
        /// </summary>
        private void cmbBytes_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            SetRCodeDefaultAddrText(sender as ComboBox);
            SetRCodeDefaultDataText(sender as ComboBox);
            if (cb.Parent.Name == "tpRc1Config")
            {
                SetRCodeDefaultTextBox(tbStartAddr_1, rc1DefaultAddrText);
                SetRCodeDefaultTextBox(tbStartValue_1, rc1DefaultValueText);
                tbStartValue_1_1.Text = "0";
            }
            else if (cb.Parent.Name == "tpRc2Config")
            {
                SetRCodeDefaultTextBox(tbStartAddr_2, rc2DefaultAddrText);
                SetRCodeDefaultTextBox(tbStartValue_2, rc2DefaultValueText);
                tbStartValue_2_1.Text = "0";
            }
        }
        // 滚码步长改变事件，检查步长值范围(1~255)
        private void tbStep_TextChanged(object sender, EventArgs e)
        {
            // The step must fit one byte (1 to 255) because UpdateConfigurationParam converts it
            // with Convert.ToByte. An empty or non-numeric text is flagged the same way as an
            // out-of-range one.
            if (!int.TryParse((sender as TextBox).Text, out int step) || step < 1 || step > 255)
            {
                LogAppend("值超出合理范围，请重新输入！", Color.Red);
                (sender as TextBox).BackColor = Color.Red;
            }
            else
            {
                (sender as TextBox).BackColor = Color.White;
            }
        }
        private void tbStartAddr_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            string text = tb.Text.Trim();
            // Combo index plus one gives the byte count: index 3 means four bytes. Box 2 takes its
            // count from cmbBytes_2.
            int addrBytes = cmbBytes_1.SelectedIndex + 1;
            if (tb.Name == "tbStartAddr_2")
            {
                addrBytes = cmbBytes_2.SelectedIndex + 1;
            }
            // ValidateRcodeText returns true in every path, so the cross-code duplicate check runs
            // on every change, including programmatic ones such as placeholders.
            if (ValidateRcodeText(text, tb, addrBytes, 0))
            {
                CheckDuplicateRCAddress();
            }
        }
        private void tbStartValue_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            // Only typing by the user is checked. ValidateRcodeText writes the decimal box, and
            // that box writes this one, so the focus test keeps the two from updating each other
            // in a loop.
            if (tb.Focused)
            {
                string text = tb.Text.Trim();
                int addrBytes = cmbBytes_1.SelectedIndex + 1;
                if (tb.Name == "tbStartValue_2")
                {
                    addrBytes = cmbBytes_2.SelectedIndex + 1;
                }
                ValidateRcodeText(text, tb, addrBytes, 1);
            }
        }

        // 滚码1 输入框改变时
        private void tbStartValue_1_1_TextChanged(object sender, EventArgs e)
        {
            // Focus guard for the same reason: ValidateRcodeText sets this box's text when the hex
            // box changes, and without the guard this handler would write the hex box back.
            if (tbStartValue_1_1.Focused)
            {
                if (IsNumber(tbStartValue_1_1.Text))
                {
                    try
                    {
                        int length = cmbBytes_1.SelectedIndex + 1;
                        // A value above the uint range throws here and ends in the catch below,
                        // which logs and paints the box red before passing the exception on.
                        uint num = System.Convert.ToUInt32(tbStartValue_1_1.Text);
                        long maxValue = 0;
                        // The bound is 2^(8n) for n bytes. Example: with one byte, 300 is at least
                        // 0x100, so it is rejected; 255 is accepted.
                        switch(length)
                        {
                            case 1 :
                                maxValue = 0x100L;
                                break ;
                            case 2:
                                maxValue = 0x10000L;
                                break ;
                            case 3:
                                maxValue = 0x1000000L;
                                break ;
                            default :
                                maxValue = 0x100000000L;
                                break  ;
                        }
                        if (num >= maxValue)
                        {
                            LogAppend("输入值超出范围，请重新输入！", Color.Red);
                            tbStartValue_1_1.BackColor = Color.Red;
                            return ;
                        }
                        // Eight hex digits always, so ChangeStartValueFormart1 can take the low
                        // bytes from a fixed-width string. Example: 4660 becomes "00001234".
                        string value = string.Format("{0:X8}", num);
                        ChangeStartValueFormart1(value, length, tbStartValue_1);
                        tbStartValue_1_1.BackColor = Color.White;
                    }
                    catch (Exception ex)
                    {
                        LogAppend("输入值超出范围，请重新输入！", Color.Red);
                        tbStartValue_1_1.BackColor = Color.Red;
                        throw ex;
                    }
                }
                else
                {
                    LogAppend("输入格式错误，请重新输入！", Color.Red);
                    tbStartValue_1_1.BackColor = Color.Red;
                }
            }
        }

        // 滚码2 输入框改变时
        private void tbStartValue_2_1_TextChanged(object sender, EventArgs e)
        {
            // Same flow as the code 1 handler, but bound to the second rolling code's boxes and
            // byte-count combo.
            if (tbStartValue_2_1.Focused)
            {
                if (IsNumber(tbStartValue_2_1.Text))
                {
                    try
                    {
                        int length = cmbBytes_2.SelectedIndex + 1;
                        uint num = System.Convert.ToUInt32(tbStartValue_2_1.Text);
                        // The value must fit in the chosen byte count, as for rolling code 1: under 2^(8n).
                        ulong maxValue = 1UL << (8 * length);
                        if (num >= maxValue)
                        {
                            LogAppend("输入值超出范围，请重新输入！", Color.Red);
                            tbStartValue_2_1.BackColor = Color.Red;
                            return;
                        }
                        // The text is parsed a second time here; it gives the same number as num
                        // above.
                        string value = string.Format("{0:X8}", Convert.ToUInt32(tbStartValue_2_1.Text));
                        ChangeStartValueFormart1(value, length, tbStartValue_2);
                        tbStartValue_2_1.BackColor = Color.White;
                    }
                    catch (Exception ex)
                    {
                        LogAppend("输入值超出范围，请重新输入！", Color.Red);
                        tbStartValue_2_1.BackColor = Color.Red;
                        throw ex;
                    }
                }
                else
                {
                    LogAppend("输入格式错误，请重新输入！", Color.Red);
                    tbStartValue_2_1.BackColor = Color.Red;
                }
            }
        }
        #endregion
        /// <summary>
        /// Keeps the low byteLen bytes of an eight-digit hex string and spaces them. Example:
        /// "00ABCDEF" with three bytes becomes "ABCDEF" and then "AB CD EF". The input must be
        /// exactly eight characters and byteLen between 1 and 4.
        /// </summary>
        private void ChangeStartValueFormart1(string value, int byteLen, TextBox fmtValue)
        {
            // 重设tbStartValue_1 显示的值
            value = value.Substring(8 - (byteLen * 2));
            StringBuilder sb = new StringBuilder();
            for (int len = 0; len < byteLen; len += 1)
            {
                sb.Append(value.Substring(len * 2, 2));
                sb.Append(" ");
            }
            fmtValue.Text = sb.ToString().Trim();
        }

        /// <summary>
        /// Type 0 checks an address box, type 1 a value box. The return value is true in every
        /// path; validity shows only as a white background and, for value boxes, the decimal box
        /// update.
        /// </summary>
        private bool ValidateRcodeText(string text, TextBox tb, int byteLength, byte type)
        {
            if (!string.IsNullOrEmpty(text))
            {
                bool isValid = true;
                StringBuilder sb = new StringBuilder();
                string[] strs;
                uint rcode = 0;
                // Splitting on single spaces means a double space yields an empty token; its
                // pattern has count 0 and matches anything, so it passes.
                strs = text.Split(' ');
                // Only value text is limited to one token per byte; address text can hold any
                // number of tokens.
                if ((1 == type) && (strs.Length > byteLength))
                {
                    isValid = false;
                }
                else
                {
                    for (int i = 0; i < strs.Length; i++)
                    {
                        sb.Clear();
                        if (0 == type)
                        {
                            // The pattern asks for as many hex digits as the token has characters,
                            // so a token passes only if every character is a hex digit. Example:
                            // "1G" builds a pattern for two hex digits, which "1G" does not
                            // contain.
                            sb.AppendFormat(@"[A-Fa-f0-9]{0}{1}{2}", '{', strs[i].Length, '}');
                        }
                        else if (1 == type)
                        {
                            sb.AppendFormat(@"[A-Fa-f0-9]{0}{1}{2}", '{', strs[i].Length, '}');
                        }
                        isValid = Regex.IsMatch(strs[i], sb.ToString());
                        if (!isValid)
                        {
                            break;
                        }
                        else
                        {
                            if (1 == type)
                            {
                                try
                                {
                                    // Each token must fit one byte; a three-digit token throws
                                    // here, and the catch logs and paints the box red before
                                    // passing the exception on.
                                    byte value = System.Convert.ToByte(strs[i], 16);
                                    // Tokens are big-endian: the first is the most significant
                                    // byte. Example: "12 34" gives 0x12 shifted by 8 plus 0x34,
                                    // which is 4660.
                                    rcode += ((uint)value) << (8 * (strs.Length - i - 1));
                                }
                                catch (Exception ex)
                                {
                                    LogAppend("输入格式错误，请重新输入！", Color.Red);
                                    tb.BackColor = Color.Red;
                                    throw ex;
                                }
                            }
                        }
                    }
                }
                if (isValid)
                {
                    tb.BackColor = Color.White;
                    // Address boxes also reach this branch, but the name tests leave the decimal
                    // boxes alone for them; rcode stays 0 for addresses.
                    if (tb.Name == "tbStartValue_1")
                    {
                        tbStartValue_1_1.Text = System.Convert.ToString(rcode);
                    }
                    else if (tb.Name == "tbStartValue_2")
                    {
                        tbStartValue_2_1.Text = System.Convert.ToString(rcode);
                    }
                }
            }
            return true;
        }

        private void ValidateRcodeAddressText(TextBox tb, bool isrom)
        {
            // Tokens are parsed as hex, so "000010" is address 16. Walking in reverse only affects
            // which copy of a duplicate is found first; the result is the same.
            string[] strs = tb.Text.Split(' ');
            ISet<int> set = new HashSet<int>();
            for (int i = (strs.Length - 1); i >= 0; i -= 1)
            {
                // A repeated address in the same box is an error: the box turns red and the memory
                // checks are skipped. Example: "000001 000001".
                if (!set.Add(System.Convert.ToInt32(strs[i], 16)))
                {
                    Global.ShowError("滚码地址重复，请重新输入！");
                    tb.ForeColor = Color.Red;
                    return;
                }
            }
            if (isrom)
            {
                // TALDARENCore ROM data is addressed in two-byte units, so address a is checked at
                // byte index 2a. Example: address 0x10 reads RomDatas[32].
                if (McuSeriesType.TALDARENCore == _mcuType)
                {
                    foreach (int value in set)
                    {
                        if ((value * 2) < Global.WriterData[_mcuType].RomDatas.Count)
                        {
                            // A used (non-0xFF) byte only warns and stops checking; the text
                            // colour is left as it was and later addresses are not looked at.
                            if (Global.WriterData[_mcuType].RomDatas[value * 2] != 0xFF)
                            {
                                Global.ShowMessage("警告：滚码地址对应的数据值不等于0xFF!");
                                return;
                            }
                        }
                        else
                        {
                            // An address past the ROM data ends the check with an error and a red
                            // box.
                            Global.ShowError("滚码地址超过ROM地址范围！");
                            tb.ForeColor = Color.Red;
                            return;
                        }
                    }
                }
                else
                {
                    foreach (int value in set)
                    {
                        // Other series use one byte per address, so the address is the index
                        // itself.
                        if (value < Global.WriterData[_mcuType].RomDatas.Count)
                        {
                            if (Global.WriterData[_mcuType].RomDatas[value] != 0xFF)
                            {
                                Global.ShowMessage("警告：滚码地址对应的数据值不等于0xFF!");
                                return;
                            }
                        }
                        else
                        {
                            Global.ShowError("滚码地址超过ROM地址范围！");
                            tb.ForeColor = Color.Red;
                            return;
                        }
                    }
                }
            }
            else
            {
                // EEPROM uses doubled addressing only on TALDARENCore parts whose data width
                // exceeds 8 bits.
                if ((McuSeriesType.TALDARENCore == _mcuType) 
                    && (Global.WriterData[_mcuType].EEDataBitNum > 8))
                {
                    foreach (int value in set)
                    {
                        if ((value * 2) < Global.WriterData[_mcuType].EeDatas.Count)
                        {
                            if (Global.WriterData[_mcuType].EeDatas[value * 2] != 0xFF)
                            {
                                Global.ShowMessage("警告：滚码地址对应的数据值不等于0xFF!");
                                return;
                            }
                        }
                        else
                        {
                            Global.ShowError("滚码地址超过数据区地址范围！");
                            tb.ForeColor = Color.Red;
                            return;
                        }
                    }
                }
                else
                {
                    foreach (int value in set)
                    {
                        if (value < Global.WriterData[_mcuType].EeDatas.Count)
                        {
                            // Same warning rule as for ROM: only erased 0xFF bytes pass silently.
                            if (Global.WriterData[_mcuType].EeDatas[value] != 0xFF)
                            {
                                Global.ShowMessage("警告：滚码地址对应的数据值不等于0xFF!");
                                return;
                            }
                        }
                        else
                        {
                            Global.ShowError("滚码地址超过数据区地址范围！");
                            tb.ForeColor = Color.Red;
                            return;
                        }
                    }
                }
            }
            // Black text is reached only when every address is unique, in range and on an 0xFF
            // byte.
            tb.ForeColor = Color.Black;
        }
        private void tbProgramCount_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits and backspace reach the box; every other key is swallowed.
            e.Handled = e.KeyChar < '0' || e.KeyChar > '9';
            if (e.KeyChar == '\b')
            {
                e.Handled = false;
            }
        }
        private void tbProgramCount_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(tbProgramCount.Text))
            {
                UInt32 max = UInt32.MaxValue;
                UInt32 count;
                // An all-digit text too large for UInt32 is replaced by UInt32.MaxValue. Example:
                // "5000000000" becomes "4294967295". The replacement raises this handler again,
                // and then it parses, so nothing more changes.
                if (IsNumber(tbProgramCount.Text) && !UInt32.TryParse(tbProgramCount.Text, out count))
                {
                    tbProgramCount.Text = System.Convert.ToString(max);
                }
            }
        }

        #region 烧录位的按钮事件
        // 写入烧录位的数据
        private void btnWriteData_Click(object sender, EventArgs e)
        {
            // The slot check runs on the UI thread before the worker starts, so the overwrite
            // question can be shown; the write itself runs on a new thread.
            if(IsHaveDataInImageNumber())
            {
                if(DialogResult.No == Global.ShowQuestion("该烧录位已有数据，是否需要覆盖？"))
                {
                    return ;
                }
            }
            
            LogAppend("写入指定烧录位信息...", Color.Black);
            Thread thr = new Thread(WriteImageData);
            thr.Start();
        }

        /// <summary>
        /// Returns true only when the device answers with a full-length reply that passes its
        /// checksum and bytes 3, 4 and 5 all differ from 0xFF. Any other outcome, including no
        /// device, returns false, so the write goes ahead without asking.
        /// </summary>
        private bool IsHaveDataInImageNumber()
        {
            bool RtComm = false;
            if (!UsbCommunicate.ConnectDevice())
            {
                LogAppend("烧写器设备未连接，请检查！", Color.Red);
            }
            else
            {
                // The selected slot is stored in Global.ConfigurationPara before the read command
                // is built. Called from the UI thread, Invoke runs the lambda at once.
                Global.ConfigurationPara[_mcuType].ImageNumber = (byte)cmbTarImg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbTarImg.SelectedIndex; }));
                CommandReadImageInfo1 command = new CommandReadImageInfo1(_mcuType, TALDARENCommandType.READIMAGEINFO1);
                byte[] outputData = command.GetOutputData();
                byte[] inputData = UsbCommunicate.Communicate(outputData);
                if (null != inputData && CommandBase.MAX_INPUT_DATA_LEN == inputData.Length
                    && command.VerifyCheckSum(ref inputData))
                {
                    if(inputData[3] != 0xFF && inputData[4] != 0xFF && inputData[5] != 0xFF)
                    {
                        RtComm = true;
                    }
                    
                }
            }
            return RtComm;
        }
        // 读取烧录位的数据
        private void btnReadImgInfo_Click(object sender, EventArgs e)
        {
            LogAppend("读取指定烧录位信息...", Color.Black);
            // Each click starts a new foreground thread with no guard, so a second click while one
            // runs starts another exchange.
            Thread thr = new Thread(ReadImageInfo);
            thr.Start();
        }
        // 擦除烧录位的数据
        private void btnErase_Click(object sender, EventArgs e)
        {
            LogAppend("写入指定烧录位信息...", Color.Black);
            Thread thr = new Thread(EraseImageData);
            thr.Start();
        }
        private void btnEraseAll_Click(object sender, EventArgs e)
        {
            LogAppend("擦除所有烧录位信息...", Color.Black);
            Thread thr = new Thread(EraseAllImageData);
            thr.Start();
        }
        #endregion

        private void btnModify_Click(object sender, EventArgs e)
        {
        }

        #region 烧写配置文件
        /// <summary>
        /// Same filter choice as the export, so files saved for one series are offered only on that
        /// series' page.
        /// </summary>
        private void btnLoadCfgFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            switch (_mcuType)
            {
                case McuSeriesType.TALDARENCore:
                    dialog.Filter = "配置文件(*.TaldarenCoreConfig)|*.TaldarenCoreConfig";
                    break;
                case McuSeriesType.MCU51:
                    dialog.Filter = "配置文件(*.51Config)|*.51Config";
                    break;
                case McuSeriesType.ARM:
                    dialog.Filter = "配置文件(*.ARMConfig)|*.ARMConfig";
                    break;
            }
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // LoadConfigurationFile returns true whenever it returns, so the success line is
                // logged unless it throws.
                if (LoadConfigurationFile(dialog.FileName))
                {
                    LogAppend("已成功载入配置文件: " + dialog.FileName, Color.Black);
                }
            }
        }
        #endregion


        // 烧写配置流程开关
        private void cbModifyCfgFlow_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the switch enables the flow controls and sets the EEPROM boxes from the
            // chip: checked and enabled when it has EEPROM, cleared and disabled when not.
            // Unchecking only disables; the EEPROM boxes keep their checked state.
            SetCfgFlowControlsState(cbModifyCfgFlow.Checked);
            if (cbModifyCfgFlow.Checked)
            {
                if (Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
                {
                    ManageEEpromAbility(true);
                }
                else
                {
                    ManageEEpromAbility(false);
                }
            }
        }

        // 加载数据文件，更新相关属性
        public void ProcessFileData()
        {
            // Public refresh for after a data file was loaded: it rebuilds the power list, the
            // list view, the editor and the CRC labels, but, unlike MCU selection, it does not
            // reset any memory data.
            InitOutputPower();
            UpdateConfigDataListView();
            // 通知配置编辑界面， 将其 DataGridView 清空
            if (UpdateConfigEditorView != null)
            {
                UpdateConfigEditorView();
            }

            // 刷新CRC和校验和
            Global.WriterData[_mcuType].UpdateCrcAndChecksum();
            UpdateCRCAndChecksum(Global.WriterData[_mcuType].CodeCRC16,
                              Global.WriterData[_mcuType].ConfigCRC16,
                              Global.WriterData[_mcuType].DataCRC16,
                              Global.WriterData[_mcuType].ConfigChecksum);
        }

        // 更新配置显示区的表项
        public void UpdateConfigDataListView()
        {
            // BeginUpdate and EndUpdate bracket the rebuild so the list is repainted once. A
            // single config entry can yield several rows: one for its selected radio item, one per
            // check item, and one for text data.
            lvConfigDisp.BeginUpdate();
            lvConfigDisp.Items.Clear();
            foreach (CurrentConfigData item in Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable)
            {
                // 单选配置刷新
                if (item.RadioAttrList.Count > 0)
                {
                    ListViewItem lvItem = new ListViewItem();
                    lvItem.Text = item.CfgId;
                    lvItem.SubItems.Add(item.RadioAttrList[item.SelRadioAttrIndex]);
                    lvConfigDisp.Items.Add(lvItem);
                    
                }
                // 多选配置刷新
                foreach (CurrentCheckAttr attr in item.CheckAttrList)
                {
                    ListViewItem lvItem = new ListViewItem();
                    lvItem.Text = string.Format("{0}[{1}]", item.CfgId, attr.Name);
                    lvItem.SubItems.Add(attr.Checked ? "ENABLE":"DISABLE");
                    lvConfigDisp.Items.Add(lvItem);

                }
                // 文本配置刷新
                if (item.TextBoxData.TextBoxDataList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder("0x");
                    // Text data is shown most significant last: the list is walked from its end.
                    // Example: entries 0x34 then 0x12 show as "0x1234".
                    for (int i = item.TextBoxData.TextBoxDataList.Count - 1; i >= 0; i--)
                    {
                        sb.AppendFormat("{0:X2}", item.TextBoxData.TextBoxDataList[i]);
                    }
                    ListViewItem lvItem = new ListViewItem();
                    lvItem.Text = item.CfgId;
                    lvItem.SubItems.Add(sb.ToString());
                    lvConfigDisp.Items.Add(lvItem);
                }
            }
            lvConfigDisp.EndUpdate();
        }

        // 更新CRC和校验和信息
        public void UpdateCRCAndChecksum(ushort codeCRC, ushort configCRC, ushort dataCRC, ushort checkSum)
        {
            // Each label shows its value as four hex digits. Example: a checksum of 0xAB reads
            // "=0x00AB".
            StringBuilder sb = new StringBuilder();
            sb.Clear();
            sb.AppendFormat("{0}=0x{1:X4}", WriterStrings.ConfigCheckSum, checkSum);
            lbChecksum.Text = sb.ToString();
            sb.Clear();
            sb.AppendFormat("{0}=0x{1:X4}", WriterStrings.CodeCRC, codeCRC);
            lbCodeCRC.Text = sb.ToString();
            sb.Clear();
            sb.AppendFormat("{0}=0x{1:X4}", WriterStrings.ConfigCRC, configCRC);
            lbConfigCRC.Text = sb.ToString();
            sb.Clear();
            sb.AppendFormat("{0}=0x{1:X4}", WriterStrings.DataCRC, dataCRC);
            lbDataCRC.Text = sb.ToString();
        }


        // 显示日志
        public void LogAppend(string text, Color color)
        {
            // Empty text is ignored, so callers may pass a possibly empty log buffer.
            if (string.IsNullOrEmpty(text))
            {
                return ;
            }
            StringBuilder log = new StringBuilder();
            log.AppendFormat("{0}: {1}\n", System.DateTime.Now.ToString(), text);
            // Worker threads reach here through Invoke, which blocks them until the UI thread has
            // appended; the re-entered call builds its own timestamp, and the one built above is
            // dropped.
            if (rtbLog.InvokeRequired)
            {
                LogAppendDelegate log_append = new LogAppendDelegate(LogAppend);
                rtbLog.Invoke(log_append, text, color);
            }
            else
            {
                // Setting SelectionColor before AppendText makes the colour apply to the appended
                // line only.
                rtbLog.SelectionColor = color;
                rtbLog.AppendText(log.ToString());               
            }
        }
        
        // 更新配置
        public void UpdateConfigurationParam()
        {
            // Runs on the worker thread, so every control is read through Invoke. The byte layout
            // matches UpdateWriterOption: with erase, write ROM and verify ROM checked and EEPROM
            // off, WriteOption0 is 1 + 4 + 8 = 0x0D; bit 1 is always 0.
            int ret;
            int temp = 0 ;
            try
            {
                Global.ConfigurationPara[_mcuType].ImageNumber = (byte)cmbTarImg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbTarImg.SelectedIndex; }));
                Global.ConfigurationPara[_mcuType].ImageAnnotation = (string)tbAnnotation.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbAnnotation.Text; }));
                string text = (string)tbProgramCount.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbProgramCount.Text; }));
                // An empty count text throws FormatException here; WriteImageData catches it, logs
                // it and writes nothing.
                Global.ConfigurationPara[_mcuType].ProgramCount = System.Convert.ToUInt32(text);
                ret = 0;
                temp = (bool)cbErase.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbErase.Checked; })) ? 1 : 0;
                ret |= temp;
                temp = (bool)cbWriteRom.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteRom.Checked; })) ? 1 : 0;
                ret |= temp << 2;
                temp = (bool)cbVerifyRom.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbVerifyRom.Checked; })) ? 1 : 0;
                ret |= temp << 3;
                temp = (bool)cbEraseEE.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbEraseEE.Checked; })) ? 1 : 0;
                ret |= temp << 4;
                temp = (bool)cbWriteEE.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteEE.Checked; })) ? 1 : 0;
                ret |= temp << 5;
                temp = (bool)cbVerifyEE.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbVerifyEE.Checked; })) ? 1 : 0;
                ret |= temp << 6;
                Global.ConfigurationPara[_mcuType].WriteOption0 = (byte)ret;

                // WriteOption1 uses bits 0 to 4. With the designer defaults (write, verify and
                // erase config checked, rolling codes off) it is 4 + 8 + 16 = 0x1C.
                ret = 0;
                temp = (bool)cbWriteRC.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteRC.Checked; })) ? 1 : 0;
                ret |= temp;
                temp = (bool)cbVerifyRC.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbVerifyRC.Checked; })) ? 1 : 0;
                ret |= temp << 1;
                temp = (bool)cbWriteCfg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteCfg.Checked; })) ? 1 : 0;
                ret |= temp << 2;
                temp = (bool)cbVerifyCfg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbVerifyCfg.Checked; })) ? 1 : 0;
                ret |= temp << 3;
                temp = (bool)cbEraseCfg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbEraseCfg.Checked; })) ? 1 : 0;
                ret |= temp << 4;
                Global.ConfigurationPara[_mcuType].WriteOption1 = (byte)ret;

                ret = 0;
                // WriteOption2 layout: bits 0-1 are the write method, bits 3-5 are the power index
                // and bits 6-7 are the tail operation. The power is the item's index in Global.POWER,
                // as in UpdateWriterOption (the list is filtered by VDDType).
                ret = (byte)cmbOutPower.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)Global.GetSelectedIndex(Global.POWER, cmbOutPower.SelectedItem as string); }));
                ret <<= 3;
                temp = (bool)cbWriteMethod2.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteMethod2.Checked; })) ? 1 : 0;
                // Method 2 leaves bits 0 and 1 at zero; otherwise method 0 sets bit 1 and method 1
                // sets bit 0.
                if (0 == temp)
                {
                    temp = (bool)cbWriteMethod0.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteMethod0.Checked; })) ? 1 : 0;
                    ret |= temp << 1;
                    temp = (bool)cbWriteMethod1.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbWriteMethod1.Checked; })) ? 1 : 0;
                    ret |= temp;
                }
                // The combo holds a prefix of Global.END_OPERATION, so its index equals the array
                // index used by UpdateWriterOption. Adding instead of OR is the same here, since
                // bits 6 and 7 are still clear. Example: power index 2, methods 0 and 1, tail 1
                // give 0x10 + 0x02 + 0x01 + 0x40 = 0x53.
                temp = (byte)cmbTailOpt.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbTailOpt.SelectedIndex; }));
                temp <<= 6;
                ret += temp;
                Global.ConfigurationPara[_mcuType].WriteOption2 = (byte)ret;
                // The fourth option byte is always sent as zero.
                Global.ConfigurationPara[_mcuType].WriteOption3 = 0;

                // Address and value strings go to SetData as typed, in their spaced hex form. The
                // step text must convert to a byte, or the conversion throws and the write is not
                // started.
                bool isactive1 = (bool)cbRoll1.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbRoll1.Checked; }));
                string addr1 = (string)tbStartAddr_1.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbStartAddr_1.Text; }));
                string data1 = (string)tbStartValue_1.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbStartValue_1.Text; }));
                byte step1 = System.Convert.ToByte(tbStep_1.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbStep_1.Text; })));
                byte pos1 = System.Convert.ToByte(cmbRC1Pos.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbRC1Pos.SelectedIndex; })));
                Global.ConfigurationPara[_mcuType].Rcode1Datas.SetData(addr1, data1, step1, pos1, isactive1);

                bool isactive2 = (bool)cbRoll2.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return cbRoll2.Checked; }));
                addr1 = (string)tbStartAddr_2.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbStartAddr_2.Text; }));
                data1 = (string)tbStartValue_2.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbStartValue_2.Text; }));
                step1 = System.Convert.ToByte(tbStep_2.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return tbStep_2.Text; })));
                pos1 = System.Convert.ToByte(cmbRC2Pos.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbRC2Pos.SelectedIndex; })));
                Global.ConfigurationPara[_mcuType].Rcode2Datas.SetData(addr1, data1, step1, pos1, isactive2);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region 文件读写操作

        // 文件读
        private static byte[] ReadFile(string filePath)
        {
            // Reads the whole file into an array sized to its length; the file must exist, since
            // FileMode.Open throws otherwise.
            byte[] fileBuffer;
            FileStream fs = new FileStream(filePath, FileMode.Open);
            BinaryReader reader = new BinaryReader(fs);
            fileBuffer = new byte[fs.Length];
            reader.Read(fileBuffer, 0, (int)fs.Length);
            reader.Close();
            fs.Close();
            return fileBuffer;
        }
        #endregion

        #region 烧写器操作
        // 读取烧写器固件版本信息
        public static string ReadWriterVersionInfo()
        {
            // Static, so it can be called without a form; it returns null when no device connects
            // or the reply does not parse.
            if (!UsbCommunicate.ConnectDevice())
            {
                return null;
            }
            CommandReadVersionInfo command = new CommandReadVersionInfo();
            byte[] outputData = command.GetOutputData();
            byte[] inputData = UsbCommunicate.Communicate(outputData);
            if (command.ParseInputData(null, inputData, null))
            {
                StringBuilder sb = new StringBuilder();
                StringBuilder sbReadVer = new StringBuilder();
                StringBuilder sbFileVer = new StringBuilder();
                // Reply bytes up to index 29 are read, so at least 30 are needed; a shorter reply
                // returns an empty string.
                if (inputData[0] >= 30)
                {
                    sb.Append("ID: ");
                    // The ID is little-endian in bytes 14 to 17, and all ones is shown as 0.
                    // Example: bytes 0x39, 0x30, 0, 0 give 0x3039, printed as "00012345".
                    long id = ((long)inputData[17] << 24) + (inputData[16] << 16) + (inputData[15] << 8) + inputData[14];
                    if (0xFFFFFFFF == id)
                    {
                        id = 0;
                    }
                    sb.AppendFormat("{0:D8}", id);
                    sb.Append(", Version: ");
                    if (Global.IsValidVersionInfo(26, 4, inputData))
                    {
                        int ymd = (inputData[27] << 8) + inputData[26];
                        // Byte 29 is the major and byte 28 the two-digit minor number. The 16-bit
                        // value from bytes 26 and 27 is split into value/372, (value/31)%12+1 and
                        // value%31, each two digits. Example: 400 gives 01, 01 and 28.
                        sb.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", inputData[29], inputData[28], (ymd / (31 * 12)), (ymd / 31 % 12) + 1, (ymd % 31));
                        sbReadVer.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", inputData[29], inputData[28], (ymd / (31 * 12)), (ymd / 31 % 12) + 1, (ymd % 31));

                        byte[] fileBuffer = ReadFile(_progDdataFile);
                        // The length test ensures bytes 0x4008 to 0x400B exist; those four bytes
                        // are laid out like reply bytes 26 to 29 and formatted the same way.
                        if (fileBuffer.Length > 0x400C)
                        {
                            ymd = (fileBuffer[0x4009] << 8) + fileBuffer[0x4008];
                            sbFileVer.AppendFormat("V{0}.{1:D2}-{2:D2}{3:D2}{4:D2}", fileBuffer[0x400B], fileBuffer[0x400A], (ymd / (31 * 12)), (ymd / 31 % 12) + 1, (ymd % 31));

                            string title = "烧写器固件和软件固件版本不一致";
                            string readVerText = "烧写器固件版本：";
                            string fileVerText = "软件固件版本：";
                            // The first differing byte shows one message with both versions and
                            // stops, so the message appears at most once per call.
                            for (int i = 0; i < 4; i++)
                            {
                                if (fileBuffer[0x4008 + i] != inputData[26 + i])
                                {
                                    Global.ShowMessage(title + "\r\n" + readVerText + sbReadVer + "\r\n" + fileVerText + sbFileVer);
                                    break;
                                }
                            }

                        }
                    }
                    else
                    {
                        // When IsValidVersionInfo rejects the four version bytes, "null" is
                        // written as text in place of the version and the program file is not
                        // read.
                        sb.Append("null");
                    }
                }
                return sb.ToString();
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 私有方法

        // 滚码控件使能管理
        private void ManageRollingCodeAbility(byte rcType, bool isEnable)
        {
            // The position combo can only be enabled when the chip has EEPROM; without EEPROM the
            // code always stays in ROM.
            if (1 == rcType)
            {
                cmbBytes_1.Enabled = isEnable;
                tbStartAddr_1.Enabled = isEnable;
                tbStartValue_1.Enabled = isEnable;
                tbStartValue_1_1.Enabled = isEnable;
                tbStep_1.Enabled = isEnable;
                if (Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
                {
                    cmbRC1Pos.Enabled = isEnable;
                }
                else
                {
                    cmbRC1Pos.Enabled = false;
                }
            }
            else if (2 == rcType)
            {
                cmbBytes_2.Enabled = isEnable;
                tbStartAddr_2.Enabled = isEnable;
                tbStartValue_2.Enabled = isEnable;
                tbStartValue_2_1.Enabled = isEnable;
                tbStep_2.Enabled = isEnable;
                if (Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
                {
                    cmbRC2Pos.Enabled = isEnable;
                }
                else
                {
                    cmbRC2Pos.Enabled = false;
                }
            }
        }

        // 数据区操作使能管理
        private void ManageEEpromAbility(bool isEnable)
        {
            // Setting the checks raises cbWriterOption_CheckedChanged for each box that changes,
            // so the option bytes follow. The boxes stay disabled unless the flow switch is on.
            cbEraseEE.Checked = isEnable;
            cbWriteEE.Checked = isEnable;
            cbVerifyEE.Checked = isEnable;
            if (isEnable)
            {
                cbEraseEE.Enabled = cbModifyCfgFlow.Checked;
                cbWriteEE.Enabled = cbModifyCfgFlow.Checked;
                cbVerifyEE.Enabled = cbModifyCfgFlow.Checked;
            }
            else
            {
                cbEraseEE.Enabled = false;
                cbWriteEE.Enabled = false;
                cbVerifyEE.Enabled = false;                
            }
            // With the flow switch on, active codes may pick their position. With it off, active
            // codes are forced to position 0 (ROM) and locked.
            if (cbModifyCfgFlow.Checked)
            {
                if (cbRoll1.Checked)
                {
                    cmbRC1Pos.Enabled = true;
                }
                if (cbRoll2.Checked)
                {
                    cmbRC2Pos.Enabled = true;
                }
            }
            else
            {
                if (cbRoll1.Checked)
                {
                    cmbRC1Pos.SelectedIndex = 0;
                    cmbRC1Pos.Enabled = false;
                }
                if (cbRoll2.Checked)
                {
                    cmbRC2Pos.SelectedIndex = 0;
                    cmbRC2Pos.Enabled = false;
                }
            }
            
        }
        // 配置区管理
        private void ManageConfigDataAbility(bool isEnable)
        {
            // Same pattern as the EEPROM boxes: the checks follow isEnable, and the boxes are
            // usable only when isEnable is true and the flow switch is on.
            cbEraseCfg.Checked = isEnable;
            cbWriteCfg.Checked = isEnable;
            cbVerifyCfg.Checked = isEnable;
            if (!isEnable)
            {
                cbEraseCfg.Enabled = false;
                cbWriteCfg.Enabled = false;
                cbVerifyCfg.Enabled = false;
            }
            else
            {
                cbEraseCfg.Enabled = cbModifyCfgFlow.Checked;
                cbWriteCfg.Enabled = cbModifyCfgFlow.Checked;
                cbVerifyCfg.Enabled = cbModifyCfgFlow.Checked;
            }
        }

        // 设置滚码地址文本框默认显示文本
        private void SetRCodeDefaultAddrText(ComboBox cmb)
        {
            // One six-digit hex address per byte: code 1 starts at 0 and code 2 at 4, so the
            // defaults never overlap at up to four bytes. Example: index 1 gives "000000 000001"
            // and "000004 000005".
            StringBuilder sb = new StringBuilder();
            if ("cmbBytes_1" == cmb.Name)
            {
                int temp = 0;
                for (int i = 0; i <= cmb.SelectedIndex; i++)
                {
                    sb.Append(string.Format(" {0:X6}", temp++));
                }
                rc1DefaultAddrText = sb.ToString().Trim();
            }
            else if ("cmbBytes_2" == cmb.Name)
            {
                int temp = 4;
                for (int i = 0; i <= cmb.SelectedIndex; i++)
                {
                    sb.Append(string.Format(" {0:X6}", temp++));
                }
                rc2DefaultAddrText = sb.ToString().Trim();
            }
        }
        // 设置滚码数据文本框默认显示文本
        private void SetRCodeDefaultDataText(ComboBox cmb)
        {
            // One "00" per byte. Example: index 2 gives "00 00 00".
            StringBuilder sb = new StringBuilder("00");
            for (int i = 0; i < cmb.SelectedIndex; i++)
            {
                sb.Append(" 00");
            }
            if ("cmbBytes_1" == cmb.Name)
            {
                rc1DefaultValueText = sb.ToString();
            }
            else if ("cmbBytes_2" == cmb.Name)
            {
                rc2DefaultValueText = sb.ToString();
            }
        }
        // 设置滚码文本框显示值
        private void SetRCodeDefaultTextBox(TextBox tb, string text)
        {
            // Gray marks the text as a placeholder; tbStartAddr_Leave and tbStartValue_Leave use
            // the same colour when they restore it.
            tb.Text = text;
            tb.ForeColor = Color.Gray;
        }

        // 设置监视列表显示区的属性
        private void InitConfigListView()
        {
            // Widths are taken from the list's width at Load, split in half for the two columns;
            // they do not follow later resizing.
            lvConfigDisp.View = View.Details;
            lvConfigDisp.GridLines = true;
            lvConfigDisp.Columns.Add("Config", lvConfigDisp.Width / 2, HorizontalAlignment.Center);
            lvConfigDisp.Columns.Add("Value", lvConfigDisp.Width - lvConfigDisp.Columns[0].Width, HorizontalAlignment.Center);
        }



        // 设置结束操作的列表项
        private void InitTailOperations()
        {
            // Starts with the full list; a later power choice may trim it through
            // ChangecmbTailOpt.
            cmbTailOpt.Items.Clear();
            cmbTailOpt.Items.AddRange(Global.END_OPERATION);
            cmbTailOpt.SelectedIndex = 0;
        }

        // 设置烧录位控件列表项
        private void InitImageNumbers()
        {
            cmbTarImg.Items.Clear();
            // Slot labels are "0" to "49", so SelectedIndex is the slot number stored in
            // ImageNumber.
            for (int i = 0; i < MAX_IMAGE_NUMBER; ++i)
            {
                cmbTarImg.Items.Add(System.Convert.ToString(i));
            }
            cmbTarImg.SelectedIndex = 0;
        }

        // 设置输出电压的选择项
        private void InitOutputPower()
        {
            cmbOutPower.Items.Clear();
            // VDDType is a bit mask: bit i adds Global.POWER[i], for at most eight entries.
            // Example: 0x05 lists POWER[0] and POWER[2], so combo index 1 means POWER[2]; that is
            // why the option code looks the string up in Global.POWER rather than using
            // SelectedIndex.
            for (int i = 0; (i < Global.POWER.Length) && (i < 8); ++i)
            {
                if ((Global.WriterData[_mcuType].McuInfo.VDDType & (0x01 << i)) > 0)
                {
                    cmbOutPower.Items.Add(Global.POWER[i]);
                }
            }
            // Selecting index 0 after Clear fires cmbWriterPower_SelectedIndexChanged, which also
            // resizes the tail list. With no bits set the combo stays empty and no power bits are
            // set.
            if (cmbOutPower.Items.Count > 0)
            {
                cmbOutPower.SelectedIndex = 0;
            }
        }

        // 获取父TabControl
        private void GetParentTabControl()
        {
            // Only a TabPage-in-TabControl parent is accepted; any other host leaves _parentTabc
            // null.
            if (Parent is TabPage)
            {
                TabPage tp = Parent as TabPage;
                if (tp.Parent is TabControl)
                {
                    _parentTabc = tp.Parent as TabControl;
                }
            }
        }

        // 跳转到配置编辑页
        private void JumpToConfigEditorPage()
        {
            // Nothing happens when the form is not hosted in a tab control.
            if (_parentTabc != null)
            {
                // 自更新区/DATA页被隐藏(SetTabPageState)时配置编辑页前移，它总在最后的在线编程页之前
                _parentTabc.SelectedIndex = Math.Min(FrmMain.CONFIG_EDITOR_TABPAGE_INDEX, _parentTabc.TabCount - 2);
            }
        }

        private void OnLoadAllDataFile(string fileName, IFileDataProcessor dataProcessor)
        {
            // Without a subscriber the chosen file is not loaded at all.
            if (LoadAllDataFile != null)
            {
                LoadAllDataFile(fileName, dataProcessor);
            }
        }
        /// <summary>
        /// 获取当前控件配置信息的方法
        /// </summary>
        private void GetControlConfiguration(StringBuilder cfg, Control.ControlCollection controls)
        {
            // Recurses only into group boxes, tab controls and tab pages; labels, buttons, the
            // list view and the rich-text log produce no records. A combo with no selection writes
            // an empty value.
            foreach (Control ctrl in controls)
            {
                if (ctrl is GroupBox)
                {
                    GetControlConfiguration(cfg, (ctrl as GroupBox).Controls);
                }
                else if (ctrl is TabControl)
                {
                    GetControlConfiguration(cfg, (ctrl as TabControl).Controls);
                }
                else if (ctrl is TabPage)
                {
                    GetControlConfiguration(cfg, (ctrl as TabPage).Controls);
                }
                else if (ctrl is CheckBox)
                {
                    cfg.AppendFormat("CheckBox@{0}={1},", (ctrl as CheckBox).Name, (ctrl as CheckBox).Checked ? 1 : 0);
                }
                else if (ctrl is ComboBox)
                {
                    cfg.AppendFormat("ComboBox@{0}={1},", (ctrl as ComboBox).Name, (ctrl as ComboBox).SelectedItem);
                }
                else if (ctrl is TextBox)
                {
                    cfg.AppendFormat("TextBox@{0}={1},", (ctrl as TextBox).Name, (ctrl as TextBox).Text);
                }
            }
        }

        private void OnExportConfigToFile(string fileName)
        {
            if (ExportConfigToFile != null)
            {
                ExportConfigToFile(fileName);
            }
        }

        private void OnUpdateRomData()
        {
            // Without a listener the state flag is set instead, so the pending refresh is recorded
            // on the shared data.
            if (UpdateHexData != null)
            {
                UpdateHexData(DataType.Rom);
            }
            else
            {
                Global.WriterData[_mcuType].InitRomState = true;
            }
        }

        private void OnUpdateBootRomData()
        {
            if (UpdateHexData != null)
            {
                UpdateHexData(DataType.BootRom);
            }
            else
            {
                Global.WriterData[_mcuType].InitBootromState = true;
            }
        }

        private void OnUpdateEepromData()
        {
            if (UpdateHexData != null)
            {
                UpdateHexData(DataType.Eeprom);
            }
            else
            {
                Global.WriterData[_mcuType].InitEepromState = true;
            }
        }
        /// <summary>
        /// Reads records in a loop until the end of the stream: a type up to '@' and a name up to
        /// '=', then a value whose form depends on the type. Binary blocks are length-prefixed;
        /// other records end at ','. These byte values are the same characters the export writes.
        /// </summary>
        private bool LoadConfigurationFile(string fileName)
        {
            Stream stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            List<byte> byteList = null;
            while (stream.Position != stream.Length)
            {
                byteList = ReadBytes(stream, 0x40);
                string contentType = System.Text.Encoding.GetEncoding("UTF-8").GetString(byteList.ToArray());
                byteList = ReadBytes(stream, 0x3D);
                string name = System.Text.Encoding.GetEncoding("UTF-8").GetString(byteList.ToArray());
                if (contentType == Global.HEADERINFO_TYPENAME)
                {
                    byteList = ReadBytes(stream, 0x2C);
                    string value = System.Text.Encoding.GetEncoding("UTF-8").GetString(byteList.ToArray());
                    // A version mismatch is only logged; loading continues.
                    if (name == "fileversion" && value != Global.ConfigurationFileVersion)
                    {
                        LogAppend("配置文件版本与当前软件文件版本不一致，请确认！", Color.Red);
                    }
                }
                else if (contentType == Global.Flash_HEX_EDITOR_TYPENAME)
                {
                    // Memory and grid blocks are binary and may contain any byte, so they are read
                    // by length rather than up to a delimiter.
                    byteList = ReadBytes(stream);
                    Global.WriterData[_mcuType].SetRomDatas(byteList);
                }
                else if (contentType == Global.EEPROM_HEX_EDITOR_TYPENAME)
                {
                    byteList = ReadBytes(stream);
                    Global.WriterData[_mcuType].SetEEDatas(byteList);
                }
                else if (contentType == Global.BOOTROM_HEX_EDITOR_TYPENAME)
                {
                    byteList = ReadBytes(stream);
                    Global.WriterData[_mcuType].SetBootRomDatas(byteList);
                }
                else if (contentType == Global.DATAGRIDVIEW_TYPENAME)
                {
                    byteList = ReadBytes(stream);
                    Global.WriterData[_mcuType].SetConfigDatas(byteList, 0);
                }
                else
                {
                    byteList = ReadBytes(stream, 0x2C);
                    string value = System.Text.Encoding.GetEncoding("UTF-8").GetString(byteList.ToArray());

                    // Any other type is treated as a control record and looked up by name in the
                    // whole control tree; the name must exist on this form, because [0] is taken
                    // without a check.
                    Control ctrl = Controls.Find(name, true)[0];
                    if (ctrl is CheckBox)
                    {
                        (ctrl as CheckBox).Checked = (value == "1" ? true : false);
                    }
                    else if (ctrl is ComboBox)
                    {
                        ComboBox cb = (ComboBox)ctrl;
                        bool isContains = false;
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            // Values match items by their text; a selection change raises the
                            // combo's handlers in file order, the same order the export wrote.
                            if (value == cb.Items[i].ToString())
                            {
                                if (i >= cb.Items.Count)
                                {
                                    break;
                                }
                                cb.SelectedIndex = i;
                                isContains = true;
                                break;
                            }
                        }
                        // Only combos with a Tag report a mismatch; for the others an unknown
                        // value is skipped silently.
                        if (!isContains && cb.Tag != null)
                        {
                            LogAppend(string.Format("配置文件中{0}选项与芯片配置不匹配！", cb.Tag as string), Color.Red);
                        }
                    }
                    else if (ctrl is TextBox)
                    {
                        (ctrl as TextBox).Text = value;
                    }
                }
            }
            // Refreshed after the loop because the data and selections may all have changed while
            // reading.
            UpdateConfigDataListView();
            // 刷新CRC和校验和（数据已换成文件中的）
            Global.WriterData[_mcuType].UpdateCrcAndChecksum();
            UpdateCRCAndChecksum(Global.WriterData[_mcuType].CodeCRC16, Global.WriterData[_mcuType].ConfigCRC16,
                              Global.WriterData[_mcuType].DataCRC16, Global.WriterData[_mcuType].ConfigChecksum);
            stream.Close();
            return true;
        }
        /// <summary>
        /// The delimiter itself is consumed but not returned, so the next read starts after it.
        /// </summary>
        private List<byte> ReadBytes(Stream stream, byte delimiter)
        {
            int current;
            List<byte> byteList = new List<byte>();
            // ReadByte returns -1 at end of stream, which also ends the value: a file missing its
            // last delimiter gives the bytes up to its end.
            current = stream.ReadByte();
            while (current != delimiter && current != -1)
            {
                byteList.Add((byte)current);
                current = stream.ReadByte();
            }
            return byteList;
        }
        private List<byte> ReadBytes(Stream stream)
        {
            List<byte> byteList = new List<byte>();
            long byteLen = 0;
            // The length is little-endian over CONFIGURATION_DATA_LENGTH_BYTES bytes. Example:
            // with four bytes 0x10, 0x02, 0, 0 the block is 0x0210 = 528 bytes long.
            for (int i = 0; i < Global.CONFIGURATION_DATA_LENGTH_BYTES; i++)
            {
                byteLen += stream.ReadByte() << (i * 8);
            }
            for (long i = 0; i < byteLen; i++)
            {
                byteList.Add((byte)stream.ReadByte());
            }
            return byteList;
        }

        // 写入烧录位内容
        private void WriteImageData()
        {
            // Progress ranges add up to 4+4+4+4+30+15+15+20+4 = 100. The first failing command
            // stops the sequence; ExecuteCommand has already logged it and reset the bar.
            int progBarValue = 0;
            StringBuilder log = new StringBuilder();
            DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
            // Options are reread from the controls before any command is built, since the commands
            // read Global.ConfigurationPara. A value that does not convert (an empty count) is
            // logged in red and nothing is written; thrown on this thread it would end the program.
            try
            {
                UpdateConfigurationParam();
            }
            catch (Exception ex)
            {
                LogAppend(ex.Message, Color.Red);
                return;
            }
            // 擦除烧录位命令
            if (!ExecuteCommand(TALDARENCommandType.EMPTYIMAGE, log, 4, ref progBarValue))
            {
                return;
            }
            // 写Rom命令
            if (!ExecuteCommand(TALDARENCommandType.WRITEROM, log, 4, ref progBarValue))
            {
                return;
            }
            // 写EEprom命令
            if (!ExecuteCommand(TALDARENCommandType.WRITEEEPROM, log, 4, ref progBarValue))
            {
                return;
            }
            // 写配置区命令
            if (!ExecuteCommand(TALDARENCommandType.WRITECONFIG, log, 4, ref progBarValue))
            {
                return;
            }
            // 写滚码命令0
            if (!ExecuteCommand(TALDARENCommandType.WRITEROLLINGCODE, log, 30, ref progBarValue))
            {
                return;
            }
            // 写滚码命令1
            if (!ExecuteCommand(TALDARENCommandType.WRITEROLLINGCODE1, log, 15, ref progBarValue))
            {
                return;
            }
            // 写滚码命令2
            if (!ExecuteCommand(TALDARENCommandType.WRITEROLLINGCODE2, log, 15, ref progBarValue))
            {
                return;
            }
            // 写烧录位命令
            if (!ExecuteCommand(TALDARENCommandType.WRITEIMAGEINFO, log, 20, ref progBarValue))
            {
                return;
            }
            // 下载结束命令
            if (!ExecuteCommand(TALDARENCommandType.DOWNLOAD_STOP, log, 4, ref progBarValue))
            {
                return;
            }
            DelegateSet.DelegateCollection.OnUpdateProgressBar(100);
            LogAppend("写入指定烧录位信息完毕", Color.Black);
        }

        // 读取烧录位内容
        private void ReadImageInfo()
        {
            // Two read commands of 50 each fill the bar to 100; the text both collect in log is
            // printed once at the end.
            int progBarValue = 0;
            StringBuilder log = new StringBuilder();
            DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
            Global.ConfigurationPara[_mcuType].ImageNumber = (byte)cmbTarImg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbTarImg.SelectedIndex; }));
            // 读烧录位命令0
            if (!ExecuteCommand(TALDARENCommandType.READIMAGEINFO1, log, MAX_IMAGE_NUMBER, ref progBarValue))
            {
                return;
            }

            // 读烧录位命令1
            if (!ExecuteCommand(TALDARENCommandType.READIMAGEINFO11, log, MAX_IMAGE_NUMBER, ref progBarValue))
            {
                return;
            }
            
            DelegateSet.DelegateCollection.OnUpdateProgressBar(100);
            LogAppend(log.ToString(), Color.Black);
            LogAppend("读取指定烧录位信息完毕", Color.Black);
        }

        // 执行相关命令
        private bool ExecuteCommand(TALDARENCommandType cmdType, StringBuilder log, int progBarRange, ref int progBarValue)
        {
            // Connects again before every command, so a device unplugged between steps stops the
            // sequence here with the bar reset.
            if (!UsbCommunicate.ConnectDevice())
            {
                LogAppend("烧写器设备未连接，请检查！", Color.Red);
                DelegateSet.DelegateCollection.OnUpdateProgressBar(0);
                return false;
            }
            // step is how far the bar moves per exchange; finalValue caps the bar at the end of
            // this command's range.
            int step = 1;
            int finalValue = progBarRange + progBarValue;
            CommandBase commandbase = CommandFactory.CreatCommand(cmdType, _mcuType, null);
            if (commandbase is CommandWriteData)
            {
                CommandWriteData command = (CommandWriteData)commandbase;
                // Data sent in chunks shares the range evenly. Example: if DatasLen /
                // MAX_SEND_DATA_LEN is 10 and the range is 30, each chunk adds 3. When there are
                // at least as many chunks as range points, step stays 1 and the cap stops
                // overflow.
                if (command.DatasLen >= CommandBase.MAX_SEND_DATA_LEN)
                {
                    int count = command.DatasLen / CommandBase.MAX_SEND_DATA_LEN;
                    if ((count > 0) && (count < progBarRange))
                    {
                        step = progBarRange / count;
                    }
                }
                int index = 0;
                // GetOutputData advances index by what it packed, and the loop ends once the whole
                // buffer has gone out; with DatasLen 0 nothing is sent and the bar does not move.
                while (command.DatasLen > index)
                {
                    byte[] outputData = command.GetOutputData(ref index);
                    byte[] inputData = UsbCommunicate.Communicate(outputData);
                    if (!commandbase.ParseInputData(null, inputData, log))
                    {
                        LogAppend(log.ToString(), Color.Black);
                        LogAppend(string.Format("执行失败，命令类型：0x{0:X2}", (byte)cmdType), Color.Red);
                        DelegateSet.DelegateCollection.OnUpdateProgressBar(0);
                        return false;
                    }
                    progBarValue = progBarValue + step;
                    progBarValue = (progBarValue > finalValue) ? finalValue : progBarValue;
                    DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
                }
            }
            else if (commandbase is CommandEraseData && cmdType == TALDARENCommandType.EMPTYALLIMAGE)
            {
                CommandEraseData command = (CommandEraseData)commandbase;
                if (MAX_IMAGE_NUMBER <= progBarRange)
                {
                    step = progBarRange / MAX_IMAGE_NUMBER;
                }
                byte i = 0;
                while (i < MAX_IMAGE_NUMBER)
                {
                    byte[] outputData = command.GetOutputData(ref i);
                    byte[] inputData = UsbCommunicate.Communicate(outputData);
                    if (!commandbase.ParseInputData(null, inputData, log))
                    {
                        LogAppend(log.ToString(), Color.Black);
                        LogAppend(string.Format("执行失败，命令类型：0x{0:X2}", (byte)cmdType), Color.Red);
                        DelegateSet.DelegateCollection.OnUpdateProgressBar(0);
                        return false;
                    }
                    progBarValue = progBarValue + step;
                    progBarValue = (progBarValue > finalValue) ? finalValue : progBarValue;
                    DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
                }
            }
            else
            {
                // Every other command is a single exchange, so the bar jumps straight to the end
                // of its range.
                byte[] outputData = commandbase.GetOutputData();
                byte[] inputData = UsbCommunicate.Communicate(outputData);
                if (!commandbase.ParseInputData(null, inputData, log))
                {
                    LogAppend(log.ToString(), Color.Black);
                    LogAppend(string.Format("执行失败，命令类型：0x{0:X2}", (byte)cmdType), Color.Red);
                    DelegateSet.DelegateCollection.OnUpdateProgressBar(0);
                    return false;
                }
                progBarValue = finalValue;
                DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
            }
            return true;
        }
        #endregion

        #region 窗口初始化
        // 调整下拉框宽度
        private void AdjustComboBoxDropDownListWidth(ComboBox cmb)
        {
            // Widens the combo to its widest item, plus a scrollbar width when the list must
            // scroll; it never narrows. The drop-down then gets the same width.
            Graphics graphics = null;
            try
            {
                int vertScrollBarWidth =
                    (cmb.Items.Count > cmb.MaxDropDownItems)
                    ? SystemInformation.VerticalScrollBarWidth : 0;
                graphics = cmb.CreateGraphics();
                int itemWidth;
                for (int i = 0; i < cmb.Items.Count; i++)
                {
                    itemWidth = (int)graphics.MeasureString(cmb.Items[i].ToString(), cmb.Font).Width
                        + vertScrollBarWidth;
                    if (itemWidth > cmb.Width)
                    {
                        cmb.Width = itemWidth;
                    }
                }
                cmb.DropDownWidth = cmb.Width;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (graphics != null)
                {
                    graphics.Dispose();
                }
            }
        }
        // 初始化Rom区数据
        private void InitialRomData()
        {
            // Data is reset before the event, so listeners see the default image.
            Global.WriterData[_mcuType].SetDefaultRomDatas();
            OnUpdateRomData();
        }
        // 初始化BootRom区数据
        private void InitialBootRomData()
        {
            // 初始化BootRom区相关
            Global.WriterData[_mcuType].SetDefaultBootRomDatas();
            OnUpdateBootRomData();
            if (SetTabPageState != null)
            {
                SetTabPageState(Global.WriterData[_mcuType].McuInfo.BootRomSize, DataType.BootRom);
            }
        }
        // 初始化数据区数据
        private void InitialEepromData()
        {
            // 初始化数据区相关
            if (Global.WriterData[_mcuType].McuInfo.EepromSize > 0)
            {
                ManageEEpromAbility(true);
                if(null != XMLDataProcessor.GetInstance().GetConfigParamInfo(Global.WriterData[_mcuType].McuInfo.McuConfigSeries))
                {
                    Global.WriterData[_mcuType].SetDefaultEeDatas();
                    OnUpdateEepromData();
                }
            }
            else
            {
                ManageEEpromAbility(false);
                Global.WriterData[_mcuType].ClearEeDatas();
                OnUpdateEepromData();
            }
            if (SetTabPageState != null)
            {
                SetTabPageState(Global.WriterData[_mcuType].McuInfo.EepromSize, DataType.Eeprom);
            }
        }
        // 初始化Rom区、BootRom区和 数据区数据
        private void InitData()
        {
            // Config data comes first because the first entry with ValidBootArea shrinks RomSize
            // by RomDifSize and sets BootRomSize, and the ROM and boot ROM defaults below are
            // built from those sizes.
            Global.WriterData[_mcuType].SetConfigDatas(cmbMcu.Text);
            if (Global.WriterData[_mcuType].CfgDataProcessor.ConfigDatas.Count > 0)
            {
                ManageConfigDataAbility(true);
            }
            else
            {
                ManageConfigDataAbility(false);
            }
            foreach (CurrentConfigData curCfgData in Global.WriterData[_mcuType].CfgDataProcessor.CurrCfgDataTable)
            {
                if (curCfgData.ValidBootArea)
                {
                    Global.WriterData[_mcuType].McuInfo.RomSize -= curCfgData.RomDifSize;
                    Global.WriterData[_mcuType].McuInfo.BootRomSize = curCfgData.BootRomSize;
                    break;
                }
            }
            // 初始化 Rom 区
            InitialRomData();
            // 初始化 BootRom 区
            InitialBootRomData();
            // 初始化 数据区
            InitialEepromData();
        }
        // 更新烧写选项
        private void UpdateWriterOption()
        {
            // Same bit layout as UpdateConfigurationParam, read directly from the controls on the
            // UI thread; the label shows the four option bytes. Example: defaults with power index
            // 0, tail 0 and methods 0 and 1 show 0x0D, 0x1C, 0x03, 0x00 as "0x0D1C0300".
            int value = 0;
            int flag = (cbErase.Checked) ? 1 : 0;
            value |= flag;
            flag = (cbWriteRom.Checked) ? 1 : 0;
            value |= (flag << 2);
            flag = (cbVerifyRom.Checked) ? 1 : 0;
            value |= (flag << 3);
            flag = (cbEraseEE.Checked) ? 1 : 0;
            value |= (flag << 4);
            flag = (cbWriteEE.Checked) ? 1 : 0;
            value |= (flag << 5);
            flag = (cbVerifyEE.Checked) ? 1 : 0;
            value |= (flag << 6);
            Global.ConfigurationPara[_mcuType].WriteOption0 = (byte)value;

            value = 0;
            flag = (cbWriteRC.Checked) ? 1 : 0;
            value |= flag;
            flag = (cbVerifyRC.Checked) ? 1 : 0;
            value |= (flag << 1);
            flag = (cbWriteCfg.Checked) ? 1 : 0;
            value |= (flag << 2);
            flag = (cbVerifyCfg.Checked) ? 1 : 0;
            value |= (flag << 3);
            flag = (cbEraseCfg.Checked) ? 1 : 0;
            value |= (flag << 4);
            Global.ConfigurationPara[_mcuType].WriteOption1 = (byte)value;

            int index = -1;
            if (cmbTailOpt.SelectedItem != null)
            {
                // The tail is looked up by text in Global.END_OPERATION and put in bits 6 and 7,
                // replacing the WriteOption1 value left in value.
                index = Global.GetSelectedIndex(Global.END_OPERATION, cmbTailOpt.SelectedItem.ToString());
                if (index != -1)
                {
                    value = index << 6;
                }
            }
            if (cmbOutPower.SelectedItem != null)
            {
                index = Global.GetSelectedIndex(Global.POWER, cmbOutPower.SelectedItem.ToString());
                if (index != -1)
                {
                    value |= (index << 3);
                }
            }
            if (cbWriteMethod2.Checked)
            {
                // Method 2 clears bits 0 and 1 and keeps the power and tail bits.
                value &= 0xFC;
            }
            else
            {
                flag = (cbWriteMethod0.Checked) ? 1 : 0;
                value |= (flag << 1);
                flag = (cbWriteMethod1.Checked) ? 1 : 0;
                value |= flag;
            }
            Global.ConfigurationPara[_mcuType].WriteOption2 = (byte)value;
            lbWrCfgValue.Text = string.Format("{0}=0x{1:X2}{2:X2}{3:X2}{4:X2}",
                WriterStrings.ConfigurationValue,
                Global.ConfigurationPara[_mcuType].WriteOption0,
                Global.ConfigurationPara[_mcuType].WriteOption1,
                Global.ConfigurationPara[_mcuType].WriteOption2,
                Global.ConfigurationPara[_mcuType].WriteOption3);
        }
        private bool IsNumber(string s)
        {
            // 通过1个或多个0-9的数字来判断输入的字符串是否为数字
            if (string.IsNullOrWhiteSpace(s))
            {
                return false;
            }
            Regex regex = new Regex("^[0-9]*$");
            return regex.IsMatch(s);
        }
        // 设置烧写流程控件相关配置
        private void SetCfgFlowControlsState(bool enable)
        {
            // Toggles every control in the flow group except the switch itself and, outside ARM,
            // method 2, which this never enables on those series.
            foreach (Control ctrl in gbFlowCfg.Controls)
            {
                if ((ctrl is CheckBox) && ((ctrl as CheckBox).Name == "cbModifyCfgFlow"))
                {
                    continue ;
                }

                if ((McuSeriesType.ARM != _mcuType)
                    && (ctrl is CheckBox)
                    && ((ctrl as CheckBox).Name == "cbWriteMethod2"))
                {
                    continue;
                }
                ctrl.Enabled = enable;
            }
            UpdateWriterOption();
        }

        // 获取MCU列表
        private void GetMcuList()
        {
            _mcuSetOnit.Clear();
            // Each table is queried separately, and names from every table that answers in the
            // expected shape are merged; a failing table is skipped.
            foreach (string tableName in Global.McuDbTableNames)
            {
                string sql;
                if (McuSeriesType.TALDARENCore == _mcuType)
                {
                    // The TALDARENCore list takes both its own arch entry and the next one in
                    // MCU_ARCH. The query is used only when it returns one column and one row set.
                    sql = string.Format("SELECT m.MCU_NAME FROM {0} AS m " +
                        "INNER JOIN TABLE_SERIES AS s " +
                        "WHERE m.MCU_SERIES=s.ID AND (s.CRAFTS='FLASH' AND (s.ARCH='{1}' OR s.ARCH='{2}'))", 
                        tableName,
                        Global.MCU_ARCH[(int)_mcuType],
                        Global.MCU_ARCH[(int)_mcuType + 1]);
                }
                else
                {
                    sql = string.Format("SELECT m.MCU_NAME FROM {0} AS m " +
                        "INNER JOIN TABLE_SERIES AS s " +
                        "WHERE m.MCU_SERIES=s.ID AND (s.CRAFTS='FLASH' AND s.ARCH='{1}')",
                        tableName,
                        Global.MCU_ARCH[(int)_mcuType]);
                }
                if (SQLiteHelper.Instance.SQLiteExe(sql)
                    && SQLiteHelper.Instance.ColumnNames.Count == 1
                    && 1 == SQLiteHelper.Instance.QueryResult.Count)
                {
                    // QueryResult[0] holds the single column's values; UnionWith drops names
                    // already seen.
                    _mcuSetOnit.UnionWith(SQLiteHelper.Instance.QueryResult[0]);
                }
                
            }
        }
        // 滚码参数初始化
        private void InitRollingCode()
        {
            // Index 3 selects four bytes for both codes; the selection fires
            // cmbBytes_SelectedIndexChanged, and the explicit calls below set the same
            // placeholders again.
            cmbBytes_1.SelectedIndex = 3;
            cmbBytes_2.SelectedIndex = 3;
            cmbRC1Pos.SelectedIndex = 0;
            cmbRC2Pos.SelectedIndex = 0;
            // Both codes start switched off with their controls disabled until cbRoll1 or cbRoll2
            // is checked.
            ManageRollingCodeAbility(1, false);
            ManageRollingCodeAbility(2, false);

            SetRCodeDefaultAddrText(cmbBytes_1);
            SetRCodeDefaultAddrText(cmbBytes_2);
            SetRCodeDefaultDataText(cmbBytes_1);
            SetRCodeDefaultDataText(cmbBytes_2);

            SetRCodeDefaultTextBox(tbStartAddr_1, rc1DefaultAddrText);
            SetRCodeDefaultTextBox(tbStartValue_1, rc1DefaultValueText);
            SetRCodeDefaultTextBox(tbStartAddr_2, rc2DefaultAddrText);
            SetRCodeDefaultTextBox(tbStartValue_2, rc2DefaultValueText);
        }

        // 检查滚码地址是否重复
        private void CheckDuplicateRCAddress()
        {
            // Compares address tokens as text, so "0004" and "000004" count as different. The
            // first match logs once and stops.
            if (cbRoll1.Checked && cbRoll2.Checked)
            {
                string[] strs1 = null;
                strs1 = tbStartAddr_1.Text.Trim().Split(' ');
                string[] strs2 = null;
                strs2 = tbStartAddr_2.Text.Trim().Split(' ');
                for (int i = 0; i < strs1.Length; i += 1)
                {
                    for (int j = 0; j < strs2.Length; j += 1)
                    {
                        if (strs1[i] == strs2[j])
                        {
                            LogAppend("滚码1和滚码2地址重复，请重新输入！", Color.Red);
                            return;
                        }
                    }
                }
            }
        }

        // MCU选择改变
        private void OnMcuChanged(Mcu mcuInfo)
        {
            if (McuChanged != null)
            {
                McuChanged(mcuInfo);
            }
            else
            {
                Global.WriterData[_mcuType].InitOnlineState = true;
            }
        }
        // 擦除指定烧录位
        private void EraseImageData()
        {
            // Reads the slot on the UI thread through Invoke before the single erase command,
            // which gets the whole 0 to 100 range.
            int progBarValue = 0;
            StringBuilder log = new StringBuilder();
            DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
            Global.ConfigurationPara[_mcuType].ImageNumber = (byte)cmbTarImg.Invoke(new DelegateSet.DelegateCollection.GetControlValue(() => { return (byte)cmbTarImg.SelectedIndex; }));
            if (!ExecuteCommand(TALDARENCommandType.EMPTYIMAGE, log, 100, ref progBarValue))
            {
                return;
            }
            DelegateSet.DelegateCollection.OnUpdateProgressBar(100);
            LogAppend("擦除指定烧录位信息完毕", Color.Black);
        }
        // 擦除所有烧录位
        private void EraseAllImageData()
        {

            // Erasing every slot needs no slot number; ExecuteCommand loops over all 50 slots
            // itself.
            int progBarValue = 0;
            StringBuilder log = new StringBuilder();
            DelegateSet.DelegateCollection.OnUpdateProgressBar(progBarValue);
            if (!ExecuteCommand(TALDARENCommandType.EMPTYALLIMAGE, log, 100, ref progBarValue))
            {
                return;
            }
            DelegateSet.DelegateCollection.OnUpdateProgressBar(100);
            LogAppend("擦除所有烧录位信息完毕", Color.Black);
        }

        // 更改当前显示的MCU名称
        private bool UpdateMcuName(string mcuName)
        {
            if (_mcuSetOnit.Contains(mcuName))
            {
                // Setting Text to a listed name selects it, which runs cmbMcu_SelectedValueChanged
                // and sets up the chip's data as if the user had chosen it.
                cmbMcu.Text = mcuName;
                return true;
            }
            else
            {
                return false;
            }
        }

        // 获取数据文件处理对象
        private IFileDataProcessor GetFileDataProcessor(string fileName)
        {
            IFileDataProcessor processor = null;
            // The extension is taken after the last dot and lowercased, so "A.HEX" counts as hex;
            // a name without a dot yields the whole name and no processor.
            string extName = fileName.Substring(fileName.LastIndexOf('.') + 1).ToLower();
            if (extName == "bin")
            {
                processor = new BinFileDataProcessor(fileName, _mcuType);
            }
            else if (extName == "hex")
            {
                processor = new HexFileDataProcessor(fileName, _mcuType, true);
            }
            else if (extName == "cmx")
            {
                // Cmx files are always read as TALDARENCore data, whatever this form's series; the
                // dialog offers them only on that series' page.
                processor = new CmxFileDataProcessor(fileName, McuSeriesType.TALDARENCore);
            }
            return processor;
        }
        #endregion

    }
}
