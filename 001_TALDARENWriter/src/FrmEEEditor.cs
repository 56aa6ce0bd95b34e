/*
 * Hosts the chip data editors of one MCU series as tabs inside another window. It first creates
 * that series' entries in the shared Global dictionaries: the writer data, the configuration
 * parameters and a second writer data set for the online writer. It then places the configuration
 * form, the flash, boot ROM and EEPROM hex editors, the config editor and the online writer into
 * tab pages. It routes events through its own handlers: file loading, export, hex refresh and tab
 * visibility go from the configuration form out to the editors, and CRC and checksum updates go
 * from the editors back to it. Selecting a tab reloads that view only when a matching flag in the
 * shared writer data is set, and then clears the flag.
 */
using TALDAREN.USBHid.Core;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Address range that a hex file supplied for one memory type. Each field is -1 until set;
    /// LoadAllDataFile treats an EndDataAddr of -1 as "no data loaded" and prints nothing for that
    /// memory.
    /// </summary>
    public class AddressInfoOfHexFile
    {
        public int StartDataAddr = -1;
        public int EndDataAddr = -1;
        /// <summary>
        /// First address beyond the memory range; when it is not -1, the load log reports this
        /// address and all data after it as dropped.
        /// </summary>
        public int AbandonAddr = -1;
    };

    public class FrmChipDataEditor : Form
    {
        public FrmConfiguration FrmConfig;
        public FrmHexEditor FrmflashEditor;
        public FrmHexEditor FrmBootRomEditor;
        public FrmHexEditor FrmEEDataEditor;
        public FrmConfigEditor FrmCfgDataEditor;
        public FrmOnlineWriter FrmOnline;
        /// <summary>
        /// Key for every Global dictionary lookup this form makes, so all handlers read and change
        /// the same series' data.
        /// </summary>
        McuSeriesType _mcuSeriesType;

        public FrmChipDataEditor(McuSeriesType mcuSeriesType)
        {
            InitializeComponent();
            // A form must not be top level to be added to a tab page's controls, which
            // FrmMain.AddFormToTabPage does to this form's children, and presumably to this one.
            this.TopLevel = false;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            _mcuSeriesType = mcuSeriesType;
            // Runs after InitializeComponent because it needs the tab pages and the tab control to
            // exist.
            InitWindow(mcuSeriesType);
        }

        public  void InitWindow(McuSeriesType mcuSeriesType)
        {
            // The offline and online writers get separate WriterDataProcessor instances, so data
            // edited in the hex editors is not the same object the online writer holds.
            Global.WriterData.Add(mcuSeriesType,new WriterDataProcessor(mcuSeriesType));
            Global.ConfigurationPara.Add(mcuSeriesType, new ConfigurationParameter());
            Global.WriterDataOnline.Add(mcuSeriesType, new WriterDataProcessor(mcuSeriesType));
           
            FrmConfig = new FrmConfiguration(mcuSeriesType);
            FrmMain.AddFormToTabPage(tpCfg, FrmConfig);  
                    
             FrmflashEditor = new FrmHexEditor(mcuSeriesType, DataType.Rom);
             FrmMain.AddFormToTabPage(this.tpFlashEditor, FrmflashEditor);
            

             FrmEEDataEditor = new FrmHexEditor(mcuSeriesType, DataType.Eeprom);
             FrmMain.AddFormToTabPage(this.tpEEEditor, FrmEEDataEditor);
            

             FrmCfgDataEditor = new FrmConfigEditor(mcuSeriesType);
             FrmMain.AddFormToTabPage(this.tpCfgEditor, FrmCfgDataEditor);
            

            FrmOnline = new FrmOnlineWriter(_mcuSeriesType);
            FrmMain.AddFormToTabPage(this.tpOnline, FrmOnline);

            FrmBootRomEditor = new FrmHexEditor(_mcuSeriesType, DataType.BootRom);
            FrmMain.AddFormToTabPage(this.tpBootRom, FrmBootRomEditor);
            

            // Starts on the configuration tab, the first page added in InitializeComponent.
            tcChipDataEditor.SelectedIndex = 0;

            // Handlers are attached only after every child form exists, because each handler calls
            // into the others.
            FrmConfig.LoadAllDataFile += LoadAllDataFile;
            FrmConfig.ExportConfigToFile += ExportConfigToFile;
            FrmConfig.UpdateHexData += UpdateHexData;
            FrmConfig.UpdateConfigEditorView += UpdateConfigEditorView;
            FrmConfig.McuChanged += InitialOnlineWinData;
            FrmBootRomEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmflashEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmEEDataEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmCfgDataEditor.UpdateCRCAndChecksum += UpdateCRCAndChecksum;
            FrmCfgDataEditor.BootRomLenChanged += BootRomLenChanged;
            FrmConfig.SetTabPageState += SetTabPageState;
        }

        /// <summary>
        /// 根据数据长度来显示或隐藏对应的标签页 
        /// </summary>
        private void SetTabPageState(int dataSize, DataType dataType)
        {
            // Only the boot ROM and EEPROM tabs can be shown or hidden; any other data type
            // returns without change.
            TabPage tabPage = null;
            switch (dataType)
            {
                case DataType.BootRom:
                    tabPage = tpBootRom; break;
                case DataType.Eeprom:
                    tabPage = tpEEEditor; break;
                default: return;
            }
  
            if (dataSize > 0)
            {
                // A shown page goes right after the flash tab. If both pages are hidden and EEPROM
                // is shown first, showing boot ROM later also inserts at flash+1 and pushes EEPROM
                // behind it, which restores the designer order; in the reverse order EEPROM ends
                // up before boot ROM.
                int idx = tcChipDataEditor.TabPages.IndexOf(tpFlashEditor);
                // The IndexOf check stops a page that is already visible from being inserted
                // twice; if the flash tab is missing, nothing is inserted.
                if (idx != -1 && tcChipDataEditor.TabPages.IndexOf(tabPage) == -1)
                {
                    tcChipDataEditor.TabPages.Insert(idx + 1, tabPage);
                }
            }
            else
            {
                // Clearing Parent takes the page out of the tab control but keeps the field, so it
                // can be inserted again later.
                tabPage.Parent = null;
            }
        }

        /// <summary>
        /// A positive romDifSize shrinks the ROM by that many bytes, for example 8192 - 1024 =
        /// 7168, then resets the ROM data to defaults and reloads the flash view. Zero or a
        /// negative value leaves the ROM as it is.
        /// </summary>
        private void BootRomLenChanged(int romDifSize, int bootRomSize)
        {
            if (romDifSize > 0)
            {
                Global.WriterData[_mcuSeriesType].McuInfo.RomSize -= romDifSize;
                Global.WriterData[_mcuSeriesType].SetDefaultRomDatas();
                FrmflashEditor.LoadHexByteProvider();
            }

            if (Global.WriterData[_mcuSeriesType].McuInfo.BootRomSize != bootRomSize)
            {
                Global.WriterData[_mcuSeriesType].McuInfo.BootRomSize = bootRomSize;
                Global.WriterData[_mcuSeriesType].SetDefaultBootRomDatas();
                FrmBootRomEditor.LoadHexByteProvider();
            }
           
            // Uses the size now stored in McuInfo, so a boot ROM size of 0 hides the boot ROM tab.
            SetTabPageState(Global.WriterData[_mcuSeriesType].McuInfo.BootRomSize, DataType.BootRom);
        }

        private void LoadAllDataFile(string fileName,IFileDataProcessor dataProcessor)
        {
            // All three hex editors share one processor; ReadDatas must run before any
            // ProcessFileData call reads from it. The processor is assigned even if the CMX file
            // is later rejected.
            FrmflashEditor.FileDataProcessor = FrmBootRomEditor.FileDataProcessor = FrmEEDataEditor.FileDataProcessor = dataProcessor;          
            dataProcessor.ReadDatas();
            if (dataProcessor is CmxFileDataProcessor)
            {
                CmxFileDataProcessor cmx = dataProcessor as CmxFileDataProcessor;
                // A CMX file fills the configuration, flash, boot ROM and EEPROM only for a
                // supported MCU; otherwise nothing is processed and a red message names the MCU in
                // the file.
                if (cmx.IsSupportCurMcu)
                {
                    FrmConfig.ProcessFileData();
                    FrmflashEditor.ProcessFileData(fileName);
                    FrmBootRomEditor.ProcessFileData(fileName);
                    FrmEEDataEditor.ProcessFileData(fileName);
                    FrmConfig.LogAppend(string.Format("载入数据文件{0}", fileName), Color.Black);
                }
                else
                {
                    FrmConfig.LogAppend(string.Format("不支持芯片{0}，请重新选择文件！", cmx.McuName),Color.Red);
                }
            }
            else //hex or bin last processing
            {
                // Hex and bin files fill only the flash here; the boot ROM is never loaded from
                // them.
                FrmflashEditor.ProcessFileData(fileName);
                FrmConfig.LogAppend(string.Format("载入数据文件{0}", fileName), Color.Black);
                if (dataProcessor is HexFileDataProcessor)
                {
                    //载入rom数据地址信息
                    AddressInfoOfHexFile addrInfo = null;
                    // Ranges are logged as four hex digits, for example 0x0000 - 0x1FFF.
                    addrInfo = ((dataProcessor as HexFileDataProcessor).GetAddressInfo(DataType.Rom));
                    if (addrInfo.EndDataAddr != -1)
                    {
                        FrmConfig.LogAppend(string.Format("载入ROM数据地址范围：0x{0:X4} - 0x{1:X4}", addrInfo.StartDataAddr, addrInfo.EndDataAddr), Color.Black);                    
                        if (addrInfo.AbandonAddr != -1)
                        {
                            FrmConfig.LogAppend(string.Format("hex文件中地址0x{0:X4}超出ROM地址范围，该地址及以后的数据被舍弃！", addrInfo.AbandonAddr), Color.Black);
                        }
                    }

                    //载入eeprom数据地址信息
                    if (Global.WriterData[_mcuSeriesType].McuInfo.EepromSize > 0)
                    {                       
                        FrmEEDataEditor.ProcessFileData(fileName);

                        addrInfo = ((dataProcessor as HexFileDataProcessor).GetAddressInfo(DataType.Eeprom));
                        if (addrInfo.EndDataAddr != -1)
                        {
                            FrmConfig.LogAppend(string.Format("载入EEPROM数据地址范围：0x{0:X4} - 0x{1:X4}", addrInfo.StartDataAddr, addrInfo.EndDataAddr), Color.Black);
                            if (addrInfo.AbandonAddr != -1)
                            {
                                FrmConfig.LogAppend(string.Format("hex文件中地址0x{0:X4}超出EEPROM地址范围，该地址及以后的数据被舍弃！", addrInfo.AbandonAddr), Color.Black);
                            }
                        }
                    }
                }               
            }
        }

        /// <summary>
        /// Flash, EEPROM and config data are written to the same file in that order; the boot ROM
        /// editor is not asked to export.
        /// </summary>
        private void ExportConfigToFile(string fileName)
        {
            FrmflashEditor.ExportHexByteProviderToFile(fileName);
            FrmEEDataEditor.ExportHexByteProviderToFile(fileName);
            FrmCfgDataEditor.ExportConfigToFile(fileName);
        }

        /// <summary>
        /// Reloads the view of one memory type after its shared data changed; any other type is
        /// ignored.
        /// </summary>
        private void UpdateHexData(DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Rom:
                    FrmflashEditor.LoadHexByteProvider();
                    break;
                case DataType.BootRom:
                    FrmBootRomEditor.LoadHexByteProvider();
                    break;
                case DataType.Eeprom:
                    FrmEEDataEditor.LoadHexByteProvider();
                    break;
                default: break;
            }
        }

        private void UpdateConfigEditorView()
        {
            FrmCfgDataEditor.UpdateConfigDataSource();
            FrmCfgDataEditor.ShowConfigView();
        }

        private void InitialOnlineWinData(Mcu mcuInfo)
        {
            FrmOnline.InitialData(mcuInfo);
        }

        /// <summary>
        /// Passes CRC and checksum values from any editor on to the configuration form, which shows
        /// them.
        /// </summary>
        private void UpdateCRCAndChecksum(UInt16 codeCRC, UInt16 configCRC, UInt16 dataCRC, UInt16 checkSum)
        {
            FrmConfig.UpdateCRCAndChecksum(codeCRC,configCRC,dataCRC,checkSum);
        }

        private void tcChipDataEditor_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabControl tc = sender as TabControl;
            // Tabs are matched by their Text, which InitializeComponent sets from the same
            // WriterStrings values. Only the first matching branch runs.
            if (tc.SelectedTab.Text == WriterStrings.CfgEditorWinName
                    && Global.WriterData[_mcuSeriesType].CfgDataProcessor.IsInitCfgDataSource)
            {
                FrmCfgDataEditor.UpdateConfigDataSource();
                FrmCfgDataEditor.ShowConfigView();
                // Clearing the flag after the refresh means returning to this tab does not rebuild
                // the view until the shared data sets the flag again.
                Global.WriterData[_mcuSeriesType].CfgDataProcessor.IsInitCfgDataSource = false;
            }
            else if (tc.SelectedTab.Text == WriterStrings.ConfigurationWinName
               && Global.WriterData[_mcuSeriesType].CfgDataProcessor.IsChangeCfgDatas)
            {
                FrmConfig.UpdateConfigDataListView();
                Global.WriterData[_mcuSeriesType].CfgDataProcessor.IsChangeCfgDatas = false;
            }
            else if (tc.SelectedTab.Text == WriterStrings.FlashEditorWinName 
                && Global.WriterData[_mcuSeriesType].InitRomState)
            {
                FrmflashEditor.LoadHexByteProvider();
                Global.WriterData[_mcuSeriesType].InitRomState = false;
            }
            else if (tc.SelectedTab.Text == WriterStrings.BootRomEditorWinName
                && Global.WriterData[_mcuSeriesType].InitBootromState)
            {
                FrmBootRomEditor.LoadHexByteProvider();
                Global.WriterData[_mcuSeriesType].InitBootromState = false;
            }
            else if (tc.SelectedTab.Text == WriterStrings.EEEditorWinName
                && Global.WriterData[_mcuSeriesType].InitEepromState)
            {
                FrmEEDataEditor.LoadHexByteProvider();
                Global.WriterData[_mcuSeriesType].InitEepromState = false;
            }
            else if (tc.SelectedTab.Text == WriterStrings.OnlineWinName
                && Global.WriterData[_mcuSeriesType].InitOnlineState)
            {
                // The online tab reads McuInfo from the offline writer data, not from
                // WriterDataOnline.
                FrmOnline.InitialData(Global.WriterData[_mcuSeriesType].McuInfo);
                Global.WriterData[_mcuSeriesType].InitOnlineState = false;
            }

        }    

        protected override void Dispose(bool disposing)
        {
            // components stays null in InitializeComponent, so only the base form is disposed
            // here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private IContainer components = null;

        /// <summary>
        /// Adds all six pages in order: configuration, flash, boot ROM, EEPROM, config editor,
        /// online. Boot ROM and EEPROM stay visible until SetTabPageState removes them.
        /// </summary>
        private void InitializeComponent()
        {
            this.tcChipDataEditor = new System.Windows.Forms.TabControl();
            this.tpCfg = new System.Windows.Forms.TabPage();
            this.tpFlashEditor = new System.Windows.Forms.TabPage();
            this.tpBootRom = new System.Windows.Forms.TabPage();
            this.tpEEEditor = new System.Windows.Forms.TabPage();
            this.tpCfgEditor = new System.Windows.Forms.TabPage();
            this.tpOnline = new System.Windows.Forms.TabPage();
            this.tcChipDataEditor.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcChipDataEditor
            // 
            this.tcChipDataEditor.Controls.Add(this.tpCfg);
            this.tcChipDataEditor.Controls.Add(this.tpFlashEditor);
            this.tcChipDataEditor.Controls.Add(this.tpBootRom);
            this.tcChipDataEditor.Controls.Add(this.tpEEEditor);
            this.tcChipDataEditor.Controls.Add(this.tpCfgEditor);
            this.tcChipDataEditor.Controls.Add(this.tpOnline);
            this.tcChipDataEditor.Location = new System.Drawing.Point(0, 4);
            this.tcChipDataEditor.Name = "tcChipDataEditor";
            this.tcChipDataEditor.SelectedIndex = 0;
            this.tcChipDataEditor.Size = new System.Drawing.Size(981, 549);
            this.tcChipDataEditor.TabIndex = 0;
            this.tcChipDataEditor.SelectedIndexChanged += new System.EventHandler(this.tcChipDataEditor_SelectedIndexChanged);
            // 
            // tpCfg
            // 
            this.tpCfg.Location = new System.Drawing.Point(4, 26);
            this.tpCfg.Name = "tpCfg";
            this.tpCfg.Size = new System.Drawing.Size(973, 519);
            this.tpCfg.TabIndex = 6;
            this.tpCfg.Text = WriterStrings.ConfigurationWinName;
            this.tpCfg.UseVisualStyleBackColor = true;
            // 
            // tpFlashEditor
            // 
            this.tpFlashEditor.Location = new System.Drawing.Point(4, 25);
            this.tpFlashEditor.Name = "tpFlashEditor";
            this.tpFlashEditor.Size = new System.Drawing.Size(973, 520);
            this.tpFlashEditor.TabIndex = 2;
            this.tpFlashEditor.Text = WriterStrings.FlashEditorWinName;
            this.tpFlashEditor.UseVisualStyleBackColor = true;
            // 
            // tpBootRom
            // 
            this.tpBootRom.Location = new System.Drawing.Point(4, 25);
            this.tpBootRom.Name = "tpBootRom";
            this.tpBootRom.Size = new System.Drawing.Size(973, 520);
            this.tpBootRom.TabIndex = 7;
            this.tpBootRom.Text = WriterStrings.BootRomEditorWinName;
            this.tpBootRom.UseVisualStyleBackColor = true;
            // 
            // tpEEEditor
            // 
            this.tpEEEditor.Location = new System.Drawing.Point(4, 25);
            this.tpEEEditor.Name = "tpEEEditor";
            this.tpEEEditor.Size = new System.Drawing.Size(973, 520);
            this.tpEEEditor.TabIndex = 3;
            this.tpEEEditor.Text = WriterStrings.EEEditorWinName;
            this.tpEEEditor.UseVisualStyleBackColor = true;
            // 
            // tpCfgEditor
            // 
            this.tpCfgEditor.Location = new System.Drawing.Point(4, 25);
            this.tpCfgEditor.Name = "tpCfgEditor";
            this.tpCfgEditor.Size = new System.Drawing.Size(973, 520);
            this.tpCfgEditor.TabIndex = 5;
            this.tpCfgEditor.Text = WriterStrings.CfgEditorWinName;
            this.tpCfgEditor.UseVisualStyleBackColor = true;
            // 
            // tpOnline
            // 
            this.tpOnline.Location = new System.Drawing.Point(4, 25);
            this.tpOnline.Name = "tpOnline";
            this.tpOnline.Size = new System.Drawing.Size(973, 520);
            this.tpOnline.TabIndex = 4;
            this.tpOnline.Text = WriterStrings.OnlineWinName;
            this.tpOnline.UseVisualStyleBackColor = true;
            // 
            // FrmChipDataEditor
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tcChipDataEditor);
            this.Name = "FrmChipDataEditor";
            this.tcChipDataEditor.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The page fields outlive their removal from the tab control, which SetTabPageState relies
        /// on to show pages again.
        /// </summary>
        private TabControl tcChipDataEditor;
        private TabPage tpCfg;
        private TabPage tpFlashEditor;       
        private TabPage tpEEEditor;
        private TabPage tpCfgEditor;
        private TabPage tpOnline;
        private TabPage tpBootRom;
    }
}
