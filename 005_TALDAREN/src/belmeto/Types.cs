using System.Collections.Generic;
using TALDAREN.Forms;

namespace belmeto
{
    /// <summary>
    /// 芯片内核类型（值与 TALDAREN.Writer 一致，另有 16 位配置字的 MCU16BIT）
    /// </summary>
    public enum McuSeriesType
    {
        TALDARENCore = 0,
        MCU16BIT = 1,
        MCU51 = 2,
        ARM = 3
    }

    /// <summary>
    /// C8051F 的配置值按 16 位字（4 位十六进制）显示，即 16 位配置字的类型
    /// </summary>
    public static class McuTypes
    {
        public const McuSeriesType C8051F = McuSeriesType.MCU16BIT;
    }

    public interface IFileDataProcessor
    {
        DynamicByteProvider RomByteProvider { get; }
        DynamicByteProvider BootRomByteProvider { get; }
        DynamicByteProvider EepromByteProvider { get; }
        bool ReadDatas();
        void SaveFile();
    }

    public enum E_ERROR_TYPE
    {
        NO_ERROR, ERROR_BLANK, ERROR_DISCONNECT, ERROR_DOWNLOAD_CONFIG, ERROR_DOWNLOAD_EE, ERROR_DOWNLOAD_INFO, ERROR_DOWNLOAD_ROM,
        ERROR_DOWNLOAD_VERIFY, ERROR_MCU_TYPE, ERROR_NO_MCU, ERROR_PROTOCOL, ERROR_READ_CONFIG, ERROR_READ_DATA, ERROR_READ_EEDATA,
        ERROR_SEND_CONFIG, ERROR_SEND_DATA, ERROR_SEND_EEDATA, ERROR_VERIFY
    }

    public enum E_STOP_DEVICE_MODE
    {
        ALL_OK_MODE, ALL_FAIL_MODE
    }

    /// <summary>
    /// .cfg 文件中每段数据的标记字节
    /// </summary>
    public enum FileDataType : byte
    {
        UnknownDataType, McuName, RomData, BootRomData, ConfigData, EEPRomData, RollingCode, PowerDataType, IsIncludeErase,
        IsIncludeDataRegion, WriterMethod, EndMethod, IsWriterOkSound, IsWriterFailSound
    }

    /// <summary>
    /// 配置表格的列
    /// </summary>
    public enum CfgDispMemberIndex
    {
        CfgIdColumn = 0, ValueColumn = 1, DescribeColumn = 2
    }

    /// <summary>
    /// 校验不一致的数据：8 位数据以字节下标为键，16 位数据以字下标为键（同一字只记第一次），字为低字节在前
    /// </summary>
    public class InvalidDatas
    {
        private readonly McuSeriesType _mcuSeriesType;
        public DataType InvalidDataType;
        public Dictionary<int, InvalidDataBase> InvalidDataPairs = new Dictionary<int, InvalidDataBase>();

        public InvalidDatas(McuSeriesType mcuSeriesType, DataType dataType)
        {
            _mcuSeriesType = mcuSeriesType;
            InvalidDataType = dataType;
        }

        public void AddInvalidData(List<byte> datas, int index, byte[] mcuDatas, int mcuDataIndex)
        {
            // EEPROM 按芯片 EE 位宽，其余区域在 16 位配置字的芯片上按字比较
            bool bit16 = InvalidDataType == DataType.Eeprom ? Global.mcu.EEBitSize > 8 : _mcuSeriesType == McuSeriesType.MCU16BIT;
            int key = bit16 ? index / 2 : index, low = index - (bit16 ? index % 2 : 0), mcuLow = mcuDataIndex - (index - low);
            if (InvalidDataPairs.ContainsKey(key)) return;
            InvalidDataPairs.Add(key, new InvalidDataBase
            {
                OriginData = bit16 ? string.Format("{0:X4}", datas[low] + (low + 1 < datas.Count ? datas[low + 1] << 8 : 0)) : string.Format("{0:X2}", datas[index]),
                McuData = bit16 ? string.Format("{0:X4}", mcuDatas[mcuLow] + (mcuLow + 1 < mcuDatas.Length ? mcuDatas[mcuLow + 1] << 8 : 0)) : string.Format("{0:X2}", mcuDatas[mcuDataIndex])
            });
        }
    }
}

namespace belmeto.Writer
{
    internal static class WriterStrings
    {
        public const string RCPosion0 = "忽略CRC校验", RCPosion1 = "校验CRC";
    }
}
