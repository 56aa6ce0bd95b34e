/*
 * Parses an XML configuration of MCU series into four lists and two size maps held by one lazily
 * created instance. ReadXml walks the document with a forward-only XmlReader and hands each
 * BaseSeries or InheritSeries inside a McuConfig element to nested Read*Node helpers. Each helper
 * consumes nodes until it reaches its own end tag. A base series yields one McuConfig, one
 * ConfigDataBaseInfo and an optional mask list. An inherit series builds a new McuConfig from the
 * configs that the same element's BaseSeries read, deleting entries first and then adding them.
 * After each series, CreateMcuNameInfo records the newest indices under every comma-separated
 * series name, and GetCurrentMcuConfigInfo and IsExistMcuCfgSeries later look series up through
 * those records.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace TALDAREN.Writer
{
    /// <summary>
    /// ReadXml only appends to the stored results and never clears them. A second call therefore
    /// adds entries after the first file's, and lookups that take the first match by series name
    /// keep returning the earlier data.
    /// </summary>
    public class XMLDataProcessor
    {
        #region 前面解析的数据存储在这里
        /// <summary>
        /// Holds one entry per series name, each with indices into McuConfigList, BaseInfoList and
        /// MaskDatasList. Those lists do not line up index for index: an InheritSeries adds a
        /// McuConfig but no base info, and empty masks are not stored.
        /// </summary>
        private List<McuConfigNameInfo> _nameInfoList = new List<McuConfigNameInfo>();
        public List<McuConfigNameInfo> NameInfoList
        {
            get { return _nameInfoList; }
        }

        /// <summary>
        /// Holds one McuConfig per BaseSeries and per InheritSeries, appended in document order as
        /// each node ends.
        /// </summary>
        private List<McuConfig> _mcuConfigList = new List<McuConfig>();
        public List<McuConfig> McuConfigList
        {
            get { return _mcuConfigList; }
        }

        /// <summary>
        /// Gets an entry only for a BaseSeries. An inherit series is indexed to the most recently
        /// read base entry.
        /// </summary>
        private List<ConfigDataBaseInfo> _baseInfoList = new List<ConfigDataBaseInfo>();
        public List<ConfigDataBaseInfo> BaseInfoList
        {
            get { return _baseInfoList; }
        }

        /// <summary>
        /// Only non-empty position lists are stored here, so a series with no mask at all gets
        /// McuMaskDatasId -1.
        /// </summary>
        private List<List<DataPosition>> _maskDatasList = new List<List<DataPosition>>();
        public List<List<DataPosition>> MaskDatasList
        {
            get { return _maskDatasList; }
        }

        /// <summary>
        /// 根系列名索引对应的基础系列信息中的Size，（目前此映射表用于解析bin文件时判断bin文件是否与未勾选项的INFO区大小一致）
        /// </summary>
        private Dictionary<string, int> _baseSeriesNameInfoSizeMap = new Dictionary<string, int>();
        public Dictionary<string, int> BaseSeriesNameInfoSizeMap
        {
            get { return _baseSeriesNameInfoSizeMap; }
        }

        /// <summary>
        /// 以系列+','为key，值为INFO区的长度，其中系列是继承系列，继承系列解析子项后会新增的系列项，
        /// 然后加入到此映射表中用于查询获取继承系列配置项的INFO区长度（目前此映射表用于解析bin文件时判断bin文件是否与未勾选项的INFO区大小一致）
        /// </summary>
        private Dictionary<string, int> _inheritMcuNameInfoSizeMap = new Dictionary<string, int>();
        public Dictionary<string, int> InheritMcuNameInfoSizeMap
        {
            get { return _inheritMcuNameInfoSizeMap; }
        }

        #endregion

        #region 实现单例模式
        private static XMLDataProcessor _instance;

        /// <summary>
        /// The instance is created on first access and reused afterwards. The private constructor
        /// leaves this property as the only way in, so every caller shares the same lists.
        /// </summary>
        public static XMLDataProcessor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new XMLDataProcessor();
                }
                return _instance;
            }
        }

        private XMLDataProcessor() { }
        #endregion
        #region 解析XML文件读取配置项数据
        /// <summary>
        /// The outer loop acts only on ConfigSet and McuConfig elements. Everything inside a
        /// McuConfig is consumed by the inner loop, which stops at the matching end tag. A missing
        /// file or malformed XML surfaces as an exception from the reader.
        /// </summary>
        public void ReadXml(string filePath)
        {
            using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath, Encoding.UTF8))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreComments = true;//忽略文档里面的注释  
                settings.IgnoreWhitespace = true;//忽略空格
                using (XmlReader reader = XmlReader.Create(sr, settings))
                {
                    // The series name is kept across McuConfig elements and reassigned by each
                    // BaseSeries.
                    string mcuCfgSeries = "";//MCU配置项的系列名称
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Only the version attribute is taken from ConfigSet; its child nodes
                            // are still visited by this loop.
                            if (reader.Name == "ConfigSet")
                            {
                                Global.ConfigVer = reader.GetAttribute("version");
                            }
                            else if (reader.Name == "McuConfig")
                            {
                                // These objects are fresh for each McuConfig element. The
                                // BaseSeries fills curMcuCfg, and an InheritSeries in the same
                                // element derives its configs from curMcuCfg's list.
                                McuConfig curMcuCfg = new McuConfig();
                                ConfigDataBaseInfo curBaseInfo = new ConfigDataBaseInfo();
                                List<DataPosition> maskDatas = new List<DataPosition>(); //存放bank掩码集,bank掩码集通常都不同
                                List<DataPosition> inheritMaskDatas = new List<DataPosition>();
                                // An InheritSeries met before the BaseSeries in the same element
                                // sees an empty base config list, so the order of the two nodes
                                // matters.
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
                                            mcuCfgSeries = reader.GetAttribute("name");
                                            // size and enabledState are decimal, while
                                            // defaultValue is parsed as hex, so "FF" gives 255. A
                                            // missing attribute gives 0 through Convert.
                                            curBaseInfo.Size = Convert.ToInt32(reader.GetAttribute("size"));
                                            curBaseInfo.DefaultValue = Convert.ToInt32(reader.GetAttribute("defaultValue"), 16);
                                            curBaseInfo.EnabledState = Convert.ToByte(reader.GetAttribute("enabledState"));
                                            // The base info is added before the children are read,
                                            // so BaseInfoList.Count-1 in CreateMcuNameInfo points
                                            // at it.
                                            this._baseInfoList.Add(curBaseInfo);

                                            string infoSizeStr = reader.GetAttribute("infoSize");
                                            // The first series that declares infoSize for a name
                                            // keeps its value; later repeats of that name are
                                            // ignored.
                                            if (!string.IsNullOrEmpty(infoSizeStr)
                                                && !this._baseSeriesNameInfoSizeMap.ContainsKey(mcuCfgSeries))
                                            {
                                                this._baseSeriesNameInfoSizeMap.Add(mcuCfgSeries, Convert.ToInt32(infoSizeStr));
                                            }

                                            // The helper appends curMcuCfg to McuConfigList when
                                            // </BaseSeries> is reached, which CreateMcuNameInfo
                                            // relies on for its index.
                                            ReadBaseSeriesNode(reader, curMcuCfg, maskDatas);
                                            if (maskDatas.Count > 0)
                                            {
                                                this._maskDatasList.Add(maskDatas);
                                            }
                                            // Passing 0 as the inherit count makes the mask index
                                            // depend only on whether this base series had a mask.
                                            CreateMcuNameInfo(mcuCfgSeries, maskDatas.Count, 0);
                                        }
                                        else if (reader.Name == "InheritSeries")
                                        {
                                            string baseMcuCfgSeries = reader.GetAttribute("name");//读取InheritSeries节点的key（是基础配置表中的系列）
                                            // The comma is appended only when infoSize is present,
                                            // so "A,B" becomes the key "A,B,". It does not affect
                                            // name entries, because CreateMcuNameInfo drops empty
                                            // parts. Dictionary.Add throws ArgumentException when
                                            // the same key arrives twice.
                                            if (!string.IsNullOrEmpty(reader.GetAttribute("infoSize")))
                                            {
                                                if (!baseMcuCfgSeries.EndsWith(","))
                                                {
                                                    baseMcuCfgSeries += ",";//在继承节点下，encfg文件mask名称是以逗号结束的（见配置文档），为了查询方便，在存储相应继承信息后也加上逗号
                                                }
                                                this._inheritMcuNameInfoSizeMap.Add(baseMcuCfgSeries, Convert.ToInt32(reader.GetAttribute("infoSize")));
                                            }

                                            // The mask list is reset for each InheritSeries, so a
                                            // second inherit node in the same element does not
                                            // pick up the previous node's positions.
                                            inheritMaskDatas = new List<DataPosition>();
                                            // The new McuConfig is appended inside this call,
                                            // built from the configs the base series stored in
                                            // curMcuCfg.
                                            ReadInheritSeriesNode(reader, curMcuCfg.ConfigDataBaseList, inheritMaskDatas);
                                            if (inheritMaskDatas.Count > 0)
                                            {
                                                this._maskDatasList.Add(inheritMaskDatas);
                                            }

                                            // maskDatas.Count still reflects the base series. An
                                            // inherit series without its own mask therefore points
                                            // at the most recently stored mask list.
                                            CreateMcuNameInfo(baseMcuCfgSeries, maskDatas.Count, inheritMaskDatas.Count);
                                        }
                                    }
                                }
                            }
                        }

                    }//while (reader.Read()) 
                }//using (XmlReader reader = XmlReader.Create(sr, settings))  
            }//using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath ,Encoding .UTF8))
        }

        /// <summary>
        /// Takes the first name entry whose series equals mcuCfgSeries exactly (ordinal,
        /// case-sensitive). Each out value stays null when nothing matches or its index is out of
        /// range. The two indices are checked separately, so a found config can come back with a
        /// null base info.
        /// </summary>
        public void GetCurrentMcuConfigInfo(string mcuCfgSeries, out McuConfig curMcuConfig, out ConfigDataBaseInfo curBaseInfo, List<DataPosition> curMaskDatas)
        {
            curMcuConfig = null;
            curBaseInfo = null;

            foreach (McuConfigNameInfo info in this._nameInfoList)
            {
                if (info.McuCfgSeries.Equals(mcuCfgSeries))
                {
                    if (info.McuCfgId < this.McuConfigList.Count())
                    {
                        curMcuConfig = this.McuConfigList[info.McuCfgId];
                    }
                    if (info.McuBaseInfoId >= this.BaseInfoList.Count())
                    {
                        break;
                    }
                    curBaseInfo = this.BaseInfoList[info.McuBaseInfoId];
                    break;
                }
            }
        }

        /// <summary>
        /// A linear search with the same exact match. Because entries are stored per split name,
        /// "A" matches a series declared as "A,B".
        /// </summary>
        public bool IsExistMcuCfgSeries(string mcuCfgSeries)
        {
            foreach (McuConfigNameInfo info in this.NameInfoList)
            {
                if (info.McuCfgSeries.Equals(mcuCfgSeries))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region 读取XML文件数据相关方法

        /// <summary>
        /// Appends one DataPosition per position element. The loop stops only at an end tag named
        /// data, whatever element the caller was positioned on.
        /// </summary>
        private void ReadDataNode(XmlReader reader, List<DataPosition> dataPositions)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "data")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "position")
                    {
                        DataPosition dataPos = new DataPosition();
                        // source defaults to Config. TryParse ignores case, and a missing or
                        // unknown value keeps the default.
                        dataPos.source = ConfigDataSourceType.Config;
                        ConfigDataSourceType tmpSource;
                        if (Enum.TryParse<ConfigDataSourceType>(reader.GetAttribute("source"), true, out tmpSource))
                        {
                            dataPos.source = tmpSource;
                        }
                        // A missing index gives 0 through Convert.
                        dataPos.Index = Convert.ToInt32(reader.GetAttribute("index"));
                        string offStr = null;
                        offStr = reader.GetAttribute("offset");
                        if (!string.IsNullOrEmpty(offStr))
                        {
                            // A single offset attribute yields a one-element offset list.
                            dataPos.Offsets.Add(Convert.ToByte(offStr));
                        }
                        else
                        {
                            // Without offset, offsetRange must be present; it is split on '-' with
                            // empty parts removed.
                            offStr = reader.GetAttribute("offsetRange");
                            string[] offArr = offStr.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                            if (offArr.Length == 2)
                            {
                                short begOffset = Convert.ToInt16(offArr[0]);
                                short endOffset = Convert.ToByte(offArr[1]);
                                // The range runs from the first number down to the second,
                                // inclusive: "7-0" gives 7,6,5,4,3,2,1,0 in that order. A range
                                // written low first, such as "0-7", adds no offsets.
                                for (short off = begOffset; off >= endOffset; off--)
                                {
                                    dataPos.Offsets.Add((byte)off);
                                }
                            }
                            else
                            {
                                // On a malformed range the message is shown, and the position is
                                // still added with no offsets.
                                Global.ShowMessage(
                                    string.Format("config.xml{1}local name of current node: {0}",
                                    reader.LocalName, WriterStrings.FileFormatError));
                            }
                        }
                        dataPositions.Add(dataPos);
                    }
                }
            }
        }


        /// <summary>
        /// Pairs values[i] with dataPositions[i], and each character with the offset at the same
        /// place. For example, position index 3 with offsets 7,6 and value "10" yields (3,7,1) and
        /// (3,6,0). A length mismatch skips that position, a count mismatch skips all of them, and
        /// a single format message is shown afterwards.
        /// </summary>
        private void AddConfigAttrDatas(List<string> values, List<DataPosition> dataPositions, ConfigAttribute cfgAttr, bool isCheckNode)
        {
            int i = 0;
            int j = 0;
            bool isXmlErr = false;
            // No strings of this kind means nothing is added and no error is reported.
            if (values.Count == 0)
            {
                return;
            }

            if (dataPositions.Count == values.Count)
            {
                for (i = 0; i < dataPositions.Count; i++)
                {
                    if (dataPositions[i].Offsets.Count == values[i].Length)
                    {
                        for (j = 0; j < dataPositions[i].Offsets.Count; j++)
                        {
                            ConfigAttrData data = new ConfigAttrData();
                            data.source = dataPositions[i].source;
                            data.Index = dataPositions[i].Index;
                            data.Offset = dataPositions[i].Offsets[j];
                            // Each character becomes its digit value, so '0' and '1' give 0 and 1.
                            data.Bitvalue = Convert.ToByte(values[i][j] - '0');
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
                        isXmlErr = true;
                    }
                }
            }
            else
            {
                isXmlErr = true;
            }

            if (isXmlErr)
            {
                Global.ShowMessage(
                    string.Format("config.xml{1}attr name: {0}",
                    cfgAttr.Name, WriterStrings.FileFormatError));
            }
        }


        /// <summary>
        /// The display type is the kind of the last check, uncheck or textbox element met, so an
        /// uncheck after a check makes the attr a CheckBox. Bit data is built only after
        /// &lt;/attr&gt;, because the positions and texts may appear in any order inside it.
        /// </summary>
        private ConfigAttrDispType ReadAttrNode(XmlReader reader, ConfigAttribute cfgAttr, List<DataPosition> dataPositions)
        {
            // Positions from data nodes inside this attr; only the CheckBox branch uses them.
            List<DataPosition> checkDataPostions = new List<DataPosition>(); //详细数据
            List<string> checkValues = new List<string>();
            List<string> uncheckValues = new List<string>();
            ConfigAttrDispType dispType = ConfigAttrDispType.UnknownDispType;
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
                        //读取checkATTR的data节点及其position信息
                        ReadDataNode(reader, checkDataPostions);
                    }
                    else if (reader.Name == "check")
                    {
                        dispType = ConfigAttrDispType.RadioButton;
                        // Moves onto the element's text node. Each check element contributes one
                        // bit string.
                        if (reader.Read())
                        {
                            checkValues.Add(reader.Value);//0,1 0,1...
                        }
                    }
                    else if (reader.Name == "uncheck")
                    {
                        dispType = ConfigAttrDispType.CheckBox;
                        if (reader.Read())
                        {
                            uncheckValues.Add(reader.Value);//1,0 1,0...
                        }
                    }
                    else if (reader.Name == "textbox")
                    {
                        dispType = ConfigAttrDispType.TextBox;
                        // TextBox attrs carry an index and a byte length instead of bit data.
                        cfgAttr.textBoxData.Index = Convert.ToInt32(reader.GetAttribute("index"));
                        cfgAttr.textBoxData.Bytelen = Convert.ToByte(reader.GetAttribute("bytelen"));
                    }
                }
            }

            // A CheckBox maps both its check and uncheck strings onto the attr's own positions,
            // first string to first position and so on.
            if (dispType == ConfigAttrDispType.CheckBox)
            {
                AddConfigAttrDatas(checkValues, checkDataPostions, cfgAttr, true);
                AddConfigAttrDatas(uncheckValues, checkDataPostions, cfgAttr, false);
            }
            else if (dispType == ConfigAttrDispType.RadioButton)
            {
                // A RadioButton uses the positions the enclosing config had read so far, so the
                // config's data node must precede this attr. Attr-level positions and uncheck
                // strings are not used here.
                AddConfigAttrDatas(checkValues, dataPositions, cfgAttr, true);//check下是节点bit的值0,1 0,1 0,1 ...中的一个
            }

            // Returns UnknownDispType when none of the three elements appeared.
            return dispType;
        }

        /// <summary>
        /// Reads the config element's attributes first, then its data and attr children up to
        /// &lt;/config&gt;, in document order.
        /// </summary>
        private void ReadConfigNode(XmlReader reader, ConfigDataBase cfgDataBase)
        {
            cfgDataBase.Id = reader.GetAttribute("id");
            string describe = reader.GetAttribute("describe");
            string validBootStr;//是否占有引导区

            if (!string.IsNullOrEmpty(describe))
            {
                // The key is cut out on the assumption that the placeholder is the whole
                // attribute. "${res:Title}" has length 12 and index 0, giving Substring(6, 5) =
                // "Title", whose resource string replaces describe.
                if (Regex.IsMatch(describe, @"\${res:\w*}"))
                {
                    int index = describe.IndexOf("${res:");
                    describe = ResourceService.GetString(describe.Substring(index + 6, describe.Length - 6 - 1));
                }
                cfgDataBase.Describe = describe.Replace("\\n", "\n"); //在文档中换行符不好解析，就用\n来代替,换行符替换为\n
            }

            validBootStr = reader.GetAttribute("validBootArea");
            if (!string.IsNullOrEmpty(validBootStr))
            {
                // Only "1" gives true. Any other non-empty value gives false, and an absent
                // attribute leaves the default.
                cfgDataBase.ValidBootArea = validBootStr == "1" ? true : false;
            }

            ConfigAttrDispType dispType = ConfigAttrDispType.UnknownDispType;


            // Config-level positions, filled by data nodes and read by RadioButton attrs that
            // follow them.
            List<DataPosition> dataPositions = new List<DataPosition>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "config")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "data")
                {
                    //中间节点data信息通知
                    ReadDataNode(reader, dataPositions);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "attr")
                {
                    ////xml节点:配置项属性信息
                    ConfigAttribute cfgAttribute = new ConfigAttribute();
                    cfgAttribute.Name = reader.GetAttribute("name");
                    //----增加属性---当配置界面(屏蔽或不屏蔽)配置项引起(*.bin中的配置项偏移量变化、RoM*.hex)的内存变化量
                    string rdSize = reader.GetAttribute("romDifSize");
                    // Both sizes are optional and keep their defaults when absent.
                    if (!string.IsNullOrEmpty(rdSize))
                    {
                        cfgAttribute.RomDifSize = Convert.ToInt32(rdSize);
                    }
                    ///------增加属性------当配置项取消勾选销毁bankid实际占有的内存量（即加载*.bin的内存量）
                    rdSize = reader.GetAttribute("bootRomSize");
                    if (!string.IsNullOrEmpty(rdSize))
                    {
                        cfgAttribute.BootRomSize = Convert.ToInt32(rdSize);
                    }
                    // The attributes above must be read first, because the reader sits on the attr
                    // start tag only until this call moves it.
                    dispType = ReadAttrNode(reader, cfgAttribute, dataPositions);
                    // The config's display type follows the last attr of a known kind; an attr of
                    // unknown kind never resets it.
                    if (dispType != ConfigAttrDispType.UnknownDispType)
                    {
                        cfgDataBase.DisplayType = dispType;
                    }
                    cfgDataBase.CfgAttrList.Add(cfgAttribute);
                }
            }
        }

        /// <summary>
        /// Collects configs, conflict groups and mask positions until &lt;/BaseSeries&gt;; other
        /// elements are skipped.
        /// </summary>
        private void ReadBaseSeriesNode(XmlReader reader, McuConfig mcuCfg, List<DataPosition> maskDatas)
        {

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "BaseSeries")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")
                {
                    //存入每个节点
                    ConfigDataBase cfgDataBase = new ConfigDataBase();
                    ReadConfigNode(reader, cfgDataBase);
                    mcuCfg.ConfigDataBaseList.Add(cfgDataBase);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "conflicts")
                {
                    ReadConflictsNode(reader, mcuCfg.ConflictInfo);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "mask")
                {
                    ReadMaskNode(reader, maskDatas);
                }
            }

            // The config is appended only after the node ends, so the index the caller computes
            // next is this config's.
            this._mcuConfigList.Add(mcuCfg); //遇到一个系列就存储进去一个
        }

        /// <summary>
        /// Mask positions share the position format and reading rules of data nodes.
        /// </summary>
        private void ReadMaskNode(XmlReader reader, List<DataPosition> maskDatas)
        {
            ReadDataNode(reader, maskDatas);
        }

        /// <summary>
        /// Each conflict element becomes one list of attrpath strings, added in document order.
        /// </summary>
        private void ReadConflictsNode(XmlReader reader, List<List<string>> conflicts)
        {

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "conflicts")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "conflict")
                {
                    List<string> conflict = new List<string>();
                    ReadConflictNode(reader, conflict);
                    conflicts.Add(conflict);
                }
            }

        }

        /// <summary>
        /// A missing path attribute adds null, as GetAttribute returns null for an absent
        /// attribute.
        /// </summary>
        private void ReadConflictNode(XmlReader reader, List<string> conflict)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "conflict")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "attrpath")
                {
                    conflict.Add(reader.GetAttribute("path"));
                }
            }
        }

        /// <summary>
        /// Configs under an add-way changeWay are parsed in full like base configs; AddCfgDataBase
        /// merges them later.
        /// </summary>
        private void ReadAddChangeWayNode(XmlReader reader, List<ConfigDataBase> addCfgDatas) //在一对changeWay内读取
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "changeWay")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")
                {
                    ConfigDataBase newCfgData = new ConfigDataBase();
                    ReadConfigNode(reader, newCfgData);
                    addCfgDatas.Add(newCfgData);
                }
            }
        }

        /// <summary>
        /// For each config under a del-way changeWay, records the first base config with the same
        /// id and which of its attrs are marked Deleted. A config whose id matches no base config
        /// records nothing.
        /// </summary>
        private void ReadDelChangeWayNode(XmlReader reader, List<ConfigDataBase> baseCfgDatas, List<InheritChangeInfo> changeInfoList) //在一对changeWay内读取
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "changeWay")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "config")
                {
                    bool isDelAll = false;
                    string id = reader.GetAttribute("id");//配置项中属性在ID
                    if (!string.IsNullOrEmpty(reader.GetAttribute("delAll")))
                    {
                        // delAll is numeric, and any value above 0 removes the whole block.
                        isDelAll = Convert.ToByte(reader.GetAttribute("delAll")) > 0 ? true : false;
                    }

                    for (int i = 0; i < baseCfgDatas.Count; i++)
                    {
                        if (baseCfgDatas[i].Id == id)
                        {
                            int attrCnt = baseCfgDatas[i].CfgAttrList.Count; //基础配置表中该ID中属性集合个数
                            // The state list is sized to the base config's attrs, so its slots
                            // align by index with CfgAttrList.
                            InheritChangeInfo changeInfo = new InheritChangeInfo(attrCnt);//根据基础配置表中的属性计数初始化集合中的元素
                            changeInfo.CfgIndex = i;
                            changeInfo.IsDelAll = isDelAll;
                            if (!isDelAll)
                            {
                                string attrName = "";
                                // Consumes the config's children up to </config>. When delAll is
                                // set they are left to the outer loop, which ignores non-config
                                // elements.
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
                                            // An attr name matching no base attr changes nothing,
                                            // and only the first attr with that name is marked.
                                            attrName = reader.Value;//由于文档结构的原因，这里读出的是下一个节点的值
                                        }
                                        //遍历(对比)基础配置表的属性--->删除项打上标记
                                        for (int col = 0; col < attrCnt; col++)
                                        {
                                            if (baseCfgDatas[i].CfgAttrList[col].Name == attrName)
                                            {
                                                changeInfo.AttrStateList[col] = (byte)InheritChangeInfo.CfgAttrChangeState.Deleted;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // One entry is recorded per matched config. If two del configs name
                            // the same id, DelCfgDataBase uses only the first entry.
                            changeInfoList.Add(changeInfo);
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Collects deletions and additions from every changeWay first and applies them only after
        /// &lt;/InheritSeries&gt;. Additions therefore always see the post-deletion list, whatever
        /// the document order. Conflicts and masks for the new config come only from this node.
        /// </summary>
        private void ReadInheritSeriesNode(XmlReader reader, List<ConfigDataBase> baseCfgDatas, List<DataPosition> inheritMaskDatas) //读取继承节点
        {
            McuConfig mcuCfg = new McuConfig();
            List<ConfigDataBase> addCfgDatas = new List<ConfigDataBase>();//最后集体添加在XML文档中的changeway/add/config内的属性...
            List<InheritChangeInfo> changeInfoList = new List<InheritChangeInfo>();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "InheritSeries")
                {
                    break;
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "changeWay")//一对changeway
                {
                    string way = reader.GetAttribute("way");//changeway对的两种操作:del操作和add操作***
                    // A way other than del or add is skipped; its config children are then ignored
                    // by this loop.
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
                    ReadConflictsNode(reader, mcuCfg.ConflictInfo);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "mask")
                {
                    ReadMaskNode(reader, inheritMaskDatas);
                }
            }
            // Deletion must run before addition, so a block removed with delAll and then added
            // again appears as the added version at the end.
            DelCfgDataBase(baseCfgDatas, changeInfoList, mcuCfg.ConfigDataBaseList);
            AddCfgDataBase(addCfgDatas, mcuCfg.ConfigDataBaseList);
            // Appended last, so the Count-1 index in CreateMcuNameInfo refers to this config.
            this._mcuConfigList.Add(mcuCfg);

        }

        /// <summary>
        /// Walks the base configs in order and writes to cfgDatas one of three things: a
        /// Global.Clone of the block when it has no change entry, nothing when IsDelAll is set, or
        /// a rebuilt block of cloned surviving attrs. For example, base [A,B,C] with B fully
        /// deleted and one attr of C deleted gives [A, C'].
        /// </summary>
        private void DelCfgDataBase(List<ConfigDataBase> baseCfgDatas, List<InheritChangeInfo> changeInfoList, List<ConfigDataBase> cfgDatas)
        {
            int i = 0;
            int col = 0;
            int changeInfoIndex = 0;
            for (i = 0; i < baseCfgDatas.Count; i++)
            {
                bool isInherited = false;
                changeInfoIndex = 0;
                // The first change entry with this index wins.
                for (changeInfoIndex = 0; changeInfoIndex < changeInfoList.Count; changeInfoIndex++)
                {
                    if (changeInfoList[changeInfoIndex].CfgIndex == i) //改变的配置项块和基础项的块一致
                    {
                        isInherited = true;
                        break;
                    }
                }
                if (isInherited)
                {
                    if (!changeInfoList[changeInfoIndex].IsDelAll)//不删除整个块
                    {
                        // Id, Describe, ValidBootArea and DisplayType carry over to a rebuilt
                        // block.
                        ConfigDataBase cfgDataBase = new ConfigDataBase();
                        cfgDataBase.Id = baseCfgDatas[i].Id;
                        cfgDataBase.Describe = baseCfgDatas[i].Describe;
                        cfgDataBase.ValidBootArea = baseCfgDatas[i].ValidBootArea;
                        cfgDataBase.DisplayType = baseCfgDatas[i].DisplayType;
                        // ReadDelChangeWayNode marks removed attrs Deleted, so they fail this test
                        // and are dropped.
                        for (col = 0; col < changeInfoList[changeInfoIndex].AttrStateList.Count; col++)
                        {
                            if (changeInfoList[changeInfoIndex].AttrStateList[col]
                                == (byte)InheritChangeInfo.CfgAttrChangeState.DeleteSelected)//该属性未被删
                            {

                                cfgDataBase.CfgAttrList.Add(
                                    //由基础配置表转换
                                        Global.Clone<ConfigAttribute>(
                                        baseCfgDatas[i].CfgAttrList[col]
                                        ));

                            }
                        }
                        cfgDatas.Add(cfgDataBase);
                    }
                }
                else
                {//不删除标识
                    cfgDatas.Add(
                                    //由基础配置表转换
                                    Global.Clone<ConfigDataBase>(
                                    baseCfgDatas[i])
                                    );

                }
            }

        }

        /// <summary>
        /// Merges each added config into the first existing config with the same Id, or appends it
        /// when none matches. A same-named attr gets the added check and uncheck data after its
        /// own, so [x] plus [y] becomes [x, y]. Only those two lists are carried over; an attr with
        /// a new name is appended whole.
        /// </summary>
        private void AddCfgDataBase(List<ConfigDataBase> addCfgDatas, List<ConfigDataBase> cfgDatas) //最后集体添加在XML文档中的changeway/add/config内的属性...
        {
            foreach (var addCfgData in addCfgDatas)
            {
                bool isHadSame = false;
                foreach (var cfgData in cfgDatas)
                {
                    if (addCfgData.Id == cfgData.Id)
                    {
                        foreach (var addAttr in addCfgData.CfgAttrList)
                        {
                            bool isNeedAdd = false;
                            foreach (var attr in cfgData.CfgAttrList)
                            {
                                if (addAttr.Name == attr.Name)
                                {//两者ID相同且名称相同，则进入
                                    if (addAttr.CheckAttrDataList.Count > 0)
                                    {
                                        attr.CheckAttrDataList.AddRange(addAttr.CheckAttrDataList);
                                    }
                                    if (addAttr.UncheckAttrDataList.Count > 0)
                                    {
                                        attr.UncheckAttrDataList.AddRange(addAttr.UncheckAttrDataList);
                                    }
                                    // True means the attr was merged, so it is not appended a
                                    // second time.
                                    isNeedAdd = true;
                                    break;
                                }
                            }
                            if (!isNeedAdd)
                            {
                                cfgData.CfgAttrList.Add(addAttr);
                            }
                        }
                        isHadSame = true;
                        break;
                    }
                }
                if (!isHadSame)
                {
                    cfgDatas.Add(addCfgData);
                }
            }
        }

        /// <summary>
        /// Must run right after a series is appended, because it takes the last index of each list
        /// instead of searching. Each non-empty comma part of the name gets its own entry with the
        /// same three indices: "A,B," gives entries A and B.
        /// </summary>
        private void CreateMcuNameInfo(string mcuCfgSeries, int baseMaskDatasCount, int inheritMaskDatasCount)
        {
            //合并后对应的基础配置表
            int cfgId = this.McuConfigList.Count() - 1; //合并后添加到List<McuConfig>下的项数

            //合并后对应的配置项详细数据
            int baseInfoId = this.BaseInfoList.Count() - 1;

            //合并后对应的掩码集
            int maskDatasId = -1;
            // The test amounts to either count being above 0; when both are 0 the series keeps -1.
            // Otherwise it points at the newest stored mask list, which for an inherit series
            // without its own mask is the base list if no other list was stored since.
            if (inheritMaskDatasCount > 0 || //下面判断结合encfg文件可知：
                (inheritMaskDatasCount == 0 && baseMaskDatasCount > 0))
            {
                //此时表示继承后的mask存在
                maskDatasId = this.MaskDatasList.Count - 1;
            }

            //分割配置系列名称
            string[] configSeriesNames = mcuCfgSeries.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string configMcuSeries in configSeriesNames)
            {
                McuConfigNameInfo nameInfo = new McuConfigNameInfo()
                {
                    McuCfgSeries = configMcuSeries,
                    McuCfgId = cfgId,
                    McuBaseInfoId = baseInfoId,
                    McuMaskDatasId = maskDatasId
                };
                this.NameInfoList.Add(nameInfo); //添加到映射表中
            }
        }



        #endregion
    }
}
