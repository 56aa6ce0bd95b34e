/*
 * Describes one selectable configuration option and the bits that encode it. ConfigDataProcessor
 * reads these lists both to test whether the option is active and to set or clear its bits.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALDAREN.Writer
{
    [Serializable]
    public class ConfigAttribute
    {
        public string Name;
        public int RomDifSize;
        public int BootRomSize;
        /// <summary>
        /// An option is treated as a radio button unless another display type is given.
        /// </summary>
        public ConfigAttrDispType DispType = ConfigAttrDispType.RadioButton;
        public List<ConfigAttrData> CheckAttrDataList = new List<ConfigAttrData>();
        public List<ConfigAttrData> UncheckAttrDataList = new List<ConfigAttrData>();
        /// <summary>
        /// Used for TextBox options: Index is the first data entry and Bytelen the number of
        /// entries in the value.
        /// </summary>
        public ConfigAttrData textBoxData = new ConfigAttrData();
    }

    [Serializable]
    public class ConfigAttrData
    {
        public int Index { get; set; }
        public byte Offset { get; set; }
        /// <summary>
        /// Setters apply only 0 and 1 and skip any other value. When testing, any other value never
        /// matches.
        /// </summary>
        public byte Bitvalue { get; set; }
        public byte Bytelen { get; set; }
    }
}
