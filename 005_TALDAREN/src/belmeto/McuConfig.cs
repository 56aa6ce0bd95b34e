/*
 * Decodes and edits an MCU's configuration words against option definitions read through
 * XMLDataProcessor, and turns rolling-code settings into a byte stream and back.
 * ConfigDataProcessor keeps the words in _configDatas, and GetConfigInfoPairsByDatas turns them
 * into a table of radio, check-box and text-box states. The SetConfigDatas overloads write a
 * selection back by setting or clearing single bits. Each SetConfigDatas overload and
 * SetDefaultConfigDatas ends in SetLimitedConfigDatas, which reloads the definitions and forces
 * the bits of the "default" group. The UpdateCurCfgDataTableOn methods re-read the words, so they
 * show a change only after the matching SetConfigDatas call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace belmeto
{
    [System.Serializable]
    public class McuConfig
    {
        public List<ConfigDataBase> ConfigDataBaseList = new List<ConfigDataBase>();
        public List<List<string>> ConflictInfo = new List<List<string>>();
    }

    [System.Serializable]
    public class RollingCodeDataBase
    {
        /// <summary>
        /// Each address goes into the stream as three bytes, least significant first.
        /// </summary>
        private static readonly int AddressItemSize = 3;

        private byte _step;

        private int _length;

        private bool _enable;

        private byte _position;

        private List<byte> _datas = new List<byte>();

        private List<int> _address = new List<int>();

        /// <summary>
        /// Defaults to four zero data bytes and the addresses 3, 2, 1, 0, with the same reversed
        /// order SetData uses.
        /// </summary>
        public RollingCodeDataBase()
        {
            this._enable = false;
            this._length = 4;
            this._position = 0;
            this._step = 1;

            int i = 0;
            for (i = 0; i < _length; ++i)
            {
                _datas.Add(0);
            }

            for (i = this._length - 1; i >= 0; --i)
            {
                _address.Add(i);
            }
        }

        public List<byte> Datas
        {
            get
            {
                return this._datas;
            }
            set
            {
                this._datas = value;
            }
        }

        public List<int> Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = value;
            }
        }

        public byte Step
        {
            get
            {
                return this._step;
            }
            set
            {
                this._step = value;
            }
        }

        public int Length
        {
            get
            {
                return this._datas.Count;
            }
            set
            {
                this._length = value;
            }
        }

        public bool Enable
        {
            get
            {
                return this._enable;
            }
            set
            {
                this._enable = value;
            }
        }

        public byte Position
        {
            get
            {
                return this._position;
            }
            set
            {
                this._position = value;
            }
        }

        /// <summary>
        /// Both lists are rebuilt, so changing the copy's data or addresses leaves this object
        /// untouched.
        /// </summary>
        public object Clone()
        {
            RollingCodeDataBase copy = new RollingCodeDataBase();
            copy._step = this._step;
            copy._length = this._length;
            copy._enable = this._enable;
            copy._position = this._position;
            copy._datas = this._datas == null ? null : new List<byte>(this._datas);
            copy._address = this._address == null ? null : new List<int>(this._address);
            return copy;
        }

        /// <summary>
        /// Both strings hold space-separated hex tokens and are stored in reverse order. For
        /// example, addresses "10 20 30" give _address [0x30, 0x20, 0x10]. A token that is not hex
        /// makes the conversion throw. Only the address string is trimmed before splitting.
        /// </summary>
        public void SetData(string addresses, string datas, byte step, byte position, bool enable)
        {
            this._step = step;
            this._position = position;
            this._enable = enable;
            string[] addrBytes = null;

            addresses = addresses.Trim();
            addrBytes = addresses.Split(' ');
            this._length = addrBytes.Length;
            this._address.Clear();
            for (int i = addrBytes.Length - 1; i >= 0; --i)
            {
                this._address.Add(Convert.ToInt32(addrBytes[i], 16));
            }
            addrBytes = null;

            addrBytes = datas.Split(' ');
            this._datas.Clear();
            for (int i = addrBytes.Length - 1; i >= 0; --i)
            {
                this._datas.Add(Convert.ToByte(addrBytes[i], 16));
            }
        }

        /// <summary>
        /// Layout: enable flag (1 or 0), position, step, length, address byte count, three bytes
        /// per address, data count, then the data bytes. For example, addresses 0x1234 and 0x56
        /// give count 6 followed by 34 12 00 56 00 00. Counts are cast to one byte, so more than 85
        /// addresses or 255 data bytes do not fit.
        /// </summary>
        public List<byte> GetByteStream()
        {
            int i = 0;

            List<byte> byteStream = new List<byte>();
            byteStream.Add((byte)(this._enable ? 1 : 0));
            byteStream.Add(this._position);
            byteStream.Add(this._step);
            byteStream.Add((byte)this._length);

            byteStream.Add((byte)(this._address.Count * AddressItemSize));
            for (i = 0; i < this._address.Count; i++)
            {
                byteStream.Add((byte)(this._address[i] & 0xff));
                byteStream.Add((byte)((this._address[i] >> 8) & 0xff));
                byteStream.Add((byte)((this._address[i] >> 16) & 0xff));
            }

            byteStream.Add((byte)this._datas.Count);
            byteStream.AddRange(this._datas);
            return byteStream;
        }

        /// <summary>
        /// Reverses GetByteStream. A stream under six bytes leaves every field unchanged. Otherwise
        /// the stream must be as long as its count bytes claim, or indexing throws.
        /// </summary>
        public void DecodeByteStream(byte[] byteStream)
        {
            if (byteStream.Length < 6)
            {
                return;
            }

            int i = 0;
            int index = 0;
            byte byteLen = 0;

            this._enable = (byteStream[index] == 1);
            this._position = byteStream[++index];
            this._step = byteStream[++index];
            this._length = byteStream[++index];

            this._address.Clear();
            // index is 4 here, the address byte count, so address i starts at index + 1 + 3i.
            byteLen = byteStream[++index];
            for (i = 0; i < byteLen / AddressItemSize; i++)
            {
                this._address.Add(byteStream[index + i * AddressItemSize + 1] + (byteStream[index + i * AddressItemSize + 2] << 8) + (byteStream[index + i * AddressItemSize + 3] << 16));
            }

            // Skips past the address bytes to the data count byte. With 6 address bytes this is 4
            // + 6 + 1 = 11.
            index = index + byteLen + 1;
            this._datas.Clear();
            byteLen = byteStream[index++];
            for (i = 0; i < byteLen; i++)
            {
                this._datas.Add(byteStream[index + i]);
            }
        }
    }

    public class UIParamDataBase
    {
        public byte WriteMethodIndex = 0;                                 //写入方式
        public byte IncludeEraseIndex = 0;                                //整片擦除
        public byte IncludeDataRegionIndex = 0;                           //DATA区写入
        public bool IsWriterSuccessSound = false;                         //启用写完成提示音
        /// <summary>
        /// Default VDD setting byte; the other fields start at index 0 and the completion sound
        /// starts off.
        /// </summary>
        public byte VDDType = 0x1f;                                       //VDD电压
    }

    [System.Serializable]
    public class ConfigDataProcessor
    {
        /// <summary>
        /// Set to true only when InitialCurrentConfigDataTable finishes without an exception.
        /// </summary>
        public  bool IsInitCfgDataSource = false;                                          //是否已初始化配置数据源列表

        /// <summary>
        /// Loaded on first use by GetConfigInfoPairsByDatas and reloaded by every
        /// SetLimitedConfigDatas call. The lookup and update methods iterate it, so it must be
        /// loaded before they run.
        /// </summary>
        private List<ConfigDataBase> _cfgDataBaseList;                                      //配置项源数据列表

        private McuSeriesType _mcuType;

        public McuSeriesType McuType
        {
            get { return _mcuType; }
            set { _mcuType = value; }
        }

        /// <summary>
        /// Number of configuration words; each word is two bytes for MCU16BIT and one byte
        /// otherwise.
        /// </summary>
        public int CfgSize = 4;

        public int defaultValue = 0xffff;

        /// <summary>
        /// One int per configuration word: low 16 bits used for MCU16BIT, low 8 bits otherwise.
        /// </summary>
        private List<int> _configDatas = new List<int>();                                   //配置数据

        private List<CurrentConfigData> _currCfgDataTable = new List<CurrentConfigData>();      //当前已加载到界面的配置文件

        public ConfigDataProcessor()
        {
        }

        public ConfigDataProcessor(McuSeriesType mcuType, int[] configDatas)
        {
            _mcuType = mcuType;
            _configDatas.AddRange(configDatas);
        }

        public List<CurrentConfigData> CurrCfgDataTable
        {
            get { return _currCfgDataTable; }
        }

        public List<int> ConfigDatas
        {
            get
            {
                return _configDatas;
            }
        }

        /// <summary>
        /// Words and table entries are copied into new objects, but the definition list only gets a
        /// new list holding the same ConfigDataBase objects.
        /// </summary>
        public object Clone()
        {
            ConfigDataProcessor copy = new ConfigDataProcessor();
            copy.IsInitCfgDataSource = this.IsInitCfgDataSource;
            copy._cfgDataBaseList = this._cfgDataBaseList == null ? null : new List<ConfigDataBase>(this._cfgDataBaseList);
            copy._mcuType = this._mcuType;
            copy.CfgSize = this.CfgSize;
            copy.defaultValue = this.defaultValue;
            copy._configDatas.AddRange(this._configDatas);
            foreach (CurrentConfigData cfgData in this._currCfgDataTable)
            {
                CurrentConfigData cfgCopy = new CurrentConfigData();
                cfgCopy.CfgId = cfgData.CfgId;
                cfgCopy.Describe = cfgData.Describe;
                cfgCopy.ValidBootArea = cfgData.ValidBootArea;
                cfgCopy.Path = cfgData.Path;
                cfgCopy.RomDifSize = cfgData.RomDifSize;
                cfgCopy.BootRomSize = cfgData.BootRomSize;
                cfgCopy.SelRadioAttrIndex = cfgData.SelRadioAttrIndex;
                cfgCopy.DefRadioAttrIndex = cfgData.DefRadioAttrIndex;
                cfgCopy.RadioAttrList = cfgData.RadioAttrList == null ? null : new List<string>(cfgData.RadioAttrList);
                if (cfgData.CheckAttrList == null)
                {
                    cfgCopy.CheckAttrList = null;
                }
                else
                {
                    foreach (CurrentCheckAttr checkAttr in cfgData.CheckAttrList)
                    {
                        CurrentCheckAttr checkCopy = new CurrentCheckAttr();
                        checkCopy.Name = checkAttr.Name;
                        checkCopy.Checked = checkAttr.Checked;
                        checkCopy.DefChecked = checkAttr.DefChecked;
                        cfgCopy.CheckAttrList.Add(checkCopy);
                    }
                }
                if (cfgData.TextBoxData == null)
                {
                    cfgCopy.TextBoxData = null;
                }
                else
                {
                    cfgCopy.TextBoxData.CfgOffset = cfgData.TextBoxData.CfgOffset;
                    cfgCopy.TextBoxData.byteLen = cfgData.TextBoxData.byteLen;
                    cfgCopy.TextBoxData.TextBoxDataList = cfgData.TextBoxData.TextBoxDataList == null ? null : new List<int>(cfgData.TextBoxData.TextBoxDataList);
                }
                copy._currCfgDataTable.Add(cfgCopy);
            }
            return copy;
        }

        /// <summary>
        /// Fills CfgSize words with defaultValue, then forces the "default" group bits. For
        /// example, CfgSize 4 and 0xFF give [FF, FF, FF, FF] before those bits are applied.
        /// </summary>
        public void SetDefaultConfigDatas(string mcuCfgSeries, int defaultValue)
        {
            this._configDatas.Clear();
            for (int i = 0; i < CfgSize; ++i)
            {
                this._configDatas.Add(defaultValue);
            }
            SetLimitedConfigDatas(mcuCfgSeries);
        }

        /// <summary>
        /// Replaces the table with one decoded from the current words; on an exception the flag
        /// stays as it was and the exception is passed on.
        /// </summary>
        public void InitialCurrentConfigDataTable(string mcuCfgSeries)
        {
            _currCfgDataTable.Clear();
            try
            {
                _currCfgDataTable = GetConfigInfoPairsByDatas(mcuCfgSeries, _configDatas);
                IsInitCfgDataSource = true;
            }
            catch (Exception e)
            {
                throw e;            //初始化配置源数据出现异常，属于程序内部错误，故抛出异常
            }
        }

        /// <summary>
        /// Builds one CurrentConfigData per group except "default", whose bits are applied
        /// elsewhere. An attribute matches when every bit in its CheckAttrDataList equals its
        /// Bitvalue. state adds 1 per mismatch and stops at the first, so 0 means a full match.
        /// </summary>
        public List<CurrentConfigData> GetConfigInfoPairsByDatas(string mcuCfgSeries, List<int> configDatas)
        {
            if (_cfgDataBaseList == null)
            {
                _cfgDataBaseList = XMLDataProcessor.GetInstance().GetConfigDataBaseList(mcuCfgSeries);
            }

            List<CurrentConfigData> currCfgDataTable = new List<CurrentConfigData>();
            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if ("default" == cfgDataBase.Id)                                                //default类型在保存hex文件时转换
                {
                    continue;
                }

                CurrentConfigData currCfgData = new CurrentConfigData();
                currCfgData.CfgId = cfgDataBase.Id;
                currCfgData.Describe = cfgDataBase.Describe;
                currCfgData.ValidBootArea = cfgDataBase.ValidBootArea;
                int radioIndex = 0;

                foreach (ConfigAttribute cfgAttr in cfgDataBase.CfgAttrList)
                {
                    if (cfgAttr.DispType == ConfigAttrDispType.TextBox)
                    {
                        int index = 0;
                        // Copies Bytelen words starting at Index, keeping only the low byte of
                        // each and stopping at the end of the list.
                        currCfgData.TextBoxData.CfgOffset = cfgAttr.textBoxData.Index;      //用于存储此textbox配置项的起始偏移，方便直接使用
                        for (int i = 0; i < cfgAttr.textBoxData.Bytelen; ++i)
                        {
                            index = cfgAttr.textBoxData.Index + i;
                            if (index >= configDatas.Count)
                            {
                                break;
                            }

                            currCfgData.TextBoxData.TextBoxDataList.Add(configDatas[index] & 0xff);
                        }
                    }
                    else
                    {
                        int state = 0;
                        foreach (ConfigAttrData attrData in cfgAttr.CheckAttrDataList)
                        {
                            // Bit test example: word 0x05, Offset 2, Bitvalue 1 gives (5 >> 2) & 1
                            // = 1, and 1 ^ 1 = 0, which is a match.
                            state = state + (((configDatas[attrData.Index] >> attrData.Offset) & 1) ^ attrData.Bitvalue);  //必须为指定配置值，否则不进行进一步设置
                            if (state > 0)
                            {
                                break;
                            }
                        }

                        if (ConfigAttrDispType.CheckBox == cfgAttr.DispType)
                        {
                            CurrentCheckAttr tempCheckAttr = new CurrentCheckAttr();
                            tempCheckAttr.Name = cfgAttr.Name;
                            if (state == 0)
                            {
                                tempCheckAttr.Checked = true;
                                tempCheckAttr.DefChecked = true;

                                // Appends "Id//Name;" after the initial "null" text.
                                // IsExistConflict only searches for each "Id//Name;" inside the
                                // path, so the prefix does not affect it.
                                currCfgData.Path = currCfgData.Path + currCfgData.CfgId + "//" + tempCheckAttr.Name + ";";
                            }
                            currCfgData.CheckAttrList.Add(tempCheckAttr);
                        }
                        else if (ConfigAttrDispType.RadioButton == cfgAttr.DispType)
                        {
                            // radioIndex counts only radio attributes, so it indexes
                            // RadioAttrList. When several radios match, the last one stays
                            // selected and its Path replaces the earlier one.
                            currCfgData.RadioAttrList.Add(cfgAttr.Name);
                            if (state == 0)
                            {
                                currCfgData.SelRadioAttrIndex = radioIndex;
                                currCfgData.DefRadioAttrIndex = radioIndex;

                                currCfgData.Path = currCfgData.CfgId + "//" + currCfgData.RadioAttrList[radioIndex];
                                if (cfgDataBase.ValidBootArea)
                                {
                                    currCfgData.RomDifSize = cfgAttr.RomDifSize;
                                    currCfgData.BootRomSize = cfgAttr.BootRomSize;
                                }
                            }
                            radioIndex++;
                        }
                    }
                }
                // When no radio matched, the first radio is selected and its bits are written into
                // configDatas. The boot sizes are taken from CfgAttrList[0], the group's first
                // attribute.
                if (currCfgData.RadioAttrList.Count > 0 && -1 == currCfgData.SelRadioAttrIndex)
                {
                    currCfgData.SelRadioAttrIndex = 0;
                    currCfgData.DefRadioAttrIndex = 0;
                    if (cfgDataBase.ValidBootArea)
                    {
                        currCfgData.RomDifSize = cfgDataBase.CfgAttrList[0].RomDifSize;
                        currCfgData.BootRomSize = cfgDataBase.CfgAttrList[0].BootRomSize;
                    }
                    SetConfigDatas(currCfgData.CfgId, currCfgData.RadioAttrList[0], mcuCfgSeries, configDatas);
                }
                currCfgDataTable.Add(currCfgData);
            }
            return currCfgDataTable;
        }

        /// <summary>
        /// Selects the first attribute whose bits all match the current words. selIndex counts
        /// every attribute and also indexes RadioAttrList, so they line up only when the group
        /// holds radio attributes alone. Returns CfgAttrList.Count when none match, and 0 when no
        /// group has cfgId.
        /// </summary>
        public int UpdateCurCfgDataTableOnRadioSelChanged(string cfgId, int cfgIndex)
        {
            int selIndex = 0;
            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if (cfgId != cfgDataBase.Id)
                {
                    continue;
                }

                selIndex = 0;
                foreach (ConfigAttribute cfgAttr in cfgDataBase.CfgAttrList)
                {
                    int state = 0;
                    foreach (ConfigAttrData attrData in cfgAttr.CheckAttrDataList)
                    {
                        state = state + (((_configDatas[attrData.Index] >> attrData.Offset) & 1) ^ attrData.Bitvalue);  //必须为指定配置值，否则不进行进一步设置
                        if (state > 0)
                        {
                            break;
                        }
                    }

                    if (0 == state)
                    {
                        _currCfgDataTable[cfgIndex].SelRadioAttrIndex = selIndex;
                        _currCfgDataTable[cfgIndex].Path = _currCfgDataTable[cfgIndex].CfgId + "//" + _currCfgDataTable[cfgIndex].RadioAttrList[selIndex];
                        break;
                    }
                    selIndex++;
                }

                // When no option matches, selIndex equals CfgAttrList.Count here, so the lookup
                // below is skipped.
                if (cfgDataBase.ValidBootArea && selIndex < cfgDataBase.CfgAttrList.Count)
                {
                    _currCfgDataTable[cfgIndex].RomDifSize = cfgDataBase.CfgAttrList[selIndex].RomDifSize;
                    _currCfgDataTable[cfgIndex].BootRomSize = cfgDataBase.CfgAttrList[selIndex].BootRomSize;
                }
                break;
            }
            return selIndex;
        }

        //每节点加载时调用
        public void SetConfigDatas(string cfgId, string mcuCfgSeries, List<int> datas)
        {                                                       //特殊处理：只需要更改TextBox配置项
            int index = 0;
            int offset = 0;
            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if (cfgId != cfgDataBase.Id)
                {
                    continue;
                }

                if (cfgDataBase.CfgAttrList.Count <= 0)
                {
                    break;
                }

                offset = cfgDataBase.CfgAttrList[0].textBoxData.Index;
                for (int i = 0; i < datas.Count; ++i)
                {
                    index = offset + i;
                    if (index >= this._configDatas.Count)
                    {
                        break;
                    }
                    this._configDatas[index] = datas[i];
                }
                break;
            }

            SetLimitedConfigDatas(mcuCfgSeries);

            for (int i = 0; i < datas.Count; ++i)
            {
                if (i >= _configDatas.Count)
                {
                    break;
                }
                index = offset + i;
                if (index >= _configDatas.Count)
                {
                    break;
                }
                datas[i] = _configDatas[index];
            }
        }

        /// <summary>
        /// Replaces the stored text-box values as given, without the low-byte mask used when the
        /// table is built.
        /// </summary>
        public void UpdateCurCfgDataTableOnTextBoxChanged(string cfgId, List<int> datas)
        {
            foreach (CurrentConfigData currCfgData in _currCfgDataTable)
            {
                if (cfgId == currCfgData.CfgId)
                {
                    currCfgData.TextBoxData.TextBoxDataList.Clear();
                    foreach (int val in datas)
                    {
                        currCfgData.TextBoxData.TextBoxDataList.Add(val);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets or clears each bit the attribute lists, writing into _configDatas when datas is
        /// null. For example, Index 1, Offset 3, Bitvalue 1 turns word 0x00 into 0x08. A Bitvalue
        /// other than 0 or 1 leaves the bit alone. The final "default" pass acts on _configDatas
        /// only, not on a separate list passed in.
        /// </summary>
        public void SetConfigDatas(string cfgId, string attrName, string mcuCfgSeries, List<int> datas = null)
        {
            if (datas == null)
            {
                datas = _configDatas;
            }

            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if (cfgId != cfgDataBase.Id)
                {
                    continue;
                }

                foreach (ConfigAttribute cfgAttr in cfgDataBase.CfgAttrList)
                {
                    if (cfgAttr.Name == attrName)
                    {
                        foreach (ConfigAttrData attrData in cfgAttr.CheckAttrDataList)
                        {
                            if (attrData.Bitvalue == 1)
                            {
                                datas[attrData.Index] = datas[attrData.Index] | (1 << attrData.Offset);
                            }
                            else if (attrData.Bitvalue == 0)
                            {
                                datas[attrData.Index] = datas[attrData.Index] & ~(1 << attrData.Offset);
                            }
                        }
                        break;
                    }
                }
                break;
            }

            SetLimitedConfigDatas(mcuCfgSeries);
        }

        //点击checkBox后调用
        public bool UpdateCurCfgDataTableOnCheckChanged(string cfgId, int selectedIndex, int cfgIndex)
        {
            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if (cfgId != cfgDataBase.Id)
                {
                    continue;
                }

                ConfigAttribute cfgAttr = cfgDataBase.CfgAttrList[selectedIndex];
                int state = 0;

                foreach (ConfigAttrData attrData in cfgAttr.CheckAttrDataList)
                {
                    state = state + (((_configDatas[attrData.Index] >> attrData.Offset) & 1) ^ attrData.Bitvalue);  //必须为指定配置值，否则不进行进一步设置
                    if (state > 0)
                    {
                        break;
                    }
                }

                _currCfgDataTable[cfgIndex].CheckAttrList[selectedIndex].Checked = false;
                if (0 == state)                                                                 //已设置为特定值
                {
                    _currCfgDataTable[cfgIndex].CheckAttrList[selectedIndex].Checked = true;
                }

                _currCfgDataTable[cfgIndex].Path = "";
                foreach (CurrentCheckAttr tempAttr in _currCfgDataTable[cfgIndex].CheckAttrList)
                {
                    if (tempAttr.Checked)
                    {
                        _currCfgDataTable[cfgIndex].Path = _currCfgDataTable[cfgIndex].Path + _currCfgDataTable[cfgIndex].CfgId + "//" + tempAttr.Name + ";";
                    }
                }
                break;
            }
            return _currCfgDataTable[cfgIndex].CheckAttrList[selectedIndex].Checked;
        }

        //点击checkBox后调用
        public void SetConfigDatas(string cfgId, string attrName, bool isChecked, string mcuCfgSeries)
        {
            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if (cfgId != cfgDataBase.Id)
                {
                    continue;
                }

                foreach (ConfigAttribute cfgAttr in cfgDataBase.CfgAttrList)
                {
                    if (cfgAttr.Name == attrName)
                    {
                        if (isChecked)
                        {
                            foreach (ConfigAttrData attrData in cfgAttr.CheckAttrDataList)
                            {
                                if (attrData.Bitvalue == 1)
                                {
                                    _configDatas[attrData.Index] = _configDatas[attrData.Index] | (1 << attrData.Offset);
                                }
                                else if (attrData.Bitvalue == 0)
                                {
                                    _configDatas[attrData.Index] = _configDatas[attrData.Index] & ~(1 << attrData.Offset);
                                }
                            }
                        }
                        else
                        {
                            foreach (ConfigAttrData attrData in cfgAttr.UncheckAttrDataList)
                            {
                                if (attrData.Bitvalue == 1)
                                {
                                    _configDatas[attrData.Index] = _configDatas[attrData.Index] | (1 << attrData.Offset);
                                }
                                else if (attrData.Bitvalue == 0)
                                {
                                    _configDatas[attrData.Index] = _configDatas[attrData.Index] & ~(1 << attrData.Offset);
                                }
                            }
                        }
                        break;
                    }
                }
                break;
            }

            SetLimitedConfigDatas(mcuCfgSeries);
        }

        /// <summary>
        /// Rebuilds the words from a byte image starting at offset. For MCU16BIT the byte at the
        /// even position is the low byte, so [0x34, 0x12] gives 0x1234. When the bytes run out
        /// early, the list ends up shorter than CfgSize.
        /// </summary>
        public void SetConfigDatas(List<byte> datas, int offset, string mcuCfgSeries)
        {
            this._configDatas.Clear();
            if (McuSeriesType.MCU16BIT == this._mcuType)
            {
                int low = 0;
                int high = 0;
                for (int i = 0; i < CfgSize; ++i)
                {
                    high = (i << 1) + offset;
                    low = ((i << 1) + 1) + offset;
                    if (low >= datas.Count)
                    {
                        break;
                    }
                    this._configDatas.Add((datas[low] << 8) + datas[high]);
                }
            }
            else
            {
                int index = 0;
                for (int i = 0; i < CfgSize; ++i)
                {
                    index = i + offset;
                    if (index >= datas.Count)
                    {
                        break;
                    }
                    this._configDatas.Add(datas[index]);
                }
            }

            SetLimitedConfigDatas(mcuCfgSeries);
        }

        /// <summary>
        /// Each word is preceded by a space, as four hex digits for MCU16BIT or two otherwise. For
        /// example, 0x1234 and 0x00FF give " 1234 00FF".
        /// </summary>
        public string GetConfigStringData()
        {
            System.Text.StringBuilder result = new System.Text.StringBuilder();

            foreach (int cfgData in this._configDatas)
            {
                if (McuSeriesType.MCU16BIT == this._mcuType)
                {
                    result.AppendFormat(" {0:X4}", cfgData);
                }
                else
                {
                    result.AppendFormat(" {0:X2}", cfgData);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Resets selections and check states to the values captured when the table was built;
        /// _configDatas and Path are not changed.
        /// </summary>
        public void RestoreDefaultOption()
        {
            List<int> defaultConfigDatas = new List<int>();

            foreach (CurrentConfigData tempCfgData in _currCfgDataTable)
            {
                tempCfgData.SelRadioAttrIndex = tempCfgData.DefRadioAttrIndex;
                defaultConfigDatas.Add(tempCfgData.DefRadioAttrIndex);

                foreach (CurrentCheckAttr tempCheckAttr in tempCfgData.CheckAttrList)
                {
                    tempCheckAttr.Checked = tempCheckAttr.DefChecked;
                }
            }
        }

        /// <summary>
        /// Inverse of the byte-image overload of SetConfigDatas: the low byte comes first, then the
        /// high byte for MCU16BIT. For example, 0x1234 gives 34 12.
        /// </summary>
        public List<byte> GetConfigByteDatas()
        {
            List<byte> byteList = new List<byte>();
            for (int i = 0; i < this._configDatas.Count; i++)
            {
                byteList.Add((byte)(this._configDatas[i] & 0xff));
                if (McuSeriesType.MCU16BIT == this._mcuType)
                {
                    byteList.Add((byte)(this._configDatas[i] >> 8));
                }
            }
            return byteList;
        }

        /// <summary>
        /// For example, CfgSize 4 gives 8 bytes for MCU16BIT and 4 otherwise.
        /// </summary>
        public int GetConfigByteLength()
        {
            if (McuSeriesType.MCU16BIT == this._mcuType)
            {
                return this.CfgSize << 1;
            }
            else
            {
                return this.CfgSize;
            }
        }

        /// <summary>
        /// Appends up to len words from offset, fewer if the list ends first; datas is not cleared.
        /// </summary>
        public void GetDatas(int offset, int len, List<int> datas)
        {
            int index = 0;
            for (int i = 0; i < len; ++i)
            {
                index = offset + i;
                if (index >= _configDatas.Count)
                {
                    break;
                }
                datas.Add(_configDatas[index]);
            }
        }

        /// <summary>
        /// Keys are the group id for radio and text-box values and "Id[Name]" for check boxes.
        /// Dictionary.Add throws on a repeated key, so a group with both a radio and a text box, or
        /// a dictionary that already holds a key, fails. SelRadioAttrIndex must be a valid index.
        /// </summary>
        public void GetConfigInfoPairs(Dictionary<string, string> cfgInfoPairs)
        {
            foreach (CurrentConfigData cfgData in CurrCfgDataTable)
            {
                //增加配置下拉选项设置
                if (cfgData.RadioAttrList.Count > 0)
                {
                    cfgInfoPairs.Add(cfgData.CfgId, cfgData.RadioAttrList[cfgData.SelRadioAttrIndex]);
                }

                //增加checkBox设置
                foreach (CurrentCheckAttr checkCfgData in cfgData.CheckAttrList)
                {
                    cfgInfoPairs.Add(string.Format("{0}[{1}]", cfgData.CfgId, checkCfgData.Name), checkCfgData.Checked ? "ENABLE" : "DISABLE");
                }

                //增加textBox设置
                if (cfgData.TextBoxData.TextBoxDataList.Count > 0)
                {
                    System.Text.StringBuilder result = new System.Text.StringBuilder("0x");
                    // Writes the last entry first, so [0x34, 0x12] becomes "0x1234".
                    for (int i = cfgData.TextBoxData.TextBoxDataList.Count - 1; i >= 0; --i)
                    {
                        result.AppendFormat("{0:X2}", cfgData.TextBoxData.TextBoxDataList[i]);
                    }
                    cfgInfoPairs.Add(cfgData.CfgId, result.ToString());
                }
            }
        }

        /// <summary>
        /// Each conflict rule is a list of paths and hits only when every path is found in the
        /// table. A path containing ';' must appear as "path;" within it, and any other path must
        /// equal it exactly. Returns the index of the first rule that hits, or -1. An empty rule
        /// never hits, because isExistConflict stays false.
        /// </summary>
        public int IsExistConflict(string mcuCfgSeries)
        {
            List<List<string>> conflictInfo = XMLDataProcessor.GetInstance().GetConflictInfo(mcuCfgSeries);

            if (conflictInfo != null)
            {
                bool isExistConflict = false;
                for (int i = 0; i < conflictInfo.Count; i++)
                {
                    isExistConflict = false;
                    foreach (string path in conflictInfo[i])
                    {
                        isExistConflict = false;
                        foreach (CurrentConfigData tempCfgData in _currCfgDataTable)
                        {
                            if (tempCfgData.Path.Contains(";"))
                            {
                                if (!tempCfgData.Path.Contains(path + ";"))
                                {
                                    continue;
                                }
                                isExistConflict = true;
                                break;
                            }
                            else
                            {
                                if (tempCfgData.Path.Equals(path))
                                {
                                    isExistConflict = true;
                                    break;
                                }
                            }
                        }
                        if (!isExistConflict)
                        {
                            break;
                        }
                    }
                    if (isExistConflict)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        #region 辅助函数：

        /// <summary>
        /// Reloads the definitions, then sets or clears every bit listed by the "default" group's
        /// attributes. Because this runs after every write, those bits keep the values the
        /// "default" group gives them whatever the user selects.
        /// </summary>
        private void SetLimitedConfigDatas(string mcuCfgSeries)
        {
            _cfgDataBaseList = XMLDataProcessor.GetInstance().GetConfigDataBaseList(mcuCfgSeries);
            foreach (ConfigDataBase cfgDataBase in _cfgDataBaseList)
            {
                if ("default" != cfgDataBase.Id)
                {
                    continue;
                }
                else
                {
                    foreach (ConfigAttribute cfgAttr in cfgDataBase.CfgAttrList)
                    {
                        foreach (ConfigAttrData attrData in cfgAttr.CheckAttrDataList)
                        {
                            if (attrData.Bitvalue == 0)
                            {
                                this._configDatas[attrData.Index] = this._configDatas[attrData.Index] & ~(1 << attrData.Offset);
                            }
                            else if (1 == attrData.Bitvalue)
                            {
                                this._configDatas[attrData.Index] = this._configDatas[attrData.Index] | (1 << attrData.Offset);
                            }
                        }
                    }
                }
            }
        }
        #endregion 辅助函数
    }
}
