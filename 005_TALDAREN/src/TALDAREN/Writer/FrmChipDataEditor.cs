/*
 * Hosts the chip data editors for one MCU series as forms embedded in tab pages, and routes events
 * between them through shared per-series data held in Global. On load it registers a writer data
 * processor, configuration parameters and an online data processor for the series, then builds the
 * configuration, flash, EEPROM, info, config-word, online and BootRom forms and wires their events
 * to handlers here. The configuration form drives file loading, export and display refreshes,
 * while the editors report edits back so CRC and checksum can be recomputed. The EEPROM, info and
 * BootRom tabs appear or disappear with the chip's sizes, and a recorded config conflict keeps
 * sending selection back to the config editor tab.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    public partial class FrmChipDataEditor : Form
    {
        #region 变量
        /// <summary>
        /// 烧录界面
        /// </summary>
        public FrmConfiguration FrmConfig;
        /// <summary>
        /// FLASH编辑界面
        /// </summary>
        public FrmHexEditor FrmflashEditor;
        /// <summary>
        /// BootRom编辑界面
        /// </summary>
        public FrmHexEditor FrmBootRomEditor;
        /// <summary>
        /// EE数据编辑界面
        /// </summary>
        public FrmHexEditor FrmEEDataEditor;
        /// <summary>
        /// 信息区编辑界面
        /// </summary>
        public FrmHexEditor FrmInfoDataEditor;
        /// <summary>
        /// 配置字编辑界面
        /// </summary>
        public FrmConfigEditor FrmCfgDataEditor;
        /// <summary>
        /// 脱机烧录界面
        /// </summary>
        public FrmOnlineWriter FrmOnline;
        /// <summary>
        /// Kept only until InitWindow passes it to the FrmConfiguration constructor.
        /// </summary>
        private string _lastMcuName;
        #endregion

        /// <summary>
        /// 主芯片系列类型(ChipSeriesType枚举)
        /// </summary>
        public McuSeriesType McuSeriesType { get; set; }

        #region 解析窗口属性参数

        /// <summary>
        /// Stores its arguments but builds no child forms; that happens in InitWindow, which runs
        /// from the Load event.
        /// </summary>
        public FrmChipDataEditor(McuSeriesType mcuSeriesType, string lastMcuName = null)
        {
            InitializeComponent();

            this.McuSeriesType = mcuSeriesType;
            _lastMcuName = lastMcuName;
        }

        /// <summary>
        /// Turns the form into a borderless, non-top-level form so it can be placed inside a parent
        /// tab page, and then builds the child forms.
        /// </summary>
        private void FrmChipDataEditor_Load(object sender, EventArgs e)
        {
            this.TopLevel = false;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            // Called from Load rather than the constructor, so the Global dictionaries get their
            // entries only when the form is first shown.
            InitWindow(McuSeriesType);
        }

        public void InitWindow(McuSeriesType mcuSeriesType)
        {
            // Dictionary.Add throws on a duplicate key, so InitWindow can run only once per
            // series; a second editor for the same series fails here.
            Global.WriterData.Add(mcuSeriesType, new WriterDataProcessor(mcuSeriesType));
            Global.ConfigurationPara.Add(mcuSeriesType, new ConfigurationParameter());
            Global.WriterDataOnline.Add(mcuSeriesType, new WriterDataProcessor(mcuSeriesType));
            // Subscriptions use the McuSeriesType property while the entries were added under the
            // parameter, so both must be the same value.
            Global.WriterData[McuSeriesType].BootRomLenChanged += BootRomLenChanged;
            Global.WriterDataOnline[McuSeriesType].BootRomLenChanged += BootRomLenChangedOnline;            

            // The constructor receives 4 when Global.IsEnable4RollData is set and 1 otherwise.
            if(Global.IsEnable4RollData)
            {
                FrmConfig = new FrmConfiguration(mcuSeriesType, _lastMcuName, 4);
            }
            else
            {
                FrmConfig = new FrmConfiguration(mcuSeriesType, _lastMcuName, 1);
            }
            // The configuration form raises these events; the handlers below fan each one out to
            // the matching editor.
            FrmConfig.LoadAllDataFile += LoadAllDataFile;
            FrmConfig.ExportDataToFile += ExportDataToFile;
            FrmConfig.UpdateRomDisplayData += UpdateRomDisplayData;
            FrmConfig.UpdateEEPRomDisplayData += UpdateEEPRomDisplayData;
            FrmConfig.UpdateInfoDisplayData += UpdateInfoDisplayData;
            FrmConfig.UpdateBootRomDisplayData += UpdateBootRomDisplayData;
            FrmConfig.McuInfoChanged += InitialOnlineWinData;
            FrmConfig.UpdateConfigConflictState += UpdateConfigConflictState;

            // Each hex editor is bound to one DataType region and reports edits through
            // UpdateCRCAndChecksum. All of them except BootRom also report through
            // UpdateConfigListView.
            FrmflashEditor = new FrmHexEditor(mcuSeriesType, DataType.Rom);
            FrmflashEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmflashEditor.UpdateConfigListView += UpdateConfigListView;

            FrmEEDataEditor = new FrmHexEditor(mcuSeriesType, DataType.Eeprom);
            FrmEEDataEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmEEDataEditor.UpdateConfigListView += UpdateConfigListView;

            FrmInfoDataEditor = new FrmHexEditor(mcuSeriesType, DataType.Info);
            FrmInfoDataEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmInfoDataEditor.UpdateConfigListView += UpdateConfigListView;

            FrmCfgDataEditor = new FrmConfigEditor(mcuSeriesType);
            FrmCfgDataEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmCfgDataEditor.UpdateConfigListView += UpdateConfigListView;

            // The online writer subscribes to no events here; it receives data only through
            // InitialOnlineWinData when the MCU changes.
            FrmOnline = new FrmOnlineWriter(mcuSeriesType);

            FrmBootRomEditor = new FrmHexEditor(McuSeriesType, DataType.BootRom);     
            FrmBootRomEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;   

            // Each form is placed in its tab page. Tab pages removed later by SetTabPageState keep
            // their form and can be inserted again.
            FrmMain.AddFormToTabPage(tpCfg, FrmConfig);
            FrmMain.AddFormToTabPage(tpFlashEditor, FrmflashEditor);
            FrmMain.AddFormToTabPage(tpEEEditor, FrmEEDataEditor);
            FrmMain.AddFormToTabPage(tpInfoEditor, FrmInfoDataEditor);
            FrmMain.AddFormToTabPage(tpCfgEditor, FrmCfgDataEditor);
            FrmMain.AddFormToTabPage(tpOnline, FrmOnline);
            FrmMain.AddFormToTabPage(tpBootRom, FrmBootRomEditor);
            // Selects the first page, which is the configuration tab, since it was added to the
            // control first.
            tcChipDataEditor.SelectedIndex = 0;
        }

        #endregion

        #region 更新芯片数据编辑器窗口

        private void UpdateConfigListView(object sender, EventArgs e)
        {
            FrmConfig.UpdateConfigDataListView();
        }

        /// <summary>
        /// The tab is shown or hidden first, and the editor reloads only when the chip has EEPROM;
        /// with a size of zero the page is simply removed.
        /// </summary>
        private void UpdateEEPRomDisplayData(object sender, EventArgs e)
        {
            SetTabPageState(Global.WriterData[this.McuSeriesType].McuInfo.EepromSize, DataType.Eeprom);

            if (Global.WriterData[this.McuSeriesType].McuInfo.EepromSize > 0)
                FrmEEDataEditor.LoadHexByteProvider();
        }

        private void UpdateInfoDisplayData(object sender, EventArgs e)
        {
            SetTabPageState(Global.WriterData[this.McuSeriesType].McuInfo.InfoSize, DataType.Info);

            if (Global.WriterData[this.McuSeriesType].McuInfo.InfoSize > 0)
                FrmInfoDataEditor.LoadHexByteProvider();
        }

        void UpdateBootRomDisplayData(object sender, EventArgs e)
        {            
            SetTabPageState(Global.WriterData[this.McuSeriesType].McuInfo.BootRomSize, DataType.BootRom);     

            if (Global.WriterData[this.McuSeriesType].McuInfo.BootRomSize > 0)
                FrmBootRomEditor.LoadHexByteProvider();
        }

        /// <summary>
        /// Flash has no size check because the flash tab is never removed.
        /// </summary>
        private void UpdateRomDisplayData(object sender, EventArgs e)
        {
            FrmflashEditor.LoadHexByteProvider();
        }

        /// <summary>
        /// Only the BootRom, EEPROM and info pages are handled; any other DataType returns without
        /// changes. A positive size inserts the page directly after the flash tab, unless it is
        /// already present or the flash tab is missing. For example, with Cfg at 0 and Flash at 1,
        /// the EEPROM page goes to index 2. A size of zero or less detaches the page.
        /// </summary>
        private void SetTabPageState(int dataSize, DataType dataType)
        {
            TabPage tabPage = null;
            switch (dataType)
            {
                case DataType.BootRom:
                    tabPage = tpBootRom;
                    break;
                case DataType.Eeprom:
                    tabPage = tpEEEditor;
                    break;
                case DataType.Info:
                    tabPage = tpInfoEditor;
                    break;
                default:
                    return;
            }

            if (dataSize > 0)
            {
                var romPageSeq = tcChipDataEditor.TabPages.IndexOf(tpFlashEditor);
                if(romPageSeq != -1 && tcChipDataEditor.TabPages.IndexOf(tabPage) == -1)
                    tcChipDataEditor.TabPages.Insert(romPageSeq + 1, tabPage);
            }
            else
            {
                // Setting Parent to null removes the page from the TabControl without disposing
                // it, so a later positive size can insert it again.
                tabPage.Parent = null;
            }                
        }

        /// <summary>
        /// Moves space between ROM and BootRom: the ROM size becomes OriginRomSize minus
        /// romDifSize. For example, 0x8000 - 0x1000 = 0x7000. Each area is resized and its editor
        /// reloaded only when the size actually differs, and the BootRom tab is then shown or
        /// hidden to match.
        /// </summary>
        void BootRomLenChanged(int romDifSize, int bootRomSize)
        {
            var romLenChanged = Global.WriterData[this.McuSeriesType].McuInfo.OriginRomSize - romDifSize;
            if (Global.WriterData[this.McuSeriesType].McuInfo.RomSize != romLenChanged)
            {
                Global.WriterData[this.McuSeriesType].SetRomDatas(romLenChanged);
                FrmflashEditor.LoadHexByteProvider();
            }
            
            if(Global.WriterData[this.McuSeriesType].McuInfo.BootRomSize != bootRomSize)
            {
                Global.WriterData[this.McuSeriesType].SetBootRomDatas(bootRomSize);
                FrmBootRomEditor.LoadHexByteProvider();
            }

            SetTabPageState(Global.WriterData[this.McuSeriesType].McuInfo.BootRomSize, DataType.BootRom);
        }

        /// <summary>
        /// Applies the same size rules to the online data copy, but reloads no editor and changes
        /// no tab.
        /// </summary>
        void BootRomLenChangedOnline(int romDifSize, int bootRomSize)
        {
            var romLenChanged = Global.WriterDataOnline[this.McuSeriesType].McuInfo.OriginRomSize - romDifSize;
            if (Global.WriterDataOnline[this.McuSeriesType].McuInfo.RomSize != romLenChanged)
            {
                Global.WriterDataOnline[this.McuSeriesType].SetRomDatas(romLenChanged);
            }

            if (Global.WriterDataOnline[this.McuSeriesType].McuInfo.BootRomSize != bootRomSize)
            {
                Global.WriterDataOnline[this.McuSeriesType].SetBootRomDatas(bootRomSize);
            }
        }

        /// <summary>
        /// Hands the file's processor to the flash, EEPROM, info and BootRom editors and reads the
        /// data once before any editor processes the file.
        /// </summary>
        private void LoadAllDataFile(object sender, FileEventArgs e)
        {
            var romData = this.FrmflashEditor;
            var eeData = this.FrmEEDataEditor;
            IFileDataProcessor fileDataProcessor;

            FrmInfoDataEditor.FileDataProcessor = FrmBootRomEditor.FileDataProcessor = fileDataProcessor = e.FileDataProcessor;

            eeData.FileDataProcessor = fileDataProcessor;
            romData.FileDataProcessor = fileDataProcessor;
            // ReadDatas must run before the type checks below, because the CMX branch reads
            // IsSupportCurMcu and ConfigDatas from the processor.
            e.FileDataProcessor.ReadDatas();
            //处理配置字
            if (e.FileDataProcessor is CmxFileDataProcessor)
            {
                CmxFileDataProcessor tempHelper = e.FileDataProcessor as CmxFileDataProcessor;
                // If the CMX file's chip is supported, the config words are applied, any conflict
                // index is forwarded, the configuration, flash, BootRom and EEPROM views process
                // the file, and the config editor table is flagged for a refresh on its next
                // selection. If it is not supported, only an error is logged.
                if(tempHelper.IsSupportCurMcu)
                {
                    UpdateConfigConflictState(Global.WriterData[this.McuSeriesType].SetConfigDatas(tempHelper.ConfigDatas));
                    FrmConfig.ProcessFileData(e.FileName);
                    FrmflashEditor.ProcessFileData(e.FileName);
                    FrmBootRomEditor.ProcessFileData(e.FileName);
                    FrmEEDataEditor.ProcessFileData(e.FileName);
                    Global.WriterData[this.McuSeriesType].IsUpdateConfigEditorTable = true;

                    FrmConfig.LogAppend(String.Format("{1}{0}", e.FileName, WriterStrings.LoadDataFile), Color.Black);
                }
                else
                {
                    FrmConfig.LogAppend(String.Format("{1}{0}，{2}", tempHelper.McuName, WriterStrings.NotSupportedChip, WriterStrings.PleaseReselectFile), Color.Red);
                }
                // CMX files return here, so the hex and bin range checks below apply only to other
                // file types.
                return;
            }
            else
            {
                FrmflashEditor.ProcessFileData(e.FileName);
                FrmConfig.ProcessFileData(e.FileName);
                FrmConfig.LogAppend(String.Format("{1}{0}", e.FileName, WriterStrings.LoadDataFile), Color.Black);
            }           

            //数据超出芯片空间判断
            //hex
            if (e.FileDataProcessor is HexFileDataProcessor)
            {
                HexFileDataProcessor tempHelper = e.FileDataProcessor as HexFileDataProcessor;
                AddressInfoOfHexFile addressInfo = null;

                //ROM
                addressInfo = tempHelper.GetAddressInfo(DataType.Rom);
                // An EndDataAddr of -1 means the file had no data for that area. X4 formats, for
                // example, a start of 0 and an end of 8191 as 0x0000 - 0x1FFF.
                if (addressInfo.EndDataAddr != -1)
                {
                    FrmConfig.LogAppend(String.Format("{2}：0x{0:X4} - 0x{1:X4}", addressInfo.StartDataAddr, addressInfo.EndDataAddr, WriterStrings.LoadROMData), Color.Black);

                    // An AbandonAddr other than -1 marks the first address that was dropped
                    // because it lies beyond the area.
                    if (addressInfo.AbandonAddr != -1)
                        FrmConfig.LogAppend(String.Format("hex{1}0x{0:X4}{2}", addressInfo.AbandonAddr, WriterStrings.AddressFile, WriterStrings.BeyondROMAddress), Color.Red);
                }

                //EE
                if (tempHelper.IsIncludeEE && Global.WriterData[McuSeriesType].McuInfo.EEStartAddr > 0 && Global.WriterData[McuSeriesType].McuInfo.EepromSize > 0)
                {
                    // EEPROM data is loaded from a hex file only when the file contains it and the
                    // chip has both a positive EEStartAddr and a positive EepromSize.
                    FrmEEDataEditor.ProcessFileData(e.FileName);
                    addressInfo = tempHelper.GetAddressInfo(DataType.Eeprom);

                    if (addressInfo.EndDataAddr != -1)
                    {
                        FrmConfig.LogAppend(String.Format("{2}：0x{0:X4} - 0x{1:X4}", addressInfo.StartDataAddr, addressInfo.EndDataAddr, WriterStrings.LoadEEPROMData), Color.Black);

                        if (addressInfo.AbandonAddr != -1)
                            FrmConfig.LogAppend(String.Format("hex{1}0x{0:X4}{2}", addressInfo.AbandonAddr, WriterStrings.AddressFile, WriterStrings.BeyondEEPROMAddress), Color.Red);
                    }
                }

                // Checks whichever address info was fetched last: the EEPROM one when the EEPROM
                // block ran, otherwise the ROM one.
                if (addressInfo.AbandonAddr != -1)
                {
                    Global.ShowWarning(WriterStrings.AddressOutOfRange);
                }
            }
            //bin
            else
            {
                if (e.FileDataProcessor is BinFileDataProcessor && (e.FileDataProcessor as BinFileDataProcessor).IsAddressOutOfRange)
                {
                    Global.ShowWarning(WriterStrings.AddressOutOfRange);
                    FrmConfig.LogAppend(WriterStrings.AddressOutOfRange, Color.Red);
                }
            }
        }

        /// <summary>
        /// Each editor writes its own area to the same file name, in this order: config, flash,
        /// BootRom, EEPROM, info.
        /// </summary>
        private void ExportDataToFile(object sender, FileEventArgs e)
        {
            FrmCfgDataEditor.ExportConfigToFile(e.FileName);
            FrmflashEditor.ExportHexByteProviderToFile(e.FileName);
            FrmBootRomEditor.ExportHexByteProviderToFile(e.FileName);
            FrmEEDataEditor.ExportHexByteProviderToFile(e.FileName);
            FrmInfoDataEditor.ExportHexByteProviderToFile(e.FileName);
        }

        /// <summary>
        /// -1 means no conflict; any other index is stored in the config editor and brings its tab
        /// to the front.
        /// </summary>
        private void UpdateConfigConflictState(int conflictIndex)
        {
            FrmCfgDataEditor.ConflictIndex = conflictIndex;
            if (conflictIndex != -1)
                tcChipDataEditor.SelectedTab = tpCfgEditor;
        }

        private void InitialOnlineWinData(Mcu mcuInfo)
        {
            FrmOnline.InitialData(mcuInfo);
        }

        private void UpdateCRCAndChecksum(object sender, EventArgs e)
        {
            FrmConfig.UpdateCrcAndChecksum();
        }
        #endregion   

        #region Form Control Event
        /// <summary>
        /// Tabs are identified by their displayed text compared with the localized name. The config
        /// editor table is rebuilt only once after each file load sets the flag.
        /// </summary>
        private void tcChipDataEditor_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((TabControl)sender).SelectedTab.Text == WriterStrings.CfgEditorWinName && Global.WriterData[McuSeriesType].IsUpdateConfigEditorTable)
            {
                FrmCfgDataEditor.UpdateConfigEditorView();
                Global.WriterData[McuSeriesType].IsUpdateConfigEditorTable = false;
            }            
        }

        /// <summary>
        /// While a conflict index is recorded and the current tab is not the config editor,
        /// selection is forced back to the config editor and the conflict message is shown. The
        /// event is not cancelled through e.Cancel.
        /// </summary>
        private void tcChipDataEditor_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (tcChipDataEditor.SelectedTab.Text != WriterStrings.CfgEditorWinName && FrmCfgDataEditor.ConflictIndex != -1)
            {
                tcChipDataEditor.SelectedTab = tpCfgEditor;
                FrmCfgDataEditor.ShowConflictMsg();
            }
        }
        #endregion
    }
}
