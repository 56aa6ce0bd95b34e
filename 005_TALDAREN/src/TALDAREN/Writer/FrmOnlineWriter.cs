/*
 * Reads a device's memory over USB HID, shows it beside the loaded image, and compares the two.
 * The Read, Verify and Read Info buttons each run a version check on the UI thread and then start
 * a worker thread. That thread sets wafer bin data, sends an init command, runs chunked read or
 * verify commands, and always sends QuitMcuMode before reporting. Device data is kept in the
 * shared Global.WriterDataOnline[_mcuType], while Sync copies the loaded image from
 * Global.WriterData into it. Read-only hex views and a two-column config grid are refreshed from
 * that shared data through helpers that marshal to the UI thread. The constructor must run before
 * InitialData, and both must run before any button is used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TALDAREN.USBHid.Core;
using TALDAREN.Forms;
using TALDAREN.Writer.UsbCommunicate;

namespace TALDAREN.Writer
{
    public partial class FrmOnlineWriter : Form
    {
        /// <summary>
        /// Key for the MCU name in _configItemsDic. UpdateConfigDataListView always adds it first,
        /// and ShowConfigChangeInfos indexes it without a ContainsKey check.
        /// </summary>
        private readonly string MCU_NAME_LABLE = "McuType";

        /// <summary>
        /// Selects which entry of Global.WriterDataOnline, Global.WriterData and
        /// Global.ConfigurationPara every method of this form reads and writes.
        /// </summary>
        private McuSeriesType _mcuType;
        /// <summary>
        /// Set from mcuInfo.Name in InitialData.
        /// </summary>
        private string _mcuName;

        /// <summary>
        /// Name/value pairs of what the config grid currently shows. Keys are a CfgId,
        /// "CfgId[checkName]", or MCU_NAME_LABLE. Dictionary.Add throws on a repeated key, so the
        /// shown config items must produce distinct keys.
        /// </summary>
        private Dictionary<string, string> _configItemsDic;
        /// <summary>
        /// Copy of _configItemsDic taken in ReadData just before the grid is refilled with device
        /// data. It stays null until the first successful read.
        /// </summary>
        private Dictionary<string, string> _originalConfigItemsDic;
        /// <summary>
        /// DataTable bound to dgvCfgInfo. It is created on the first refill and then reused: its
        /// rows are cleared each time, but the table object is kept.
        /// </summary>
        private DataTable _dtConfigInfo;


        /// <summary>
        /// Takes the series type that picks the data width and the bytes-per-line choices.
        /// _configItemsDic is created here, so UpdateConfigDataListView can only run after
        /// construction completes.
        /// </summary>
        public FrmOnlineWriter(McuSeriesType mcuSeriesType)
        {
            // Must come first because every later step touches designer-created controls.
            InitializeComponent();

            // Setting SelectedIndex in here raises SelectedIndexChanged, which writes BytesPerLine
            // on all four hex boxes. This works because InitializeComponent has already created
            // them.
            InitBytePerLineCombobox(mcuSeriesType);

            InitHexBox(this.hbRom, mcuSeriesType);
            InitHexBox(this.hbEEPRom, mcuSeriesType);
            InitHexBox(this.hbInfoData, mcuSeriesType);
            // InitHexBox gives MasterSeries 16-bit cells; info data is always shown as 8-bit
            // cells, so it is overridden right after.
            this.hbInfoData.BitNumPerData = BitNumPerData.EightBits;
            InitHexBox(this.hbBootRom, mcuSeriesType);

            _mcuType = mcuSeriesType;
            _configItemsDic = new Dictionary<string, string>();
        }

        /// <summary>
        /// Prepares the online data for one MCU and fills the views with defaults before anything
        /// is read. InitialConfigData must run first, because the CfgSize check below reads the
        /// processor it creates.
        /// </summary>
        public void InitialData(Mcu mcuInfo)
        {
            _mcuName = mcuInfo.Name;
            // The online copy stores the result of Global.Clone, so size changes made later by
            // SetRomDatas(int) or SetBootRomDatas act on that stored object rather than on the
            // caller's mcuInfo.
            Global.WriterDataOnline[_mcuType].McuInfo = Global.Clone(mcuInfo);
            InitialConfigData();
            InitialRomData();
            InitialBootRomData();
            InitialEepromData();
            InitialInfoData();

            // A CfgSize of 0 means config is decoded from ROM contents (CurCfgInfosFromRom);
            // otherwise the processor's table is used. In both branches the grid is filled from
            // Global.WriterData.
            if (Global.WriterDataOnline[_mcuType].CfgDataProcessor.CfgSize == 0)
            {
                UpdateConfigDataListView(Global.WriterData[_mcuType].CurCfgInfosFromRom);
            }
            else
            {
                UpdateConfigDataListView(Global.WriterData[_mcuType].CfgDataProcessor.CurCfgDataTable);
            }
        }

        /// <summary>
        /// Clears the log and stops on a firmware version mismatch, logging the text that
        /// IsFWVersionConsistent built. Otherwise the work moves to a new thread so the UI stays
        /// responsive during the HID transfer.
        /// </summary>
        private void tsbtnRead_Click(object sender, EventArgs e)
        {
            ClearLog();

            StringBuilder errorInfo = new StringBuilder();
            if (!Global.IsFWVersionConsistent(errorInfo))
            {
                LogAppend(errorInfo.ToString(), Color.Red);
                return;
            }

            LogAppend("Reading...", Color.Black);
            Thread thdRead = new Thread(ReadData);
            // Copying both cultures to the worker keeps WriterStrings resources and number
            // formatting consistent with the UI thread.
            thdRead.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thdRead.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thdRead.Start();
        }

        /// <summary>
        /// Runs on the worker thread; every view update it triggers goes through a method that
        /// Invokes onto the UI thread. A nonzero return from OpenHid is treated as not connected.
        /// </summary>
        private void ReadData()
        {
            if (NativeMethods.OpenHid(Global.VID, Global.PID) != 0)
            {
                LogAppend(WriterStrings.NotConnected, Color.Red);
                Global.OnUpdateProgressBar(0);
                return;
            }

            bool bSucceed = ExecuteReadData();
            // QuitMcuMode is sent whether or not the read succeeded, and a failure to quit turns
            // the whole read into a failure.
            CommonCommand commCmd = new CommonCommand(TALDARENCommandType.QuitMcuMode);
            if (!commCmd.ExecuteCommand())
            {
                bSucceed = false;
            }

            if (bSucceed)
            {
                // The CRCs and checksum are recomputed over the data just stored, so the log
                // reflects the device contents. The InfCRC line appears only when the MCU has an
                // info area.
                Global.WriterDataOnline[_mcuType].UpdateCrcAndChecksum();
                StringBuilder strbCrc = new StringBuilder();
                strbCrc.AppendLine("Read OK!");
                strbCrc.AppendLine(string.Format("RomCRC : 0x{0}", Global.WriterDataOnline[_mcuType].CodeCRC16.ToString("X4")));
                strbCrc.AppendLine(string.Format("CfgCRC : 0x{0}", Global.WriterDataOnline[_mcuType].ConfigCRC16.ToString("X4")));
                if (Global.WriterDataOnline[_mcuType].McuInfo.InfoSize > 0)
                {
                    strbCrc.AppendLine(string.Format("InfCRC : 0x{0}", Global.WriterDataOnline[_mcuType].InfoCRC16.ToString("X4")));
                }
                strbCrc.AppendLine(string.Format("DatCRC : 0x{0}", Global.WriterDataOnline[_mcuType].DataCRC16.ToString("X4")));
                strbCrc.AppendLine(string.Format("CfgSum : 0x{0}", Global.WriterDataOnline[_mcuType].ConfigChecksum.ToString("X4")));

                // The snapshot must be taken before UpdateConfigDataListView clears
                // _configItemsDic. On the first read it holds whatever InitialData or Sync last
                // displayed.
                _originalConfigItemsDic = new Dictionary<string, string>(_configItemsDic);
                if (Global.WriterDataOnline[_mcuType].CfgDataProcessor.CfgSize == 0)
                {
                    // With no separate config area, config is decoded from ROM data, so this has
                    // to run after the ROM read inside ExecuteReadData.
                    Global.WriterDataOnline[_mcuType].InitCurrentConfigInfosFromRom();
                    UpdateConfigDataListView(Global.WriterDataOnline[_mcuType].CurCfgInfosFromRom);
                }
                else
                {
                    UpdateConfigDataListView(Global.WriterDataOnline[_mcuType].CfgDataProcessor.CurCfgDataTable);
                }

                ShowConfigChangeInfos();
                // Each loader disposes the old provider and wraps the newly stored list. Boot ROM,
                // EEPROM and info tabs are also shown or hidden by their sizes.
                LoadHexByteProviderForRom();
                LoadHexByteProviderForBootRom();
                LoadHexByteProviderForEE();
                LoadHexByteProviderForInfoData();
                LogAppend(strbCrc.ToString(), Color.Black);
                Global.OnUpdateProgressBar(100);
            }
            else
            {
                LogAppend("Read Fail!", Color.Red);
                Global.OnUpdateProgressBar(0);
            }
        }

        /// <summary>
        /// Performs the device-side reads in order: wafer bin, init, config, ROM, boot ROM, EEPROM,
        /// info. Progress runs 5, 10, then +10, +50, +10, +5, +5 to at most 90, and ReadData sets
        /// 100 on success. Each skipped region still adds its share, so later stages start at the
        /// same bar position.
        /// </summary>
        private bool ExecuteReadData()
        {
            byte imgNum = Global.ConfigurationPara[_mcuType].ImageNumber;
            byte writeOption = Global.ConfigurationPara[_mcuType].WriteOption2;
            // Difference between the original and current ROM size, passed to every read command.
            // For example, OriginRomSize 8192 and RomSize 6144 give 2048.
            int romDifSize = Global.WriterDataOnline[_mcuType].McuInfo.OriginRomSize - Global.WriterDataOnline[_mcuType].McuInfo.RomSize;
            int progBarValue = 0;
            Global.OnUpdateProgressBar(progBarValue);

            if (!SetWaferBin())
            {
                return false;
            }
            Global.OnUpdateProgressBar(5);

            CommandWriteMcuInitOnline commWriteMcuInit = new CommandWriteMcuInitOnline();
            // The init command is given Global.WriterData, the loaded image, not the online copy.
            // On failure its own Log is written before the generic command-fail line.
            if (!commWriteMcuInit.ExecuteCommand(imgNum, writeOption, Global.WriterData[_mcuType]))
            {
                LogAppend(commWriteMcuInit.Log, Color.Red);
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commWriteMcuInit.CommandType), Color.Red);
                return false;
            }
            Global.OnUpdateProgressBar(10);
            progBarValue = 10;

            if (Global.WriterDataOnline[_mcuType].CfgDataProcessor.CfgSize > 0)
            {
                CommandReadDataOnline commReadCfg = new CommandReadDataOnline(TALDARENCommandType.ReadConfig,
                    Global.WriterDataOnline[_mcuType].CfgDataProcessor.CfgByteSize, romDifSize);
                if (!ExecuteReadDataCommand(commReadCfg, 10, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadCfg.CommandType), Color.Red);
                    return false;
                }
                // Stores the raw config read from the device. The loop then resizes the ROM and
                // boot ROM buffers from the first config entry marked ValidBootArea. This must
                // happen before the ROM read, because that command's length comes from
                // RomDatas.Count.
                Global.WriterDataOnline[_mcuType].SetConfigDatas(commReadCfg.Datas, 0);

                //check boot rom valid area
                foreach (CurrentConfigData configData in Global.WriterDataOnline[_mcuType].CfgDataProcessor.CurCfgDataTable)
                {
                    if (configData.ValidBootArea)
                    {
                        // For example, OriginRomSize 8192 and the entry's RomDifSize 1024 give a
                        // ROM of 7168, and RomDatas is resized only if its size differs.
                        int boorRomRealSize = Global.WriterDataOnline[_mcuType].McuInfo.OriginRomSize - configData.RomDifSize;
                        if (Global.WriterDataOnline[_mcuType].McuInfo.RomSize != boorRomRealSize)
                        {
                            Global.WriterDataOnline[_mcuType].SetRomDatas(boorRomRealSize);
                        }

                        if (Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize != configData.BootRomSize)
                        {
                            Global.WriterDataOnline[_mcuType].SetBootRomDatas(configData.BootRomSize);
                        }

                        // Only the first entry with a valid boot area is applied.
                        break;
                    }
                }
            }
            else
            {
                // No config area: its 10 progress points are still consumed.
                progBarValue += 10;
            }

            // The length is RomDatas.Count after any boot-area resize above.
            CommandReadDataOnline commReadRom = new CommandReadDataOnline(TALDARENCommandType.ReadRom,
                Global.WriterDataOnline[_mcuType].RomDatas.Count, romDifSize);
            if (!ExecuteReadDataCommand(commReadRom, 50, ref progBarValue))
            {
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadRom.CommandType), Color.Red);
                return false;
            }
            Global.WriterDataOnline[_mcuType].SetRomDatas(commReadRom.Datas);

            // Boot ROM, EEPROM and info are read only when the MCU reports a nonzero size;
            // otherwise their progress share is added directly.
            if (Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize > 0)
            {
                CommandReadDataOnline commReadBootRom = new CommandReadDataOnline(TALDARENCommandType.ReadBootRom,
                    Global.WriterDataOnline[_mcuType].BootRomDatas.Count, romDifSize);
                if (!ExecuteReadDataCommand(commReadBootRom, 10, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadBootRom.CommandType), Color.Red);
                    return false;
                }
                Global.WriterDataOnline[_mcuType].SetBootRomDatas(commReadBootRom.Datas);
            }
            else
            {
                progBarValue += 10;
            }

            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize > 0)
            {
                CommandReadDataOnline commReadEE = new CommandReadDataOnline(TALDARENCommandType.ReadDataEE,
                    Global.WriterDataOnline[_mcuType].EeDatas.Count, romDifSize);
                if (!ExecuteReadDataCommand(commReadEE, 5, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadEE.CommandType), Color.Red);
                    return false;
                }
                Global.WriterDataOnline[_mcuType].SetEEDatas(commReadEE.Datas);
            }
            else
            {
                progBarValue += 5;
            }

            if (Global.WriterDataOnline[_mcuType].McuInfo.InfoSize > 0)
            {
                CommandReadDataOnline commReadInfo = new CommandReadDataOnline(TALDARENCommandType.ReadInfo,
                    Global.WriterDataOnline[_mcuType].InfoDatas.Count, romDifSize);
                if (!ExecuteReadDataCommand(commReadInfo, 5, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadInfo.CommandType), Color.Red);
                    return false;
                }
                Global.WriterDataOnline[_mcuType].SetInfoDatas(commReadInfo.Datas);
            }
            else
            {
                progBarValue += 5;
            }

            return true;
        }

        /// <summary>
        /// Drives one chunked command until it has covered DataLen. The loop only ends because
        /// ExecuteCommand advances index itself. Each chunk adds 1 to progress, capped at the stage
        /// target. For example, a start of 20 with a range of 50 caps at 70, so 120 chunks show 21
        /// to 70 and then hold. On success the value is snapped to the target even if there were
        /// fewer chunks than the range; on failure it is left partway.
        /// </summary>
        private bool ExecuteReadDataCommand(CommandReadDataOnline readDataCmd, int progBarRange, ref int progBarValue)
        {
            int index = 0;
            int desProgValue = progBarValue + progBarRange;
            while (readDataCmd.DataLen > index)
            {
                if (!readDataCmd.ExecuteCommand(ref index))
                {
                    return false;
                }

                progBarValue += 1;
                Global.OnUpdateProgressBar(progBarValue > desProgValue ? desProgValue : progBarValue);
            }

            progBarValue = desProgValue;
            Global.OnUpdateProgressBar(progBarValue);

            return true;
        }

        /// <summary>
        /// Like Read, but first clears the mismatch marks on hbRom so old marks do not survive a
        /// new verify. The marks on the other hex boxes are not reset here.
        /// </summary>
        private void tsbtnVerify_Click(object sender, EventArgs e)
        {
            ClearLog();

            StringBuilder errorInfo = new StringBuilder();
            if (!Global.IsFWVersionConsistent(errorInfo))
            {
                LogAppend(errorInfo.ToString(), Color.Red);
                return;
            }

            LogAppend("Verifying...", Color.Black);
            SetMarkDataPosesOfHexBox(new List<long>(), hbRom);
            Thread thdVerify = new Thread(VerifyData);
            thdVerify.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thdVerify.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thdVerify.Start();
        }

        /// <summary>
        /// Same shape as ReadData: open HID, do the work, always send QuitMcuMode, then report. A
        /// successful verify changes no stored data.
        /// </summary>
        private void VerifyData()
        {
            Global.OnUpdateProgressBar(0);

            if (NativeMethods.OpenHid(Global.VID, Global.PID) != 0)
            {
                LogAppend(WriterStrings.NotConnected, Color.Red);
                Global.OnUpdateProgressBar(0);
                return;
            }

            bool bSucceed = ExecuteVerifyData();
            CommonCommand commCmd = new CommonCommand(TALDARENCommandType.QuitMcuMode);
            if (!commCmd.ExecuteCommand())
            {
                bSucceed = false;
            }

            if (bSucceed)
            {
                LogAppend("Verify OK!", Color.Black);
                Global.OnUpdateProgressBar(100);
            }
            else
            {
                LogAppend("Verify Fail!", Color.Red);
                Global.OnUpdateProgressBar(0);
            }
        }

        /// <summary>
        /// Compares whatever is in WriterDataOnline against the device: defaults after InitialData,
        /// device data after Read, or the loaded image after Sync. Progress is 5+5+10+50+10+10+10,
        /// reaching exactly 100 when every stage passes. Unlike the read, config is verified even
        /// when CfgSize is 0.
        /// </summary>
        private bool ExecuteVerifyData()
        {
            byte imgNum = Global.ConfigurationPara[_mcuType].ImageNumber;
            byte writeOption = Global.ConfigurationPara[_mcuType].WriteOption2;
            int progBarValue = 0;
            Global.OnUpdateProgressBar(progBarValue);

            if (!SetWaferBin())
            {
                return false;
            }
            progBarValue += 5;
            Global.OnUpdateProgressBar(progBarValue);

            CommandWriteMcuInitOnline commWriteMcuInit = new CommandWriteMcuInitOnline();
            if (!commWriteMcuInit.ExecuteCommand(imgNum, writeOption, Global.WriterData[_mcuType]))
            {
                LogAppend(commWriteMcuInit.Log, Color.Red);
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commWriteMcuInit.CommandType), Color.Red);
                return false;
            }
            progBarValue += 5;
            Global.OnUpdateProgressBar(progBarValue);

            CommandVerifyDataOnline commVerifyCfg = new CommandVerifyDataOnline(_mcuType, TALDARENCommandType.ReadConfig, DataType.Config,
                Global.WriterDataOnline[_mcuType].CfgDataProcessor.GetConfigByteDatas().AsReadOnly());
            if (!ExecuteVerifyDataCommand(commVerifyCfg, 10, ref progBarValue))
            {
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commVerifyCfg.CommandType), Color.Red);
                return false;
            }

            CommandVerifyDataOnline commVerifyRom = new CommandVerifyDataOnline(_mcuType, TALDARENCommandType.ReadRom, DataType.Rom,
                Global.WriterDataOnline[_mcuType].RomDatas.AsReadOnly());
            if (!ExecuteVerifyDataCommand(commVerifyRom, 50, ref progBarValue))
            {
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commVerifyRom.CommandType), Color.Red);
                return false;
            }

            if (Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize > 0)
            {
                CommandVerifyDataOnline commVerifyBootRom = new CommandVerifyDataOnline
                    (_mcuType, TALDARENCommandType.ReadBootRom, DataType.BootRom,
                    Global.WriterDataOnline[_mcuType].BootRomDatas.AsReadOnly());
                if (!ExecuteVerifyDataCommand(commVerifyBootRom, 10, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commVerifyBootRom.CommandType), Color.Red);
                    return false;
                }
            }
            else
            {
                progBarValue += 10;
                Global.OnUpdateProgressBar(progBarValue);
            }

            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize > 0)
            {
                CommandVerifyDataOnline commVerifyEE = new CommandVerifyDataOnline
                    (_mcuType, TALDARENCommandType.ReadDataEE, DataType.Eeprom,
                    Global.WriterDataOnline[_mcuType].EeDatas.AsReadOnly());
                if (!ExecuteVerifyDataCommand(commVerifyEE, 10, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commVerifyEE.CommandType), Color.Red);
                    return false;
                }
            }
            else
            {
                progBarValue += 10;
                Global.OnUpdateProgressBar(progBarValue);
            }

            if (Global.WriterDataOnline[_mcuType].McuInfo.InfoSize > 0)
            {
                CommandVerifyDataOnline commReadInfo = new CommandVerifyDataOnline
                    (_mcuType, TALDARENCommandType.ReadInfo, DataType.Info,
                    Global.WriterDataOnline[_mcuType].InfoDatas.AsReadOnly());
                if (!ExecuteVerifyDataCommand(commReadInfo, 10, ref progBarValue))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadInfo.CommandType), Color.Red);
                    return false;
                }
            }
            else
            {
                progBarValue += 10;
                Global.OnUpdateProgressBar(progBarValue);
            }

            return true;
        }

        /// <summary>
        /// Same chunk loop as ExecuteReadDataCommand, but mismatches collect in InvalidData. Any
        /// mismatch is reported and returns false, which also makes the caller log "Command Fail"
        /// and leaves progress short of the stage target.
        /// </summary>
        private bool ExecuteVerifyDataCommand(CommandVerifyDataOnline verifyDataCmd, int progBarRange, ref int progBarValue)
        {
            int index = 0;
            int desProgValue = progBarValue + progBarRange;
            while (verifyDataCmd.DataLen > index)
            {
                if (!verifyDataCmd.ExecuteCommand(ref index))
                {
                    return false;
                }

                progBarValue += 1;
                Global.OnUpdateProgressBar(progBarValue > desProgValue ? desProgValue : progBarValue);
            }

            if (verifyDataCmd.InvalidData.InvalidDataPairs.Count > 0)
            {
                ReportVerifyInvalidDatas(verifyDataCmd.InvalidData);
                return false;
            }

            // Reached only when every chunk succeeded and nothing mismatched.
            progBarValue = desProgValue; ;
            Global.OnUpdateProgressBar(progBarValue);
            return true;
        }

        /// <summary>
        /// Config mismatches are reported by item name, so they go to a separate method. For other
        /// regions the type picks the log heading and the hex box whose cells get marked.
        /// </summary>
        private void ReportVerifyInvalidDatas(InvalidData invalidDatas)
        {
            StringBuilder strb = new StringBuilder();
            HexBox hb = null;

            if (invalidDatas.InvalidDataType == DataType.Config)
            {
                ReportVerifyInvalidConfigDatas(invalidDatas);

                return;
            }

            switch (invalidDatas.InvalidDataType)
            {
                case DataType.Rom:
                    {
                        strb.AppendFormat("Invalid Rom Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                        hb = hbRom;
                        break;
                    }
                case DataType.BootRom:
                    {
                        strb.AppendFormat("Invalid BootRom Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                        hb = hbBootRom;
                        break;
                    }
                case DataType.Eeprom:
                    {
                        strb.AppendFormat("Invalid EEPROM Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                        hb = hbEEPRom;
                        break;
                    }
                case DataType.Info:
                    {
                        strb.AppendFormat("Invalid Info Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
                        hb = hbInfoData;
                        break;
                    }
            }

            // Keys are addresses within the region and are converted to long for MarkDataPoses.
            // {0:X6} pads them, so 0x1A2 prints as 0001A2H. OriginData and McuData are printed as
            // the command supplies them.
            List<long> invalidPoses = new List<long>();
            foreach (KeyValuePair<int, InvalidDataBase> invalidInfo in invalidDatas.InvalidDataPairs)
            {
                invalidPoses.Add(invalidInfo.Key);
                strb.AppendFormat("Data Address: {0:X6}H; File Data: {1}; IC Data: {2}\r\n",
                      invalidInfo.Key, invalidInfo.Value.OriginData, invalidInfo.Value.McuData);
            }

            // hb stays null only for a type not handled in the switch; the text is still logged
            // then.
            if (hb != null)
            {
                SetMarkDataPosesOfHexBox(invalidPoses, hb);
            }

            if (strb.Length > 0)
            {
                LogAppend(strb.ToString(), Color.Red);
            }
        }

        /// <summary>
        /// Builds what the device's config would decode to and reports it per named item. The
        /// current config words are copied, and each mismatched index within range gets the device
        /// value parsed as hex; an unparsable value keeps the file value. For example, key 2 with
        /// McuData "3F" sets word 2 to 63. Both sides are then decoded into pairs and compared. The
        /// result is false when any differing item lies in a boot area.
        /// </summary>
        private bool ReportVerifyInvalidConfigDatas(InvalidData invalidDatas)
        {
            bool bNormalConfigDataError = true;

            List<int> tmpConfigDatas = new List<int>(Global.WriterDataOnline[_mcuType].CfgDataProcessor.ConfigDatas);
            foreach (KeyValuePair<int, InvalidDataBase> invalidInfo in invalidDatas.InvalidDataPairs)
            {
                if (invalidInfo.Key < tmpConfigDatas.Count)
                {
                    try
                    {
                        // With base 16, Convert.ToInt32 accepts an optional 0x prefix. Its
                        // exceptions are swallowed so one bad value does not stop the report.
                        tmpConfigDatas[invalidInfo.Key] = Convert.ToInt32(invalidInfo.Value.McuData, 16);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            StringBuilder strb = new StringBuilder();
            strb.AppendFormat("Invalid Config Data Count: {0}\n", invalidDatas.InvalidDataPairs.Count);
            List<CurrentConfigData> tmpCurCfgInfoList = Global.WriterDataOnline[_mcuType].CfgDataProcessor.GetConfigInfoPairsByDatas(tmpConfigDatas);
            Dictionary<string, string> tmpConfigItemsDic = GetConfigInfoPairs(tmpCurCfgInfoList);
            // The reference side is _configItemsDic, the grid as currently shown. The MCU name key
            // has no counterpart in the decoded pairs, so it is skipped.
            foreach (KeyValuePair<string, string> item in _configItemsDic)
            {
                if (tmpConfigItemsDic.ContainsKey(item.Key) && tmpConfigItemsDic[item.Key] != item.Value)
                {
                    if (IsBootItem(item.Key, tmpCurCfgInfoList))
                    {
                        bNormalConfigDataError = false;
                    }
                    strb.AppendLine(string.Format("{0}:{1}(IC)<->{2}(File) ", item.Key.PadRight(16), tmpConfigItemsDic[item.Key], item.Value));
                }
            }

            LogAppend(strb.ToString(), Color.Red);

            return bNormalConfigDataError;
        }

        /// <summary>
        /// Clears the log and stops on a firmware version mismatch, as Read does, then runs
        /// ReadInfoInMcu on a worker thread with the UI cultures copied.
        /// </summary>
        private void tsbtnReadInfoInMcu_Click(object sender, EventArgs e)
        {
            ClearLog();

            StringBuilder errorInfo = new StringBuilder();
            if (!Global.IsFWVersionConsistent(errorInfo))
            {
                LogAppend(errorInfo.ToString(), Color.Red);
                return;
            }

            LogAppend("Reading Info...", Color.Black);
            Thread thdReadInfoInMcu = new Thread(ReadInfoInMcu);
            thdReadInfoInMcu.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thdReadInfoInMcu.CurrentCulture = Thread.CurrentThread.CurrentCulture;
            thdReadInfoInMcu.Start();
        }

        /// <summary>
        /// Same structure as ReadData, except it makes no OpenHid call and the reported content
        /// comes entirely from the command's Log.
        /// </summary>
        private void ReadInfoInMcu()
        {
            Global.OnUpdateProgressBar(0);
            bool bSucceed = ExecuteReadInfoInMcu();
            CommonCommand commCmd = new CommonCommand(TALDARENCommandType.QuitMcuMode);
            if (!commCmd.ExecuteCommand())
            {
                bSucceed = false;
            }

            if (bSucceed)
            {                
                LogAppend("Read Info In MCU OK!\n", Color.Black);
                Global.OnUpdateProgressBar(100);
            }
            else
            {
                LogAppend("Read Info In MCU Fail!", Color.Red);
                Global.OnUpdateProgressBar(0);
            }
        }

        /// <summary>
        /// Only wafer bin and init precede the info command. Progress is 5 after wafer bin and 40
        /// after init; the caller sets 100.
        /// </summary>
        private bool ExecuteReadInfoInMcu()
        {
            byte imgNum = Global.ConfigurationPara[_mcuType].ImageNumber;
            byte writeOption = Global.ConfigurationPara[_mcuType].WriteOption2;

            if (!SetWaferBin())
            {
                return false;
            }
            Global.OnUpdateProgressBar(5);

            CommandWriteMcuInitOnline commWriteMcuInit = new CommandWriteMcuInitOnline();
            if (!commWriteMcuInit.ExecuteCommand(imgNum, writeOption, Global.WriterData[_mcuType]))
            {
                LogAppend(commWriteMcuInit.Log, Color.Red);
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commWriteMcuInit.CommandType), Color.Red);
                return false;
            }
            Global.OnUpdateProgressBar(40);
            
            CommandReadEncryptMcuInfoOnline commReadInfo = new CommandReadEncryptMcuInfoOnline();
            if (!commReadInfo.ExecuteCommand())
            {
                LogAppend(commReadInfo.Log, Color.Red);
                LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commReadInfo.CommandType), Color.Red);
                return false;
            }

            // On success the command's Log holds the information shown to the user, so it is
            // written in black instead of being discarded.
            LogAppend(commReadInfo.Log, Color.Black);

            return true;
        }

        /// <summary>
        /// Replaces the online copy of every region with the loaded image and refreshes each view.
        /// Config is copied first without a view refresh of its own, and the grid is rebuilt from
        /// Global.WriterData at the end.
        /// </summary>
        private void tsbtnSync_Click(object sender, EventArgs e)
        {
            Global.WriterDataOnline[_mcuType].SetConfigDatas(Global.WriterData[_mcuType].CfgDataProcessor.ConfigDatas);
            Global.WriterDataOnline[_mcuType].SetRomDatas(Global.WriterData[_mcuType].RomDatas);
            LoadHexByteProviderForRom();

            Global.WriterDataOnline[_mcuType].SetBootRomDatas(Global.WriterData[_mcuType].BootRomDatas);
            LoadHexByteProviderForBootRom();

            Global.WriterDataOnline[_mcuType].SetEEDatas(Global.WriterData[_mcuType].EeDatas);
            LoadHexByteProviderForEE();

            Global.WriterDataOnline[_mcuType].SetInfoDatas(Global.WriterData[_mcuType].InfoDatas);
            LoadHexByteProviderForInfoData();

            if (Global.WriterDataOnline[_mcuType].CfgDataProcessor.CfgSize == 0)
            {
                UpdateConfigDataListView(Global.WriterData[_mcuType].CurCfgInfosFromRom);
            }
            else
            {
                UpdateConfigDataListView(Global.WriterData[_mcuType].CfgDataProcessor.CurCfgDataTable);
            }
        }

        /// <summary>
        /// When called from a worker thread it re-enters itself on the UI thread via Invoke, which
        /// blocks until done. The old provider is disposed before being replaced. An empty ROM
        /// leaves the view without a provider, which SaveData treats as nothing to save.
        /// </summary>
        private void LoadHexByteProviderForRom()
        {
            if (this.hbRom.InvokeRequired == true)
            {
                Action action = new Action(this.LoadHexByteProviderForRom);
                this.hbRom.Invoke(action);
                return;
            }

            if (this.hbRom.ByteProvider != null)
            {
                CleanUp(this.hbRom);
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
                // The error is shown to the user and then rethrown to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Same as the ROM loader, but it also adds or removes the boot ROM tab by the MCU's
        /// BootRomSize.
        /// </summary>
        private void LoadHexByteProviderForBootRom()
        {
            if (this.hbBootRom.InvokeRequired == true)
            {
                Action action = new Action(this.LoadHexByteProviderForBootRom);
                this.hbBootRom.Invoke(action);
                return;
            }

            if (this.hbBootRom.ByteProvider != null)
            {
                CleanUp(this.hbBootRom);
            }
            try
            {
                if (Global.WriterDataOnline[_mcuType].BootRomDatas.Count > 0)
                {
                    this.hbBootRom.ByteProvider = new DynamicByteProvider(Global.WriterDataOnline[_mcuType].BootRomDatas);
                }
                ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize, DataType.BootRom);
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);
                throw ex;
            }
        }

        private void LoadHexByteProviderForEE()
        {
            if (this.hbEEPRom.InvokeRequired == true)
            {
                Action action = new Action(this.LoadHexByteProviderForEE);
                this.hbEEPRom.Invoke(action);
                return;
            }

            if (this.hbEEPRom.ByteProvider != null)
            {
                CleanUp(this.hbEEPRom);
            }
            try
            {
                if (Global.WriterDataOnline[_mcuType].EeDatas.Count > 0)
                {
                    // Cell width follows the EEPROM word width: for example, EEBitNum 14 gives
                    // 16-bit cells and EEBitNum 8 gives 8-bit cells.
                    this.hbEEPRom.BitNumPerData = Global.WriterDataOnline[_mcuType].McuInfo.EEBitNum > 8 ?
                        BitNumPerData.SixteenBits : BitNumPerData.EightBits;
                    this.hbEEPRom.ByteProvider = new DynamicByteProvider(Global.WriterDataOnline[_mcuType].EeDatas);
                }
                ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.EepromSize, DataType.Eeprom);
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Info data is always shown as 8-bit cells, and the tab follows InfoSize.
        /// </summary>
        private void LoadHexByteProviderForInfoData()
        {
            if (this.hbInfoData.InvokeRequired == true)
            {
                Action action = new Action(this.LoadHexByteProviderForInfoData);
                this.hbInfoData.Invoke(action);
                return;
            }

            if (this.hbInfoData.ByteProvider != null)
            {
                CleanUp(this.hbInfoData);
            }
            try
            {
                if (Global.WriterDataOnline[_mcuType].InfoDatas.Count > 0)
                {
                    this.hbInfoData.BitNumPerData = BitNumPerData.EightBits;
                    this.hbInfoData.ByteProvider = new DynamicByteProvider(Global.WriterDataOnline[_mcuType].InfoDatas);
                }
                ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.InfoSize, DataType.Info);
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rebuilds the grid rows and _configItemsDic together, marshalling to the UI thread if
        /// needed. A radio item gives its selected option. Each check attribute gives a
        /// "CfgId[name]" row of ENABLE or DISABLE. Text-box bytes become one hex string. The MCU
        /// name goes only into the dictionary, not the grid.
        /// </summary>
        private void UpdateConfigDataListView(List<CurrentConfigData> curCfgDataInfoList)
        {
            if (this.dgvCfgInfo.InvokeRequired)
            {
                Action<List<CurrentConfigData>> action = new Action<List<CurrentConfigData>>(UpdateConfigDataListView);
                this.dgvCfgInfo.Invoke(action, curCfgDataInfoList);
                return;
            }

            // A null DataSource means the first call, so the two-column table is built once here.
            if (dgvCfgInfo.DataSource == null)
            {
                _dtConfigInfo = new DataTable();
                _dtConfigInfo.Columns.Add("config");
                _dtConfigInfo.Columns.Add("value");
            }
            else
            {
                _dtConfigInfo.Rows.Clear();
                // Unbinding before the rows are re-added makes the later assignment rebind the
                // grid to the refilled table.
                dgvCfgInfo.DataSource = null;
            }
            _configItemsDic.Clear();
            _configItemsDic.Add(MCU_NAME_LABLE, Global.WriterDataOnline[_mcuType].McuInfo.Name);

            foreach (CurrentConfigData item in curCfgDataInfoList)
            {
                if (item.RadioAttrList.Count > 0)
                {
                    DataRow dr = _dtConfigInfo.NewRow();
                    dr[0] = item.CfgId;
                    dr[1] = item.RadioAttrList[item.SelRadioAttrIndex];
                    _dtConfigInfo.Rows.Add(dr);
                    _configItemsDic.Add(item.CfgId, item.RadioAttrList[item.SelRadioAttrIndex]);
                }

                foreach (CurrentCheckAttr checkAttr in item.CheckAttrList)
                {
                    DataRow dr = _dtConfigInfo.NewRow();
                    dr[0] = string.Format("{0}[{1}]", item.CfgId, checkAttr.Name);
                    dr[1] = checkAttr.Checked ? "ENABLE" : "DISABLE";
                    _dtConfigInfo.Rows.Add(dr);
                    _configItemsDic.Add(dr[0].ToString(), dr[1].ToString());
                }

                if (item.TextBoxData.TextBoxDataList.Count > 0)
                {
                    StringBuilder strbTmp = new StringBuilder("0x");
                    // Bytes are written from last to first, so the last list element is most
                    // significant. For example, {0x34, 0x12} becomes "0x1234".
                    for (int i = item.TextBoxData.TextBoxDataList.Count - 1; i >= 0; i--)
                    {
                        strbTmp.AppendFormat("{0:X2}", item.TextBoxData.TextBoxDataList[i]);
                    }
                    DataRow dr = _dtConfigInfo.NewRow();
                    dr[0] = item.CfgId;
                    dr[1] = strbTmp.ToString();
                    _dtConfigInfo.Rows.Add(dr);
                    _configItemsDic.Add(item.CfgId, strbTmp.ToString());
                }
            }

            // The style is applied after binding because it addresses the columns that binding
            // creates.
            dgvCfgInfo.DataSource = _dtConfigInfo;
            SetConfigInfoGridStyle();
        }

        /// <summary>
        /// ROM can be saved as hex or bin; the EEPROM and info handlers below offer only bin.
        /// </summary>
        private void tsbtnSaveRom_Click(object sender, EventArgs e)
        {
            SaveData(hbRom, "*.hex;*.bin|*.hex;*.bin");
        }

        private void tsbtnSaveData_Click(object sender, EventArgs e)
        {
            SaveData(hbEEPRom, "*.bin|*.bin");
        }

        private void tsbtnSaveInfoData_Click(object sender, EventArgs e)
        {
            SaveData(hbInfoData, "*.bin|*.bin");
        }

        /// <summary>
        /// Saves the bytes currently behind a hex view. The writer is chosen from the text after
        /// the last dot, lowercased, so "fw.HEX" writes hex. A name with another extension, or with
        /// no dot (LastIndexOf gives -1, so the whole name is compared), writes nothing and shows
        /// no message.
        /// </summary>
        private void SaveData(HexBox hbData, string filter)
        {
            if (hbData.ByteProvider == null)
            {
                Global.ShowMessage(WriterStrings.NoDataSaved);
                return;
            }

            try
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = filter;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    DynamicByteProvider tmpProvider = hbData.ByteProvider as DynamicByteProvider;
                    string type = dlg.FileName.Substring(dlg.FileName.LastIndexOf('.') + 1).ToLower();
                    IFileDataProcessor dataProcessor = null;
                    if ("hex" == type)
                    {
                        // The hex writer is given 0 as its third argument.
                        dataProcessor = new HexFileDataProcessor(dlg.FileName, tmpProvider.Bytes, 0);
                    }
                    else if ("bin" == type)
                    {
                        dataProcessor = new BinFileDataProcessor(dlg.FileName, tmpProvider.Bytes);
                    }

                    if (dataProcessor != null)
                    {
                        dataProcessor.SaveFile();
                    }
                }
            }
            catch (Exception ex)
            {
                Global.ShowError(ex);
                throw ex;
            }
        }

        /// <summary>Set wafer bin code</summary>
        private bool SetWaferBin()
        {
            WaferBinData.WaferBinDataBase waferData = new WaferBinData.WaferBinDataBase();
            if (!ProcessWaferBinData(waferData))
            {
                return false;
            }

            if (waferData.WaferBinDataSize > 0)
            {
                CommandSetWaferBinData commSetWaferData = new CommandSetWaferBinData();
                if (!commSetWaferData.ExecuteCommand(waferData.WaferBinDatas.AsReadOnly()))
                {
                    LogAppend(string.Format("Command Fail 0x{0:X2}", (UInt16)commSetWaferData.CommandType), Color.Red);
                    return false;
                }
            }

            return true;
        }

        ///<summary>
        ///处理晶圆挑选机数据
        ///<param name="waferData">返回的晶圆数据</param>
        ///</summary>
        private bool ProcessWaferBinData(WaferBinData.WaferBinDataBase waferData)
        {
            int retCode = Global.WaferDataProcessor.GetWaferBinDataBySeriesId(Global.WriterDataOnline[_mcuType].McuInfo.Series,
                Global.CurrentWriterType, waferData);
            if (retCode == -1)
            {
                LogAppend("烧写数据文件的数据加载失败！", Color.Red);                
                return false;
            }
            else if (retCode == -3)
            {
                LogAppend("烧写数据文件的数据长度有问题！", Color.Red);                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes the view read-only and sets 16-bit cells for MasterSeries, 8-bit otherwise. Fixed
        /// bytes per line lets the toolbar combo control the layout. The font is a new instance
        /// built from MessageBoxFont's family, size and style.
        /// </summary>
        private void InitHexBox(HexBox hb, McuSeriesType mcuSeriesType)
        {
            hb.ReadOnly = true;
            hb.BitNumPerData = mcuSeriesType == McuSeriesType.MasterSeries ? BitNumPerData.SixteenBits :
                BitNumPerData.EightBits;
            hb.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, SystemFonts.MessageBoxFont.Size,
                SystemFonts.MessageBoxFont.Style);
            hb.LineInfoVisible = true;
            hb.ColumnInfoVisible = true;
            hb.VScrollBarVisible = true;
            hb.UseFixedBytesPerLine = true;
        }

        /// <summary>
        /// Creates the config processor for the MCU's config series and fills it with defaults.
        /// Everything that reads CfgDataProcessor depends on this running first.
        /// </summary>
        private void InitialConfigData()
        {
            Global.WriterDataOnline[_mcuType].InitCfgDataProcessor(Global.WriterDataOnline[_mcuType].McuInfo.McuConfigSeries);
            Global.WriterDataOnline[_mcuType].SetDefaultConfigDatas();
        }

        private void InitialRomData()
        {
            Global.WriterDataOnline[_mcuType].SetDefaultRomDatas();
            LoadHexByteProviderForRom();
        }

        /// <summary>
        /// Only the tab visibility is set here. hbBootRom gets a provider later, from
        /// LoadHexByteProviderForBootRom on Read or Sync.
        /// </summary>
        private void InitialBootRomData()
        {
            Global.WriterDataOnline[_mcuType].SetDefaultBootRomDatas();
            ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.BootRomSize, DataType.BootRom);
        }

        /// <summary>
        /// With no EEPROM the online data is cleared and the save button is hidden, so SaveData is
        /// never offered an empty region.
        /// </summary>
        private void InitialEepromData()
        {
            if (Global.WriterDataOnline[_mcuType].McuInfo.EepromSize > 0)
            {
                Global.WriterDataOnline[_mcuType].SetDefaultEeDatas();
                LoadHexByteProviderForEE();
                tsbtnSaveData.Visible = true;
            }
            else
            {
                Global.WriterDataOnline[_mcuType].ClearEeDatas();
                tsbtnSaveData.Visible = false;
            }

            ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.EepromSize, DataType.Eeprom);
        }

        private void InitialInfoData()
        {
            if (Global.WriterDataOnline[_mcuType].McuInfo.InfoSize > 0)
            {
                Global.WriterDataOnline[_mcuType].SetDefaultInfoDatas();
                LoadHexByteProviderForInfoData();
                tsbtnSaveInfoData.Visible = true;
            }
            else
            {
                Global.WriterDataOnline[_mcuType].ClearInfoDatas();
                tsbtnSaveInfoData.Visible = false;
            }

            ManageTabPageAbility(Global.WriterDataOnline[_mcuType].McuInfo.InfoSize, DataType.Info);
        }

        /// <summary>
        /// Shows or hides an optional tab by region size. A present region is inserted right after
        /// the ROM tab if it is missing, so the one added last sits first. For example, tabs [Rom,
        /// Eeprom] plus a boot ROM become [Rom, BootRom, Eeprom]. Setting Parent to null removes
        /// the tab from the control while keeping the page object. Other data types are ignored.
        /// </summary>
        private void ManageTabPageAbility(int dataSize, DataType dataType)
        {
            TabPage tp = null;
            switch (dataType)
            {
                case DataType.BootRom:
                    {
                        tp = this.tpBootRom;
                        break;
                    }
                case DataType.Eeprom:
                    {
                        tp = this.tpEEPRom;
                        break;
                    }
                case DataType.Info:
                    {
                        tp = this.tpInfoData;
                        break;
                    }
                default:
                    {
                        return;
                    }
            }

            if (dataSize > 0)
            {
                int insertIndex = tabControl1.TabPages.IndexOf(tpRom);
                if (insertIndex != -1 && tabControl1.TabPages.IndexOf(tp) == -1)
                {
                    tabControl1.TabPages.Insert(insertIndex + 1, tp);
                }
            }
            else
            {
                tp.Parent = null;
            }
        }

        /// <summary>
        /// Disposes the provider when it implements IDisposable, then detaches it, so the view
        /// never holds a disposed provider.
        /// </summary>
        private void CleanUp(HexBox hb)
        {
            if (hb.ByteProvider != null)
            {
                IDisposable disposable = hb.ByteProvider as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                hb.ByteProvider = null;
            }
        }

        /// <summary>
        /// Produces the same keys and value formats as UpdateConfigDataListView, minus the MCU name
        /// entry, so the two sets can be compared key by key.
        /// </summary>
        private Dictionary<string, string> GetConfigInfoPairs(List<CurrentConfigData> curCfgDataTable)
        {
            Dictionary<string, string> tmpPairs = new Dictionary<string, string>();
            foreach (CurrentConfigData item in curCfgDataTable)
            {
                if (item.RadioAttrList.Count > 0)
                {
                    tmpPairs.Add(item.CfgId, item.RadioAttrList[item.SelRadioAttrIndex]);
                }

                foreach (CurrentCheckAttr checkAttr in item.CheckAttrList)
                {
                    tmpPairs.Add(string.Format("{0}[{1}]", item.CfgId, checkAttr.Name), checkAttr.Checked ? "ENABLE" : "DISABLE");
                }

                if (item.TextBoxData.TextBoxDataList.Count > 0)
                {
                    StringBuilder strbTmp = new StringBuilder("0x");
                    for (int i = item.TextBoxData.TextBoxDataList.Count - 1; i >= 0; i--)
                    {
                        strbTmp.AppendFormat("{0:X2}", item.TextBoxData.TextBoxDataList[i]);
                    }
                    tmpPairs.Add(item.CfgId, strbTmp.ToString());
                }
            }

            return tmpPairs;
        }

        /// <summary>
        /// The copy of _configItemsDic taken before the last refill is compared against the current entries. Differences
        /// are listed as old-&gt;new; if the MCU name differs, only the name change is shown.
        /// Nothing is logged when there is no difference.
        /// </summary>
        private void ShowConfigChangeInfos()
        {
            Dictionary<string, string> originalConfigItemsDic = _originalConfigItemsDic;
            if (originalConfigItemsDic.Count == 0)
            {
                return;
            }

            StringBuilder strb = new StringBuilder();
            // For example, a name that stays the same with a value change from DISABLE to ENABLE
            // lists just that item. Keys present only in the new entries are never listed.
            if (originalConfigItemsDic[MCU_NAME_LABLE] == _configItemsDic[MCU_NAME_LABLE])
            {
                foreach (KeyValuePair<string, string> item in _configItemsDic)
                {
                    if (originalConfigItemsDic.ContainsKey(item.Key) && originalConfigItemsDic[item.Key] != item.Value)
                    {
                        strb.AppendLine(string.Format("{0}:{1}->{2} ", item.Key.PadRight(16), originalConfigItemsDic[item.Key], item.Value));
                    }
                }
            }
            else
            {
                strb.AppendLine(string.Format("{0}:{1}->{2} ", MCU_NAME_LABLE.PadRight(16), originalConfigItemsDic[MCU_NAME_LABLE], _configItemsDic[MCU_NAME_LABLE]));
            }

            if (strb.Length > 0)
            {
                strb.Insert(0, WriterStrings.ConfigChangeInfo);
                LogAppend(strb.ToString(), Color.Black);
            }
        }

        private delegate void LogAppendCallback(string text, Color color);
        /// <summary>
        /// Timestamps each non-empty line and appends it in the given color. A call from a worker
        /// re-enters on the UI thread, so the time printed is when the UI thread runs it. Null or
        /// empty text is dropped.
        /// </summary>
        public void LogAppend(string text, Color color)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            StringBuilder strb = new StringBuilder();
            strb.AppendFormat("{0}: {1}\n", DateTime.Now.ToString(), text);

            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.rtbLog.InvokeRequired)
            {
                LogAppendCallback laC = new LogAppendCallback(LogAppend);
                this.rtbLog.Invoke(laC, new object[] { text, color });
                return;
            }

            // The color must be set before AppendText so the appended text takes it.
            this.rtbLog.SelectionColor = color;
            this.rtbLog.AppendText(strb.ToString());
        }

        private delegate void ClearLogDelegate();
        /// <summary>
        /// Clears the log, re-entering on the UI thread via Invoke when called from a worker.
        /// </summary>
        public void ClearLog()
        {
            if (this.rtbLog.InvokeRequired)
            {
                ClearLogDelegate cld = new ClearLogDelegate(ClearLog);
                this.rtbLog.Invoke(cld);
                return;
            }

            this.rtbLog.Clear();
        }

        private delegate void SetMarkDataPosOfHexBoxCallback(List<long> poses, HexBox hb);
        /// <summary>
        /// Replaces the marked positions on one hex box, and an empty list removes all marks. It is
        /// called from both the UI thread and verify workers.
        /// </summary>
        private void SetMarkDataPosesOfHexBox(List<long> poses, HexBox hb)
        {
            if (hb.InvokeRequired)
            {
                SetMarkDataPosOfHexBoxCallback cb = new SetMarkDataPosOfHexBoxCallback(SetMarkDataPosesOfHexBox);
                hb.Invoke(cb, new object[] { poses, hb });
                return;
            }

            hb.MarkDataPoses = poses;
        }

        /// <summary>
        /// Item i is labelled with 1 &lt;&lt; i bytes. MasterSeries offers 1, 2, 4 and 8 (default
        /// 8, index 3); other series go up to 16 (default 16, index 4). The index doubles as the
        /// exponent, so the items must stay in ascending powers of two.
        /// </summary>
        private void InitBytePerLineCombobox(McuSeriesType mcuSeriesType)
        {
            if (mcuSeriesType == McuSeriesType.MasterSeries)
            {
                string[] items = new string[4];
                for (int i = 0; i < 4; i++)
                {
                    StringBuilder strbTmp = new StringBuilder();
                    strbTmp.AppendFormat("{0} {1}B", WriterStrings.BytesPerLinesCommon, 1 << i);
                    items[i] = strbTmp.ToString();
                }
                tscmbBytesPerLine.Items.AddRange(items);
                tscmbBytesPerLine.SelectedIndex = 3;
            }
            else
            {
                string[] items = new string[5];
                for (int i = 0; i < 5; i++)
                {
                    StringBuilder strbTmp = new StringBuilder();
                    strbTmp.AppendFormat("{0} {1}B", WriterStrings.BytesPerLinesCommon, 1 << i);
                    items[i] = strbTmp.ToString();
                }
                tscmbBytesPerLine.Items.AddRange(items);
                tscmbBytesPerLine.SelectedIndex = 4;
            }
        }

        private void tscmbBytesPerLine_SelectedIndexChanged(object sender, EventArgs e)
        {
            // For example, index 3 gives 1 << 3 = 8 bytes per line on all four hex views.
            this.hbRom.BytesPerLine = 1 << tscmbBytesPerLine.SelectedIndex;
            this.hbEEPRom.BytesPerLine = 1 << tscmbBytesPerLine.SelectedIndex;
            this.hbInfoData.BytesPerLine = 1 << tscmbBytesPerLine.SelectedIndex;
            this.hbBootRom.BytesPerLine = 1 << tscmbBytesPerLine.SelectedIndex;
        }

        /// <summary>
        /// Clears the selection on every change, so the read-only config grid never shows a
        /// highlighted row.
        /// </summary>
        private void dgvCfgInfo_SelectionChanged(object sender, EventArgs e)
        {
            this.dgvCfgInfo.ClearSelection();
        }

        /// <summary>
        /// Uses AllowUserToResizeColumns as a first-call flag, since the designer sets it false.
        /// The first call splits the grid width: for example, 400 gives column widths 197 and 200.
        /// It then enables resizing so later calls keep the user's widths. Sorting is disabled to
        /// keep rows in config order.
        /// </summary>
        private void SetConfigInfoGridStyle()
        {
            this.dgvCfgInfo.ReadOnly = true;
            dgvCfgInfo.ColumnHeadersHeight = 30;
            this.dgvCfgInfo.RowHeadersVisible = false;
            this.dgvCfgInfo.AutoGenerateColumns = false;
            if (!this.dgvCfgInfo.AllowUserToResizeColumns)
            {
                this.dgvCfgInfo.Columns[0].Width = this.dgvCfgInfo.Width / 2 - 3;
                this.dgvCfgInfo.Columns[1].Width = this.dgvCfgInfo.Width - this.dgvCfgInfo.Columns[0].Width - 3;
                this.dgvCfgInfo.AllowUserToResizeColumns = true;

            }
            this.dgvCfgInfo.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
            this.dgvCfgInfo.Columns[1].SortMode = DataGridViewColumnSortMode.NotSortable;
            this.dgvCfgInfo.Update();
        }

        /// <summary>
        /// True when some entry with this exact CfgId has ValidBootArea set. Only plain CfgId keys
        /// can match, never "CfgId[name]" check keys.
        /// </summary>
        private bool IsBootItem(string itemName, List<CurrentConfigData> cfgDataTable)
        {
            foreach (CurrentConfigData item in cfgDataTable)
            {
                if (itemName == item.CfgId && item.ValidBootArea)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
