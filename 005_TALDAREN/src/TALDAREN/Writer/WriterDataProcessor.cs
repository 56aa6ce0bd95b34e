using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    public class WriterDataProcessor
    {
        /// <summary>
        /// Raised through OnBootRomLenChanged with (romDifSize, bootRomSize) taken from the first
        /// current config entry that has ValidBootArea set.
        /// </summary>
        public event Action<int, int> BootRomLenChanged;

        /// <summary>
        /// Copied from the config processor when InitCfgDataProcessor succeeds. Its low byte is the
        /// fill for default regions; for two-byte entries its high byte is the second byte.
        /// IsDefault* compares against the same bytes. For example, 0x3FFF would give byte pairs FF
        /// 3F.
        /// </summary>
        public int DefautValue { get; private set; }
        public ushort CodeCRC16 { get; private set; }
        public ushort ConfigCRC16 { get; private set; }
        public ushort DataCRC16 { get; private set; }
        public ushort InfoCRC16 { get; private set; }
        /// <summary>
        /// These checksum and CRC values are set only by UpdateCrcAndChecksum, so they go stale
        /// after any buffer or config edit until it is called again.
        /// </summary>
        public ushort ConfigChecksum { get; private set; }

        /// <summary>
        /// Per-region verification CRCs, also computed only in UpdateCrcAndChecksum; how they are
        /// formed depends on McuInfo.CRCType.
        /// </summary>
        public ushort VerifyCodeCRC16 { get; private set; }
        public ushort VerifyBootCRC16 { get; private set; }
        public ushort VerifyDataCRC16 { get; private set; }
        public ushort VerifyInfoCRC16 { get; private set; }

        /// <summary>
        /// Only compared against 0 in this class: value 0 means each ROM and boot ROM entry is a
        /// 16-bit word stored as two bytes, low byte first; any other value means one byte per
        /// entry.
        /// </summary>
        private McuSeriesType _mcuType;
        private Mcu _mcuInfo = new Mcu();
        private ConfigDataProcessor _cfgDataProcessor;
        /// <summary>
        /// Expected byte lengths follow McuInfo: ROM and boot ROM hold RomSize and BootRomSize
        /// entries (doubled for series value 0), EEPROM holds EepromSize entries (doubled when
        /// EEBitNum is 9 to 16), and info holds InfoSize bytes.
        /// </summary>
        private List<byte> _romDatas = new List<byte>();
        private List<byte> _eeDatas = new List<byte>();
        private List<byte> _infoDatas = new List<byte>();

        private List<byte> _bootRomDatas = new List<byte>();
        /// <summary>
        /// Rebuilt by InitCurrentConfigInfosFromRom, which clears it before each rebuild.
        /// </summary>
        private List<CurrentConfigData> _curCfgInfosFromRom = new List<CurrentConfigData>();

        public ConfigDataProcessor CfgDataProcessor
        {
            get { return _cfgDataProcessor; }
        }

        public Mcu McuInfo
        {
            get { return _mcuInfo; }
            set { _mcuInfo = value; }
        }

        /// <summary>
        /// These getters return the live lists, so a caller's edits change the very bytes that the
        /// CRC and default checks read.
        /// </summary>
        public List<byte> RomDatas
        {
            get { return _romDatas; }
        }

        public List<byte> EeDatas
        {
            get { return _eeDatas; }
        }

        public List<byte> InfoDatas
        {
            get { return _infoDatas; }
        }

        public List<byte> BootRomDatas
        {
            get { return _bootRomDatas; }
        }

        public List<CurrentConfigData> CurCfgInfosFromRom
        {
            get { return _curCfgInfosFromRom; }
        }

        public WriterDataProcessor(McuSeriesType mcuType)
        {
            _mcuType = mcuType;
            IsUpdateConfigEditorTable = false;
            // One config processor per instance, bound to the series type given here;
            // IsUpdateConfigEditorTable is only initialised, not read, in this class.
            _cfgDataProcessor = new ConfigDataProcessor(_mcuType);
        }

        public bool IsUpdateConfigEditorTable { get; set; }

        //首先获取mcu信息，如果没有获取到，则通过mcu系列来获取
        public bool GetMcuInfo(string mcuName)
        {
            // If the base chip info cannot be obtained, the method returns false without touching
            // the config processor.
            bool suc = _mcuInfo.GetMcuBaseInfo(mcuName);
            if (suc)
            {
                // A config definition named after the chip itself takes priority; when it loads,
                // the chip name becomes McuConfigSeries so later lookups use that name.
                if ((suc = InitCfgDataProcessor(mcuName)))
                {
                    _mcuInfo.McuConfigSeries = mcuName;
                }
                else
                {
                    //没有，则再根据mcu_list.xml获取到对应的series
                    suc = InitCfgDataProcessor(_mcuInfo.McuConfigSeries);
                }
                //根据mcu路径再加载一次info_cfg.xml，找到对应芯片的info size
                this.McuInfo.InfoSize = _cfgDataProcessor.GetInfoSize(_mcuInfo.McuConfigSeries, mcuName);
            }
            // The result reflects only whether a config definition loaded; the info size lookup
            // runs whenever base info exists, even if both config loads failed.
            return suc;
        }

        public void SetMcuImageInfo()
        {
            int wafSize = Global.WaferDataProcessor.GetWaferBinDataSize(_mcuInfo.Series);
            // Total image bytes: ROM bytes (already doubled for series value 0), config bytes,
            // EEPROM and info bytes, plus the wafer data size for the chip's series.
            int dataSize = this._romDatas.Count + _cfgDataProcessor.CfgByteSize + this._eeDatas.Count + this._infoDatas.Count + wafSize;
            // Rounded up to whole image units: for example, 5000 bytes with an ImageCapability of
            // 4096 gives ceil(1.22) = 2; the result is stored as a byte.
            _mcuInfo.ImageSize = (byte)Math.Ceiling((double)dataSize / Global.ImageCapability);
        }

        public bool InitCfgDataProcessor(string mcuConfigSeries)
        {
            bool suc = _cfgDataProcessor.Initial(mcuConfigSeries);
            if (suc)
            {
                // Only a successful load refreshes DefautValue; after a failure it keeps the
                // previous definition's value.
                DefautValue = _cfgDataProcessor.DefautValue;
            }
            return suc;
        }

        //通过从芯片中读到的打印识别出, 一些（check）属性，是否为yes
        public void InitCurrentConfigInfosFromRom()
        {
            // Both early returns leave the previously decoded list untouched, because Clear runs
            // only after these checks.
            if (_cfgDataProcessor.CfgSize == 0)
            {
                return;
            }
            //还没有构建当前配置数据表，直接返回
            if (_cfgDataProcessor.CurMcuConfig == null)
            {
                return;
            }
            int index = 0;
            _curCfgInfosFromRom.Clear();
            // Each config except the default entry yields one CurrentConfigData, and each of its
            // attributes is tested against its CheckAttrDataList.
            foreach (ConfigDataBase config in _cfgDataProcessor.CurMcuConfig.ConfigDataBaseList)
            {
                //default不属于一个配置，不用考虑
                if (_cfgDataProcessor.DEFAULT_CONFIG_ID == config.Id)
                {
                    continue;
                }
                CurrentConfigData data = new CurrentConfigData();
                data.CfgId = config.Id;
                data.Describe = config.Describe;
                data.DisplayType = config.DisplayType;
                foreach (ConfigAttribute attr in config.CfgAttrList)
                {
                    // atrrCount becomes nonzero at the first check bit that differs from its
                    // expected Bitvalue, and the break below skips the remaining checks. Checks
                    // from other sources, or on regions of size 0, add nothing, so an attribute
                    // with no applicable checks counts as matched.
                    int atrrCount = 0;
                    ushort value = 0;
                    foreach (ConfigAttrData attrData in attr.CheckAttrDataList)
                    {
                        switch (attrData.source)
                        {
                            case ConfigDataSourceType.Rom:
                                if (_mcuInfo.RomSize > 0)
                                {
                                    // For series value 0, Index counts words: Index 3 reads bytes
                                    // 6 and 7 as byte6 + (byte7 << 8). Otherwise Index is a byte
                                    // index.
                                    if ((int)_mcuType == 0)
                                    {
                                        index = (int)attrData.Index * 2;
                                        value = (ushort)(_romDatas[index] + (_romDatas[index + 1] << 8));
                                    }
                                    else
                                    {
                                        value = this._romDatas[attrData.Index];
                                    }
                                    // Example: value 0x0200, Offset 9 and Bitvalue 1 give ((0x0200
                                    // >> 9) & 1) ^ 1 = 0, a match; Bitvalue 0 would give 1, a
                                    // mismatch.
                                    atrrCount += ((value >> attrData.Offset) & 1) ^ (int)attrData.Bitvalue;
                                }
                                break;
                            case ConfigDataSourceType.EEPRom:
                                if (_mcuInfo.EepromSize > 0)
                                {
                                    // EEPROM entries wider than 8 bits are read as little-endian
                                    // byte pairs, as ROM words are.
                                    if (_mcuInfo.EEBitNum > 8)
                                    {
                                        index = (int)attrData.Index * 2;
                                        value = (ushort)(_eeDatas[index] + (_eeDatas[index + 1] << 8));
                                    }
                                    else
                                    {
                                        value = _eeDatas[attrData.Index];
                                    }
                                    atrrCount += ((value >> attrData.Offset) & 1) ^ (int)attrData.Bitvalue;
                                }
                                break;
                        }
                        if (atrrCount != 0)
                        {
                            break;
                        }
                    }
                    // A checkbox option is checked only when every check bit matched; each checked
                    // name is appended to Path as "id//name;".
                    if (data.DisplayType == ConfigAttrDispType.Checkbox)
                    {
                        CurrentCheckAttr ca = new CurrentCheckAttr();
                        ca.Name = attr.Name;
                        if (atrrCount == 0)
                        {
                            ca.Checked = true;
                            data.Path += data.CfgId + "//" + ca.Name + ";";
                        }
                        data.CheckAttrList.Add(ca);
                    }
                    else if (data.DisplayType == ConfigAttrDispType.RadioButton)
                    {
                        //不能改变data.RadioAttrList.xxx, 这个不属于ConfigDataBase的属性，只能是从芯片中获取到的。
                        data.RadioAttrList.Add(attr.Name);
                        // An attribute without checks cannot select itself here. A later matching
                        // attribute overwrites an earlier selection, and Path is replaced rather
                        // than appended. If names repeat, IndexOf returns the first position.
                        if (atrrCount == 0 && attr.CheckAttrDataList.Count > 0)
                        {
                            index = data.RadioAttrList.IndexOf(attr.Name);
                            data.SelRadioAttrIndex = index;
                            data.Path = data.CfgId + "//" + data.RadioAttrList[index];
                        }
                    }
                }
                // When no checked attribute matched, the selection falls back to an attribute with
                // an empty check list. If there are several, the last one wins because the loop
                // does not break; if there are none, SelRadioAttrIndex stays -1.
                if (data.DisplayType == ConfigAttrDispType.RadioButton && -1 == data.SelRadioAttrIndex)
                {
                    foreach (ConfigAttribute attr in config.CfgAttrList)
                    {
                        if (attr.CheckAttrDataList.Count == 0)
                        {
                            index = config.CfgAttrList.IndexOf(attr);
                            data.SelRadioAttrIndex = index;
                        }
                    }
                }
                _curCfgInfosFromRom.Add(data);
            }
        }

        public void SetDefaultConfigDatas()
        {
            // Order matters: the config bytes are set first and the current table is rebuilt from
            // them, so that SetBootRomSize reads the rebuilt table's boot area entries.
            _cfgDataProcessor.SetDefaultConfigDatas();
            _cfgDataProcessor.InitialCurrentConfigDataTable();
            SetBootRomSize();
        }

        /// <summary>
        /// Unlike SetDefaultConfigDatas, this does nothing when there is no config area.
        /// </summary>
        public void ResetConfigDatas()
        {
            //还没有构建当前配置数据表，直接返回
            if (_cfgDataProcessor.CfgSize == 0)
            {
                return;
            }
            _cfgDataProcessor.ResetConfigDatas();
            _cfgDataProcessor.InitialCurrentConfigDataTable();
            SetBootRomSize();
        }

        /// <summary>
        /// Loads config bytes starting at offset within datas. Returns -1 when there is no config
        /// area; otherwise it returns the processor's conflict result after the table rebuild and
        /// boot area check.
        /// </summary>
        public int SetConfigDatas(List<byte> datas, int offset = 0)
        {
            if (_cfgDataProcessor.CfgSize == 0)
            {
                return -1;
            }
            _cfgDataProcessor.SetConfigDatas(datas, offset);
            _cfgDataProcessor.InitialCurrentConfigDataTable();
            //根据BootRom配置来调整界面上BootRom的大小
            SetBootRomSize();
            return _cfgDataProcessor.IsExistConflict();
        }

        /// <summary>
        /// Same flow as the byte overload, but the new values arrive as ints.
        /// </summary>
        public int SetConfigDatas(List<int> datas)
        {
            if (_cfgDataProcessor.CfgSize == 0)
            {
                return -1;
            }
            //设置完配置之后，重新初始化当前配置表
            _cfgDataProcessor.SetConfigDatas(datas);
            _cfgDataProcessor.InitialCurrentConfigDataTable();
            //根据BootRom配置来调整界面上BootRom的大小
            SetBootRomSize();
            return _cfgDataProcessor.IsExistConflict();
        }

        /// <summary>
        /// Applies a radio selection for cfgId; realSelIndex receives the index the table actually
        /// holds afterwards, which can differ from attrIndex.
        /// </summary>
        public int SetConfigDatas(String cfgId, Int32 cfgIndex, int attrIndex, ref int realSelIndex)
        {
            ConfigDataBase cfgDatas = _cfgDataProcessor.GetCurConfigDataBase(cfgId);
            _cfgDataProcessor.SetConfigDatas(attrIndex, cfgDatas);
            realSelIndex = _cfgDataProcessor.UpdateCurCfgDataTableOnRadioSelChanged(cfgIndex, cfgDatas);
            //根据BootRom配置来调整界面上BootRom的大小
            SetBootRomSize();
            return _cfgDataProcessor.IsExistConflict();
        }

        /// <summary>
        /// Checkbox counterpart: realCheckState receives the check state recorded in the table
        /// after the change, which can differ from isChecked.
        /// </summary>
        public int SetConfigDatas(String cfgId, Int32 cfgIndex, int attrIndex, bool isChecked, ref bool realCheckState)
        {
            ConfigDataBase cfgDatas = _cfgDataProcessor.GetCurConfigDataBase(cfgId);
            _cfgDataProcessor.SetConfigDatas(attrIndex, isChecked, cfgDatas);
            realCheckState = _cfgDataProcessor.UpdateCurCfgDataTableOnCheckChanged(cfgIndex, attrIndex, cfgDatas);
            return _cfgDataProcessor.IsExistConflict();
        }

        /// <summary>
        /// Applies text-box bytes to one config, then updates that config's row in the current
        /// table before checking for conflicts.
        /// </summary>
        public int SetConfigDatas(String cfgId, List<byte> datas)
        {
            _cfgDataProcessor.SetConfigDatas(cfgId, datas);
            _cfgDataProcessor.UpdateCurCfgDataTableOnTextBoxChanged(cfgId, datas);
            return _cfgDataProcessor.IsExistConflict();
        }

        /// <summary>
        /// Rebuilds ROM from scratch as RomSize entries of DefautValue, written low byte then high
        /// byte for series value 0. For example, RomSize 4 gives 8 bytes.
        /// </summary>
        public void SetDefaultRomDatas()
        {
            _romDatas.Clear();
            for (int i = 0; i < _mcuInfo.RomSize; ++i)
            {
                _romDatas.Add((byte)((int)DefautValue & 0xFF));
                if ((int)_mcuType == 0)
                {
                    _romDatas.Add((byte)((int)DefautValue >> 8 & 0xFF));
                }
            }
        }

        public void SetRomDatas(List<byte> datas)
        {
            // size is the expected byte length. A buffer of any other length is first reset to
            // defaults so every index written below exists. Bytes beyond datas.Count keep their
            // previous or default values, and extra input bytes are ignored.
            int size = _mcuInfo.RomSize;
            if ((int)_mcuType == 0)
            {
                size = _mcuInfo.RomSize * 2;
            }
            if (_romDatas.Count != size)
            {
                SetDefaultRomDatas();
            }
            for (int i = 0; i < size && i < datas.Count; ++i)
            {
                _romDatas[i] = datas[i];
            }
        }

        /// <summary>
        /// Resizes relative to the current RomSize, which must still describe the buffer, so
        /// RomSize is updated only at the end. With series value 0, going from 100 to 80 removes 40
        /// bytes starting at byte 160, and going from 80 to 100 appends 20 default words (40
        /// bytes). Kept bytes are not changed.
        /// </summary>
        public void SetRomDatas(int newSize)
        {
            if (_mcuInfo.RomSize > newSize)
            {
                if ((int)_mcuType == 0)
                {
                    _romDatas.RemoveRange(newSize * 2, (_mcuInfo.RomSize - newSize) * 2);
                }
                else
                {
                    _romDatas.RemoveRange(newSize, _mcuInfo.RomSize - newSize);
                }
            }
            else if (_mcuInfo.RomSize < newSize)
            {
                int addSize = newSize - _mcuInfo.RomSize;
                for (int i = 0; i < addSize; ++i)
                {
                    _romDatas.Add((byte)((int)DefautValue & 0xFF));
                    if ((int)_mcuType == 0)
                    {
                        _romDatas.Add((byte)((int)DefautValue >> 8 & 0xFF));
                    }
                }
            }
            _mcuInfo.RomSize = newSize;
        }

        /// <summary>
        /// Same layout as the ROM buffer, sized by BootRomSize.
        /// </summary>
        public void SetDefaultBootRomDatas()
        {
            _bootRomDatas.Clear();
            for (int i = 0; i < _mcuInfo.BootRomSize; ++i)
            {
                _bootRomDatas.Add((byte)((int)DefautValue & 0xFF));
                if ((int)_mcuType == 0)
                {
                    _bootRomDatas.Add((byte)((int)DefautValue >> 8 & 0xFF));
                }
            }
        }

        /// <summary>
        /// Same reset-then-copy rule as SetRomDatas(List&lt;byte&gt;), using the boot ROM byte
        /// length.
        /// </summary>
        public void SetBootRomDatas(List<byte> datas)
        {
            int size = _mcuInfo.BootRomSize;
            if ((int)_mcuType == 0)
            {
                size = _mcuInfo.BootRomSize * 2;
            }
            if (_bootRomDatas.Count != size)
            {
                SetDefaultBootRomDatas();
            }
            for (int i = 0; i < size && i < datas.Count; ++i)
            {
                _bootRomDatas[i] = datas[i];
            }
        }

        /// <summary>
        /// Same resize rules as SetRomDatas(int), applied to BootRomSize; bytes up to the smaller
        /// size are kept.
        /// </summary>
        public void SetBootRomDatas(int newSize)
        {
            if (_mcuInfo.BootRomSize > newSize)
            {
                if ((int)_mcuType == 0)
                {
                    _bootRomDatas.RemoveRange(newSize * 2, (_mcuInfo.BootRomSize - newSize) * 2);
                }
                else
                {
                    _bootRomDatas.RemoveRange(newSize, _mcuInfo.BootRomSize - newSize);
                }
            }
            else if (_mcuInfo.BootRomSize < newSize)
            {
                int addSize = newSize - _mcuInfo.BootRomSize;
                for (int i = 0; i < addSize; ++i)
                {
                    _bootRomDatas.Add((byte)((int)DefautValue & 0xFF));
                    if ((int)_mcuType == 0)
                    {
                        _bootRomDatas.Add((byte)((int)DefautValue >> 8 & 0xFF));
                    }
                }
            }
            _mcuInfo.BootRomSize = newSize;
        }

        /// <summary>
        /// An EEPROM entry takes two bytes only when EEBitNum is 9 to 16; otherwise, including
        /// widths above 16, it takes one byte.
        /// </summary>
        public void SetDefaultEeDatas()
        {
            _eeDatas.Clear();
            for (int i = 0; i < _mcuInfo.EepromSize; ++i)
            {
                _eeDatas.Add((byte)((int)DefautValue & 0xFF));
                if (_mcuInfo.EEBitNum > 8 && _mcuInfo.EEBitNum <= 16)
                {
                    _eeDatas.Add((byte)((int)DefautValue >> 8 & 0xFF));
                }
            }
        }

        /// <summary>
        /// Same reset-then-copy rule as SetRomDatas, using the EEPROM byte length.
        /// </summary>
        public void SetEEDatas(List<byte> datas)
        {
            int size = _mcuInfo.EepromSize;
            if (_mcuInfo.EEBitNum > 8 && _mcuInfo.EEBitNum <= 16)
            {
                size = _mcuInfo.EepromSize * 2;
            }
            if (_eeDatas.Count != size)
            {
                SetDefaultEeDatas();
            }
            for (int i = 0; i < size && i < datas.Count; ++i)
            {
                _eeDatas[i] = datas[i];
            }
        }

        /// <summary>
        /// EepromSize is left unchanged, so a later SetEEDatas sees a length mismatch and refills
        /// defaults before copying.
        /// </summary>
        public void ClearEeDatas()
        {
            _eeDatas.Clear();
        }

        /// <summary>
        /// Info is always byte-wide, so only the low byte of DefautValue is used.
        /// </summary>
        public void SetDefaultInfoDatas()
        {
            _infoDatas.Clear();
            for (int i = 0; i < _mcuInfo.InfoSize; ++i)
            {
                _infoDatas.Add((byte)((int)DefautValue & 0xFF));
            }
        }

        public void SetInfoDatas(List<byte> datas)
        {
            if (_infoDatas.Count != _mcuInfo.InfoSize)
            {
                SetDefaultInfoDatas();
            }
            for (int i = 0; i < _mcuInfo.InfoSize && i < datas.Count; ++i)
            {
                _infoDatas[i] = datas[i];
            }
        }

        /// <summary>
        /// As with ClearEeDatas, InfoSize is unchanged and a later SetInfoDatas refills defaults
        /// first.
        /// </summary>
        public void ClearInfoDatas()
        {
            _infoDatas.Clear();
        }

        //Rom区完全为default值（不管BootArea大小）
        public bool IsDefaultRomDatas()
        {
            // Reads one entry per step: the low byte, then for series value 0 the high byte as
            // well, and stops at the first byte that differs. An empty buffer counts as default.
            int offset = 0;
            while (offset < _romDatas.Count)
            {
                if (_romDatas[offset++] == (byte)((int)DefautValue & 0xFF))
                {
                    if ((int)_mcuType == 0)
                    {
                        if (_romDatas[offset++] != (byte)((int)DefautValue >> 8 & 0xFF))
                        {
                            return false;
                        }
                    }
                    continue;
                }
                return false;
            }
            return true;
        }

        //BootRom区完全为default值
        public bool IsDefaultBootRomDatas()
        {
            int offset = 0;
            while (offset < _bootRomDatas.Count)
            {
                if (_bootRomDatas[offset++] == (byte)((int)DefautValue & 0xFF))
                {
                    if ((int)_mcuType == 0)
                    {
                        if (_bootRomDatas[offset++] != (byte)((int)DefautValue >> 8 & 0xFF))
                        {
                            return false;
                        }
                    }
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pairing rule, using the EEPROM width test; an empty buffer returns true.
        /// </summary>
        public bool IsDefaultEeDatas()
        {
            int offset = 0;
            while (offset < _eeDatas.Count)
            {
                if (_eeDatas[offset++] == (byte)((int)DefautValue & 0xFF))
                {
                    if (_mcuInfo.EEBitNum > 8 && _mcuInfo.EEBitNum <= 16)
                    {
                        if (_eeDatas[offset++] != (byte)((int)DefautValue >> 8 & 0xFF))
                        {
                            return false;
                        }
                    }
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Info is checked byte by byte against the low byte only.
        /// </summary>
        public bool IsDefaultInfoDatas()
        {
            int offset = 0;
            while (offset < _infoDatas.Count)
            {
                if (_infoDatas[offset++] != (byte)((int)DefautValue & 0xFF))
                {
                    return false;
                }
            }
            return true;
        }

        //获取CRC值和checksum值
        public void UpdateCrcAndChecksum()
        {
            // Config bytes are fetched once and used for both the checksum and the chained CRC.
            List<byte> cfgBDatas = _cfgDataProcessor.GetConfigByteDatas();
            // A 16-bit byte sum over ROM, boot ROM and config bytes that wraps past 0xFFFF; EEPROM
            // and info are left out. For example, bytes FF FF 02 sum to 0x0200.
            ushort checksum = 0;
            foreach (byte value in _romDatas)
            {
                checksum += value;
            }
            foreach (byte value in _bootRomDatas)
            {
                checksum += value;
            }
            foreach (byte value in cfgBDatas)
            {
                checksum += value;
            }
            ConfigChecksum = checksum;
            //重新生成CRC16与checkSum值
            CodeCRC16 = Global.GetCRC16L_1021(0xFFFF, _romDatas);
            if (_bootRomDatas.Count > 0)
            {
                CodeCRC16 = Global.GetCRC16L_1021(CodeCRC16, _bootRomDatas);
            }
            ConfigCRC16 = cfgBDatas.Count > 0 ? Global.GetCRC16L_1021(CodeCRC16, cfgBDatas) : CodeCRC16;
            InfoCRC16 = _infoDatas.Count > 0 ? Global.GetCRC16L_1021(ConfigCRC16, _infoDatas) : ConfigCRC16;
            DataCRC16 = _eeDatas.Count > 0 ? Global.GetCRC16L_1021(InfoCRC16, _eeDatas) : InfoCRC16;

            //获取校验的CRC16值
            switch (McuInfo.CRCType)
            {
                case 2:
                    VerifyCodeCRC16 = Global.GetCRC16L_1021_FFFF_0000_Type2(_romDatas);
                    VerifyBootCRC16 = _bootRomDatas.Count > 0 ? Global.GetCRC16L_1021_FFFF_0000_Type2(_bootRomDatas) : (ushort)0xFFFF;
                    VerifyDataCRC16 = Global.GetCRC16L_1021_FFFF_0000_Type2(_eeDatas);
                    VerifyInfoCRC16 = Global.GetCRC16L_1021_FFFF_0000_Type2(_infoDatas);
                    break;
                default://初始值0xFFFF
                    VerifyCodeCRC16 = CodeCRC16;
                    VerifyBootCRC16 = 0xFFFF;
                    VerifyDataCRC16 = _eeDatas.Count > 0 ? Global.GetCRC16L_1021(0xFFFF, _eeDatas) : (ushort)0xFFFF;
                    VerifyInfoCRC16 = _infoDatas.Count > 0 ? Global.GetCRC16L_1021(0xFFFF, _infoDatas) : (ushort)0xFFFF;
                    break;
            }            
        }

        public UInt32 GetCodeCRC32()
        {
            // Built in a new list so the stored buffers stay unchanged; boot ROM bytes follow the
            // ROM bytes.
            List<byte> tempRomDatas = new List<byte>();
            tempRomDatas.AddRange(_romDatas);
            if (_bootRomDatas.Count > 0)
            {
                tempRomDatas.AddRange(_bootRomDatas);
            }
            return Global.GetCRC32(tempRomDatas);
        }

        public UInt32 GetConfigCRC32()
        {
            List<byte> cfgBytes = _cfgDataProcessor.GetConfigByteDatas();
            // An empty region gives 0 rather than a CRC over no bytes; the data and info getters
            // below follow the same rule.
            UInt32 crc32 = 0; //校验CRC32
            if (cfgBytes.Count > 0)
            {
                crc32 = Global.GetCRC32(cfgBytes);
            }
            return crc32;
        }

        public UInt32 GetDataCRC32()
        {
            UInt32 crc32 = 0; //校验CRC32
            if (_eeDatas.Count > 0)
            {
                crc32 = Global.GetCRC32(_eeDatas);
            }
            return crc32;
        }
        public UInt32 GetInfoDataCRC32()
        {
            UInt32 crc32 = 0; //校验CRC32
            if (_infoDatas.Count > 0)
            {
                crc32 = Global.GetCRC32(_infoDatas);
            }
            return crc32;
        }

        /// <summary>
        /// Zeroes contents in place and keeps the length; a type other than the four handled here
        /// changes nothing.
        /// </summary>
        public void SetDatasAll0(DataType type)
        {
            if (type == DataType.Rom)
            {
                for (int i = 0; i < _romDatas.Count; ++i)
                {
                    _romDatas[i] = (byte)0;
                }
                return;
            }
            if (DataType.BootRom == type)
            {
                for (int i = 0; i < _bootRomDatas.Count; ++i)
                {
                    _bootRomDatas[i] = (byte)0;
                }
                return;
            }
            if (DataType.Eeprom == type)
            {
                for (int i = 0; i < _eeDatas.Count; ++i)
                {
                    _eeDatas[i] = (byte)0;
                }
                return;
            }
            if (DataType.Info == type)
            {
                for (int i = 0; i < _infoDatas.Count; ++i)
                {
                    _infoDatas[i] = (byte)0;
                }
            }
        }

        //把数据扩展为4的整数倍
        private void FormartDataForCRC32(List<byte> allDatas, List<byte> datas)
        {
            allDatas.AddRange(datas);
            int remainder = 4 - datas.Count % 4;
            if (remainder > 0 && remainder < 4)
            {
                for (int i = 0; i < remainder; ++i)
                {
                    allDatas.Add((byte)0xFF);
                }
            }
        }

        //配置区选项改变会导致Rom和BootRom的占用大小改变
        private void SetBootRomSize()
        {
            //检查有没有更改到bootrom大小的
            foreach (CurrentConfigData currentConfig in _cfgDataProcessor.CurCfgDataTable)
            {
                //有值表示改变了
                if (currentConfig.ValidBootArea)
                {
                    //调整界面上BootRom的大小，数值更新成currentConfig的，但是数据不变（多截少填补默认值）
                    this.OnBootRomLenChanged(currentConfig.RomDifSize, currentConfig.BootRomSize);
                    // Only the first entry with a boot area is reported; if no entry has one, no
                    // event is raised and the sizes stay as they are.
                    break;
                }
            }
        }

        private void OnBootRomLenChanged(int romDifSize, int bootRomSize)
        {
            // With no subscribers the event field is null, and the null check keeps this a no-op.
            if (this.BootRomLenChanged != null)
            {
                this.BootRomLenChanged.Invoke(romDifSize, bootRomSize);
            }
        }
    }
}
