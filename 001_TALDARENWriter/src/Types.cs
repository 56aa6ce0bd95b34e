using System;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace TALDAREN.Writer
{
    /// <summary>
    /// Company enumeration
    /// </summary>
    public enum Company
    {
        /// <summary>
        /// MCU
        /// </summary>
        MCU = 0,
        /// <summary>
        /// LORRIRIA
        /// </summary>
        LORRIRIA = 1,
    }

    /// <summary>
    /// 日志输出类型枚举
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 所有类型
        /// </summary>
        All = 0,
        /// <summary>
        /// 信息
        /// </summary>
        Information = 1,
        /// <summary>
        /// 调试
        /// </summary>
        Debug = 2,
        /// <summary>
        /// 成功
        /// </summary>
        Success = 3,
        /// <summary>
        /// 失败
        /// </summary>
        Failure=4,
        /// <summary>
        /// 警告
        /// </summary>
        Warning=5,
        /// <summary>
        /// 错误
        /// </summary>
        Error=6,
    }

    /// <summary>
    /// 数据类型
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// 芯片内程序数据
        /// </summary>
        Rom=0,
        /// <summary>
        /// 启动程序数据
        /// </summary>
        BootRom=1,
        /// <summary>
        /// 芯片内eeprom数据
        /// </summary>
        Eeprom=2,
        /// <summary>
        /// 配置数据
        /// </summary>
        Config=3   
    }

    /// <summary>
    /// 窗体类型
    /// </summary>
    public enum WindowType
    {
        /// <summary>
        /// C核窗体
        /// </summary>
        TALDARENCoreWindow = 0,
        /// <summary>
        /// MCU51窗体
        /// </summary>
        Mcu51Window = 1,
        /// <summary>
        /// ARM核窗体
        /// </summary>
        ARMCoreWindow = 2,
        /// <summary>
        /// 遥控器窗体
        /// </summary>
        RemoteControlWindow = 3,
        /// <summary>
        /// 远程升级
        /// </summary>
        UpgradeWindow = 4,
        /// <summary>
        /// 未知窗体
        /// </summary>
        UnknownWindow = 5,

    }

    /// <summary>
    /// 芯片内核系列
    /// </summary>
    public enum McuSeriesType
    {
        /// <summary>
        /// C核
        /// </summary>
        TALDARENCore = 0,
        /// <summary>
        /// MCU51系列
        /// </summary>
        MCU51 = 2,
        /// <summary>
        /// ARM核
        /// </summary>
        ARM = 3,
        EE77 = 4, EPS = 5, FCCN = 6, M05_TALDAREN51F5420ES0 = 7, M3A1206 = 8, PIC = 9, TALDAREN89 = 10, TYPE_HC88 = 11
    }

    /// <summary>
    /// 查询结果
    /// </summary>
    public struct QureyResult
    {
        /// <summary>
        /// 查询结果源Item索引
        /// </summary>
        public int nRow;
        /// <summary>
        /// 查询结果在列表中的索引项
        /// </summary>
        public int nColumn;
        /// <summary>
        /// 查询结果在listbox中的位置
        /// </summary>
        public int nIndex;
        /// <summary>
        /// 结果集地址
        /// </summary>
        public IntPtr pResult;
    }


    /// <summary>
    /// 消息处理委托
    /// </summary>
    /// <param name="obj">消息数据对象</param>
    public delegate void UpdateMessage(string obj);
    /// <summary>
    /// 源Id处理委托
    /// </summary>
    /// <param name="sourceId">源id</param>
    public delegate void UpdateID(uint sourceId);

    /// <summary>
    /// 配置属性显示类型枚举
    /// </summary>
    public enum ConfigAttrDispType
    {
        /// <summary>
        /// Zero, so a field of this type that is never set reads as CheckBox. The XML parser sets
        /// CheckBox when an attr has an uncheck child and TextBox when it has a textbox child.
        /// </summary>
        CheckBox        = 0,
        /// <summary>
        /// Never assigned by the XML parser. When set, the attr's check values are expanded against
        /// the config-level data positions rather than its own.
        /// </summary>
        RadioButton     = 1,
        /// <summary>
        /// Text box attrs carry an index and a byte length instead of check and uncheck bit lists.
        /// </summary>
        TextBox         = 2
    };

    public enum OnlineCommandType
    {
        ReadCommand     = 0,
        VerifyCommand   = 1,
    }


    /// <summary>
    /// 文件数据处理器接口
    /// </summary>
    public interface IFileDataProcessor
    {
        /// <summary>
        /// 读取数据内容
        /// </summary>
        void ReadDatas();

        /// <summary>
        /// Rom数据
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider RomByteProvider { get; }

        /// <summary>
        /// Eeprom数据
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider EepromByteProvider { get; }

        /// <summary>
        /// BootRom数据
        /// </summary>
        TALDAREN.Forms.DynamicByteProvider BootRomByteProvider { get; }

        /// <summary>
        /// 保存文件
        /// </summary>
        void SaveFile();
    }

}
