/*
 * Plain data holders for MCU configuration options. ConfigDataBase describes one option group and
 * its attributes as defined. CurrentConfigData, with its CurrentCheckAttr and CurrentTextBox
 * parts, holds the state decoded from the configuration words for display. InheritChangeInfo
 * carries one state per attribute. Most of these types are marked Serializable and use public
 * fields, so they can be serialized or copied field by field.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace belmeto
{
    public class DataPosition
    {
        public int Index { get; set; }
        public List<byte> Offsets = new List<byte>();
    }

    [System.Serializable]
    public class ConfigDataBaseInfo
    {
        public int Size = 4;
        public int DefaultValue = 255;
    }

    [System.Serializable]
    public class ConfigDataBase
    {
        public string Id;
        public string Describe;
        public bool ValidBootArea;
        public List<ConfigAttribute> CfgAttrList = new List<ConfigAttribute>();
    }

    //当前配置选项表，配置ROM区后动态生成
    [System.Serializable]
    public class CurrentConfigData
    {
        public string CfgId;
        public string Describe;
        public bool ValidBootArea;
        /// <summary>
        /// Path starts as the text "null", and -1 in the size and index fields means no option has
        /// matched yet; ConfigDataProcessor fills them in while decoding the configuration words.
        /// </summary>
        public string Path = "null";
        public int RomDifSize = -1;
        public int BootRomSize = -1;
        public int SelRadioAttrIndex = -1;
        public int DefRadioAttrIndex = -1;
        public List<string> RadioAttrList = new List<string>();
        public List<CurrentCheckAttr> CheckAttrList = new List<CurrentCheckAttr>();
        public CurrentTextBox TextBoxData = new CurrentTextBox();
    }

    [System.Serializable]
    public class CurrentCheckAttr
    {
        public string Name;
        public bool Checked;
        public bool DefChecked;
    }

    [System.Serializable]
    public class CurrentTextBox
    {
        //单个配置项，在CheckAttrList汇总
        public int CfgOffset;                                              //配置位置
        public int byteLen;
        /// <summary>
        /// One value per text-box byte, starting at CfgOffset; when shown as hex, the first entry
        /// is the least significant byte.
        /// </summary>
        public List<int> TextBoxDataList = new List<int>();
    }

    [System.Serializable]
    public class InheritChangeInfo
    {
        public bool IsDelAll;
        public int CfgIndex;
        public List<int> AttrStateList;
        /// <summary>
        /// This constructor leaves AttrStateList null; only the sized constructor creates it, with
        /// attrSize entries all set to 1.
        /// </summary>
        public InheritChangeInfo()
        {
            this.IsDelAll = true;
            this.CfgIndex = -1;
        }

        public InheritChangeInfo(int attrSize)
        {
            IsDelAll = true;
            CfgIndex = -1;
            AttrStateList = new List<int>(attrSize);
            for (int i = 0; i < attrSize; i++)
            {
                //0:选中状态;1:未选状态;2:禁止状态
                AttrStateList.Add(1);
            }
        }
    }
}
