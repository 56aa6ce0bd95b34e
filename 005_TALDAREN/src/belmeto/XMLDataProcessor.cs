/*
 * Parses the MCU configuration XML into per-series config lists, parameter info and conflict
 * lists, and answers lookups by series name. GetInstance hands out one shared object, and ReadXml
 * must run before any Get… call returns data. Parsing streams through one XmlReader: ReadXml finds
 * each McuConfig, and every Read… helper advances that same reader until its own closing tag, so
 * the caller resumes after that element. Inside a McuConfig the BaseSeries is parsed in full, and
 * each InheritSeries is then derived from it by copying its configs, removing listed configs or
 * attributes and merging in added ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace belmeto
{
    public class XMLDataProcessor
    {
        /// <summary>
        /// Series name to its configs and conflicts; a name may be a comma-separated list of series
        /// sharing one entry, which the lookups below split apart.
        /// </summary>
        private Dictionary<string, McuConfig> _configSet = new Dictionary<string, McuConfig>();
        /// <summary>
        /// Series name to size and default value; each InheritSeries is stored with the very same
        /// object as the BaseSeries of its McuConfig.
        /// </summary>
        private Dictionary<string, ConfigDataBaseInfo> _configParamInfoSet = new Dictionary<string, ConfigDataBaseInfo>();
        
        private static XMLDataProcessor _xmlDataProcessor;
        /// <summary>
        /// Created on first call and reused afterwards, so the dictionaries keep everything read by
        /// every ReadXml call on it.
        /// </summary>
        public static XMLDataProcessor GetInstance()
        {
            if (_xmlDataProcessor == null)
            {
                _xmlDataProcessor = new XMLDataProcessor();
            }
            return _xmlDataProcessor;
        }

        private XMLDataProcessor()
        {
            
        }

        public void ReadXml(String filePath)
        {
            using (StreamReader sr = new StreamReader(filePath, System.Text.Encoding.UTF8))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;     //忽略文档里面的注释
                settings.IgnoreWhitespace = true;   //忽略文档里面的空格
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    String key = "";
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "ConfigSet")
                            {
                                // The root's version attribute is stored globally; GetAttribute
                                // gives null when it is absent.
                                Global.ConfigVer = reader.GetAttribute("version");
                            }
                            else if (reader.Name == "McuConfig")
                            {
                                // cfg and paramInfo are fresh for each McuConfig element and
                                // shared by the base series and all inherit series inside it.
                                McuConfig cfg = new McuConfig();
                                ConfigDataBaseInfo paramInfo = new ConfigDataBaseInfo();
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "McuConfig")
                                    {
                                        break;
                                    }
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        if (reader.Name == "BaseSeries")
                                        {
                                            key = reader.GetAttribute("name");
                                            // size is parsed as decimal and defaultValue as
                                            // hexadecimal, so defaultValue="FF" stores 255.
                                            paramInfo.Size = Convert.ToInt32(reader.GetAttribute("size"));
                                            paramInfo.DefaultValue = Convert.ToInt32(reader.GetAttribute("defaultValue"), 16);
                                            // Dictionary.Add throws ArgumentException when a
                                            // series name appears twice, which ends the whole
                                            // read.
                                            _configParamInfoSet.Add(key, paramInfo);
                                            // Returns once </BaseSeries> has been consumed, so cfg
                                            // is complete before it is registered.
                                            ReadBaseSeriesNode(reader, cfg);
                                            _configSet.Add(key, cfg);
                                        }
                                        else if (reader.Name == "InheritSeries")
                                        {
                                            String keyChild = reader.GetAttribute("name");
                                            _configParamInfoSet.Add(keyChild, paramInfo);
                                            // The inherit series is built from cfg's config list
                                            // as it stands now, so the BaseSeries must come before
                                            // its InheritSeries in the same McuConfig; the derived
                                            // series gets its own McuConfig and does not take over
                                            // the base conflicts.
                                            ReadInheritSeriesNode(reader, keyChild, cfg.ConfigDataBaseList);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Matches the text as the whole key or as one whole item of a comma-separated key, so
        /// "AB1" does not match a key that only holds "AB12". Returns null when nothing matches.
        /// </summary>
        public List<ConfigDataBase> GetConfigDataBaseList(String mcuCfgSeries)
        {
            foreach (KeyValuePair<String, McuConfig> item in _configSet)
            {
                // Split(',') does not trim spaces, so a key written "A, B" holds the item " B" and
                // "B" does not match it; the first matching entry in dictionary order is returned.
                if (item.Key == mcuCfgSeries || Array.IndexOf(item.Key.Split(','), mcuCfgSeries) >= 0)
                {
                    return item.Value.ConfigDataBaseList;
                }
            }
            return null;
        }

        public ConfigDataBaseInfo GetConfigParamInfo(string mcuCfgSeries)
        {
            foreach (KeyValuePair<String, ConfigDataBaseInfo> item in _configParamInfoSet)
            {
                // A key of the same length can only match as a whole, so it is compared directly
                // and otherwise skipped.
                if (item.Key.Length == mcuCfgSeries.Length)
                {
                    if (item.Key == mcuCfgSeries)
                    {
                        return item.Value;
                    }
                    continue;
                }
                int index = -1;
                // The branches accept a hit only when it is bounded by commas or by the key's
                // ends. Example: key "A1,A2,A3" and "A2" give index 3, which is neither start nor
                // end, and key[2] and key[5] are both commas, so it matches. Only the first
                // occurrence is tested: for key "A12,A1" and "A1" the hit at 0 is followed by '2',
                // and the later item is never looked at.
                if ((index = item.Key.IndexOf(mcuCfgSeries)) != -1)
                {
                    if (index == 0)
                    {
                        if (((index + mcuCfgSeries.Length) < item.Key.Length) && (item.Key[index + mcuCfgSeries.Length] == ','))
                        {
                            return item.Value;
                        }
                    }
                    else if ((index + mcuCfgSeries.Length) == item.Key.Length)
                    {
                        if (item.Key[index - 1] == ',')
                        {
                            return item.Value;
                        }
                    }
                    else if ((item.Key[index - 1] == ',') && (item.Key[index + mcuCfgSeries.Length] == ','))
                    {
                        return item.Value;   
                    }
                }                
            }
            return null;
        }


        public int GetDefaultValue(String mcuCfgSeries)
        {
            // Unlike GetConfigParamInfo this needs the exact dictionary key, so one item of a
            // comma-separated key is not found; a missing key gives 0, the same as a stored
            // default of 0.
            if (mcuCfgSeries.Length > 0 && _configParamInfoSet.ContainsKey(mcuCfgSeries))
            {
                return _configParamInfoSet[mcuCfgSeries].DefaultValue;
            }
            return 0;
        }

        /// <summary>
        ///  获取冲突信息
        /// </summary>
        /// <param name="mcuCfgSeries"></param>
        /// <returns></returns>
        public List<List<String>> GetConflictInfo(String mcuCfgSeries)
        {
            // Exact key only; null when the name is empty or unknown.
            if (mcuCfgSeries.Length > 0 && _configSet.ContainsKey(mcuCfgSeries))
            {
                return _configSet[mcuCfgSeries].ConflictInfo;
            }
            return null;
        }

        /// <summary>
        ///  获取冲突提示信息
        /// </summary>
        /// <param name="mcuCfgSeries"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public String GetConflictMsg(String mcuCfgSeries, int index)
        {
            // index picks one conflict group; an index at or past the number of groups gives null.
            if (mcuCfgSeries.Length > 0 && _configSet.ContainsKey(mcuCfgSeries) &&
                index < _configSet[mcuCfgSeries].ConflictInfo.Count)
            {
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                foreach (String item in _configSet[mcuCfgSeries].ConflictInfo[index])
                {
                    // Each path's "//" is shown as ": "; e.g. paths "Cfg1//AttrA" and
                    // "Cfg2//AttrB" give "Cfg1: AttrA, Cfg2: AttrB, " followed by the fixed
                    // conflict notice.
                    strBuilder.Append(item.Replace("//", ": "));
                    strBuilder.Append(", ");
                }
                strBuilder.Append("存在冲突，请重新配置！");
                return strBuilder.ToString();
            }
            return null;
        }

        /// <summary>
        /// 从xml文件中读取数据
        /// </summary>
        /// <param name="reader">已经定位到节点位置的XmlReader</param>
        /// <param name="dataPositions"></param>
        private void ReadDataNode(XmlReader reader, List<DataPosition> dataPositions)
        {
            // Adds one DataPosition per <position> until </data>; the list is appended to, so
            // several <data> elements inside one parent add up in one list.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "data")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "position")
                {
                    DataPosition position = new DataPosition();
                    position.Index = Convert.ToInt32(reader.GetAttribute("index"));
                    String attrValue = null;
                    attrValue = reader.GetAttribute("offset");
                    if (!String.IsNullOrEmpty(attrValue))
                    {
                        // A single offset gives a one-entry offset list.
                        position.Offsets.Add(Convert.ToByte(attrValue));
                    }
                    else
                    {
                        attrValue = reader.GetAttribute("offsetRange");
                        // offsetRange is written high-low and expanded downward: "7-4" gives
                        // offsets 7, 6, 5, 4, the order in which the characters of a check or
                        // uncheck value are matched; a range written "4-7" gives no offsets.
                        String[] offsetRange = attrValue.Split(new char[]{ '-' });
                        if (offsetRange.Length == 2)
                        {
                            short start = Convert.ToInt16(offsetRange[0]);
                            for (short offset = Convert.ToByte(offsetRange[1]), index = start; index >= offset; index--)
                            {
                                position.Offsets.Add((Byte)index);
                            }
                        }
                        else
                        {
                            // A range without exactly one '-' is reported, and the position is
                            // still added with no offsets.
                            Global.ShowMessage(string.Format("config.xml文件格式错误！local name of current node: {0}", reader.LocalName));
                        }
                    }
                    dataPositions.Add(position);
                }
            }
        }

        /// <summary>
        /// 添加配置属性点数据
        /// </summary>
        /// <param name="values"></param>
        /// <param name="dataPositions"></param>
        /// <param name="cfgAttr"></param>
        /// <param name="isCheckNode"></param>
        private void AddConfigAttrDatas(List<String> values, List<DataPosition> dataPositions, ConfigAttribute cfgAttr, Boolean isCheckNode)
        {
            // Each value string supplies one bit per offset of the matching position, first
            // character to first offset. Example: position index 3 with offsets 7, 6, 5 and value
            // "101" gives (3,7,1), (3,6,0), (3,5,1).
            int index = 0;
            int lowerIndex = 0;
            Boolean isException = false;

            // Counts must match position for position; a position with the wrong string length is
            // skipped while the others are still added, and a single message is shown at the end.
            if (dataPositions.Count == values.Count)
            {
                for (index = 0; index < dataPositions.Count; index++)
                {
                    if (dataPositions[index].Offsets.Count == values[index].Length)
                    {
                        for (lowerIndex = 0; lowerIndex < dataPositions[index].Offsets.Count; lowerIndex++)
                        {
                            ConfigAttrData data = new ConfigAttrData();
                            data.Index = dataPositions[index].Index;
                            data.Offset = dataPositions[index].Offsets[lowerIndex];
                            // The character minus '0' is the bit value, so '1' gives 1 and '0'
                            // gives 0.
                            data.Bitvalue = Convert.ToByte(values[index][lowerIndex] - '0');
                            if (isCheckNode)
                            {
                                cfgAttr.CheckAttrDataList.Add(data);
                            }
                            else
                            {
                                cfgAttr.UncheckAttrDataList.Add(data);
                            }
                        }
                    }
                    else
                    {
                        isException = true;
                    }
                }
            }
            else
            {
                isException = true;
            }

            if (isException)
            {
                Global.ShowMessage(string.Format("config.xml文件格式错误！attr name: {0}", cfgAttr.Name));
            }
        }

        private void ReadAttrNode(XmlReader reader, ConfigAttribute cfgAttr, List<DataPosition> dataPositions)
        {
            // Positions, check values and uncheck values are gathered first and turned into bit
            // data only after </attr>, so their order inside the element does not matter.
            List<DataPosition> positions = new List<DataPosition>();
            List<String> checkValues = new List<String>();
            List<String> uncheckValues = new List<String>();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "attr")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "data")
                    {
                        // Positions from the attribute's own <data> are used only for check boxes.
                        ReadDataNode(reader, positions);
                    }
                    else if (reader.Name == "check")
                    {
                        if (reader.Read())
                        {
                            // Read moves onto the element's text node, whose Value is the bit
                            // string.
                            checkValues.Add(reader.Value);
                        }
                    }
                    else if (reader.Name == "uncheck")
                    {
                        // An <uncheck> element marks the attribute as a check box; if both
                        // <uncheck> and <textbox> appear, the later one decides the display type.
                        cfgAttr.DispType = ConfigAttrDispType.CheckBox;
                        if (reader.Read())
                        {
                            uncheckValues.Add(reader.Value);
                        }
                    }
                    else if (reader.Name == "textbox")
                    {
                        cfgAttr.DispType = ConfigAttrDispType.TextBox;
                        // Text-box attributes record only a start index and a byte length and get
                        // no bit data.
                        cfgAttr.textBoxData.Index = Convert.ToInt32(reader.GetAttribute("index"));
                        cfgAttr.textBoxData.Bytelen = Convert.ToByte(reader.GetAttribute("bytelen"));
                    }
                }
            }

            // Check boxes use the attribute's own positions for both states, radio buttons use the
            // positions of the enclosing config, and any other display type adds no bit data.
            switch (cfgAttr.DispType)
            {
                case ConfigAttrDispType.CheckBox:
                    AddConfigAttrDatas(checkValues, positions, cfgAttr, true);
                    AddConfigAttrDatas(uncheckValues, positions, cfgAttr, false);
                    break;
                case ConfigAttrDispType.RadioButton:
                    // dataPositions holds only the config-level <data> read so far, so that <data>
                    // must come before the radio <attr> elements that rely on it.
                    AddConfigAttrDatas(checkValues, dataPositions, cfgAttr, true);
                    break;
            }
        }

        private void ReadConfigNode(XmlReader reader, ConfigDataBase cfgDataBase)
        {
            // Attributes are read before advancing, while the reader still sits on <config>.
            cfgDataBase.Id = reader.GetAttribute("id");
            String attrValue = reader.GetAttribute("describe");
            if (!String.IsNullOrEmpty(attrValue))
            {
                // A literal backslash-n in the attribute becomes a real line break.
                cfgDataBase.Describe = attrValue.Replace("\\n", "\n");
            }
            attrValue = reader.GetAttribute("validBootArea");
            if (!String.IsNullOrEmpty(attrValue))
            {
                // Only "1" sets true; any other non-empty value sets false, and a missing
                // attribute leaves the default.
                cfgDataBase.ValidBootArea = attrValue == "1" ? true : false;
            }
            List<DataPosition> datas = new List<DataPosition>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "config")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "data")
                {
                    ReadDataNode(reader, datas);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "attr")
                {
                    ConfigAttribute cfgAttr = new ConfigAttribute();
                    cfgAttr.Name = reader.GetAttribute("name");
                    // romDifSize and bootRomSize are optional decimal integers.
                    attrValue = reader.GetAttribute("romDifSize");
                    if (!String.IsNullOrEmpty(attrValue))
                    {
                        cfgAttr.RomDifSize = Convert.ToInt32(attrValue);
                    }
                    attrValue = reader.GetAttribute("bootRomSize");
                    if (!String.IsNullOrEmpty(attrValue))
                    {
                        cfgAttr.BootRomSize = Convert.ToInt32(attrValue);
                    }
                    ReadAttrNode(reader, cfgAttr, datas);
                    // Attributes keep document order; ReadDelChangeWayNode and DelCfgDataBase
                    // match attribute states to them by position.
                    cfgDataBase.CfgAttrList.Add(cfgAttr);
                }
            }
        }

        private void ReadBaseSeriesNode(XmlReader reader, McuConfig mcuCfg)
        {
            // Configs are appended in document order, and ReadDelChangeWayNode later refers to
            // them by that position.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "BaseSeries")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")
                {
                    ConfigDataBase cfgDataBase = new ConfigDataBase();
                    ReadConfigNode(reader, cfgDataBase);
                    mcuCfg.ConfigDataBaseList.Add(cfgDataBase);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "conflicts")
                {
                    ReadConflicts(reader, mcuCfg.ConflictInfo);
                }
            }
        }

        public void ReadConflicts(XmlReader reader, List<List<String>> conflicts)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "conflicts")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "conflict")
                {
                    // Each <conflict> becomes one list of attrpath path strings, which
                    // GetConflictMsg turns into a message.
                    List<String> conflict = new List<String>();
                    ReadConflict(reader, conflict);
                    conflicts.Add(conflict);
                }
            }
        }
        public void ReadConflict(XmlReader reader, List<String> conflict)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "conflict")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "attrpath")
                {
                    // A missing path attribute adds null to the list.
                    conflict.Add(reader.GetAttribute("path"));
                }
            }
        }

        private void ReadAddChangeWayNode(XmlReader reader, List<ConfigDataBase> addCfgDatas)
        {
            // Configs to add are parsed in full, just like base configs, and merged later by
            // AddCfgDataBase.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "changeWay")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")
                {
                    ConfigDataBase cfgDataBase = new ConfigDataBase();
                    ReadConfigNode(reader, cfgDataBase);
                    addCfgDatas.Add(cfgDataBase);
                }
            }
        }
        private void ReadDelChangeWayNode(XmlReader reader, List<ConfigDataBase> baseCfgDatas, List<InheritChangeInfo> changeInfoList)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "changeWay")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")
                {
                    // Any delAll value above 0 removes the whole config; without it, only the
                    // attributes named in nested <attr> elements are removed.
                    Boolean isDelAll = false;
                    String cfgId = reader.GetAttribute("id");
                    if (!String.IsNullOrEmpty(reader.GetAttribute("delAll")))
                    {
                        isDelAll = Convert.ToByte(reader.GetAttribute("delAll")) > 0 ? true : false;
                    }
                    // Only the first base config with this id is matched; if none has it, nothing
                    // is recorded and the outer loop passes over the nested <attr> elements, since
                    // it reacts only to <config>.
                    for (int index = 0; index < baseCfgDatas.Count; index++)
                    {
                        if (baseCfgDatas[index].Id == cfgId)
                        {
                            int count = baseCfgDatas[index].CfgAttrList.Count;
                            // One state per base attribute, indexed like CfgAttrList; a listed
                            // name sets its state to 0, and DelCfgDataBase keeps only attributes
                            // whose state is 1.
                            InheritChangeInfo keyInfo = new InheritChangeInfo(count);
                            keyInfo.CfgIndex = index;
                            keyInfo.IsDelAll = isDelAll;
                            // With delAll the inner loop is skipped, and the outer loop then reads
                            // past this config's end tag by itself.
                            if (!isDelAll)
                            {
                                String attrName = "";
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "config")
                                    {
                                        break;
                                    }
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "attr")
                                    {
                                        if (reader.Read())
                                        {
                                            // The attribute to remove is named by the element's
                                            // text; a name matching no base attribute changes
                                            // nothing, and only the first attribute with that name
                                            // is marked.
                                            attrName = reader.Value;
                                        }
                                        for (int attrIndex = 0; attrIndex < count; attrIndex++)
                                        {
                                            if (baseCfgDatas[index].CfgAttrList[attrIndex].Name == attrName)
                                            {
                                                keyInfo.AttrStateList[attrIndex] = 0;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            changeInfoList.Add(keyInfo);
                            break;
                        }
                    }
                }
            }
        }
        private void ReadInheritSeriesNode(XmlReader reader, String keyName, List<ConfigDataBase> baseCfgDatas)
        {
            McuConfig mcuCfg = new McuConfig();
            List<ConfigDataBase> addCfgDatas = new List<ConfigDataBase>();
            List<InheritChangeInfo> changeInfoList = new List<InheritChangeInfo>();
            // Deletions and additions are only collected while reading; the derived list is built
            // after </InheritSeries>.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "InheritSeries")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "changeWay")
                {
                    String way = reader.GetAttribute("way");
                    if (way == "del")
                    {
                        ReadDelChangeWayNode(reader, baseCfgDatas, changeInfoList);
                    }
                    else if (way == "add")
                    {
                        ReadAddChangeWayNode(reader, addCfgDatas);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "conflicts")
                {
                    ReadConflicts(reader, mcuCfg.ConflictInfo);
                }
            }
            // Deletions are applied before additions, so an added config whose id was removed with
            // delAll is appended at the end as a new config, while one whose id survives is merged
            // into it.
            DelCfgDataBase(baseCfgDatas, changeInfoList, mcuCfg.ConfigDataBaseList);
            AddCfgDataBase(addCfgDatas, mcuCfg.ConfigDataBaseList);
                
            // Registered only now, after the derived list is complete; a duplicate name throws
            // here.
            _configSet.Add(keyName, mcuCfg);
        }
        /// <summary>
        ///  读取配置数据库集合信息
        /// </summary>
        /// <param name="baseSerieElem"></param>
        /// <param name="cfgDatas"></param>
        private void ReadConfigDataBaseSet(System.Xml.XmlElement baseSerieElem, List<ConfigDataBase> cfgDatas)
        {
            // Walks an already loaded XmlElement tree instead of the reader: each child is a
            // config and each grandchild an attribute, and check or uncheck positions carry index,
            // offset and bitvalue as separate attributes rather than a bit string.
            foreach (System.Xml.XmlElement configElem in baseSerieElem.ChildNodes)
            {
                ConfigDataBase cfgDataBase = new ConfigDataBase();
                cfgDataBase.Id = configElem.GetAttribute("id");
                String attrValue = configElem.GetAttribute("describe");
                if (!String.IsNullOrEmpty(attrValue))
                {
                    cfgDataBase.Describe = attrValue.Replace("\\n", "\n");
                }
                foreach (System.Xml.XmlElement attrElem in configElem.ChildNodes)
                {
                    ConfigAttribute cfgAttr = new ConfigAttribute();
                    cfgAttr.Name = attrElem.GetAttribute("name");
                    foreach (System.Xml.XmlElement typeElem in attrElem.ChildNodes)
                    {
                        if (typeElem.Name == "check")
                        {
                            foreach (System.Xml.XmlElement posElem in typeElem.ChildNodes)
                            {
                                int index = Convert.ToInt32(posElem.GetAttribute("index"));
                                Byte offset = Convert.ToByte(posElem.GetAttribute("offset"));
                                Byte bitValue = Convert.ToByte(posElem.GetAttribute("bitvalue"));
                                ConfigAttrData attrData = new ConfigAttrData();
                                attrData.Index = index;
                                attrData.Offset = offset;
                                attrData.Bitvalue = bitValue;
                                cfgAttr.CheckAttrDataList.Add(attrData);
                            }
                        }
                        else if (typeElem.Name == "uncheck")
                        {
                            cfgAttr.DispType = ConfigAttrDispType.CheckBox;
                            foreach (System.Xml.XmlElement posElem in typeElem.ChildNodes)
                            {
                                int index = Convert.ToInt32(posElem.GetAttribute("index"));
                                Byte offset = Convert.ToByte(posElem.GetAttribute("offset"));
                                Byte bitValue = Convert.ToByte(posElem.GetAttribute("bitvalue"));
                                ConfigAttrData attrData = new ConfigAttrData();
                                attrData.Index = index;
                                attrData.Offset = offset;
                                attrData.Bitvalue = bitValue;
                                cfgAttr.UncheckAttrDataList.Add(attrData);
                            }
                        }
                        else if (typeElem.Name == "textbox")
                        {
                            cfgAttr.DispType = ConfigAttrDispType.TextBox;
                            foreach (System.Xml.XmlElement posElem in typeElem.ChildNodes)
                            {
                                // Only the first child of <textbox> is read, because of the break.
                                cfgAttr.textBoxData.Index = Convert.ToInt32(posElem.GetAttribute("index"));
                                cfgAttr.textBoxData.Bytelen = Convert.ToByte(posElem.GetAttribute("bytelen"));
                                break;
                            }
                        }
                    }
                    cfgDataBase.CfgAttrList.Add(cfgAttr);
                }
                cfgDatas.Add(cfgDataBase);
            }
        }

        /// <summary>
        ///  根据修改信息修改后初始化
        /// </summary>
        /// <param name="baseCfgDatas"></param>
        /// <param name="changeInfoList"></param>
        /// <param name="cfgDatas"></param>
        private void DelCfgDataBase(List<ConfigDataBase> baseCfgDatas, List<InheritChangeInfo> changeInfoList, List<ConfigDataBase> cfgDatas)
        {
            int cfgIndex = 0;
            int attrIndex = 0;
            int changeIndex = 0;
            // Walks the base configs in order, so the derived list keeps base order. Example: base
            // [C0 with attrs a, b, c; C1; C2] with changes {0: b removed} and {2: delAll} gives
            // [C0 with a, c; C1].
            for (cfgIndex = 0; cfgIndex < baseCfgDatas.Count; cfgIndex++)
            {
                bool isFind = false;
                
                for (changeIndex = 0; changeIndex < changeInfoList.Count; changeIndex++)
                {
                    // Only the first change entry for a config index is used; a second del entry
                    // for the same id has no effect.
                    if (changeInfoList[changeIndex].CfgIndex == cfgIndex)
                    {
                        isFind = true;
                        break;
                    }
                }
                if (isFind)
                {
                    if (!changeInfoList[changeIndex].IsDelAll)
                    {
                        // A new config is built instead of the base being modified; it carries
                        // over id, description and boot-area flag and only the attributes still at
                        // state 1, each passed through Global.Clone.
                        ConfigDataBase cfgData = new ConfigDataBase();
                        cfgData.Id = baseCfgDatas[cfgIndex].Id;
                        cfgData.Describe = baseCfgDatas[cfgIndex].Describe;
                        cfgData.ValidBootArea = baseCfgDatas[cfgIndex].ValidBootArea;
                        for (attrIndex = 0; attrIndex < changeInfoList[changeIndex].AttrStateList.Count; attrIndex++)
                        {
                            if (changeInfoList[changeIndex].AttrStateList[attrIndex] == 1)
                            {
                                cfgData.CfgAttrList.Add(Global.Clone(baseCfgDatas[cfgIndex].CfgAttrList[attrIndex]));
                            }
                        }
                        cfgDatas.Add(cfgData);
                    }
                }
                else
                {
                    // A config without a change entry goes in as Global.Clone of the base config.
                    cfgDatas.Add(Global.Clone(baseCfgDatas[cfgIndex]));
                }
            }
        }

        private void AddCfgDataBase(List<ConfigDataBase> addCfgDatas, List<ConfigDataBase> cfgDatas)
        {
            // When a config with the same id already exists, its attributes are merged; otherwise
            // the whole added config is appended.
            foreach (ConfigDataBase addCfgData in addCfgDatas)
            {
                Boolean isExist = false;
                foreach (ConfigDataBase cfgData in cfgDatas)
                {
                    if (addCfgData.Id == cfgData.Id)
                    {
                        foreach (ConfigAttribute cfgAttr in addCfgData.CfgAttrList)
                        {
                            Boolean isExistAttr = false;
                            foreach (ConfigAttribute cfgAttrToAdd in cfgData.CfgAttrList)
                            {
                                // A same-named attribute gets the added check and uncheck data
                                // appended to its existing lists; its display type and other
                                // fields stay as they were.
                                if (cfgAttr.Name == cfgAttrToAdd.Name)
                                {
                                    if (cfgAttr.CheckAttrDataList.Count > 0)
                                    {
                                        cfgAttrToAdd.CheckAttrDataList.AddRange(cfgAttr.CheckAttrDataList);
                                    }
                                    if (cfgAttr.UncheckAttrDataList.Count > 0)
                                    {
                                        cfgAttrToAdd.UncheckAttrDataList.AddRange(cfgAttr.UncheckAttrDataList);
                                    }
                                    isExistAttr = true;
                                    break;
                                }
                            }
                            if (!isExistAttr)
                            {
                                // A new attribute name goes at the end of the existing config's
                                // attribute list.
                                cfgData.CfgAttrList.Add(cfgAttr);
                            }
                        }
                        isExist = true;
                        break;
                    }
                }
                if (!isExist)
                {
                    // The added config object itself goes into the result, without Global.Clone.
                    cfgDatas.Add(addCfgData);
                }
            }
        }
    }
}
