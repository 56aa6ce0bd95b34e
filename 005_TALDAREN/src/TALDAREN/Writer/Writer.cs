/*
 * Holds a microcontroller's configuration words as a list of ints and keeps them in step with a
 * table of display entries (radio choices, check lists, text boxes) built from descriptions loaded
 * by XMLDataProcessor. Initial selects the description, base info and optional mask for a series,
 * and must succeed first, since most other members throw or dereference null without it. The words
 * are then filled by SetDefaultConfigDatas, ResetConfigDatas or a SetConfigDatas overload, and
 * InitialCurrentConfigDataTable derives the table and programming protocol from them. UI changes
 * write bits through SetConfigDatas and are read back by the matching UpdateCurCfgDataTable
 * method, and each write ends by re-forcing the bits of the "default" entry. ResourceService looks
 * up localized strings.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using Microsoft.Win32;
using System.Resources;
using System.Globalization;
using System.Drawing.Imaging;
using System.Windows.Forms.PropertyGridInternal;
using Be.Windows.Forms;
using HidLibrary;

namespace TALDAREN.Writer
{
    #region Writer : ConfigDataProcessor
    /// <summary>
    /// The whole state is mutable and shared by every method, so the table, the words and the
    /// protocol flags are only consistent after the write-then-update pairs described below run in
    /// order.
    /// </summary>
    public class ConfigDataProcessor
    {
        #region bianliang
        /// <summary>
        /// One int per configuration word; each holds one byte, except for OtpSeries, where each
        /// holds a 16-bit word.
        /// </summary>
        private List<int> _configDatas = new List<int>();
        /// <summary>
        /// One entry per ConfigDataBase other than "default" and "custom", in description order;
        /// the cfgIndex arguments of the update methods index this list.
        /// </summary>
        private List<CurrentConfigData> _curCfgDataTable = new List<CurrentConfigData>();

        /// <summary>
        /// Set by Initial from the loaded description lists; null until a series has been found.
        /// </summary>
        private McuConfig _curMcuConfig = null;
        private ConfigDataBaseInfo _curBaseInfo = null;
        /// <summary>
        /// Optional bit mask for ResetConfigDatas; null means a reset falls back to plain defaults.
        /// </summary>
        private List<DataPosition> _curMaskDatas = null;
        private McuSeriesType _mcuType;

        /// <summary>
        /// 0 for TWI and 1 for SWI, read from the DEBUG_SEL radio entry; the flag below is true
        /// only when that entry offers one of those two choices.
        /// </summary>
        private byte _progProtocol;
        private bool _isDefinedProgProtocol = false;
        /// <summary>
        /// Ids of the two hidden entries: "custom" bits are applied once when defaults are written,
        /// "default" bits are forced after every write.
        /// </summary>
        public readonly string DEFAULT_CONFIG_ID = "default";
        public readonly string CUSTOM_CONFIG_ID = "custom";
        #endregion

        #region gouzao
        public ConfigDataProcessor(McuSeriesType mcuType)
        {

            this._mcuType = mcuType;
        }
        #region get
        public List<CurrentConfigData> CurCfgDataTable
        {
            get { return _curCfgDataTable; }
        }

        public McuConfig CurMcuConfig
        {
            get { return _curMcuConfig; }
            set { _curMcuConfig = value; }
        }


        public ConfigDataBaseInfo CurBaseInfo
        {
            get { return _curBaseInfo; }
            set { _curBaseInfo = value; }
        }

        public List<int> ConfigDatas
        {
            get { return _configDatas; }
        }

        /// <summary>
        /// Number of configuration words; 4 when no base info has been loaded.
        /// </summary>
        public int CfgSize
        {
            get
            {
                if (_curBaseInfo != null)
                {
                    return _curBaseInfo.Size;
                }
                else
                {
                    return 4;
                }
            }
        }

        /// <summary>
        /// Bytes needed to store the words: OtpSeries words take two bytes each, so a Size of 4
        /// gives 8.
        /// </summary>
        public int CfgByteSize
        {
            get
            {
                if (_mcuType == McuSeriesType.OtpSeries)
                {
                    return CfgSize * 2;
                }
                else
                {
                    return CfgSize;
                }
            }
        }

        /// <summary>
        /// Fill value for new words; 0xFFFF when no base info has been loaded.
        /// </summary>
        public int DefautValue
        {
            get
            {
                if (_curBaseInfo != null)
                {
                    return _curBaseInfo.DefaultValue;
                }
                else
                {
                    return 0xFFFF;
                }
            }
        }


        #region 按系列型号获取info区大小
        /// <summary>
        /// 按系列型号获取info大小
        /// </summary>
        /// <param name="seriesName">系列名</param>
        /// <param name="mcuName">型号名</param>
        /// <returns></returns>
        public int GetInfoSize(string seriesName, string mcuName)
        {
            // The trailing comma means a key matches only where the name is followed by a comma,
            // e.g. "ABC," is found in the key "ABC,DEF,". Inherited names are checked before the
            // series map, and 0 is returned when neither has an entry.
            string snestr = mcuName + ",";
            foreach (KeyValuePair<string, int> snePair in XMLDataProcessor.Instance.InheritMcuNameInfoSizeMap)
            {
                if (snePair.Key.Contains(snestr))
                {
                    return snePair.Value;
                }
            }

            if (XMLDataProcessor.Instance.BaseSeriesNameInfoSizeMap.ContainsKey(seriesName))
            {
                return XMLDataProcessor.Instance.BaseSeriesNameInfoSizeMap[seriesName];
            }

            return 0;
        }
        #endregion
        public byte ProgProtocol
        {
            get { return _progProtocol; }
        }

        #endregion
        #endregion

        #region function

        #region Ok
        //根据系列名加载配置 把配置项集合到本类对象中
        public bool Initial(string mcuCfgSeries)
        {
            // Cleared first so that a series with no match, or with ids out of range, leaves the
            // fields null and the method returns false.
            _curMcuConfig = null;
            _curBaseInfo = null;
            _curMaskDatas = null;

            foreach (McuConfigNameInfo mcNameInfo in XMLDataProcessor.Instance.NameInfoList)
            {
                if (mcNameInfo.McuCfgSeries.Equals(mcuCfgSeries))
                {
                    if (mcNameInfo.McuCfgId < XMLDataProcessor.Instance.McuConfigList.Count)
                    {
                        _curMcuConfig = XMLDataProcessor.Instance.McuConfigList[mcNameInfo.McuCfgId];
                    }

                    if (mcNameInfo.McuBaseInfoId < XMLDataProcessor.Instance.BaseInfoList.Count)
                    {
                        _curBaseInfo = XMLDataProcessor.Instance.BaseInfoList[mcNameInfo.McuBaseInfoId];
                    }

                    // A mask id of -1 means the series has no mask list.
                    if (mcNameInfo.McuMaskDatasId != -1 && mcNameInfo.McuMaskDatasId < XMLDataProcessor.Instance.MaskDatasList.Count)
                    {
                        _curMaskDatas = XMLDataProcessor.Instance.MaskDatasList[mcNameInfo.McuMaskDatasId];
                    }

                    // Only the first name entry for the series is used.
                    break;
                }
            }

            // The mask is optional, so only the configuration and base info decide success.
            if (_curMcuConfig == null || _curBaseInfo == null)
            {
                return false;
            }

            return true;
        }


        //初始化当前配置表 给管理对象赋值
        public void InitialCurrentConfigDataTable()
        {
            // A caller still holding the old list sees it emptied, because the field is then
            // replaced by a new list.
            _curCfgDataTable.Clear();
            try
            {
                _curCfgDataTable = GetConfigInfoPairsByDatas(_configDatas);
                // Must run after the table is rebuilt, since it reads the DEBUG_SEL entry from the
                // new table.
                FindProgProtocolAttribute();
            }
            catch (Exception e)
            {
                throw e;
            }


        }

        //获取选项信息
        public List<CurrentConfigData> GetConfigInfoPairsByDatas(List<int> configDatas)
        {
            // Builds a fresh table from the given words. It can also change those words: a radio
            // entry with no matching choice has choice 0 written into them.
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }

            List<CurrentConfigData> cfgTableList = new List<CurrentConfigData>();

            foreach (ConfigDataBase cdb in _curMcuConfig.ConfigDataBaseList)
            {
                // The hidden entries only carry bits and are never shown.
                if (DEFAULT_CONFIG_ID == cdb.Id || CUSTOM_CONFIG_ID == cdb.Id)
                {
                    continue;
                }

                CurrentConfigData currCfgData = new CurrentConfigData();
                currCfgData.CfgId = cdb.Id;
                currCfgData.Describe = cdb.Describe;
                currCfgData.ValidBootArea = cdb.ValidBootArea;
                currCfgData.DisplayType = cdb.DisplayType;

                #region 分显示类型存储数据 updata updataoption data
                // Position of the current choice among the radio entry's choices.
                int tempRadioButtonIndex = 0;
                foreach (ConfigAttribute attr in cdb.CfgAttrList)
                {
                    if (ConfigAttrDispType.TextBox == currCfgData.DisplayType)
                    {
                        int tempTextPos = 0;

                        // The offset is rewritten for each attribute, so with several attributes
                        // it ends as the last one's Index while the bytes of all of them are
                        // appended.
                        currCfgData.TextBoxData.CfgOffset = attr.textBoxData.Index;
                        // Takes the low byte of Bytelen words from Index on, stopping at the end
                        // of the list; e.g. Index 2, Bytelen 3 and 4 words yield words 2 and 3.
                        for (int k = 0; k < attr.textBoxData.Bytelen; k++)
                        {
                            tempTextPos = attr.textBoxData.Index + k;
                            if (tempTextPos >= configDatas.Count)
                            {
                                break;
                            }
                            currCfgData.TextBoxData.TextBoxDataList.Add((byte)(configDatas[tempTextPos] & 0xFF));
                        }
                    }
                    else
                    {
                        int i = 0;
                        foreach (ConfigAttrData configAttrData in attr.CheckAttrDataList)
                        {
                            // Each term is 0 when the stored bit equals the expected Bitvalue; the
                            // first mismatch makes i non-zero and stops the loop, so i == 0 means
                            // all bits match, and also holds when the list is empty. E.g. word
                            // 0x0F, Offset 4, Bitvalue 1: (0x0F >> 4) & 1 is 0, and 0 ^ 1 gives 1,
                            // a mismatch.
                            i += (configDatas[configAttrData.Index] >> configAttrData.Offset & 1) ^ (configAttrData.Bitvalue);
                            if (i != 0)
                            {
                                break;
                            }

                        }

                        if (ConfigAttrDispType.List == currCfgData.DisplayType)
                        {
                            CurrentCheckAttr att = new CurrentCheckAttr();
                            att.Name = attr.Name;

                            // A matching attribute is both the current and the default state, so
                            // RestoreDefaultOption returns to what the words held when the table
                            // was built.
                            if (i == 0)
                            {
                                att.Checked = true;
                                att.DefChecked = true;
                                currCfgData.Path = currCfgData.Path + currCfgData.CfgId + "//" + att.Name + ";"; // path: cfgId//attr1;cfgId//attr2;...
                            }

                            currCfgData.CheckAttrList.Add(att);
                        }
                        else if (ConfigAttrDispType.RadioButton == currCfgData.DisplayType)
                        {
                            currCfgData.RadioAttrList.Add(attr.Name);

                            // There is no break, so when several choices match, the last one ends
                            // up selected and its name forms the path.
                            if (i == 0)
                            {
                                currCfgData.SelRadioAttrIndex = tempRadioButtonIndex;
                                currCfgData.DefRadioAttrIndex = tempRadioButtonIndex;
                                currCfgData.Path = currCfgData.CfgId + "//" + currCfgData.RadioAttrList[tempRadioButtonIndex];

                                // Boot-area sizes are taken only for entries that declare a boot
                                // area.
                                if (cdb.ValidBootArea)
                                {
                                    currCfgData.RomDifSize = attr.RomDifSize;
                                    currCfgData.BootRomSize = attr.BootRomSize;
                                }
                            }
                            tempRadioButtonIndex++;
                        }
                    }
                }

                // An index still at -1 means no choice matched the stored bits, so choice 0 is
                // selected and its bits are written.
                if (currCfgData.RadioAttrList.Count > 0 && -1 == currCfgData.SelRadioAttrIndex)
                {
                    currCfgData.SelRadioAttrIndex = 0;
                    currCfgData.DefRadioAttrIndex = 0;
                    if (cdb.ValidBootArea)
                    {
                        currCfgData.RomDifSize = cdb.CfgAttrList[0].RomDifSize;
                        currCfgData.BootRomSize = cdb.CfgAttrList[0].BootRomSize;
                    }

                    SetConfigDatas(0, cdb, configDatas);
                }
                #endregion
                cfgTableList.Add(currCfgData);
            }

            return cfgTableList;
        }

        /*界面选项改变 改变当前数据列表 
         cfgIndex-当前选项标识 curDataBase 当前配置项
         */
        public int UpdateCurCfgDataTableOnRadioSelChanged(int cfgIndex, ConfigDataBase curDataBase)
        {
            if (curDataBase == null)
            {
                throw new Exception("current mcu ConfigDataBase is null!");
            }

            int tempRadioButtonIndex = 0;
            foreach (ConfigAttribute attr in curDataBase.CfgAttrList)
            {
                int val = 0;
                foreach (ConfigAttrData configAttrData in attr.CheckAttrDataList)
                {
                    val += (_configDatas[configAttrData.Index] >> configAttrData.Offset & 1) ^ (configAttrData.Bitvalue);
                    if (val != 0)
                    {
                        break;
                    }
                }

                if (val == 0)
                {
                    _curCfgDataTable[cfgIndex].SelRadioAttrIndex = tempRadioButtonIndex;
                    _curCfgDataTable[cfgIndex].Path = _curCfgDataTable[cfgIndex].CfgId + "//" + _curCfgDataTable[cfgIndex].RadioAttrList[tempRadioButtonIndex];
                    break;
                }

                tempRadioButtonIndex++;
            }

            // No choice matches the stored bits: fall back to the first choice, as the table
            // builder does.
            if (tempRadioButtonIndex >= curDataBase.CfgAttrList.Count && curDataBase.CfgAttrList.Count > 0)
            {
                tempRadioButtonIndex = 0;
                SetConfigDatas(0, curDataBase);
                _curCfgDataTable[cfgIndex].SelRadioAttrIndex = 0;
                _curCfgDataTable[cfgIndex].Path = _curCfgDataTable[cfgIndex].CfgId + "//" + _curCfgDataTable[cfgIndex].RadioAttrList[0];
            }

            // The index check keeps CfgAttrList in range before the boot-area sizes are copied.
            if (curDataBase.ValidBootArea && tempRadioButtonIndex < curDataBase.CfgAttrList.Count)
            {
                _curCfgDataTable[cfgIndex].RomDifSize = curDataBase.CfgAttrList[tempRadioButtonIndex].RomDifSize;
                _curCfgDataTable[cfgIndex].BootRomSize = curDataBase.CfgAttrList[tempRadioButtonIndex].BootRomSize;
            }

            // The protocol is tracked only when the table build found a DEBUG_SEL entry offering
            // TWI or SWI.
            if (_isDefinedProgProtocol && curDataBase.Id == "DEBUG_SEL")
            {
                SetProgProtocol(_curCfgDataTable[cfgIndex]);
            }

            return tempRadioButtonIndex;
        }
        //给textbox显示数据配置项写数据
        public void SetConfigDatas(string cfgId, List<byte> datas)
        {
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }
            int pos = 0;
            int first = 0;
            foreach (ConfigDataBase cdb in _curMcuConfig.ConfigDataBaseList)
            {
                if (cfgId == cdb.Id)
                {
                    if (cdb.CfgAttrList.Count > 0)
                    {

                        first = cdb.CfgAttrList[0].textBoxData.Index;

                        for (int j = 0; j < datas.Count; j++)
                        {
                            pos = first + j;
                            if (pos >= _configDatas.Count)
                            {
                                break;
                            }
                            _configDatas[pos] = datas[j];
                        }

                    }

                    break;
                }
            }

            // Forced bits may change bytes just written, which is why the read-back loop below
            // follows.
            SetLimitedConfigDatas();

            //取出被限制的数据
            for (int i = 0; i < datas.Count; i++)
            {
                if (i >= _configDatas.Count)
                {
                    break;
                }

                pos = first + i;
                if (pos >= _configDatas.Count)
                {
                    break;
                }

                datas[i] = (byte)(_configDatas[pos] & 0xFF);
            }
        }

        /// <summary>
        /// Only the table's copy of the bytes is replaced; the words themselves are written by the
        /// string SetConfigDatas overload. An unknown id changes nothing.
        /// </summary>
        public void UpdateCurCfgDataTableOnTextBoxChanged(string cfgId, List<byte> datas)
        {
            foreach (CurrentConfigData currCfgData in _curCfgDataTable)
            {
                if (cfgId == currCfgData.CfgId)
                {
                    currCfgData.TextBoxData.TextBoxDataList.Clear();
                    foreach (byte temp in datas)
                    {
                        currCfgData.TextBoxData.TextBoxDataList.Add(temp);
                    }

                    break;
                }
            }
        }

        //根据选项对配置数据进行修订
        public void SetConfigDatas(int attrIndex, ConfigDataBase curDataBase, List<int> datas = null)
        {
            if (curDataBase == null)
            {
                throw new Exception("current mcu ConfigDataBase is null!");
            }

            if (datas == null)
            {
                datas = _configDatas;
            }

            if (attrIndex < curDataBase.CfgAttrList.Count)
            {
                foreach (ConfigAttrData configAttrData in curDataBase.CfgAttrList[attrIndex].CheckAttrDataList)
                {
                    if (configAttrData.Bitvalue == 1) // set bit 1
                    {
                        datas[configAttrData.Index] = (datas[configAttrData.Index] | (1 << configAttrData.Offset));
                    }
                    else if (configAttrData.Bitvalue == 0) // clr bit 0
                    {
                        datas[configAttrData.Index] = (datas[configAttrData.Index] & ~(1 << configAttrData.Offset));
                    }
                }
            }

            SetLimitedConfigDatas(datas);
        }

        //更新界面选项配置表
        public bool UpdateCurCfgDataTableOnCheckChanged(int cfgIndex, int attrIndex, ConfigDataBase curDataBase)
        {
            if (curDataBase == null)
            {
                throw new Exception("current mcu ConfigDataBase is null!");
            }


            ConfigAttribute attr = curDataBase.CfgAttrList[attrIndex];
            int val = 0;
            foreach (ConfigAttrData configAttrData in attr.CheckAttrDataList)
            {
                val += (_configDatas[configAttrData.Index] >> configAttrData.Offset & 1) ^ (configAttrData.Bitvalue);
                if (val != 0)
                {
                    break;
                }
            }

            _curCfgDataTable[cfgIndex].CheckAttrList[attrIndex].Checked = false;
            if (val == 0)
            {
                _curCfgDataTable[cfgIndex].CheckAttrList[attrIndex].Checked = true;
            }

            // The path is rebuilt from scratch, so unchecked items drop out of it.
            _curCfgDataTable[cfgIndex].Path = "";
            foreach (CurrentCheckAttr att in _curCfgDataTable[cfgIndex].CheckAttrList)
            {
                if (att.Checked)
                {
                    _curCfgDataTable[cfgIndex].Path = _curCfgDataTable[cfgIndex].Path + _curCfgDataTable[cfgIndex].CfgId + "//" + att.Name + ";"; // path: cfgId//attr1;cfgId//attr2;...
                }
            }

            return _curCfgDataTable[cfgIndex].CheckAttrList[attrIndex].Checked;
        }

        //非常重要，解决配置项没有对应的配置值的问题。
        public void SetConfigDatas(int attrIndex, bool isChecked, ConfigDataBase curDataBase)
        {
            if (curDataBase == null)
            {
                throw new Exception("current mcu ConfigDataBase is null!");
            }

            if (attrIndex < curDataBase.CfgAttrList.Count)
            {
                // set or clr
                if (isChecked)
                {
                    foreach (ConfigAttrData configAttrData in curDataBase.CfgAttrList[attrIndex].CheckAttrDataList)
                    {
                        if (configAttrData.Bitvalue == 1) // set bit 1
                        {
                            _configDatas[configAttrData.Index] = (_configDatas[configAttrData.Index] | (1 << configAttrData.Offset));
                        }
                        else if (configAttrData.Bitvalue == 0) // clr bit 0
                        {
                            _configDatas[configAttrData.Index] = (_configDatas[configAttrData.Index] & ~(1 << configAttrData.Offset));
                        }
                    }
                }
                else
                {
                    foreach (ConfigAttrData configAttrData in curDataBase.CfgAttrList[attrIndex].UncheckAttrDataList)
                    {
                        if (configAttrData.Bitvalue == 1) // set bit 1
                        {
                            _configDatas[configAttrData.Index] = (_configDatas[configAttrData.Index] | (1 << configAttrData.Offset));
                        }
                        else if (configAttrData.Bitvalue == 0) // clr bit 0
                        {
                            _configDatas[configAttrData.Index] = (_configDatas[configAttrData.Index] & ~(1 << configAttrData.Offset));
                        }
                    }
                }
            }

            SetLimitedConfigDatas();
        }
        //以字节为单位 重新给_configDatas赋值 用于读取文件
        public void SetConfigDatas(List<byte> datas, int offset)
        {
            if (_configDatas.Count != _curBaseInfo.Size)
            {
                SetDefaultConfigDatas();
            }

            if (_mcuType == McuSeriesType.OtpSeries)
            {
                int addr = 0;
                int addr0 = 0;
                for (int i = 0; i < _curBaseInfo.Size; i++)
                {
                    // OtpSeries words are two bytes, low byte first: bytes 0x34, 0x12 at offset 0
                    // give 0x1234.
                    addr0 = i * 2 + offset;
                    addr = i * 2 + 1 + offset;
                    // Loading stops at the first word whose high byte lies past the end; later
                    // words keep their previous values.
                    if (addr >= datas.Count)
                    {
                        break;
                    }
                    _configDatas[i] = (datas[addr] << 8) + datas[addr0];
                }
            }
            else
            {
                int addr = 0;
                for (int i = 0; i < _curBaseInfo.Size; i++)
                {
                    addr = i + offset;
                    if (addr >= datas.Count)
                    {
                        break;
                    }
                    _configDatas[i] = (int)datas[addr];
                }
            }

            SetLimitedConfigDatas();
        }

        //以bit位为单元 重新给_configDatas赋值 读取配置项
        public void SetConfigDatas(List<int> datas)
        {
            if (_configDatas.Count != _curBaseInfo.Size)
            {
                SetDefaultConfigDatas();
            }

            for (int i = 0; i < _curBaseInfo.Size && i < datas.Count; i++)
            {
                _configDatas[i] = datas[i];
            }


            SetLimitedConfigDatas();
        }

        //设置默认配置项
        public void SetDefaultConfigDatas()
        {
            if (_curBaseInfo == null)
            {
                throw new Exception("current config base info is null!");
            }

            _configDatas.Clear();
            for (int i = 0; i < _curBaseInfo.Size; i++)
            {
                _configDatas.Add(_curBaseInfo.DefaultValue);
            }

            SetCustomConfigDatas();
            SetLimitedConfigDatas();
        }

        /// <summary>
        /// Keeps only the masked bit positions of the current words. All other bits, and all
        /// unmasked words, become DefaultValue, and custom bits are not reapplied. E.g.
        /// DefaultValue 0xFF, word 1 = 0x00 and mask Index 1, Offsets [0] give word 1 = 0xFE.
        /// Several mask entries for one index accumulate through the dictionary.
        /// </summary>
        public void ResetConfigDatas()
        {
            if (_curBaseInfo == null)
            {
                throw new Exception("current config base info is null!");
            }

            if (_curMaskDatas == null)
            {
                SetDefaultConfigDatas();
                return;
            }

            int val = 0;
            int result = 0;
            byte offval = 0;
            Dictionary<int, int> maskResult = new Dictionary<int, int>();

            foreach (DataPosition dp in _curMaskDatas)
            {
                if (maskResult.ContainsKey(dp.Index))
                {
                    result = maskResult[dp.Index];
                }
                else
                {
                    result = _curBaseInfo.DefaultValue;
                    maskResult.Add(dp.Index, result);
                }

                // dp.Index must lie inside the current word list.
                val = _configDatas[dp.Index];
                foreach (byte offset in dp.Offsets)
                {
                    offval = (byte)((val >> offset) & 0x01);
                    if (offval == 0)
                    {
                        result &= (~(1 << offset));
                    }
                    else if (1 == offval)
                    {
                        result |= (1 << offset);
                    }
                }

                maskResult[dp.Index] = result;
            }

            for (int i = 0; i < _curBaseInfo.Size; i++)
            {
                if (maskResult.ContainsKey(i))
                {
                    _configDatas[i] = maskResult[i];
                }
                else
                {
                    _configDatas[i] = _curBaseInfo.DefaultValue;
                }
            }

            SetLimitedConfigDatas();
        }

        //传出配置项数据 根据厂家
        public string GetConfigStringData()
        {
            StringBuilder sb = new StringBuilder();
            foreach (int data in _configDatas)
            {
                if (_mcuType == McuSeriesType.OtpSeries)
                {
                    sb.AppendFormat(" {0:X4}", data);
                }
                else
                {
                    sb.AppendFormat(" {0:X2}", data);
                }
            }

            return sb.ToString();
        }

        //设置为默认配置
        public void RestoreDefaultOption()
        {
            List<int> defCfgValList = new List<int>();
            foreach (CurrentConfigData currCfgData in _curCfgDataTable)
            {
                currCfgData.SelRadioAttrIndex = currCfgData.DefRadioAttrIndex;
                defCfgValList.Add(currCfgData.DefRadioAttrIndex);

                foreach (CurrentCheckAttr ccAttr in currCfgData.CheckAttrList)
                {
                    ccAttr.Checked = ccAttr.DefChecked;
                }
            }
        }

        /// <summary>
        /// Reverse of the byte loader at offset 0: low byte first, plus the high byte for
        /// OtpSeries.
        /// </summary>
        public List<byte> GetConfigByteDatas()
        {
            List<byte> datas = new List<byte>();
            for (int i = 0; i < _configDatas.Count; i++)
            {
                datas.Add((byte)(_configDatas[i] & 0xFF));
                if (_mcuType == McuSeriesType.OtpSeries)
                {
                    datas.Add((byte)(_configDatas[i] >> 8));
                }
            }

            return datas;
        }

        //从_configDatas 中获取字节长度
        public void GetDatas(int offset, int len, List<byte> datas)
        {
            int pos = 0;
            for (int i = 0; i < len; i++)
            {
                pos = offset + i;
                if (pos >= _configDatas.Count)
                {
                    break;
                }
                datas.Add((byte)(_configDatas[pos] & 0xFF));
            }
        }

        //获取配置类表
        public Dictionary<string, string> GetConfigInfoPairs(List<CurrentConfigData> cfgDataTable)
        {
            Dictionary<string, string> cfgInfoDict = new Dictionary<string, string>();

            foreach (CurrentConfigData ccData in cfgDataTable)
            {

                if (ccData.RadioAttrList.Count > 0)
                {
                    cfgInfoDict.Add(ccData.CfgId, ccData.RadioAttrList[ccData.SelRadioAttrIndex]);
                }


                foreach (CurrentCheckAttr ccAttr in ccData.CheckAttrList)
                {
                    cfgInfoDict.Add(string.Format("{0}[{1}]", ccData.CfgId, ccAttr.Name), ccAttr.Checked ? "ENABLE" : "DISABLE");
                }

                if (ccData.TextBoxData.TextBoxDataList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder("0x");
                    // Bytes are printed from last to first, so [0x34, 0x12] becomes "0x1234".
                    for (int k = ccData.TextBoxData.TextBoxDataList.Count - 1; k >= 0; k--)
                    {
                        sb.AppendFormat("{0:X2}", ccData.TextBoxData.TextBoxDataList[k]);
                    }
                    cfgInfoDict.Add(ccData.CfgId, sb.ToString());
                }
            }

            return cfgInfoDict;
        }

        #region 冲突
        /// <summary>
        /// Returns the index of the first conflict group whose every path occurs in the current
        /// table, or -1 if none does. Check-list paths contain ';' and are searched for "name;",
        /// while radio paths must be equal. An empty group leaves flags false and never counts as a
        /// conflict.
        /// </summary>
        public int IsExistConflict()
        {
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }

            for (int i = 0; i < _curMcuConfig.ConflictInfo.Count; i++)
            {
                bool flags = false;
                foreach (string strName in _curMcuConfig.ConflictInfo[i])
                {
                    flags = false;
                    foreach (CurrentConfigData ccData in _curCfgDataTable)
                    {
                        if (ccData.Path.Contains(";"))
                        {
                            if (!ccData.Path.Contains(strName + ";"))
                            {
                                continue;
                            }
                            flags = true;
                            break;
                        }
                        else if (ccData.Path.Equals(strName))
                        {
                            flags = true;
                            break;
                        }
                    }
                    if (!flags)
                    {
                        break;
                    }
                }
                if (flags)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Turns each "Id//choice" into "Id: choice, " and appends the localized conflict text. An
        /// index at or past the group count gives null.
        /// </summary>
        public string GetConflictMsg(int index)
        {
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }

            if (index < _curMcuConfig.ConflictInfo.Count)
            {
                StringBuilder confMsg = new StringBuilder();
                foreach (string pathInfo in _curMcuConfig.ConflictInfo[index])
                {
                    confMsg.Append(pathInfo.Replace("//", ": "));
                    confMsg.Append(", ");
                }
                confMsg.Append(WriterStrings.ConflictInfo);
                return confMsg.ToString();
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 查找配置项
        //get configDataBase by id  which is in current mcu config
        public ConfigDataBase GetCurConfigDataBase(string cfgId)
        {
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }

            foreach (ConfigDataBase cdb in _curMcuConfig.ConfigDataBaseList)
            {
                if (cdb.Id.Equals(cfgId))
                {
                    return cdb;
                }
            }

            return null;
        }

        #endregion


        /// <summary>
        /// Resets the protocol state, then looks only at the first DEBUG_SEL radio entry; without a
        /// TWI or SWI choice the flag stays false.
        /// </summary>
        private void FindProgProtocolAttribute()
        {
            _progProtocol = 0;
            _isDefinedProgProtocol = false;
            foreach (CurrentConfigData currCfgData in _curCfgDataTable)
            {
                if (ConfigAttrDispType.RadioButton == currCfgData.DisplayType &&
                    currCfgData.CfgId == "DEBUG_SEL")
                {
                    if (!currCfgData.RadioAttrList.Exists(it => ((it == "TWI") || (it == "SWI"))))
                    {
                        break;
                    }
                    _isDefinedProgProtocol = true;
                    SetProgProtocol(currCfgData);

                    break;
                }
            }
        }

        /// <summary>
        /// Any choice other than TWI or SWI leaves _progProtocol unchanged.
        /// </summary>
        private void SetProgProtocol(CurrentConfigData curData)
        {
            if (curData.RadioAttrList[curData.SelRadioAttrIndex] == "TWI")
            {
                _progProtocol = 0;
            }
            else if (curData.RadioAttrList[curData.SelRadioAttrIndex] == "SWI")
            {
                _progProtocol = 1;
            }
        }

        //自定义配置项
        private void SetCustomConfigDatas()
        {
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }

            foreach (ConfigDataBase cdb in _curMcuConfig.ConfigDataBaseList)
            {
                if (CUSTOM_CONFIG_ID == cdb.Id)// custom
                {
                    foreach (ConfigAttribute attr in cdb.CfgAttrList)
                    {
                        foreach (ConfigAttrData configAttrData in attr.CheckAttrDataList)
                        {
                            if (configAttrData.Bitvalue == 0) // clr bit 0
                            {
                                _configDatas[configAttrData.Index] = (_configDatas[configAttrData.Index] & ~(1 << configAttrData.Offset));
                            }
                            else if (1 == configAttrData.Bitvalue) // set bit 1
                            {
                                _configDatas[configAttrData.Index] = (_configDatas[configAttrData.Index] | (1 << configAttrData.Offset));
                            }
                        }
                    }

                    break;
                }
            }

        }
        //把配置限制在一定的范围内
        private void SetLimitedConfigDatas(List<int> datas = null)
        {
            if (_curMcuConfig == null)
            {
                throw new Exception("current mcu config is null!");
            }
            if (datas == null)
            {
                datas = _configDatas;
            }
            if (datas.Count == 0)
            {
                return;
            }
            foreach (ConfigDataBase cdb in _curMcuConfig.ConfigDataBaseList)
            {
                if (DEFAULT_CONFIG_ID == cdb.Id) // default
                {
                    foreach (ConfigAttribute attr in cdb.CfgAttrList)
                    {
                        foreach (ConfigAttrData configAttrData in attr.CheckAttrDataList)
                        {
                            if (configAttrData.Bitvalue == 0) // clr bit 0
                            {
                                datas[configAttrData.Index] = (datas[configAttrData.Index] & ~(1 << configAttrData.Offset));
                            }
                            else if (1 == configAttrData.Bitvalue) // set bit 1
                            {
                                datas[configAttrData.Index] = (datas[configAttrData.Index] | (1 << configAttrData.Offset));
                            }
                        }
                    }
                    break;
                }
            }
        }
        #endregion
        #endregion
    }
    #endregion

    #region ResourceService
    public static class ResourceService
    {
        /// <summary>
        /// Loads strings from the embedded WriterStrings resources in the assembly that defines
        /// WriterStrings.
        /// </summary>
        static ResourceManager localResource;
        static ResourceService()
        {
            localResource = new ResourceManager("TALDAREN.Writer.WriterStrings", typeof(WriterStrings).Assembly);
        }

        public static string GetString(string name)
        {

            // Uses the current UI culture, falling back through parent cultures as ResourceManager
            // does.
            return localResource.GetString(name, CultureInfo.CurrentUICulture);
        }


        public static string GetString(string name, string language)
        {
            // new CultureInfo throws CultureNotFoundException for an unknown culture name.
            return localResource.GetString(name, new CultureInfo(language));
        }
    }
    #endregion
}
