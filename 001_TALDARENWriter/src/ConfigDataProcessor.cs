/*
 * Holds one series' configuration data as a list of ints and keeps it in step with two things: the
 * option definitions loaded through XMLDataProcessor and the option table shown to users. Data
 * arrives from a file image, from defaults or from a copied list. Each writer that takes a series
 * name ends by forcing the bits of the group whose Id is "default". The table is built by testing
 * each option's bits against the data. On FCCN each entry is a 16-bit word stored low byte first;
 * other series use one byte per entry.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TALDAREN.Writer
{
    public class ConfigDataProcessor
    {
        #region private field
        /// <summary>
        /// Set once InitialCurrentConfigDataTable builds the table; callers can reset it through
        /// the property.
        /// </summary>
        private bool _isInitCfgDataSource = false;
        /// <summary>
        /// Set by writers that change _configDatas. Nothing here clears it, so callers reset it
        /// through the property.
        /// </summary>
        private bool _isChangeCfgDatas = false;
        /// <summary>
        /// Null until first loaded. GetConfigInfoPairsBySpecifiedDatas loads it only when null,
        /// while SetLimitedConfigDatas reloads it on every call.
        /// </summary>
        private List<ConfigDataBase> _cfgDataBaseList = null;
        private McuSeriesType _mcuType;
        private ConfigDataBaseInfo _cfgDataBaseInfo;
        /// <summary>
        /// One int per entry: a byte value, or a 16-bit word on FCCN.
        /// </summary>
        private List<int> _configDatas = new List<int>();
        private List<CurrentConfigData> _currCfgDataTable = new List<CurrentConfigData>();
        #endregion

        #region Public Property

        public List<CurrentConfigData> CurrCfgDataTable
        {
            get { return _currCfgDataTable; }
        }

        public List<int> ConfigDatas
        {
            get { return _configDatas; }
        }

        public int Length
        {
            get { return this._configDatas.Count; }
        }

        public bool IsInitCfgDataSource
        {
            get { return _isInitCfgDataSource; }
            set { _isInitCfgDataSource = value; }
        }

        public bool IsChangeCfgDatas
        {
            get { return _isChangeCfgDatas; }
            set { _isChangeCfgDatas = value; }
        }

        #endregion

        #region Constructor

        public ConfigDataProcessor(McuSeriesType mcuType)
        {
            this._mcuType = mcuType;
        }

        #endregion

        #region Public Method

        public void InitialCurrentConfigDataTable(string mcuCfgSeries)
        {
            _currCfgDataTable.Clear();

            try
            {
                // Passing _configDatas itself means any first-option bits written during the build
                // land in the live data.
                _currCfgDataTable = GetConfigInfoPairsBySpecifiedDatas(mcuCfgSeries, this._configDatas);
                this._isInitCfgDataSource = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Get Current Configuration Table By Specified configuration Datas
        /// </summary>
        /// <returns>The currentlyconfiguration Table</returns>
        public List<CurrentConfigData> GetConfigInfoPairsBySpecifiedDatas(string mcuCfgSeries, List<int> configDatas)
        {
            // The Update methods iterate _cfgDataBaseList directly, so this call or a setter that
            // takes a series name must run before them.
            if (this._cfgDataBaseList == null)
                this._cfgDataBaseList = XMLDataProcessor.GetInstance().GetConfigDataBaseList(mcuCfgSeries);


            List<CurrentConfigData> currCfgDataTable = new List<CurrentConfigData>();
            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {
                // The "default" group holds the forced bits that SetLimitedConfigDatas applies, so
                // it gets no table row.
                if ("default" == cd.Id)
                {
                    continue;
                }
                CurrentConfigData curCfgData = new CurrentConfigData();
                curCfgData.CfgId = cd.Id;
                curCfgData.Describe = cd.Describe;
                curCfgData.ValidBootArea = cd.ValidBootArea;

                int index = 0;
                foreach (ConfigAttribute ca in cd.CfgAttrList)
                {
                    // The value is the low byte of Bytelen entries starting at textBoxData.Index,
                    // cut short at the end of the data. For example, Index 4 with Bytelen 2 takes
                    // entries 4 and 5.
                    if (ca.DispType == ConfigAttrDispType.TextBox)
                    {
                        int tmpIndex = 0;
                        curCfgData.TextBoxData.CfgOffset = ca.textBoxData.Index;
                        for (int i = 0; i < ca.textBoxData.Bytelen; i++)
                        {
                            tmpIndex = ca.textBoxData.Index + i;
                            if (tmpIndex >= configDatas.Count)
                            {
                                break;
                            }
                            curCfgData.TextBoxData.TextBoxDataList.Add((byte)(configDatas[tmpIndex] & 0xFF));
                        }
                    }
                    else
                    {
                        // An option matches when each of its bits equals Bitvalue: each term is 0
                        // on a match, and the loop stops at the first mismatch. For example, entry
                        // 0xA5 with Offset 2 and Bitvalue 1 gives (0xA5 >> 2) & 1 = 1, and 1 ^ 1 =
                        // 0, a match. An empty bit list always matches.
                        int tmpSum = 0;
                        foreach (ConfigAttrData cad in ca.CheckAttrDataList)
                        {
                            tmpSum += ((configDatas[cad.Index] >> cad.Offset) & 0x01) ^ cad.Bitvalue;
                            if (tmpSum != 0)
                            {
                                break;
                            }
                        }

                        // A matching checkbox starts checked and records that as its default;
                        // otherwise both flags stay false.
                        if (ca.DispType == ConfigAttrDispType.CheckBox)
                        {
                            CurrentCheckAttr cc = new CurrentCheckAttr();
                            cc.Name = ca.Name;
                            if (tmpSum == 0)
                            {
                                cc.Checked = true;
                                cc.DefChecked = true;
                            }
                            curCfgData.CheckAttrList.Add(cc);
                        }
                        else if (ca.DispType == ConfigAttrDispType.RadioButton)
                        {
                            // index counts only radio options, so it indexes RadioAttrList. When
                            // several options match, the later one overwrites the earlier.
                            curCfgData.RadioAttrList.Add(ca.Name);
                            if (tmpSum == 0)
                            {
                                curCfgData.SelRadioAttrIndex = index;
                                curCfgData.DefRadioAttrIndex = index;
                                if (cd.ValidBootArea)
                                {
                                    curCfgData.RomDifSize = ca.RomDifSize;
                                    curCfgData.BootRomSize = ca.BootRomSize;
                                }
                            }
                            index++;
                        }
                    }
                }

                // If no radio option matched, the first is selected and the boot sizes come from
                // the group's first attribute. That option's bits are also written into
                // configDatas, so the data agrees with the selection.
                if (curCfgData.RadioAttrList.Count > 0 && -1 == curCfgData.SelRadioAttrIndex)
                {
                    curCfgData.SelRadioAttrIndex = 0;
                    curCfgData.DefRadioAttrIndex = 0;
                    if (cd.ValidBootArea)
                    {
                        curCfgData.RomDifSize = cd.CfgAttrList[0].RomDifSize;
                        curCfgData.BootRomSize = cd.CfgAttrList[0].BootRomSize;
                    }

                    SetConfigDatas(curCfgData.CfgId, curCfgData.RadioAttrList[0], mcuCfgSeries, configDatas);
                }

                currCfgDataTable.Add(curCfgData);
            }
            return currCfgDataTable;
        }

        /// <summary>
        /// Update Current Configuration Table
        /// </summary>
        public int UpdateCurCfgDataTableOnRadioSelChanged(string cfgId, int selectedIndex, CurrentConfigData curCfgData)
        {
            // Here index counts every attribute in CfgAttrList and the first match wins. With no
            // match it ends at CfgAttrList.Count and SelRadioAttrIndex is left unchanged. If cfgId
            // is not found, 0 is returned.
            int index = 0;
            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {

                if (cfgId == cd.Id)
                {
                    index = 0;
                    foreach (ConfigAttribute ca in cd.CfgAttrList)
                    {
                        int tmpSum = 0;
                        foreach (ConfigAttrData cad in ca.CheckAttrDataList)
                        {
                            tmpSum += ((this._configDatas[cad.Index] >> cad.Offset) & 0x01) ^ cad.Bitvalue;
                            if (tmpSum != 0)
                            {
                                break;
                            }
                        }
                        if (tmpSum == 0)
                        {
                            curCfgData.SelRadioAttrIndex = index;
                            break;
                        }
                        index++;
                    }

                    // Sizes change only for groups with ValidBootArea.
                    if (!cd.ValidBootArea || index >= cd.CfgAttrList.Count)
                        break;

                    // Only reached when a match broke out of the loop. With no match, the sizes are
                    // left as they are.
                    curCfgData.RomDifSize = cd.CfgAttrList[index].RomDifSize;
                    curCfgData.BootRomSize = cd.CfgAttrList[index].BootRomSize;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Set the Config Data to specified cfgId
        /// </summary>
        public void SetConfigDatas(string cfgId, string mcuCfgSeries, List<byte> datas)
        {

            int cfgDatasIndex = 0;
            int startBitIndex = 0;
            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {
                if (cfgId == cd.Id)
                {
                    if (cd.CfgAttrList.Count > 0)
                    {
                        // The write starts at the first attribute's textBoxData.Index and is
                        // clipped at the end of _configDatas.
                        startBitIndex = cd.CfgAttrList[0].textBoxData.Index;
                        for (int i = 0; i < datas.Count; i++)
                        {
                            cfgDatasIndex = startBitIndex + i;
                            if (cfgDatasIndex >= this._configDatas.Count)
                            {
                                break;
                            }
                            this._configDatas[cfgDatasIndex] = (int)datas[i];
                        }
                    }
                    this._isChangeCfgDatas = true;
                    break;
                }
            }
            // Forced default bits are applied before the copy back, so datas returns holding what
            // was actually stored. An entry whose bit 0 is forced on comes back with that bit set
            // even if the caller cleared it.
            this.SetLimitedConfigDatas(mcuCfgSeries);

            for (int i = 0; i < datas.Count; i++)
            {
                if (i < _configDatas.Count)
                {
                    cfgDatasIndex = startBitIndex + i;
                    if (cfgDatasIndex >= this._configDatas.Count)
                    {
                        break;
                    }
                    datas[i] = (byte)(_configDatas[cfgDatasIndex] & 0xFF);
                }
            }
        }

        /// <summary>
        /// Update Current Configuration Table
        /// </summary>
        public void UpdateCurCfgDataTableOnTextBoxChanged(string cfgId, List<byte> datas)
        {
            foreach (CurrentConfigData curCfgData in this._currCfgDataTable)
            {
                if (cfgId == curCfgData.CfgId)
                {
                    // Only the table copy changes here; _configDatas is written through the
                    // List<byte> overload of SetConfigDatas.
                    curCfgData.TextBoxData.TextBoxDataList.Clear();
                    foreach (Byte data in datas)
                    {
                        curCfgData.TextBoxData.TextBoxDataList.Add(data);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sets a configuration datas
        /// </summary>
        /// <param name="cfgId">configuration id</param>
        /// <param name="attrName">Attribute name</param>
        public void SetConfigDatas(string cfgId, string attrName, string mcuCfgSeries, List<int> datas = null)
        {
            // With no list given, the live data is edited and marked changed. A list that is
            // passed in is edited in place without marking.
            if (null == datas)
            {
                datas = _configDatas;
                this._isChangeCfgDatas = true;
            }

            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {
                if (cfgId == cd.Id)
                {
                    foreach (ConfigAttribute ca in cd.CfgAttrList)
                    {
                        if (ca.Name == attrName)
                        {
                            foreach (ConfigAttrData cad in ca.CheckAttrDataList)
                            {
                                if (cad.Bitvalue == 1)
                                {
                                    // Bitvalue 1 sets the bit and 0 clears it. With Offset 3, 0x00
                                    // becomes 0x08 and 0xFF becomes 0xF7.
                                    datas[cad.Index] = datas[cad.Index] | (0x01 << cad.Offset);
                                }
                                else if (cad.Bitvalue == 0)
                                {
                                    datas[cad.Index] = datas[cad.Index] & (~(0x01 << cad.Offset));
                                }
                            }
                            break;
                        }
                    }
                    break;
                }
            }

            // The forced bits go to _configDatas even when a different list was edited.
            this.SetLimitedConfigDatas(mcuCfgSeries);
        }

        /// <summary>
        /// Update Current Configuration Table
        /// </summary>
        public bool UpdateCurCfgDataTableOnCheckChanged(string cfgId, int selectedIndex, CurrentConfigData curCfgData)
        {
            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {
                if (cfgId == cd.Id)
                {
                    // selectedIndex indexes both CfgAttrList and CheckAttrList, so the two lists
                    // must line up position by position.
                    ConfigAttribute ca = cd.CfgAttrList[selectedIndex];
                    int tmpSum = 0;
                    foreach (ConfigAttrData cad in ca.CheckAttrDataList)
                    {
                        tmpSum += ((this._configDatas[cad.Index] >> cad.Offset) & 0x01) ^ cad.Bitvalue;
                        if (tmpSum != 0)
                        {
                            break;
                        }
                    }
                    // Checked is recomputed from the data, so an option whose bits were overridden
                    // by forced defaults shows its stored state.
                    curCfgData.CheckAttrList[selectedIndex].Checked = false;
                    if (tmpSum == 0)
                    {
                        curCfgData.CheckAttrList[selectedIndex].Checked = true;
                    }

                    break;
                }
            }
            // If cfgId is not found, the entry is untouched and its current state is returned.
            return curCfgData.CheckAttrList[selectedIndex].Checked;
        }

        /// <summary>
        /// Sets a configuration datas
        /// </summary>
        /// <param name="cfgId">configuration id</param>
        /// <param name="attrName">Attribute name</param>
        /// <param name="isChecked">Indicates whether to select</param>
        public void SetConfigDatas(string cfgId, string attrName, bool isChecked, string mcuCfgSeries)
        {
            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {
                if (cfgId == cd.Id)
                {
                    foreach (ConfigAttribute ca in cd.CfgAttrList)
                    {
                        if (ca.Name == attrName)
                        {
                            // Checking writes the CheckAttrDataList bits and unchecking writes the
                            // separate UncheckAttrDataList bits.
                            if (isChecked)
                            {
                                foreach (ConfigAttrData cad in ca.CheckAttrDataList)
                                {
                                    if (cad.Bitvalue == 1)
                                    {
                                        this._configDatas[cad.Index] = this._configDatas[cad.Index] | (0x01 << cad.Offset);
                                    }
                                    else if (cad.Bitvalue == 0)
                                    {
                                        this._configDatas[cad.Index] = this._configDatas[cad.Index] & (~(0x01 << cad.Offset));
                                    }
                                }
                            }
                            else
                            {
                                foreach (ConfigAttrData cad in ca.UncheckAttrDataList)
                                {
                                    if (cad.Bitvalue == 1)
                                    {
                                        this._configDatas[cad.Index] = this._configDatas[cad.Index] | (0x01 << cad.Offset);
                                    }
                                    else if (cad.Bitvalue == 0)
                                    {
                                        this._configDatas[cad.Index] = this._configDatas[cad.Index] & (~(0x01 << cad.Offset));
                                    }
                                }
                            }
                            break;
                        }
                    }
                    // The data is marked changed once the group is found, even if no attribute
                    // carries attrName.
                    this._isChangeCfgDatas = true;
                    break;
                }
            }

            this.SetLimitedConfigDatas(mcuCfgSeries);
        }

        /// <summary>
        /// Get a configuration success datas information
        /// </summary>
        /// <param name="mcuCfgSeries"></param>
        public void GetConfigDataBaseInfo(string mcuCfgSeries)
        {
            this._cfgDataBaseInfo = XMLDataProcessor.GetInstance().GetConfigParamInfo(mcuCfgSeries);
        }

        /// <summary>
        /// Init datas
        /// </summary>
        public void SetConfigDatas(List<byte> datas, int offset, string mcuCfgSeries)
        {
            // With no parameter info for the series, the method returns early and the previous
            // data stays.
            this._cfgDataBaseInfo = XMLDataProcessor.GetInstance().GetConfigParamInfo(mcuCfgSeries);

            if (this._cfgDataBaseInfo == null)
            {
                return;
            }

            _configDatas.Clear();
            int index = 0;
            if (McuSeriesType.FCCN == this._mcuType)
            {
                int hexindex = 0;

                // FCCN words are little-endian byte pairs: with offset 160, 0xFF at byte 160 and
                // 0x3F at byte 161 give 0x3FFF for entry 0. Reading stops at the end of datas, so
                // the list can hold fewer than Size entries.
                for (int i = 0; i < _cfgDataBaseInfo.Size; i++)
                {
                    hexindex = i * 2 + offset;
                    index = i * 2 + 1 + offset;

                    if (index >= datas.Count)
                    {
                        break;
                    }
                    _configDatas.Add((datas[index] << 8) + datas[hexindex]);
                }
            }
            else
            {
                int hexindex = 0;
                for (int i = 0; i < _cfgDataBaseInfo.Size; i++)
                {
                    hexindex = i + offset;
                    if (hexindex >= datas.Count)
                    {
                        break;
                    }
                    _configDatas.Add(datas[hexindex]);
                }
            }

            // Every Index in the "default" group must be below _configDatas.Count, or the list
            // indexer in SetLimitedConfigDatas throws ArgumentOutOfRangeException.
            SetLimitedConfigDatas(mcuCfgSeries);
            _isChangeCfgDatas = true;
        }

        /// <summary>
        /// Init New datas
        /// </summary>
        public void SetConfigDatas(List<int> datas)
        {
            // Only the overlapping prefix is overwritten. The length stays the same, forced bits
            // are not reapplied and the changed flag is not set.
            for (int i = 0; i < _configDatas.Count && i < datas.Count; i++)
            {
                _configDatas[i] = datas[i];
            }
        }

        /// <summary>
        /// Set the default Config Data
        /// </summary>
        public void SetDefaultConfigDatas(string mcuCfgSeries)
        {
            this._cfgDataBaseInfo = XMLDataProcessor.GetInstance().GetConfigParamInfo(mcuCfgSeries);

            if (this._cfgDataBaseInfo == null)
            {
                return;
            }

            if (this._cfgDataBaseInfo != null)
            {
                this._configDatas.Clear();
                // With the class defaults, this gives four entries of 255 before the forced bits
                // are applied.
                for (int i = 0; i < this._cfgDataBaseInfo.Size; i++)
                {
                    _configDatas.Add(this._cfgDataBaseInfo.DefaultValue);
                }

                this.SetLimitedConfigDatas(mcuCfgSeries);
                this._isChangeCfgDatas = true;
            }
        }

        /// <summary>
        /// Get all the configuration value to string
        /// </summary>
        /// <returns>configuration value string</returns>
        public string GetConfigStringData()
        {
            StringBuilder configData = new StringBuilder();
            foreach (int i in this._configDatas)
            {
                if (McuSeriesType.FCCN == this._mcuType)
                {
                    // Each value is preceded by a space. FCCN words {0x3FFF, 0x00FF} give " 3FFF
                    // 00FF"; other series use two hex digits per value.
                    configData.AppendFormat(" {0:X4}", i);
                }
                else
                {
                    configData.AppendFormat(" {0:X2}", i);
                }
            }
            return configData.ToString();
        }

        /// <summary>
        /// Restore current configuration to the default configuration
        /// </summary>
        public void RestoreDefaultOption()
        {
            // Only the table's selections return to their defaults; _configDatas is not changed.
            List<int> tmpSelRadioAttrIndexList = new List<int>();
            foreach (CurrentConfigData curCfgData in this._currCfgDataTable)
            {
                curCfgData.SelRadioAttrIndex = curCfgData.DefRadioAttrIndex;
                tmpSelRadioAttrIndexList.Add(curCfgData.DefRadioAttrIndex);

                foreach (CurrentCheckAttr curCheckAttr in curCfgData.CheckAttrList)
                {
                    curCheckAttr.Checked = curCheckAttr.DefChecked;
                }
            }
        }

        /// <summary>
        /// Get configuration data 
        /// </summary>
        public List<byte> GetConfigByteDatas()
        {
            List<byte> byteConfigDatas = new List<byte>();

            // This reverses the file parse. FCCN word 0x3FFF yields 0xFF then 0x3F; other series
            // emit the low byte of each entry.
            if (McuSeriesType.FCCN == this._mcuType)
            {
                for (int i = 0; i < Length; i++)
                {
                    byteConfigDatas.Add((byte)(_configDatas[i] & 0xFF));
                    byteConfigDatas.Add((byte)(_configDatas[i] >> 8));
                }
            }
            else
            {
                for (int i = 0; i < Length; i++)
                {
                    byteConfigDatas.Add((byte)(_configDatas[i] & 0xFF));
                }
            }

            return byteConfigDatas;
        }

        /// <summary>
        /// Get a datas from a config 
        /// </summary>
        public void GetDatas(int offset, int len, List<byte> datas)
        {
            // Appends to the caller's list, taking up to len low bytes starting at offset and
            // stopping at the end of the data.
            int index = 0;
            for (int i = 0; i < len; i++)
            {
                index = offset + i;
                if (index >= _configDatas.Count)
                {
                    break;
                }
                datas.Add((byte)(_configDatas[index] & 0xFF));
            }
        }

        /// <summary>
        /// Get Configuration Infomation To Save
        /// </summary>
        public Dictionary<string, string> GetConfigInfoPairs(List<CurrentConfigData> cfgDataTable)
        {
            Dictionary<string, string> cfgDic = new Dictionary<string, string>();
            foreach (CurrentConfigData cd in cfgDataTable)
            {
                if (cd.RadioAttrList.Count > 0)
                {
                    // Radio groups map CfgId to the selected option name, and checkboxes map
                    // "CfgId[Name]" to ENABLE or DISABLE. Dictionary.Add throws when two entries
                    // produce the same key.
                    cfgDic.Add(cd.CfgId, cd.RadioAttrList[cd.SelRadioAttrIndex]);
                }

                foreach (CurrentCheckAttr ca in cd.CheckAttrList)
                {
                    cfgDic.Add(String.Format("{0}[{1}]", cd.CfgId, ca.Name), ca.Checked ? "ENABLE" : "DISABLE");
                }

                if (cd.TextBoxData.TextBoxDataList.Count > 0)
                {
                    // Text bytes are written last to first, so {0x34, 0x12} becomes "0x1234".
                    StringBuilder sb = new StringBuilder("0x");
                    for (int i = cd.TextBoxData.TextBoxDataList.Count - 1; i >= 0; i--)
                    {
                        sb.AppendFormat("{0:X2}", cd.TextBoxData.TextBoxDataList[i]);
                    }
                    cfgDic.Add(cd.CfgId, sb.ToString());
                }
            }
            return cfgDic;
        }

        #endregion

        #region Private
        /// <summary>
        /// Reloads the definitions on each call, replacing any cached list, then forces each
        /// "default" bit. Bitvalue 0 clears the bit, 1 sets it, and other values leave it alone.
        /// </summary>
        private void SetLimitedConfigDatas(string mcuCfgSeries)
        {
            this._cfgDataBaseList = XMLDataProcessor.GetInstance().GetConfigDataBaseList(mcuCfgSeries);

            foreach (ConfigDataBase cd in this._cfgDataBaseList)
            {
                if ("default" == cd.Id)
                {
                    foreach (ConfigAttribute ca in cd.CfgAttrList)
                    {
                        foreach (ConfigAttrData cad in ca.CheckAttrDataList)
                        {
                            if (0 == cad.Bitvalue)
                            {
                                this._configDatas[cad.Index] &= ~(0x01 << cad.Offset);
                            }
                            else if (1 == cad.Bitvalue)
                            {
                                this._configDatas[cad.Index] |= (0x01 << cad.Offset);
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
