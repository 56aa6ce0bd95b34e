/*
 * Reads a configuration XML file with a forward-only XmlReader and keeps, per series name, a list
 * of config entries plus one size and default-value record, served by the lookup methods. ReadXml
 * walks each McuConfig: a BaseSeries goes through ReadBaseSeriesNode, ReadConfigNode, ReadAttrNode
 * and ReadDataNode, where bits are written as digit strings matched to offset lists. An
 * InheritSeries starts from the configs its McuConfig's BaseSeries gathered, records del and add
 * changeWay nodes, then builds its list with DelCfgDataBase followed by AddCfgDataBase. Each
 * nested loop reads until the end tag of its own element, leaving the reader there for its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Config.xml文件的解释
    /// </summary>
    public class XMLDataProcessor
    {
        /// <summary>
        /// 存放Config.xml文件内容的结构体
        /// _configSet表示config数据集的集合(一个_configSet就表示config.xml文件里的一个BaseSeries集合)
        /// </summary>
        private Dictionary<string, List<ConfigDataBase>> _configSet = new Dictionary<string, List<ConfigDataBase>>();
        /// <summary>
        /// Maps a series name to its size and default value; all series inside one McuConfig are
        /// stored with the same info object.
        /// </summary>
        private Dictionary<string, ConfigDataBaseInfo> _configParamInfoSet = new Dictionary<string, ConfigDataBaseInfo>();
        /// <summary>
        /// The single instance made by GetInstance; both dictionaries live on it, so every caller
        /// sees whatever ReadXml calls have added.
        /// </summary>
        private static XMLDataProcessor _xmlDataProcessor;

        /// <summary>
        /// 构造函数
        /// </summary>
		private XMLDataProcessor()
		{
            
		}

        /// <summary>
        /// 获得实例
        /// </summary>
        /// <returns></returns>
        public static XMLDataProcessor GetInstance()
        {
            // The first call creates the instance and later calls return that same object, so data
            // read by ReadXml stays reachable through it.
            if (_xmlDataProcessor == null)
            {
                _xmlDataProcessor = new XMLDataProcessor();
            }
            return _xmlDataProcessor;
        }

        /// <summary>
        /// 解析配置文件
        /// </summary>
        /// <param name="filePath">配置文件</param>
        public void ReadXml(string filePath) 
        {
            // The file is decoded as UTF-8; the using blocks close the reader and the stream even
            // when parsing throws, for example on a bad number or a repeated series name.
            using (StreamReader stream = new StreamReader(filePath, Encoding.UTF8))
            {
                XmlReaderSettings xmlSettings = new XmlReaderSettings();
                xmlSettings.IgnoreComments = true;          //忽略文档里面的注释
                xmlSettings.IgnoreWhitespace = true;        //忽略文档里面的空白符
                using (XmlReader reader = XmlReader.Create(stream, xmlSettings))
                {
                    // Name of the latest BaseSeries, used as its key in both dictionaries.
                    string currentAttrName = "";      //当前attr名称

                    // At this level only ConfigSet and McuConfig elements are acted on; any other
                    // element is read past.
                    while (reader.Read())
                    {
                        #region 处理本地xml文件
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "ConfigSet")
                            {
                                // The root's version attribute is stored globally; when the
                                // attribute is absent GetAttribute gives null.
                                Global.ConfigVer = reader.GetAttribute("version");
                            }
                            else if (reader.Name == "McuConfig")
                            {
                                //解析数据包
                                List<ConfigDataBase> cfgDataBaseListTmp = new List<ConfigDataBase>();
                                // A new list and info object for each McuConfig: the BaseSeries
                                // fills the list, and every InheritSeries in the same McuConfig
                                // derives from that list and is stored with the same info object.
                                ConfigDataBaseInfo cfgDataBaseInfo = new ConfigDataBaseInfo();
                                while (reader.Read())
                                {
                                    // Stops at this McuConfig's end tag so the outer loop goes on
                                    // with the next top-level element.
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "McuConfig")
                                    {
                                        break;
                                    }
                                    // Elements nested inside a series are consumed by the helper
                                    // readers, so this loop meets only series-level elements.
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        if (reader.Name == "BaseSeries")
                                        {
                                            currentAttrName = reader.GetAttribute("name");
                                            // A missing size converts to 0; defaultValue is read
                                            // as hexadecimal, so "FF" gives 255 and a missing one
                                            // gives 0.
                                            cfgDataBaseInfo.Size = Convert.ToInt32(reader.GetAttribute("size"));
                                            cfgDataBaseInfo.DefaultValue = Convert.ToInt32(reader.GetAttribute("defaultValue"),16);
                                            // Dictionary.Add throws ArgumentException when the
                                            // name is already a key, whether from this McuConfig,
                                            // an earlier one or an earlier ReadXml call.
                                            _configParamInfoSet.Add(currentAttrName, cfgDataBaseInfo);

                                            // The list is filled first and only then stored under
                                            // the name, so if reading the series throws the key is
                                            // never added to _configSet.
                                            ReadBaseSeriesNode(reader, cfgDataBaseListTmp);
                                            //在_configSet这个集合里面添加
                                            _configSet.Add(currentAttrName, cfgDataBaseListTmp);
                                        }
                                        else if (reader.Name == "InheritSeries")
                                        {
                                            string keyName = reader.GetAttribute("name");
                                            // The inherit series shares the info object whose size
                                            // and default value the BaseSeries sets.
                                            _configParamInfoSet.Add(keyName, cfgDataBaseInfo);
                                            // Passes the base list; ReadInheritSeriesNode stores
                                            // its own derived list under keyName.
                                            ReadInheritSeriesNode(reader, keyName, cfgDataBaseListTmp);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                    }//end while (reader.Read())
                }//end using (XmlReader reader = XmlReader.Create(stream, xmlSettings))
            }//end using (StreamReader stream = new StreamReader(filePath, Encoding.UTF8))
        }

        /// <summary>
        /// 根据系列名称，在_configSet集合里面获取该系列的配置集合
        /// </summary>
        /// <param name="mcuCfgSeries"></param>
        /// <returns></returns>
        public List<ConfigDataBase> GetConfigDataBaseList(string mcuCfgSeries)
        {
            // The text matches the whole key or one whole item of a comma-separated key, so "A1"
            // does not match a key "A10". Null is returned when no key matches.
            foreach (KeyValuePair<string, List<ConfigDataBase>> item in _configSet)
            {
                // A key "A,B" is found by "A" and by "B"; when several keys match, the first one
                // met while enumerating the dictionary is returned.
                if (item.Key == mcuCfgSeries || Array.IndexOf(item.Key.Split(','), mcuCfgSeries) >= 0)//字典中的key去匹配指定的mcuCfgSeries
                {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// 根据系列名称，在_configParamInfoSet集合里面获取该系列的配置参数信息
        /// </summary>
        /// <param name="mcuCfgSeries"></param>
        /// <returns></returns>
        public ConfigDataBaseInfo GetConfigParamInfo(string mcuCfgSeries)
        {
            // Same matching as GetConfigDataBaseList, and null is returned when none matches.
            foreach (KeyValuePair<string, ConfigDataBaseInfo> item in _configParamInfoSet)
            {
                if (item.Key == mcuCfgSeries || Array.IndexOf(item.Key.Split(','), mcuCfgSeries) >= 0)//字典中的key去匹配指定的mcuCfgSeries
                {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// 查询配置文件的默认值
        /// </summary>
        /// <param name="mcuCfgSeries">配置文件系列</param>
        /// <returns>成功返回默认字节值，失败返回0</returns>
        public int GetDefaultValue(string mcuCfgSeries)
        {
            // Unlike the two lookups above, this needs the exact key, so "A" does not find a key
            // "A,B"; an empty name or no match returns 0, the same as a real default of 0.
            if (mcuCfgSeries.Length>0 && _configParamInfoSet.ContainsKey(mcuCfgSeries))
            {
                return _configParamInfoSet[mcuCfgSeries].DefaultValue;
            }
            return 0;
        }

        /// <summary>
        /// 读取Data节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="dataPositions">返回位置查询集合</param>
        private void ReadDataNode(XmlReader reader, List<DataPosition> dataPositions)
        {
            // Reads position children until this data element's end tag, turning each into one
            // DataPosition with an index and its offsets, appended to the caller's list.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "data")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "position")//遍历所有位置节点
                {
                    DataPosition dataPosition = new DataPosition();
                    // A missing index attribute converts to 0.
                    dataPosition.Index = Convert.ToInt32(reader.GetAttribute("index"));
                    string strTemp = null;
                    strTemp = reader.GetAttribute("offset");
                    // A single offset is one byte value; without it the offsetRange attribute
                    // gives a span.
                    if (!String.IsNullOrEmpty(strTemp))
                    {
                        dataPosition.Offsets.Add(Convert.ToByte(strTemp));
                    }
                    else
                    {
                        strTemp = reader.GetAttribute("offsetRange");
                        string[] strs = strTemp.Split('-');
                        // Text without exactly one dash shows a format message, and the position
                        // is still added with no offsets.
                        if (strs.Length == 2)
                        {
                            short endOffset = Convert.ToInt16(strs[0]);
                            short startOffset = Convert.ToByte(strs[1]);
                            // For "7-4" the first number is 7 and the second 4, and the loop adds
                            // 7, 6, 5, 4, so offsets are stored from the first number down to the
                            // second; if the first is smaller, nothing is added.
                            for (short offsetTemp = endOffset; offsetTemp >= startOffset; offsetTemp--)
                            {
                                dataPosition.Offsets.Add((byte)offsetTemp);
                            }
                        }
                        else
                        {
                            Global.ShowMessage(string.Format("config.xml文件格式错误！local name of current node: {0}",reader.LocalName));
                        }
                    }
                    // Added even with an empty offset list; AddConfigAttrDatas then flags it
                    // unless the matching value string is empty too.
                    dataPositions.Add(dataPosition);
                }
            }
        }

        /// <summary>
        /// 增加配置属性的相关数据
        /// </summary>
        /// <param name="values">相关数据</param>
        /// <param name="dataPositions">数据相关位置信息</param>
        /// <param name="cfgAttr">配置属性信息</param>
        /// <param name="isCheckNode">是否是check节点（是--选中标志节点,否--非选中标志节点）</param>
		private void AddConfigAttrDatas(List<string> values,List<DataPosition> dataPositions,ConfigAttribute cfgAttr,bool isCheckNode)
        {
            int iDataPosCnt = 0;        //数据位置个数（从0开始计数）
            int iOffsetCnt = 0;         //目标位置个数
            bool isError = false;

            // The i-th value string belongs to the i-th position, and its j-th character gives the
            // bit at that position's j-th offset; for example offsets 7, 6 with value "10" give
            // bit 7 = 1 and bit 6 = 0 at that index.
            if (dataPositions.Count == values.Count)        //位置信息集合里面个数等于多个值时
            {
                for (iDataPosCnt = 0; iDataPosCnt < dataPositions.Count; iDataPosCnt++)
                {
                    // A position whose offset count differs from its string length is skipped and
                    // flagged, while the other positions are still added.
                    if (dataPositions[iDataPosCnt].Offsets.Count == values[iDataPosCnt].Length)
                    {
                        for (iOffsetCnt = 0; iOffsetCnt < dataPositions[iDataPosCnt].Offsets.Count; iOffsetCnt++)
                        {
                            ConfigAttrData cfgAttrData = new ConfigAttrData();

                            //根据位置信息中的字符串数量来读取，标志位(转化为ASCII码)
                            cfgAttrData.Index = dataPositions[iDataPosCnt].Index;
                            cfgAttrData.Offset = dataPositions[iDataPosCnt].Offsets[iOffsetCnt];
                            // Subtracting 0x30 turns a digit character into its number, '1' into
                            // 1; a character below '0' gives a negative number and Convert.ToByte
                            // throws OverflowException.
                            cfgAttrData.Bitvalue = Convert.ToByte(values[iDataPosCnt][iOffsetCnt] - 0x30);

                            if (isCheckNode)//如果是选中节点，将数据加入配置属性的检查数据集合
                            {
                                cfgAttr.CheckAttrDataList.Add(cfgAttrData);
                            }
                            else//反之，加入配置属性的非检查数据集合
                            {
                                cfgAttr.UncheckAttrDataList.Add(cfgAttrData);
                            }
                        }// end for(;iOffsetCnt<
                    }
                    else
                    {
                        isError = true; //置错误标志
                    }// end if(dataPositions[n].Offsets.Count)
                }// end for(n=0;
            }
            else
            {
                isError = true;     //置错误标志
            }// end if(dataPositions.Count == values.Count)

            // One message per call, shown after the matching pairs were added; the data already
            // added is kept.
            if (isError)
            {
                Global.ShowMessage(string.Format("config.xml文件格式错误！attr name: {0}",cfgAttr.Name));
            }
        }

        /// <summary>
        /// 读取Attr节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="cfgAttr">配置属性</param>
        /// <param name="dataPositions">返回位置查询集合</param>
        private void ReadAttrNode(XmlReader reader, ConfigAttribute cfgAttr, List<DataPosition> dataPositions)
        {
            // Positions from a data element inside this attr stay local and feed the checkbox
            // case; check and uncheck texts are kept in document order, which is how they pair
            // with positions.
            List<DataPosition> attrDataPositions = new List<DataPosition>();
            List<string> checkValues = new List<string>();
            List<string> unCheckValues = new List<string>();

            //属性节点，遍历Data、Check、Uncheck节点
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "attr")
                {
                    break;
                }
                //data节点
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "data")
                    {
                        ReadDataNode(reader, attrDataPositions);
                    }
                    //check节点
                    else if (reader.Name == "check")
                    {
                        // Read moves onto the element's text node, whose Value is the digit
                        // string; each check element adds one string.
                        if (reader.Read())//第一个check节点的值
                        {
                            checkValues.Add(reader.Value);
                        }
                    }
                    //uncheck节点
                    else if (reader.Name == "uncheck")
                    {
                        // uncheck makes the attr a checkbox and textbox makes it a text box;
                        // whichever of these comes last decides DispType.
                        cfgAttr.DispType = ConfigAttrDispType.CheckBox;
                        if (reader.Read())
                        {
                            unCheckValues.Add(reader.Value);
                        }
                    }
                    //textbox节点
                    else if (reader.Name == "textbox")
                    {
                        cfgAttr.DispType = ConfigAttrDispType.TextBox;
                        cfgAttr.textBoxData.Index = Convert.ToInt32(reader.GetAttribute("index"));
                        // Missing index or bytelen attributes convert to 0.
                        cfgAttr.textBoxData.Bytelen = Convert.ToByte(reader.GetAttribute("bytelen"));
                    }
                }//end if(reader.NodeType == XmlNodeType.Element)
            }//end while(reader.Read())

            // DispType decides where bit data comes from: a checkbox pairs check and uncheck
            // strings with the attr's own positions, a radio button pairs check strings with the
            // config-level positions passed in, and a text box adds no bit data.
            switch (cfgAttr.DispType)           //根据配置属性显示类型
            {
                case ConfigAttrDispType.CheckBox:       //复选框
                    AddConfigAttrDatas(checkValues, attrDataPositions, cfgAttr, true); //解析check节点信息，写入cfgAttr配置属性的CheckAttrDataList中
                    AddConfigAttrDatas(unCheckValues, attrDataPositions, cfgAttr, false);//解析uncheck节点信息，写入cfgAttr配置属性的UncheckAttrDataList中
                    break;
                case ConfigAttrDispType.RadioButton:    //单选按钮
                    AddConfigAttrDatas(checkValues, dataPositions, cfgAttr, true); //解析check节点信息，写入cfgAttr配置属性的CheckAttrDataList中
                    break;
            }
        }

        /// <summary>
        /// 读取Config节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="cfgDataBase">配置数据库</param>
        private void ReadConfigNode(XmlReader reader, ConfigDataBase cfgDataBase)
        {
            // Positions from data elements directly under this config build up across all of them
            // and are passed to every attr; an attr sees only the data read before it.
            List<DataPosition> dataPositions = new List<DataPosition>();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "config")
                {
                    break;
                }
                // A data element here adds to the list shared by the attrs that follow, not to any
                // one attr.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "data")
                {
                    ReadDataNode(reader, dataPositions);
                }
                //当循环到attr节点时，读取该节点的数据
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "attr")
                {
                    //写入配置属性
                    ConfigAttribute cfgAttr = new ConfigAttribute();
                    cfgAttr.Name = reader.GetAttribute("name");

                    // romDifSize and bootRomSize are set only when present, so absent ones keep
                    // ConfigAttribute's own values.
                    string strTemp = reader.GetAttribute("romDifSize");
                    if (!String.IsNullOrEmpty(strTemp))
                    {
                        cfgAttr.RomDifSize = Convert.ToInt32(strTemp);
                    }

                    strTemp = reader.GetAttribute("bootRomSize");
                    if (!String.IsNullOrEmpty(strTemp))
                    {
                        cfgAttr.BootRomSize = Convert.ToInt32(strTemp);
                    }

                    ReadAttrNode(reader, cfgAttr, dataPositions);
                    // Attrs are appended in document order; ReadDelChangeWayNode and
                    // DelCfgDataBase later match attrs to their flags by this index.
                    cfgDataBase.CfgAttrList.Add(cfgAttr);

                }//end if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "attr"))
            }//end while(reader.Read())
        }

        /// <summary>
        /// 读取BaseSeries节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="cfgDatas">配置数据库集合</param>
        private void ReadBaseSeriesNode(XmlReader reader, List<ConfigDataBase> cfgDatas)
        {
            // Each config element becomes one ConfigDataBase, filled by ReadConfigNode and then
            // appended in document order.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "BaseSeries")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")//config节点
                {
                    //写入配置项
                    ConfigDataBase cfgDatabase = new ConfigDataBase();
                    cfgDatabase.Id = reader.GetAttribute("id");
                    string describe = reader.GetAttribute("describe");
                    if (!String.IsNullOrEmpty(describe))
                    {
                        // A literal backslash followed by n in the attribute becomes a real
                        // newline.
                        cfgDatabase.Describe = describe.Replace(@"\n", "\n");
                    }
                    string strTemp = reader.GetAttribute("validBootArea");
                    if (!String.IsNullOrEmpty(strTemp))
                    {
                        // Only "1" means true; any other non-empty text means false, and an absent
                        // attribute leaves the value ConfigDataBase starts with.
                        cfgDatabase.ValidBootArea = (strTemp == "1") ? true : false;
                    }
                    ReadConfigNode(reader, cfgDatabase);
                    cfgDatas.Add(cfgDatabase);
                }
            }
        }

        /// <summary>
        /// 读取attr节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="cfgAttr">配置属性</param>
        private void ReadAttrNodeOfInheritSeries(XmlReader reader, ConfigAttribute cfgAttr)
        {
            // Attrs of an inherit series give each bit explicitly as value elements with index,
            // offset and bitvalue, instead of digit strings matched to positions.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "attr")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    //check节点
                    if (reader.Name == "check")
                    {
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "check")
                            {
                                break;
                            }
                            //value节点
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "value")
                            {
                                ConfigAttrData configAttrData = new ConfigAttrData();
                                configAttrData.Index = Convert.ToInt32(reader.GetAttribute("index"));
                                configAttrData.Offset = Convert.ToByte(reader.GetAttribute("offset"));
                                // Missing attributes convert to 0; a number above 255 makes
                                // Convert.ToByte throw OverflowException.
                                configAttrData.Bitvalue = Convert.ToByte(reader.GetAttribute("bitvalue"));
                                cfgAttr.CheckAttrDataList.Add(configAttrData);
                            }
                        }
                    }//end if(XmlNodeType.Element && reader.Name == "check")
                    //Uncheck节点
                    else if (reader.Name == "uncheck")
                    {
                        // As in ReadAttrNode, uncheck marks the attr as a checkbox; this reader
                        // has no textbox case.
                        cfgAttr.DispType = ConfigAttrDispType.CheckBox;
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "uncheck")
                            {
                                break;
                            }
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "value")
                            {
                                ConfigAttrData configAttrData = new ConfigAttrData();
                                configAttrData.Index = Convert.ToInt32(reader.GetAttribute("index"));
                                configAttrData.Offset = Convert.ToByte(reader.GetAttribute("offset"));
                                configAttrData.Bitvalue = Convert.ToByte(reader.GetAttribute("bitvalue"));
                                cfgAttr.UncheckAttrDataList.Add(configAttrData);
                            }
                        }
                    }//end else if (reader.NodeType == XmlNodeType.Element && reader.Name == "uncheck")
                }//end if (reader.NodeType == XmlNodeType.Element)
            }//end while (reader.Read())
        }

        /// <summary>
        /// 读取增加方式节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="addCfgDatas">增加的配置数据集</param>
        private void ReadAddChangeWayNode(XmlReader reader, List<ConfigDataBase> addCfgDatas)
        {
            // Collects configs to add or extend, in document order; AddCfgDataBase merges them
            // into the derived list afterwards.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "changeWay")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")//config节点
                {
                    ConfigDataBase cfgDatabase = new ConfigDataBase();
                    cfgDatabase.Id = reader.GetAttribute("id");
                    string describe = reader.GetAttribute("describe");
                    if (!String.IsNullOrEmpty(describe))
                    {
                        cfgDatabase.Describe = describe.Replace(@"\n", "\n");
                    }
                    // Reads attrs until this config's end tag; validBootArea is not read here, so
                    // an added config keeps the value ConfigDataBase starts with.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "config")
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "attr")
                        {
                            ConfigAttribute cfgAttr = new ConfigAttribute();
                            cfgAttr.Name = reader.GetAttribute("name");

                            ReadAttrNodeOfInheritSeries(reader, cfgAttr);
                            cfgDatabase.CfgAttrList.Add(cfgAttr);
                        }//end if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "attr"))
                    }//end while(reader.Read())

                    addCfgDatas.Add(cfgDatabase);
                }//end if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "config"))
            }//end while(reader.Read())
        }

        /// <summary>
        /// 读取删除方式节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="baseCfgDatas">配置数据集</param>
        /// <param name="changeInfoList">变化信息集合</param>
        private void ReadDelChangeWayNode(XmlReader reader, List<ConfigDataBase> baseCfgDatas, List<InheritChangeInfo> changeInfoList)
        {
            // Turns each config element into an InheritChangeInfo that names a base config by its
            // list index and holds one flag per base attr.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "changeWay")
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")//config节点
                {
                    bool bDelAll = false;
                    string configId = reader.GetAttribute("id");
                    //配置的删除全部属性，为1则删除config下面的所有属性
                    if (!String.IsNullOrEmpty(reader.GetAttribute("delAll")))
                    {
                        // Any value above 0 drops the whole config; "0" keeps it and lets attr
                        // children drop single attrs.
                        bDelAll = (Convert.ToByte(reader.GetAttribute("delAll")) > 0) ? true : false;
                    }

                    for (int indexCfgBase = 0; indexCfgBase < baseCfgDatas.Count; indexCfgBase++)
                    {
                        // Only the first base config with this Id gets a record; if no base config
                        // has the Id, nothing is recorded and its attr children are read past by
                        // the outer loop.
                        if (baseCfgDatas[indexCfgBase].Id == configId)//找到继承序列的配置数据集
                        {
                            int cfgDataBaseCnt = baseCfgDatas[indexCfgBase].CfgAttrList.Count;
                            // Sized to the base config's attr count, so flag i maps to
                            // CfgAttrList[i].
                            InheritChangeInfo changeInfo = new InheritChangeInfo(cfgDataBaseCnt);//配置文件属性个数
                            changeInfo.CfgIndex = indexCfgBase;//配置文件序列索引
                            changeInfo.IsDelAll = bDelAll;
                            //如果这个配置节点不需要删除所有属性的话，就会执行内部的while循环，是否需要删除某个属性，
                            //在此节点内部增加一个attr节点，表示这个属性需要被忽略，之后会执行删除命令，在配置序列中找不到这个属性，就会被忽略
                            if (!bDelAll)
                            {
                                string attrName = "";
                                //在delAll为0的时候，表示即使继承自这个configId，但是还需要忽略其中的某些属性
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "config")
                                    {
                                        break;
                                    }
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "attr")//attr节点
                                    {
                                        // The attr element's text is the name to drop; a name not
                                        // in the base config changes nothing.
                                        if (reader.Read())
                                        {
                                            attrName = reader.Value;
                                        }

                                        for (int cfgAttrIndex = 0; cfgAttrIndex < cfgDataBaseCnt; cfgAttrIndex++)
                                        {
                                            if (baseCfgDatas[indexCfgBase].CfgAttrList[cfgAttrIndex].Name == attrName)
                                            {
                                                changeInfo.AttrStateList[cfgAttrIndex] = 0;//0表示不需要，1表示需要
                                                // Stops at the first attr with this name, so a later
                                                // attr with the same name keeps its flag.
                                                break;
                                            }
                                        }
                                    }//end if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "attr"))
                                }//end while(reader.Read())
                            }//if (!bDelAll)
                            // With delAll set, the record carries only that flag; any attr
                            // children are read past by the outer loop.
                            changeInfoList.Add(changeInfo);
                            break;
                        }//end if (baseCfgDatas[cfgIndex].Id == configId)
                    }//end for (int cfgIndex = 0; cfgIndex < baseCfgDatas.Count; cfgIndex++)
                }//end if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == "config"))
            }//end while(reader.Read())
        }


        /// <summary>
        /// 读取InheritSeries节点
        /// </summary>
        /// <param name="reader">XML读取器</param>
        /// <param name="keyName">键名称</param>
        /// <param name="baseCfgDatas">配置数据集</param>
        private void ReadInheritSeriesNode(XmlReader reader, string keyName, List<ConfigDataBase> baseCfgDatas)
        {
            #region 处理继承方式（写入配置数据库集合）
            // cfgDatabases becomes the list stored under keyName once both kinds of change are
            // applied.
            List<ConfigDataBase> cfgDatabases = new List<ConfigDataBase>(); //配置数据库集合
            //changeWay修改方式节点
            List<ConfigDataBase> addCfgDatas = new List<ConfigDataBase>();  //增加的配置数据集
            List<InheritChangeInfo> changeInfoList = new List<InheritChangeInfo>();//变化信息集合

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "InheritSeries")
                {
                    break;
                }
                // Any number of changeWay elements may appear: del records build up in
                // changeInfoList and add configs in addCfgDatas, while other way values are
                // ignored.
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "changeWay")//changeWay节点
                {
                    //换序列的方式
                    string wayName = reader.GetAttribute("way");
                    //删除配置属性
                    if (wayName == "del")
                    {
                        ReadDelChangeWayNode(reader, baseCfgDatas, changeInfoList);
                    }
                    //增加配置属性
                    else if (wayName == "add")
                    {
                        ReadAddChangeWayNode(reader, addCfgDatas);
                    }
                }//end if (reader.NodeType == XmlNodeType.Element && reader.Name == "changeWay")
            }//end while(reader.Read())
            // Deletions run before additions, so an attr dropped by del and named again by add is
            // present in the result. Example: base A(x, y) and B, del drops y from A, add gives A
            // an attr z and a new config C: the result is A(x, z), B, C.
            DelCfgDataBase(baseCfgDatas, changeInfoList, cfgDatabases);
            AddCfgDataBase(addCfgDatas, cfgDatabases);
            // Add throws ArgumentException when keyName is already a key, for example when an
            // inherit series repeats a base series name.
            _configSet.Add(keyName, cfgDatabases);
            #endregion
        }

        /// <summary>
        /// 读取配置数据库集合
        /// </summary>
        /// <param name="baseSerieElem">序列节点</param>
        /// <param name="cfgDatas">配置数据集</param>
        private void ReadConfigDataBaseSet(XmlElement baseSerieElem, List<ConfigDataBase> cfgDatas)
        {
            // Builds configs from an element already loaded into a DOM, in the same layout as the
            // inherit format: config, attr, then check, uncheck or textbox holding value children.
            foreach (XmlElement configElem in baseSerieElem.ChildNodes)
            {
                ConfigDataBase cfgDatabase = new ConfigDataBase();
                cfgDatabase.Id = configElem.GetAttribute("id");
                string describe = configElem.GetAttribute("describe");
                if (!String.IsNullOrEmpty(describe))
                {
                    cfgDatabase.Describe = describe.Replace(@"\n", "\n");
                }

                foreach (XmlElement attrElem in configElem.ChildNodes)
                {
                    ConfigAttribute cfgAttr = new ConfigAttribute();
                    cfgAttr.Name = attrElem.GetAttribute("name");
                    foreach (XmlElement valuesElem in attrElem.ChildNodes)
                    {
                        if (valuesElem.Name == "check")
                        {
                            foreach (XmlElement valueElem in valuesElem.ChildNodes)
                            {
                                ConfigAttrData configAttrData = new ConfigAttrData();
                                configAttrData.Index = Convert.ToInt32(valueElem.GetAttribute("index"));
                                configAttrData.Offset = Convert.ToByte(valueElem.GetAttribute("offset"));
                                configAttrData.Bitvalue = Convert.ToByte(valueElem.GetAttribute("bitvalue"));
                                cfgAttr.CheckAttrDataList.Add(configAttrData);
                            }
                        }//end if(XmlNodeType.Element && reader.Name == "check")
                        else if (valuesElem.Name == "uncheck")
                        {
                            // uncheck marks a checkbox; in the textbox branch below, DispType
                            // becomes TextBox and only the first child supplies index and bytelen.
                            cfgAttr.DispType = ConfigAttrDispType.CheckBox;
                            foreach (XmlElement valueElem in valuesElem.ChildNodes)
                            {
                                ConfigAttrData configAttrData = new ConfigAttrData();
                                configAttrData.Index = Convert.ToInt32(valueElem.GetAttribute("index"));
                                configAttrData.Offset = Convert.ToByte(valueElem.GetAttribute("offset"));
                                configAttrData.Bitvalue = Convert.ToByte(valueElem.GetAttribute("bitvalue"));
                                cfgAttr.UncheckAttrDataList.Add(configAttrData);
                            }
                        }
                        else if (valuesElem.Name == "textbox")
                        {
                            cfgAttr.DispType = ConfigAttrDispType.TextBox;
                            foreach (XmlElement valueElem in valuesElem.ChildNodes)
                            {
                                cfgAttr.textBoxData.Index = Convert.ToInt32(valueElem.GetAttribute("index"));
                                cfgAttr.textBoxData.Bytelen = Convert.ToByte(valueElem.GetAttribute("bytelen"));
                                break;
                            }
                        }//end if(XmlNodeType.Element && reader.Name == "check")
                    }
                    cfgDatabase.CfgAttrList.Add(cfgAttr);
                }//end foreach (XmlElement atrrElem in configElem.ChildNodes)
                cfgDatas.Add(cfgDatabase);
            }//end foreach (XmlElement configElem in baseSerieElem.ChildNodes)
        }

        /// <summary>
        /// 删除配置数据库集合，并得到目标集合
        /// </summary>
        /// <param name="baseCfgDatas">基本配置数据集</param>
        /// <param name="changeInfoList">变化信息</param>
        /// <param name="cfgDatas">配置数据集</param>
        private void DelCfgDataBase(List<ConfigDataBase> baseCfgDatas, List<InheritChangeInfo> changeInfoList, List<ConfigDataBase> cfgDatas)
        {
            // The result follows base order. A config with no change record is cloned whole, and
            // one marked delAll is left out. Otherwise a new config with the same Id, Describe and
            // ValidBootArea gets clones of the attrs still marked 1, in base order.
            int indexCfgBase = 0;
            int indexCfgAttr = 0;
            int indexChgInfo = 0;

            for (indexCfgBase = 0; indexCfgBase < baseCfgDatas.Count; indexCfgBase++)
            {
                bool bFindChgInfo = false;
                // Linear search for the record whose CfgIndex is this base config; if several
                // match, the first is used.
                for (indexChgInfo = 0; indexChgInfo < changeInfoList.Count; indexChgInfo++)
                {
                    if (changeInfoList[indexChgInfo].CfgIndex == indexCfgBase)
                    {
                        bFindChgInfo = true;
                        break;
                    }
                }
                if (bFindChgInfo)
                {
                    if (!changeInfoList[indexChgInfo].IsDelAll)
                    {
                        ConfigDataBase cfgDatabase = new ConfigDataBase();
                        cfgDatabase.Id = baseCfgDatas[indexCfgBase].Id;
                        cfgDatabase.Describe = baseCfgDatas[indexCfgBase].Describe;
                        cfgDatabase.ValidBootArea = baseCfgDatas[indexCfgBase].ValidBootArea;
                        // Walks the flag list, which ReadDelChangeWayNode sized to this base
                        // config's attr count, so each flag lines up with one base attr.
                        for (indexCfgAttr = 0; indexCfgAttr < changeInfoList[indexChgInfo].AttrStateList.Count; indexCfgAttr++)
                        {
                            if (changeInfoList[indexChgInfo].AttrStateList[indexCfgAttr] == 1)
                            {
                                cfgDatabase.CfgAttrList.Add(Global.Clone(baseCfgDatas[indexCfgBase].CfgAttrList[indexCfgAttr]));
                            }
                        }
                        cfgDatas.Add(cfgDatabase);
                    }
                }
                else
                {
                    cfgDatas.Add(Global.Clone(baseCfgDatas[indexCfgBase]));//完全克隆基本配置数据库
                }
            }
        }

        /// <summary>
        /// 增加配置数据库集合，得到目标配置数据集
        /// </summary>
        /// <param name="addCfgDatas">增加的配置数据集</param>
        /// <param name="cfgDatas">目标配置数据集</param>
        private void AddCfgDataBase(List<ConfigDataBase> addCfgDatas, List<ConfigDataBase> cfgDatas)
        {
            // Each added config is matched by Id against the derived list: a match has its attrs
            // merged, and no match appends the added config to the end.
            foreach (ConfigDataBase cfgDataBaseTmp in addCfgDatas)
            {
                bool isFind = false;
                foreach (ConfigDataBase cfgDataBase in cfgDatas)
                {
                    // Only the first config with this Id is extended.
                    if (cfgDataBaseTmp.Id == cfgDataBase.Id)
                    {
                        foreach (ConfigAttribute cfgAttrTmp in cfgDataBaseTmp.CfgAttrList)
                        {
                            bool isFindAttr = false;
                            foreach (ConfigAttribute cfgAttr in cfgDataBase.CfgAttrList)
                            {
                                // An attr with the same name gets the added check and uncheck data
                                // appended after its own; its DispType and other fields stay as
                                // they were.
                                if (cfgAttrTmp.Name == cfgAttr.Name)
                                {
                                    if (cfgAttrTmp.CheckAttrDataList.Count > 0)
                                    {
                                        cfgAttr.CheckAttrDataList.AddRange(cfgAttrTmp.CheckAttrDataList);
                                    }
                                    if (cfgAttrTmp.UncheckAttrDataList.Count > 0)
                                    {
                                        cfgAttr.UncheckAttrDataList.AddRange(cfgAttrTmp.UncheckAttrDataList);
                                    }
                                    isFindAttr = true;
                                    break;
                                }
                            }
                            if (!isFindAttr)
                            {
                                // An attr name not yet in the config is appended to the end of its
                                // attr list.
                                cfgDataBase.CfgAttrList.Add(cfgAttrTmp);
                            }
                        }
                        isFind = true;
                        break;
                    }
                }
                if (!isFind)
                {
                    // The added object itself goes into the list, at the end after every
                    // base-derived config.
                    cfgDatas.Add(cfgDataBaseTmp);
                }
            }
        }

    }
}
