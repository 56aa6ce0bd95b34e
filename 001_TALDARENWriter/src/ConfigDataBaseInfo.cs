/*
 * Holds the size and fill value of a series' configuration data, and one named group of
 * configuration options.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALDAREN.Writer
{
    [Serializable]
    public class ConfigDataBaseInfo
    {
        /// <summary>
        /// Size counts data entries: bytes, or 16-bit words on FCCN. SetDefaultConfigDatas fills
        /// that many entries with DefaultValue.
        /// </summary>
        public int Size = 4;
        public int DefaultValue = 255;
    }

    [Serializable]
    public class ConfigDataBase
    {
        public string Id;
        public string Describe;
        public bool ValidBootArea;
        public List<ConfigAttribute> CfgAttrList = new List<ConfigAttribute>();
    }
}
