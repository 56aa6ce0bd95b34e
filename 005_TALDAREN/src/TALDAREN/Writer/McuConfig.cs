using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Base settings for one configuration word block; Size defaults to 4 and DefaultValue to 0xff.
    /// </summary>
    [Serializable]
    public class ConfigDataBaseInfo
    {
        /// <summary>
        ///0 disabled, 1 need reading and writing  
        /// </summary>
        public byte EnabledState;

        /// <summary>
        /// each of index points to 4 bits,so size=4;
        /// </summary>
        public int Size = 4;

        /// <summary>
        /// 默认配置值
        /// </summary>
        public int DefaultValue = 0xff;
    }

    [Serializable]
    public class ConfigDataBase
    {
        /// <summary>
        /// 配置组ID
        /// </summary>
        public string Id;

        /// <summary>
        /// 配置组描述信息
        /// </summary>
        public string Describe;

        /// <summary>
        /// 在boot area中是否可编辑
        /// </summary>
        public bool ValidBootArea;

        public ConfigAttrDispType DisplayType = ConfigAttrDispType.RadioButton;

        /// <summary>
        /// 配置属性存储列表
        /// </summary>
        public List<ConfigAttribute> CfgAttrList = new List<ConfigAttribute>();
    }

    /// <summary>
    /// One name, value and description row shown for a configuration read from ROM.
    /// </summary>
    public class CurrentConfigInfoFromRom
    {
        /// <summary>
        /// 名称
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public String Value { get; set; }

        public String Describe { get; set; }
    }

    /// <summary>
    /// Current state of one configuration group. -1 in the size and index fields means not set;
    /// Path defaults to the text "null".
    /// </summary>
    [Serializable]
    public class CurrentConfigData
    {
        /// <summary>
        /// 配置组ID
        /// </summary>
        public string CfgId;

        /// <summary>
        /// 配置组描述信息
        /// </summary>
        public string Describe;

        /// <summary>
        /// boot area中是否可编辑
        /// </summary>
        public bool ValidBootArea;

        /// <summary>
        /// Rom中“Config”起始地址
        /// </summary>
        public string Path = "null";

        /// <summary>
        /// 显示类型，Combobox,RadioButton,CheckBox,Edit
        /// </summary>
        public ConfigAttrDispType DisplayType = ConfigAttrDispType.RadioButton;

        /// <summary>
        /// 正常区域配置大小
        /// </summary>
        public int RomDifSize = -1;

        /// <summary>
        /// boot区域配置大小
        /// </summary>
        public int BootRomSize = -1;

        /// <summary>
        /// Combobox，RadioButton属性当前选择项序号
        /// </summary>
        public int SelRadioAttrIndex = -1;

        /// <summary>
        /// Combobox，RadioButton属性默认选择项序号
        /// </summary>
        public int DefRadioAttrIndex = -1;

        /// <summary>
        /// Combobox，RadioButton属性值列表
        /// </summary>
        public List<string> RadioAttrList = new List<string>();

        /// <summary>
        /// CheckBox属性值列表
        /// </summary>
        public List<CurrentCheckAttr> CheckAttrList = new List<CurrentCheckAttr>();

        /// <summary>
        /// EditBox属性值列表
        /// </summary>
        public CurrentTextBox TextBoxData = new CurrentTextBox();     
    }

    [Serializable]
    public class CurrentCheckAttr
    {
        /// <summary>
        /// CheckBox属性值
        /// </summary>
        public string Name;
        /// <summary>
        /// CheckBox属性当前是否已经勾选
        /// </summary>
        public bool Checked;
        /// <summary>
        /// CheckBox属性默认是否已经勾选
        /// </summary>
        public bool DefChecked;
    }

    /// <summary>
    /// EditBox属性值
    /// </summary>
    [Serializable]
    public class CurrentTextBox
    {
        /// <summary>
        /// 引用字节偏移
        /// </summary>
        public int CfgOffset = 0;
        /// <summary>
        /// 引用字节值
        /// </summary>
        public List<Byte> TextBoxDataList = new List<byte>();
    }

    /// <summary>
    /// 记录配置组相对繁殖配置组要更改的配置组ID，Comb或CheckBox属性状态变化，及EditBox控件内容
    /// </summary>
    [Serializable]
    public class InheritChangeInfo
    {
        /// <summary>
        /// With no size given, AttrStateList stays null; callers must use the sized constructor
        /// before touching it.
        /// </summary>
        public InheritChangeInfo()
        {
            IsDelAll = true;
            CfgIndex = -1;
        }

        /// <summary>
        /// Every attribute state starts at 1, one entry for each of attrSize.
        /// </summary>
        public InheritChangeInfo(int attrSize)
        {
            IsDelAll = true;
            CfgIndex = -1;
            AttrStateList = new List<int>(attrSize);

            for(int i = 0; i < attrSize; i++)
            {
                AttrStateList.Add(1);
            }
        }

        /// <summary>
        /// 是否删除所有配置组
        /// </summary>
        public bool IsDelAll;
        /// <summary>
        /// 繁殖配置组ID
        /// </summary>
        public int CfgIndex;
        /// <summary>
        /// Comb或CheckBox属性状态
        /// </summary>
        public List<int> AttrStateList;
    }

    /// <summary>
    /// All configuration groups for a chip, plus conflict groups; each inner list names two or more
    /// options that may not be chosen together.
    /// </summary>
    [Serializable]
    public class McuConfig
    {
        public List<ConfigDataBase> ConfigDataBaseList = new List<ConfigDataBase>();

        //所有冲突信息
        //包含N条冲突信息，每条冲突信息包含2项或多项特性名称
        public List<List<String>> ConflictInfo = new List<List<string>>();
    }
}
