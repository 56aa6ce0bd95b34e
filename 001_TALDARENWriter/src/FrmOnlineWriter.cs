/*
 * Shows what a connected programmer device reads back from the chip for one MCU series: ROM,
 * BootRom and EEPROM bytes go into three read-only hex boxes, and decoded configuration values go
 * into a list view. The Read and Verify buttons each start a worker thread that runs a fixed
 * command sequence through ExecuteCommand, with progress slices that add up to 100. The Sync
 * button copies config, ROM, BootRom and EEPROM data from Global.WriterData into
 * Global.WriterDataOnline and reloads the views. Helpers called from worker threads check
 * InvokeRequired and re-run themselves on the UI thread through the local delegates. InitialData
 * must run before Read, Verify or Sync, because those read
 * Global.WriterDataOnline[_mcuType].McuInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.Forms;
using TALDAREN.USBHid.Core;
using TALDAREN.Writer.DelegateSet;

namespace TALDAREN.Writer
{
    public partial class FrmOnlineWriter : Form
    {
        #region Field
        /// <summary>
        /// Series key used to index both Global.WriterDataOnline and Global.WriterData. It is set
        /// once in the constructor.
        /// </summary>
        private McuSeriesType _mcuType;
        /// <summary>
        /// Name of the chip last passed to InitialData. It stays null until the first call and lets
        /// repeated calls with the same chip skip re-initialisation.
        /// </summary>
        private string _mcuName;
        /// <summary>
        /// Config name/value pairs shown in the list view, rebuilt by UpdateConfigDataListView.
        /// ConfigDatasChanged uses it as the "before" state and ReportVerifyInvalidConfigDatas uses
        /// it as the file-side values.
        /// </summary>
        private Dictionary<string, string> _configItemsDic;
        /// <summary>
        /// Key of the chip-name row, which is always the first entry added to _configItemsDic.
        /// ConfigDatasChanged reads it with the indexer, so every rebuild must keep adding it.
        /// </summary>
        private readonly string MCU_NAME_LABLE = "McuType";
        #endregion
        #region Constructor
        /// <summary>
        /// InitializeComponent must run first, because InitBytePerLineCombobox sets SelectedIndex.
        /// That fires tscmbBytesPerLine_SelectedIndexChanged, which writes BytesPerLine on all
        /// three hex boxes.
        /// </summary>
        public FrmOnlineWriter(McuSeriesType mcuSeriesType)
        {
            InitializeComponent();
            // For example, EE77 selects index 3, which gives 8 bytes per line in every hex box.
            InitBytePerLineCombobox(mcuSeriesType);
            InitHexBox(hbRom, mcuSeriesType);
            InitHexBox(hbEEPRom, mcuSeriesType);
            InitHexBox(hbBootRom, mcuSeriesType);
            InitConfigListView();
            _mcuType = mcuSeriesType;
            _configItemsDic = new Dictionary<string, string>();
        }
        #endregion
        #region Public Method
        /// <summary>
        /// Re-initialises the online data only when the chip changes, but always refreshes the
        /// config list view. McuInfo is stored before SetConfigDatas and the three Initial* calls,
        /// because they read McuInfo sizes and the config series.
        /// </summary>
        public void InitialData(Mcu mcuInfo)
        {
            // True on the first call, when _mcuName is null, or when a different chip name
            // arrives. Passing the same chip again keeps any data already read from the device.
            if (String.IsNullOrEmpty(_mcuName) || _mcuName != mcuInfo.Name)//没有初始化过，或者重新选择了芯片时
            {
                _mcuName = mcuInfo.Name;
                Global.WriterDataOnline[_mcuType].McuInfo = Global.Clone(mcuInfo);
                Global.WriterDataOnline[_mcuType].SetConfigDatas(this._mcuName);
                InitialRomData();
                InitialBootRomData();
                InitialEepromData();
            }
            // Refreshing the list also fills _configItemsDic, so a later Read has a baseline to
            // diff against. Without it, ConfigDatasChanged returns early.
            UpdateConfigDataListView();
        }
        #endregion
        #region Event

        /// <summary>
        /// The handler returns at once and ReadData runs on a new thread. Everything ReadData does
        /// to controls therefore goes through the Invoke-aware helpers.
        /// </summary>
        private void tsbtnRead_Click(object sender, EventArgs e)
        {
            ClearLog();
            LogAppend("Reading...", Color.Black);
            var task = new Thread(ReadData);
            task.Start();
        }

        private void tsbtnVerify_Click(object sender, EventArgs e)
        {
            ClearLog();
            LogAppend("Verifying...", Color.Black);
            // Clears earlier mismatch marks on hbRom before the new verify. Marks on hbBootRom and
            // hbEEPRom are replaced only when a later report targets those boxes.
            this.SetMarkDataPosesOfHexBox(new List<long>(), hbRom);
            var task = new Thread(VerifyData);
            task.Start();
        }

        /// <summary>
        /// Runs on the UI thread, so the Load* helpers take their direct branch. The config list is
        /// refreshed without calling ConfigDatasChanged, so a sync writes nothing to the log.
        /// </summary>
        private void tsbtnSync_Click(object sender, EventArgs e)
        {
            Global.WriterDataOnline[_mcuType].SetConfigDatas(Global.WriterData[_mcuType].CfgDataProcessor.ConfigDatas);
            // This rebuilds _configItemsDic from the synced config, so the next Read compares
            // device values against these synced values.
            UpdateConfigDataListView();

            //Rom处理
            if (Global.WriterDataOnline[_mcuType].McuInfo.RomSize != Global.WriterData[_mcuType].McuInfo.RomSize)
            {
                // When the sizes differ, the online size is set to the Global.WriterData value and
                // the defaults are rebuilt before SetRomDatas copies the data in.
                Global.WriterDataOnline[_mcuType].McuInfo.RomSize = Global.WriterData[_mcuType].McuInfo.RomSize;
                Global.WriterDataOnline[_mcuType].SetDefaultRomDatas();
            }
            Global.WriterDataOnline[_mcuType].SetRomDatas(Global.WriterData[_mcuType].RomDatas);
            this.LoadHexByteProviderForRom();

            //Bootrom处理
            if (Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize != Global.WriterData[_mcuType].McuInfo.BootRomSize)
            {
                Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize = Global.WriterData[_mcuType].McuInfo.BootRomSize;
                Global.WriterDataOnline[_mcuType].SetDefaultBootRomDatas();
            }
            Global.WriterDataOnline[_mcuType].SetBootRomDatas(Global.WriterData[_mcuType].BootRomDatas);
            // The BootRom view gets a byte provider here. InitialBootRomData does not load
            // hbBootRom.
            this.LoadHexByteProviderForBootRom();
            //根据芯片信息安排显示BootRom数据
            this.ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize, DataType.BootRom);

            //EEPROM处理
            Global.WriterDataOnline[_mcuType].SetEEDatas(Global.WriterData[_mcuType].EeDatas);
            // EEPROM data has no size check here. The tab is still shown or hidden by the online
            // McuInfo.EepromSize.
            this.LoadHexByteProviderForEE();
            //根据芯片信息安排显示EEPROM数据
            this.ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.EepromSize, DataType.Eeprom);
        }
        #endregion
        #region Private Method
        /// <summary>
        /// Worker-thread read with progress slices Prepare 5, ReadOnline 70, ReadConfigOnline 10,
        /// ReadEeOnline 10 and WrapUp 5, for 100 in total. Any failed step returns at once; by then
        /// ExecuteCommand has already logged the failure and reset the bar to 0.
        /// </summary>
        private void ReadData()
        {
            int progBarValue = 0;

            // One builder is shared by every step, so a failure prints all text the earlier steps
            // added as well.
            StringBuilder log = new StringBuilder();

            // The tag is passed to the data commands only; Prepare and WrapUp receive null.
            OnlineCommandTagInfo commandTag=new OnlineCommandTagInfo(OnlineCommandType.ReadCommand,this._mcuType);
            DelegateCollection.OnUpdateProgressBar(progBarValue);

            if (!ExecuteCommand(TALDARENCommandType.Prepare, 5, ref progBarValue, log)) return;
            if (!ExecuteCommand(TALDARENCommandType.ReadOnline, 70, ref progBarValue, log, commandTag)) return;
            if (!ExecuteCommand(TALDARENCommandType.ReadConfigOnline, 10, ref progBarValue, log, commandTag)) return;
            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize > 0)
            {
                if (!ExecuteCommand(TALDARENCommandType.ReadEeOnline, 10, ref progBarValue, log, commandTag)) return;
            }
            else
            {
                // Keeps the total on track when there is no EEPROM: for example 85 after the
                // config step becomes 95, and WrapUp brings it to 100.
                progBarValue += 10;
            }
            if (!ExecuteCommand(TALDARENCommandType.WrapUp, 5, ref progBarValue, log)) return;
            // Sets 100 explicitly rather than relying on the running total.
            DelegateCollection.OnUpdateProgressBar(100);

            // Checksums are recomputed from the freshly read buffers before they are formatted. X4
            // gives four hex digits, for example 0x1A2B.
            Global.WriterDataOnline[_mcuType].UpdateCrcAndChecksum();
            string msg = string.Format("Read OK!\n RomCRC : 0x{0}\n CfgCRC : 0x{1}\nDataCRC : 0x{2}\n CfgSum : 0x{3}", Global.WriterDataOnline[_mcuType].CodeCRC16.ToString("X4"), Global.WriterDataOnline[_mcuType].ConfigCRC16.ToString("X4"), Global.WriterDataOnline[_mcuType].DataCRC16.ToString("X4"), Global.WriterDataOnline[_mcuType].ConfigChecksum.ToString("X4"));
            LogAppend(msg, Color.Black);

            // Called from the worker thread, so each helper marshals to the UI thread through
            // Invoke and blocks until it is done.
            LoadHexByteProviderForRom();
            // Diffs the config shown before this read against the values just read, then logs the
            // changes.
            ConfigDatasChanged();
            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize > 0)
            {
                LoadHexByteProviderForEE();
            }
        }
        /// <summary>
        /// Same command order and progress slices as ReadData, but the tag carries VerifyCommand.
        /// After each data step, any mismatches in commandTag.Invalids are reported and then
        /// cleared, so the next step reports only its own entries. "Verify OK!" is logged whenever
        /// every command succeeds, whether or not mismatches were reported.
        /// </summary>
        private void VerifyData()
        {
            int progBarValue = 0;

            StringBuilder log = new StringBuilder();
            DelegateCollection.OnUpdateProgressBar(progBarValue);
            OnlineCommandTagInfo commandTag=new OnlineCommandTagInfo(OnlineCommandType.VerifyCommand,this._mcuType);

            if (!ExecuteCommand(TALDARENCommandType.Prepare, 5, ref progBarValue, log)) return;
            if (ExecuteCommand(TALDARENCommandType.ReadOnline, 70, ref progBarValue, log, commandTag))
            {
                // A single Invalids object is shared by all steps, which is why it is cleared
                // after each report.
                if (commandTag.Invalids.InvalidDataPairs.Count > 0)
                {
                    this.ReportVerifyInvalidDatas(commandTag.Invalids);
                    commandTag.Invalids.InvalidDataPairs.Clear();
                }
            }
            else
                return;

            if (ExecuteCommand(TALDARENCommandType.ReadConfigOnline, 10, ref progBarValue, log, commandTag))
            {
                if (commandTag.Invalids.InvalidDataPairs.Count > 0)
                {
                    // Config mismatches are index/value pairs into the config words, so they go
                    // through the decoding reporter instead of hex-box marking.
                    this.ReportVerifyInvalidConfigDatas(commandTag.Invalids);
                    commandTag.Invalids.InvalidDataPairs.Clear();
                }
            }
            else
                return;

            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize > 0)
            {
                if (ExecuteCommand(TALDARENCommandType.ReadEeOnline, 10, ref progBarValue, log, commandTag))
                {
                    if (commandTag.Invalids.InvalidDataPairs.Count > 0)
                    {
                        this.ReportVerifyInvalidDatas(commandTag.Invalids);
                        commandTag.Invalids.InvalidDataPairs.Clear();
                    }
                }
                else
                    return;
            }
            else
            {
                progBarValue += 10;
            }

            if (!ExecuteCommand(TALDARENCommandType.WrapUp, 5, ref progBarValue, log)) return;
            DelegateCollection.OnUpdateProgressBar(100);
            LogAppend("Verify OK!", Color.Black);
        }
        /// <summary>
        /// Picks the hex box from InvalidDataType, marks every mismatched address, and logs the
        /// count plus one line per pair in red. For an unknown type nothing is marked and the count
        /// header is omitted.
        /// </summary>
        private void ReportVerifyInvalidDatas(InvalidData invalidDatas)
        {
            StringBuilder log = new StringBuilder();
            HexBox hb = null;
            switch (invalidDatas.InvalidDataType)
            {
                case DataType.Rom:
                    log.AppendFormat("Invalid Rom Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                    hb = hbRom; 
                    break;
                case DataType.BootRom:
                    log.AppendFormat("Invalid BootRom Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                    hb = hbBootRom; 
                    break;
                case DataType.Eeprom:
                    log.AppendFormat("Invalid EEPROM Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                    hb = hbEEPRom; 
                    break;
            }
            List<long> poses = new List<long>();
            foreach (var item in invalidDatas.InvalidDataPairs)
            {
                // The keys are data addresses and double as HexBox positions.
                poses.Add((long)item.Key);
                // X6 pads the address to six hex digits, for example key 0x1F prints as 00001F.
                log.AppendFormat("Data Address: {0:X6}H; File Data: {1}; IC Data: {2}\r\n", item.Key, item.Value.OriginData, item.Value.McuData);
            }
            // The new list replaces the box's previous marks.
            if (hb != null) this.SetMarkDataPosesOfHexBox(poses, hb);
            if (log.Length > 0) LogAppend(log.ToString(), Color.Red);
        }
        /// <summary>
        /// Rebuilds the config words as the IC holds them: a copy of the current online words, with
        /// each mismatched index overwritten by the device value. It then decodes them into named
        /// items and logs each item whose decoded value differs from the pairs in _configItemsDic.
        /// </summary>
        private void ReportVerifyInvalidConfigDatas(InvalidData invalidDatas)
        {
            List<int> curConfigValues = new List<int>(Global.WriterDataOnline[_mcuType].CfgDataProcessor.ConfigDatas);
            foreach (var item in invalidDatas.InvalidDataPairs)
            {
                // Indexes beyond the current config word list are ignored.
                if (item.Key < curConfigValues.Count)
                {
                    try
                    {
                        // McuData is parsed as hex, for example "3FFF" becomes 16383. Unparsable
                        // values are skipped and keep the current word.
                        curConfigValues[item.Key] = Convert.ToInt32(item.Value.McuData,16);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            var log = new StringBuilder();
            log.AppendFormat("Invalid Config Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);            
            // The rebuilt words are decoded with the chip's config series into the same structure
            // the list view uses.
            var curCfgDataTable = Global.WriterDataOnline[_mcuType].CfgDataProcessor.GetConfigInfoPairsBySpecifiedDatas(Global.WriterDataOnline[_mcuType].McuInfo.McuConfigSeries, curConfigValues);
            Dictionary<string, string> configItemsDic = GetConfigInfoPairs(curCfgDataTable);
            // Only keys present in both dictionaries are compared. The chip-name entry is not
            // produced by decoding, so it is never printed here.
            foreach (var item in _configItemsDic)
            {
                if (configItemsDic.ContainsKey(item.Key) && configItemsDic[item.Key] != item.Value)
                {
                    log.AppendLine(string.Format("{0}:{1}(IC)<->{2}(File) ", item.Key.PadRight(16), configItemsDic[item.Key], item.Value));
                }
            }
            LogAppend(log.ToString(), Color.Red);            
        }

        /// <summary>
        /// All three boxes are read-only views. EE77 shows 14-bit data cells and every other series
        /// shows 8-bit cells. UseFixedBytesPerLine makes the combo box value decide the line width.
        /// </summary>
        private void InitHexBox(HexBox hb, McuSeriesType mcuSeriesType)
        {
            hb.ReadOnly = true;
            if (mcuSeriesType == McuSeriesType.EE77)
            {
                hb.BitNumPerData = BitNumPerData.Bit14;
            }
            else
            {
                hb.BitNumPerData = BitNumPerData.Bit8;
            }

            // Each box gets its own Font built from the system message-box font family, size and
            // style.
            hb.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, SystemFonts.MessageBoxFont.Size, SystemFonts.MessageBoxFont.Style);
            hb.LineInfoVisible = true;
            hb.ColumnInfoVisible = true;
            hb.VScrollBarVisible = true;
            hb.UseFixedBytesPerLine = true;
        }
        /// <summary>
        /// Resets the online ROM buffer to defaults and loads it into hbRom at once.
        /// </summary>
        private void InitialRomData()
        {
            Global.WriterDataOnline[_mcuType].SetDefaultRomDatas();
            LoadHexByteProviderForRom();
        }
        /// <summary>
        /// Resets BootRom defaults and sets tab visibility but assigns no provider to hbBootRom;
        /// LoadHexByteProviderForBootRom is called only from Sync.
        /// </summary>
        private void InitialBootRomData()
        {
            Global.WriterDataOnline[_mcuType].SetDefaultBootRomDatas();
            this.ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize, DataType.BootRom);
        }
        /// <summary>
        /// Two detail columns, Config and Value, each 100 pixels wide and centred.
        /// </summary>
        private void InitConfigListView()
        {
            this.lvConfigDisp.View = View.Details;
            this.lvConfigDisp.GridLines = true;
            this.lvConfigDisp.Columns.Add("Config", 100, HorizontalAlignment.Center);
            this.lvConfigDisp.Columns.Add("Value", 100, HorizontalAlignment.Center);
        }
        /// <summary>
        /// With no EEPROM the online EE data is cleared. Otherwise defaults are built only when
        /// XMLDataProcessor has config parameter info for the series; without it, the existing EE
        /// data and view stay as they were.
        /// </summary>
        private void InitialEepromData()
        {
            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize <= 0) Global.WriterDataOnline[_mcuType].ClearEeDatas();//清除Ee数据
            else//重新初始化ByteProvider
            {
                if (XMLDataProcessor.GetInstance().GetConfigParamInfo(Global.WriterDataOnline[_mcuType].McuInfo.McuConfigSeries) != null)
                {
                    Global.WriterDataOnline[_mcuType].SetDefaultEeDatas();
                    LoadHexByteProviderForEE();
                }
            }

            //根据芯片信息安排显示EEPROM数据
            this.ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.EepromSize, DataType.Eeprom);
        }
        /// <summary>
        /// Shows or hides the BootRom or EEPROM tab by size; other data types return with no
        /// change. A shown page is inserted directly after tpRom, so showing EEPROM and then
        /// BootRom gives the order Rom, BootRom, EEPROM.
        /// </summary>
        private void ManageTabPageAbility(int dataSize, DataType dataType)
        {
            TabPage tpDisp = null;
            switch (dataType)
            {
                case DataType.BootRom: tpDisp = this.tpBootRom; break;
                case DataType.Eeprom: tpDisp = this.tpEEPRom; break;
                default: return;
            }
            if (dataSize > 0)
            {
                int index = this.tabControl1.TabPages.IndexOf(this.tpRom);
                // If tpRom is not in the tab control, nothing is inserted.
                if (index != -1)
                {
                    // Skips pages that are already present, so repeated calls do not add
                    // duplicates.
                    if (this.tabControl1.TabPages.IndexOf(tpDisp) == -1)
                    {
                        this.tabControl1.TabPages.Insert(index + 1, tpDisp);
                    }
                }
            }
            else
            {
                // Detaching through Parent removes the page from tabControl1. The field keeps the
                // page so it can be inserted again later.
                tpDisp.Parent = null;
            }
        }
        /// <summary>
        /// Rebinds hbRom to the current online ROM buffer on the UI thread. The old provider is
        /// disposed first, and a new DynamicByteProvider is created only when RomDatas has entries,
        /// so an empty buffer leaves the box with no provider. Errors are shown and then rethrown.
        /// </summary>
        private void LoadHexByteProviderForRom()
        {
            if (this.hbRom.InvokeRequired)
            {
                LoadHexByteProviderCallback d = LoadHexByteProviderForRom;
                // Control.Invoke runs synchronously, so the worker waits and the following steps
                // see the view already updated. An exception thrown on the UI thread is rethrown
                // on the calling thread.
                this.hbRom.Invoke(d);
            }
            else
            {
                if (this.hbRom.ByteProvider != null)
                {
                    CleanUp(hbRom);
                }
                try
                {
                    if (Global.WriterDataOnline[_mcuType].RomDatas.Count > 0)
                    {
                        this.hbRom.ByteProvider = new DynamicByteProvider(Global.WriterDataOnline[_mcuType].RomDatas);
                    }
                }
                catch (Exception ex)
                {
                    Global.ShowError(ex);
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Same pattern as the ROM loader, for hbBootRom and BootRomDatas.
        /// </summary>
        private void LoadHexByteProviderForBootRom()
        {
            if (this.hbBootRom.InvokeRequired)
            {
                LoadHexByteProviderCallback d = LoadHexByteProviderForBootRom;
                this.hbBootRom.Invoke(d);
            }
            else
            {
                if (this.hbBootRom.ByteProvider != null)
                {
                    CleanUp(hbBootRom);
                }
                try
                {
                    if (Global.WriterDataOnline[_mcuType].BootRomDatas.Count > 0)
                    {
                        this.hbBootRom.ByteProvider = new DynamicByteProvider(Global.WriterDataOnline[_mcuType].BootRomDatas);
                    }
                }
                catch (Exception ex)
                {
                    Global.ShowError(ex);
                    throw ex;
                }
            }
        }
        /// <summary>
        /// Same pattern for EEPROM, but the cell width is also set from the data's bit count.
        /// </summary>
        private void LoadHexByteProviderForEE()
        {
            if (this.hbEEPRom.InvokeRequired)
            {
                LoadHexByteProviderCallback d = LoadHexByteProviderForEE;
                this.hbEEPRom.Invoke(d);
            }
            else
            {
                if (this.hbEEPRom.ByteProvider != null)
                {
                    CleanUp(hbEEPRom);
                }
                try
                {
                    if (Global.WriterDataOnline[_mcuType].EeDatas.Count > 0)
                    {
                        // Set before the provider is assigned. For example, EEDataBitNum 14 gives
                        // Bit14 and 8 gives Bit8; with empty EE data the previous width stays.
                        this.hbEEPRom.BitNumPerData = Global.WriterDataOnline[_mcuType].EEDataBitNum > 8 ? BitNumPerData.Bit14 : BitNumPerData.Bit8;
                        this.hbEEPRom.ByteProvider = new DynamicByteProvider(Global.WriterDataOnline[_mcuType].EeDatas);
                    }
                }
                catch (Exception ex)
                {
                    Global.ShowError(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Disposes the provider when it implements IDisposable and detaches it, so the hex box
        /// never holds a disposed provider.
        /// </summary>
        private void CleanUp(HexBox hb)
        {
            if (hb.ByteProvider != null)
            {
                var provider = hb.ByteProvider as IDisposable;
                if (provider != null)
                {
                    provider.Dispose();
                }
                hb.ByteProvider = null;
            }
        }

        /// <summary>
        /// Flattens decoded config entries into display pairs. A radio entry maps CfgId to the
        /// selected option text. Each check attribute maps "CfgId[Name]" to ENABLE or DISABLE.
        /// Text-box bytes become a hex string with the highest index first, so [0x34, 0x12] gives
        /// "0x1234". Dictionary.Add throws if a key repeats, for example a CfgId with both radio
        /// options and text-box data.
        /// </summary>
        private Dictionary<string, string> GetConfigInfoPairs(List<CurrentConfigData> curCfgDataTable)
        {
            Dictionary<string, string> configItemsDic = new Dictionary<string, string>();
            foreach (CurrentConfigData item in curCfgDataTable)
            {
                if (item.RadioAttrList.Count > 0)
                {
                    // SelRadioAttrIndex must be a valid index into RadioAttrList.
                    configItemsDic.Add(item.CfgId, item.RadioAttrList[item.SelRadioAttrIndex]);
                }
                foreach (var attr in item.CheckAttrList)
                {
                    configItemsDic.Add(string.Format("{0}[{1}]", item.CfgId, attr.Name), attr.Checked ? "ENABLE" : "DISABLE");
                }
                if (item.TextBoxData.TextBoxDataList.Count > 0)
                {
                    StringBuilder instanceValue = new StringBuilder("0x");
                    for (int i = item.TextBoxData.TextBoxDataList.Count - 1; i >= 0; i--)
                    {
                        instanceValue.AppendFormat("{0:X2}", item.TextBoxData.TextBoxDataList[i]);
                    }
                    configItemsDic.Add(item.CfgId, instanceValue.ToString());
                }
            }
            return configItemsDic;
        }

        /// <summary>
        /// Rebuilds the list rows and _configItemsDic together from the online config table, with
        /// the chip-name row first. BeginUpdate and EndUpdate hold redrawing until every row is
        /// added.
        /// </summary>
        private void UpdateConfigDataListView()
        {
            if (this.lvConfigDisp.InvokeRequired)
            {
                UpdateConfigDataListViewDelegate d = UpdateConfigDataListView;
                this.lvConfigDisp.Invoke(d);
            }
            else
            {
                this.lvConfigDisp.BeginUpdate();

                this.lvConfigDisp.Items.Clear();
                this._configItemsDic.Clear();

                ListViewItem item = new ListViewItem();
                item.Text = MCU_NAME_LABLE;
                item.SubItems.Add(Global.WriterDataOnline[_mcuType].McuInfo.Name);
                this.lvConfigDisp.Items.Add(item);
                // The stored chip name comes from Global.WriterData, while the row shows the
                // Global.WriterDataOnline name. ConfigDatasChanged compares these stored values.
                _configItemsDic.Add(MCU_NAME_LABLE, Global.WriterData[_mcuType].McuInfo.Name);

                Dictionary<string, string> configItemsDic = GetConfigInfoPairs(Global.WriterDataOnline[_mcuType].CfgDataProcessor.CurrCfgDataTable);
                foreach (var cfgItem in configItemsDic)
                {
                    ListViewItem cfgInfoItem = new ListViewItem();
                    cfgInfoItem.Text = cfgItem.Key;
                    cfgInfoItem.SubItems.Add(cfgItem.Value);
                    this.lvConfigDisp.Items.Add(cfgInfoItem);
                    this._configItemsDic.Add(cfgItem.Key, cfgItem.Value);
                }

                this.lvConfigDisp.EndUpdate();
            }
        }
        /// <summary>
        /// Snapshots the displayed pairs, refreshes the list, then logs the differences under the
        /// ConfigChangeInfo header. An empty snapshot, meaning nothing was shown yet, logs nothing.
        /// </summary>
        private void ConfigDatasChanged()
        {
            Dictionary<string, string> backupCfgItemDic = new Dictionary<string, string>(this._configItemsDic);

            UpdateConfigDataListView();

            if (backupCfgItemDic.Count == 0) return;
            StringBuilder info = new StringBuilder();

            // If the chip name is unchanged, each changed item is listed as "name(padded to
            // 16):old->new". If the name changed, only the name line is written. Keys new in the
            // refreshed set are skipped.
            if (backupCfgItemDic[MCU_NAME_LABLE] == this._configItemsDic[MCU_NAME_LABLE])
            {
                foreach (var item in this._configItemsDic)
                {
                    if (backupCfgItemDic.ContainsKey(item.Key) && backupCfgItemDic[item.Key] != item.Value)
                    {
                        info.AppendLine(string.Format("{0}:{1}->{2} ", item.Key.PadRight(16), backupCfgItemDic[item.Key], item.Value));
                    }
                }
            }
            else
            {
                info.AppendLine(string.Format("{0}:{1}->{2} ", MCU_NAME_LABLE.PadRight(16), backupCfgItemDic[MCU_NAME_LABLE], this._configItemsDic[MCU_NAME_LABLE]));
            }

            if (info.Length > 0)
            {
                info.Insert(0, WriterStrings.ConfigChangeInfo);
                LogAppend(info.ToString(), Color.Black);
            }            
        }

        /// <summary>
        /// Runs one command step. The device connection is checked on every call. The online read
        /// and verify commands drive their own transfer and progress, and any other command does
        /// one request/response exchange over UsbCommunicate. On failure the accumulated log is
        /// printed in red, the bar is reset to 0 and false is returned.
        /// </summary>
        private bool ExecuteCommand(TALDARENCommandType cmdType, int progBarRange, ref int progBarValue, StringBuilder log,object tag=null)
        {
            // When the device is not connected, only the connection message is logged; text
            // already in the log builder is not printed.
            if (!FrmConfiguration.UsbCommunicate.ConnectDevice())
            {
                LogAppend("烧写器设备未连接，请检查！", Color.Red);
                DelegateCollection.OnUpdateProgressBar(0);
                return false;
            }

            bool bExecRet = true;
            CommandBase cmdObject = CommandFactory.CreatCommand(cmdType, _mcuType,tag);
            if (cmdObject is CommandReadDataOnline)
            {
                // These command types receive the whole slice, for example 70 for ReadOnline, and
                // advance progBarValue themselves.
                if (!((CommandReadDataOnline)cmdObject).Execute(progBarRange, ref progBarValue, log)) bExecRet = false;
            }
            else if (cmdObject is CommandVerifyDataOnline)
            {
                if (!((CommandVerifyDataOnline)cmdObject).Execute(progBarRange, ref progBarValue, log)) bExecRet = false;
            }
            else
            {
                var outputData = cmdObject.GetOutputData();
                var inputData = FrmConfiguration.UsbCommunicate.Communicate(outputData);
                if (cmdObject.ParseInputData(null, inputData, log))
                {
                    // A single-exchange step adds its whole slice at once, for example Prepare
                    // takes the bar from 0 to 5.
                    progBarValue += progBarRange;
                    DelegateCollection.OnUpdateProgressBar(progBarValue);
                }
                else bExecRet = false;
            }
            if (bExecRet == false)
            {
                if (log.Length > 0) LogAppend(log.ToString(), Color.Red);
                LogAppend("执行失败", Color.Red);
                DelegateCollection.OnUpdateProgressBar(0);
            }
            return bExecRet;
        }
        #endregion

        #region Utility

        /// <summary>
        /// Ignores null or empty text. Otherwise it appends "time: text" plus a newline in the
        /// given colour. On the Invoke path the original text is passed, so the timestamp is taken
        /// again on the UI thread.
        /// </summary>
        public void LogAppend(string text, Color color)
        {
            if (String.IsNullOrEmpty(text)) return;
            StringBuilder content = new StringBuilder();
            content.AppendFormat("{0}: {1}\n", DateTime.Now.ToString(), text);
            if (rtbLog.InvokeRequired)
            {
                LogAppendCallback d = LogAppend;
                rtbLog.Invoke(d, new object[] { text, color });
            }
            else
            {
                // Setting SelectionColor before AppendText colours the newly appended text.
                rtbLog.SelectionColor = color;
                rtbLog.AppendText(content.ToString());
            }
        }

        /// <summary>
        /// Clears the log box and can be called from any thread.
        /// </summary>
        public void ClearLog()
        {
            if (rtbLog.InvokeRequired)
            {
                ClearLogDelegate d = ClearLog;
                rtbLog.Invoke(d);
            }
            else
            {
                rtbLog.Clear();
            }
        }

        /// <summary>
        /// Assigns the list itself to MarkDataPoses on the UI thread; an empty list clears the
        /// marks.
        /// </summary>
        private void SetMarkDataPosesOfHexBox(List<long> poses, HexBox hb)
        {
            //更新MarkDataPoses窗口
            if (hb.InvokeRequired)
            {
                SetMarkDataPosOfHexBoxCallback d = SetMarkDataPosesOfHexBox;
                hb.Invoke(d, new object[] { poses, hb });
            }
            else
            {
                hb.MarkDataPoses = poses;
            }
        }
       
        /// <summary>
        /// Item i is labelled with 1 &lt;&lt; i bytes. EE77 offers 1, 2, 4 and 8 and defaults to 8;
        /// other series offer 1 to 16 and default to 16. The item index is what the change handler
        /// turns into BytesPerLine.
        /// </summary>
        private void InitBytePerLineCombobox(McuSeriesType mcuSeriesType)
        {
            //初始化每行显示的字节数量
            if (mcuSeriesType == McuSeriesType.EE77)
            {
                string[] bytesPerLineItem = new string[4];
                for (int i = 0; i < 4; i++)
                {
                    StringBuilder temp = new StringBuilder();
                    temp.AppendFormat("{0} {1}B", WriterStrings.BytesPerLinesCommon, (1 << i));
                    bytesPerLineItem[i] = temp.ToString();
                }
                this.tscmbBytesPerLine.Items.AddRange(bytesPerLineItem);
                this.tscmbBytesPerLine.SelectedIndex = 3;
            }
            else
            {
                string[] bytesPerLineItem = new string[5];
                for (int i = 0; i < 5; i++)
                {
                    StringBuilder temp = new StringBuilder();
                    temp.AppendFormat("{0} {1}B", WriterStrings.BytesPerLinesCommon, (1 << i));
                    bytesPerLineItem[i] = temp.ToString();
                }
                this.tscmbBytesPerLine.Items.AddRange(bytesPerLineItem);
                this.tscmbBytesPerLine.SelectedIndex = 4;
            }
        }
        #endregion
        #region Local Delegate
        /// <summary>
        /// Signatures match the methods that re-invoke themselves through Control.Invoke when
        /// called off the UI thread.
        /// </summary>
        private delegate void LoadHexByteProviderCallback();
        private delegate void LogAppendCallback(string text, Color color);
        private delegate void SetMarkDataPosOfHexBoxCallback(List<long> poses, HexBox hb);
        private delegate void UpdateConfigDataListViewDelegate();
        private delegate void ClearLogDelegate();
        #endregion  

        /// <summary>
        /// Applies one width to all three boxes, for example index 2 gives 4 bytes per line.
        /// </summary>
        private void tscmbBytesPerLine_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.hbRom.BytesPerLine = (1 << this.tscmbBytesPerLine.SelectedIndex);
            this.hbEEPRom.BytesPerLine = (1 << this.tscmbBytesPerLine.SelectedIndex);
            this.hbBootRom.BytesPerLine = (1 << this.tscmbBytesPerLine.SelectedIndex);
        }
    }
}
