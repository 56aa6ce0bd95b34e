/*
 * Serializable data holders for the configuration options of a chip. A ConfigAttribute carries a
 * name, two sizes, and two lists of ConfigAttrData plus a single text-box entry. Each
 * ConfigAttrData locates its data by source kind, configuration index, byte offset, bit value and
 * byte length. ConfigAttributeArray groups named lists of attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALDAREN.Writer
{
    [Serializable]
    public class ConfigAttribute
    {
        public String Name;
        public int RomDifSize;
        public int BootRomSize;
        /// <summary>
        /// Both lists and textBoxData are created with the object, so a new instance never holds
        /// null here.
        /// </summary>
        public List<ConfigAttrData> CheckAttrDataList = new List<ConfigAttrData>();
        public List<ConfigAttrData> UncheckAttrDataList = new List<ConfigAttrData>();
        public ConfigAttrData textBoxData = new ConfigAttrData();
    }

    [Serializable]
    public class ConfigAttrData
    {
        /// <summary>
        /// 数据源种类
        /// </summary>
        public ConfigDataSourceType source { get; set; }

        /// <summary>
        /// 配置小节ID
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 字节位置
        /// </summary>
        public byte Offset { get; set; }

        /// <summary>
        /// 位值
        /// </summary>
        public byte Bitvalue { get; set; }

        /// <summary>
        /// 字节长度
        /// </summary>
        public byte Bytelen { get; set; }
    }

    /// <summary>
    /// Len is stored separately from CfgAttrList, and nothing here keeps the two in step.
    /// </summary>
    [Serializable]
    public class ConfigAttributeArray
    {
        //配置属性数组名称
        public String Name { get; set; }
        //配置属性数组大小
        public int Len { get; set; }
        //配置属性列表
        public List<ConfigAttribute> CfgAttrList = new List<ConfigAttribute>();
    }
}
